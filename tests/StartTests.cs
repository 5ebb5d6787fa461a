/*
 * Starts the program against temporary settings folders. The tests cover start-up, shutdown and
 * restore of saved state, refusal of another version's settings, the fallback root, panel choice
 * by file type, history navigation, tree expand and collapse commands, and handing over to a
 * running instance. MakeTree builds a small fixed tree: a memo file, a subfolder with one text
 * file and an empty deeper folder, and a 3x2 PNG. Tests that open windows run on the shared UI
 * thread through Run. They wait with Pump, because selections and refreshes finish through the
 * message loop.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;
using static SYRIREL.Tests.TestApp;

namespace SYRIREL.Tests
{
	// 起動，終了と復元，選択の表示，ナビゲーション
	public class StartTests
	{
		static string MakeTree( string root )
		{
			Directory.CreateDirectory( Path.Combine( root, "sub", "deep" ) );
			File.WriteAllText( Path.Combine( root, "a.txt" ), "memo" );
			File.WriteAllText( Path.Combine( root, "sub", "b.txt" ), "b" );
			using ( Bitmap b = new Bitmap( 3, 2 ) ) b.Save( Path.Combine( root, "p.png" ) );
			return root;
		}

		[Fact]
		public void StartCloseAndRestart_RestoresTreeSelectionAndSize()
		{
			Run( () =>
			{
				// The settings folder is kept so that Restart can read the same saved file back.
				string dir = NewSettings();
				string root = MakeTree( NewRoot( dir ) );
				MainWindow w = Start();
				Assert.Equal( root, ( (FileNode)w.FileTree.Nodes[0].Tag ).FullPath );

				// フォルダを展開して選択，ウィンドウの大きさを変えて閉じる
				FileNode sub = Node( Path.Combine( root, "sub" ) );
				sub.tree.Expand();
				w.FileTree.SelectTree( Node( Path.Combine( root, "sub", "b.txt" ) ) );
				Pump( () => w.PanelMgr.NowPanel == PanelType.MemoPad );
				// Size, search panel and splitter distance are set just before closing, so the
				// values written on Close can be compared after the restart.
				w.Size = new Size( 800, 555 );
				Call( w, "SwitchSearchPanel", true );
				Get<SplitContainer>( w, "Splitter2" ).SplitterDistance = 200;
				w.Close();
				// Closing the window must write the settings file into the folder set up by
				// NewSettings.
				Assert.True( File.Exists( Preference.path_file_pref ) );

				// 次の起動で戻る
				w = Restart( dir );
				Assert.Equal( Path.Combine( root, "sub", "b.txt" ), w.PanelMgr.NowFile.FullPath );
				Assert.True( Node( Path.Combine( root, "sub" ) ).tree.IsExpanded );
				Assert.Equal( new Size( 800, 555 ), w.Size );
				Call( w, "SwitchSearchPanel", true );  // 検索リストは閉じた時の高さで開く
				Assert.Equal( 200, Get<SplitContainer>( w, "Splitter2" ).SplitterDistance );
				w.Close();
			} );
		}

		[Fact]
		public void Setup_RefusesSettingsOfAnotherVersion()
		{
			NewSettings();
			Directory.CreateDirectory( Preference.path_dir_pref );
			// Writes a settings file whose version attribute is 0 and expects Setup to return
			// false rather than load it.
			File.WriteAllText( Preference.path_file_pref, "<SYRIREL version=\"0\"></SYRIREL>" );
			Assert.False( Preference.Setup() );
		}

		[Fact]
		public void EmptySettings_MountsEmergencyRoot()
		{
			Run( () =>
			{
				NewSettings();
				MainWindow w = Start();
				// No root path is added, so the tree's first node must be the folder returned by
				// RootFolder.
				Assert.Equal( Preference.RootFolder(), ( (FileNode)w.FileTree.Nodes[0].Tag ).FullPath );
				w.Close();
			} );
		}

		[Fact]
		public void Select_ShowsPanelByTypeAndNavigates()
		{
			Run( () =>
			{
				string root = MakeTree( NewRoot( NewSettings() ) );
				MainWindow w = Start();

				w.FileTree.SelectTree( Node( Path.Combine( root, "p.png" ) ) );
				Pump( () => w.PanelMgr.NowPanel == PanelType.Viewer );
				w.FileTree.SelectTree( Node( Path.Combine( root, "sub" ) ) );
				Pump( () => w.PanelMgr.NowPanel == PanelType.Filer );
				// sub holds b.txt and the deep folder, so the file list shows two entries.
				Assert.Equal( 2, w.PanelMgr.FilerPanel.ListArea.Items.Count );

				// 戻る・進む・親フォルダへ
				Call( w, "DoCommand", CommandType.GoBack );
				Pump( () => w.PanelMgr.NowFile.FileName == "p.png" );
				Call( w, "DoCommand", CommandType.GoForward );
				Pump( () => w.PanelMgr.NowFile.FileName == "sub" );
				Call( w, "DoCommand", CommandType.GotoParent );
				Pump( () => w.PanelMgr.NowFile.FullPath == root );

				// 外で消されたファイルのあるフォルダを表示しても，次の選択が表示される
				File.Delete( Path.Combine( root, "sub", "b.txt" ) );
				w.FileTree.SelectTree( Node( Path.Combine( root, "sub" ) ) );
				// The second selection follows straight after the first without waiting, so the
				// viewer must still be reached even though the folder's listing included a deleted
				// file.
				w.FileTree.SelectTree( Node( Path.Combine( root, "p.png" ) ) );
				Pump( () => w.PanelMgr.NowPanel == PanelType.Viewer );
				w.Close();
			} );
		}

		[Fact]
		public void ExpandCollapseAndRefresh()
		{
			Run( () =>
			{
				string root = MakeTree( NewRoot( NewSettings() ) );
				MainWindow w = Start();
				FileNode sub = Node( Path.Combine( root, "sub" ) );

				Call( w, "DoCommand", CommandType.ExpandAllTree );
				// ExpandAllTree must reach the deepest folder. CollapseOtherTree with a.txt
				// selected must close sub, because sub is not on the path to a.txt.
				Assert.True( Node( Path.Combine( root, "sub", "deep" ) ).tree.IsExpanded );
				w.FileTree.SelectTree( Node( Path.Combine( root, "a.txt" ) ) );
				Call( w, "DoCommand", CommandType.CollapseOtherTree );
				Assert.False( sub.tree.IsExpanded );
				w.FileTree.SelectTree( sub );
				Call( w, "DoCommand", CommandType.ExpandLowerTree );
				Assert.True( Node( Path.Combine( root, "sub", "deep" ) ).tree.IsExpanded );
				Call( w, "DoCommand", CommandType.CollapseLowerTree );
				Assert.False( sub.tree.IsExpanded );

				// 外で作られたファイルは更新で現れる
				File.WriteAllText( Path.Combine( root, "new.txt" ), "" );
				Call( w, "DoCommand", CommandType.Refresh );
				Pump( () => Node( Path.Combine( root, "new.txt" ) ) != null );
				w.Close();
			} );
		}

		[Fact]
		public void SecondStart_HandsOverToRunningOneAndEnds()
		{
			Run( () =>
			{
				string dir = NewSettings();
				MainWindow w = Start();
				// Starts a second process of the same assembly with the same settings folder. It
				// must exit within 20 seconds, and is killed otherwise so the test run does not
				// hang on it.
				ProcessStartInfo si = new ProcessStartInfo( "mono", string.Format( "\"{0}\" \"{1}\"", typeof( MainWindow ).Assembly.Location, dir ) ) { UseShellExecute = false };
				using ( Process p = Process.Start( si ) )
				{
					bool ended = p.WaitForExit( 20000 );
					if ( !ended ) p.Kill();
					Assert.True( ended );
				}
				w.Close();
			} );
		}
	}
}
