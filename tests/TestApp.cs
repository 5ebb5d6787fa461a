/*
 * Runs every test body on one background STA thread that consumes a queue, so windows from one
 * test live on the same UI thread as those of the next. Run queues the body, blocks until it
 * finishes, and rethrows its failure. An unhandled UI exception caught by
 * Application.ThreadException takes precedence. NewSettings and Restart reset Preference's static
 * state by rerunning its type initializer, then point it at a settings folder. Start then loads
 * the settings and waits for the tree's first selection. Call and Get reach non-public members by
 * reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace SYRIREL.Tests
{
	// テスト用：プログラムのウィンドウを一つの UI スレッドで動かす
	public static class TestApp
	{
		/// <summary>
		/// Consumed for the whole test run by the one UI thread. Items are added only by Run, and
		/// nothing completes the collection.
		/// </summary>
		private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		/// <summary>
		/// Holds the first exception raised on the UI thread during the current Run. The queued
		/// action clears it when a body starts.
		/// </summary>
		private static Exception uiError;

		static TestApp()
		{
			// The ?? keeps the first exception, so later ones raised by the same failure do not
			// replace it.
			Application.ThreadException += ( s, e ) => uiError = uiError ?? e.Exception;
			Thread t = new Thread( () => { foreach ( Action a in queue.GetConsumingEnumerable() ) a(); } );
			// WinForms windows and the clipboard need a single-threaded apartment. The background
			// flag lets the process end while the thread waits on the queue.
			t.SetApartmentState( ApartmentState.STA );
			t.IsBackground = true;
			t.Start();
		}

		// UI スレッドで実行して，例外はそのまま返す
		public static void Run( Action body )
		{
			Exception err = null;
			using ( ManualResetEventSlim done = new ManualResetEventSlim() )
			{
				queue.Add( () => { try { uiError = null; body(); } catch ( Exception e ) { err = e; } finally { done.Set(); } } );
				done.Wait();
			}
			// A UI-thread exception wins over one thrown by the body. Capture and Throw rethrow it
			// with its original stack trace.
			err = uiError ?? err;
			if ( err != null ) ExceptionDispatchInfo.Capture( err ).Throw();
		}

		// 新しい設定フォルダ（Preference を初期値に戻す）
		public static string NewSettings()
		{
			// Rerunning the static constructor resets Preference's fields. The GUID name gives
			// each call its own folder under the temp path.
			typeof( Preference ).TypeInitializer.Invoke( null, null );
			string dir = Path.Combine( Path.GetTempPath(), "syrirel-test-" + Guid.NewGuid().ToString( "N" ) );
			Preference.SetupPath( new string[] { dir } );
			return dir;
		}

		// ルートフォルダを作って設定に加える
		public static string NewRoot( string dir )
		{
			string root = Path.Combine( dir, "memo" );
			Directory.CreateDirectory( root );
			Preference.root_paths.Add( root );
			return root;
		}

		// 設定を読み込んでメインウィンドウを開き，ツリーの読み込みを待つ
		public static MainWindow Start()
		{
			Assert.True( Preference.Setup() );
			MainWindow w = new MainWindow();
			w.Show();
			Pump( () => w.FileTree.SelectedNode != null );
			return w;
		}

		// 設定を読み直して起動しなおす
		public static MainWindow Restart( string dir )
		{
			typeof( Preference ).TypeInitializer.Invoke( null, null );
			Preference.SetupPath( new string[] { dir } );
			return Start();
		}

		// ツリーで選択して表示を待つ
		public static void Select( MainWindow w, string path )
		{
			w.FileTree.SelectTree( Node( path ) );
			Pump( () => w.PanelMgr.NowFile != null && w.PanelMgr.NowFile.FullPath == path );
		}

		// ステータスバーのメッセージ
		public static string Status( MainWindow w )
		{
			return Get<ToolStripStatusLabel>( w, "Message" ).Text;
		}

		// Tag の一致するメニュー項目（サブメニューも探す）
		public static ToolStripItem Find( ToolStripItemCollection items, object tag )
		{
			foreach ( ToolStripItem i in items )
			{
				if ( tag.Equals( i.Tag ) ) return i;
				ToolStripDropDownItem d = i as ToolStripDropDownItem;
				ToolStripItem sub = ( d != null && d.HasDropDownItems ) ? Find( d.DropDownItems, tag ) : null;
				if ( sub != null ) return sub;
			}
			return null;
		}

		public static void Pump( Func<bool> until, int timeout = 5000 )
		{
			Stopwatch sw = Stopwatch.StartNew();
			// The loop checks the condition, then runs DoEvents and sleeps 10 ms, until the
			// condition holds or the timeout (5000 ms by default) passes. The final DoEvents and
			// assertion turn a timeout into a test failure.
			while ( !until() && sw.ElapsedMilliseconds < timeout )
			{
				Application.DoEvents();
				Thread.Sleep( 10 );
			}
			Application.DoEvents();
			Assert.True( until(), "timed out" );
		}

		public static FileNode Node( string path )
		{
			return FileNodeTool.PathToFileNode( path );
		}

		// private なメンバーを呼ぶ（プログラム自身のつなぎ方をそのまま使うため）
		public static object Call( object o, string name, params object[] args )
		{
			// Parameter types come from each argument's runtime type, so a null argument throws
			// before the lookup. A missing method gives null and then NullReferenceException.
			return o.GetType().GetMethod( name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
				Array.ConvertAll( args, a => a.GetType() ), null ).Invoke( o, args );
		}

		public static T Get<T>( object o, string name )
		{
			return (T)o.GetType().GetField( name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ).GetValue( o );
		}
	}
}
