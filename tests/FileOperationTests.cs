/*
 * Tests the program's file operations end to end, mostly through a started MainWindow: new memos
 * and folders, renaming, trashing, move and copy with the duplicate dialog, copying names,
 * launching apps and batch renaming. Most tests build the same temporary tree with MakeTree and
 * start the window inside Run. They drive it by pressing keys, clicking menu items, or invoking
 * members by name through Call and Get. They then assert on disk contents, tree nodes, list rows
 * and the status text, and close the window. Two tests call FileNodeTool and RenamerClass
 * directly: AutoFileTitle entirely, Renamer in its first half.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using static SYRIREL.Tests.TestApp;

namespace SYRIREL.Tests
{
	// 新規作成，名前の変更，ゴミ箱，移動とコピー，名前のコピー，起動，一括リネーム
	public class FileOperationTests
	{
		/// <summary>
		/// Builds the layout every window test counts on. Root holds a.txt with content "new" (the
		/// duplicate test compares it against "old") and c.txt. docs holds b.txt, d.md and
		/// sub/e.txt, and pics starts empty. The root is returned unchanged so the call can wrap
		/// NewRoot.
		/// </summary>
		static string MakeTree( string root )
		{
			Directory.CreateDirectory( Path.Combine( root, "docs", "sub" ) );
			Directory.CreateDirectory( Path.Combine( root, "pics" ) );
			File.WriteAllText( Path.Combine( root, "a.txt" ), "new" );
			File.WriteAllText( Path.Combine( root, "c.txt" ), "c" );
			File.WriteAllText( Path.Combine( root, "docs", "b.txt" ), "b" );
			File.WriteAllText( Path.Combine( root, "docs", "d.md" ), "d" );
			File.WriteAllText( Path.Combine( root, "docs", "sub", "e.txt" ), "e" );
			return root;
		}

		// ゴミ箱は一時フォルダに（ネイティブの stand-in も同じプロセスの環境変数を見る）
		static string TempTrash()
		{
			// A fresh folder per call, named with a GUID, keeps one test's trash apart from
			// another's. The variable is set for the whole process. The returned Trash path
			// follows the freedesktop layout: asserts look for moved items under files and for
			// .trashinfo records under info.
			string dir = Path.Combine( Path.GetTempPath(), "syrirel-xdg-" + Guid.NewGuid().ToString( "N" ) );
			Environment.SetEnvironmentVariable( "XDG_DATA_HOME", dir );
			return Path.Combine( dir, "Trash" );
		}

		/// <summary>
		/// Result is read only after the pumped condition sees the task completed, so reading it
		/// does not block the thread. A faulted task rethrows through Result as an
		/// AggregateException.
		/// </summary>
		static T Wait<T>( Task<T> t )
		{
			Pump( () => t.IsCompleted, 10000 );
			return t.Result;
		}

		// キーを押したことにする（フォーカスのあるコントロールの前処理から）
		static void Key( Control c, Keys key )
		{
			// Builds a message for the control's handle with the key code as its wParam and hands
			// it to PreProcessMessage. That is the path WinForms uses for command keys before the
			// control's own handling. Reading Handle creates the handle if it does not exist yet.
			// DoEvents then lets queued UI work run before the test asserts.
			Message m = Message.Create( c.Handle, 0x100, (IntPtr)(int)key, IntPtr.Zero );
			c.PreProcessMessage( ref m );
			Application.DoEvents();
		}

		// 重複ダイアログが開いたら操作する
		static void OnDupDialog( Action<DupFileWindow, ListView> act )
		{
			// The dialog only appears once the copy the test starts next is running, so a
			// UI-thread timer polls every 50 ms. It must be started before that copy. The timer
			// stops on the first visible DupFileWindow, so act runs once. It gets the form and its
			// "LV" list, and the "GB1" click then accepts the dialog with whatever act left.
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer() { Interval = 50 };
			t.Tick += ( s, e ) =>
			{
				DupFileWindow f = Application.OpenForms.OfType<DupFileWindow>().FirstOrDefault( x => x.Visible );
				if ( f == null ) return;
				t.Stop();
				act( f, Get<ListView>( f, "LV" ) );
				Get<Button>( f, "GB1" ).PerformClick();
			};
			t.Start();
		}

		/// <summary>
		/// The launched script appends to its log from a separate process, so this waits until the
		/// file exists and has at least count lines. All lines are returned, which may be more than
		/// count.
		/// </summary>
		static string[] WaitLines( string file, int count )
		{
			Pump( () => File.Exists( file ) && File.ReadAllLines( file ).Length >= count, 10000 );
			return File.ReadAllLines( file );
		}

		[Fact]
		public void NewMemoAndFolder_FromButtonTemplateAndContextMenus()
		{
			Run( () =>
			{
				string root = MakeTree( NewRoot( NewSettings() ) );
				MainWindow w = Start();
				string date = DateTime.Now.ToString( "yyyyMMdd" );

				// 既定の型（##[now:date].txt），同名があれば番号
				Call( w, "DoCommand", CommandType.NewMemo );
				Call( w, "DoCommand", CommandType.NewMemo );
				Assert.True( File.Exists( Path.Combine( root, date + ".txt" ) ) );
				Assert.Equal( date + "(1).txt", w.PanelMgr.NowFile.FileName );

				// 分割ボタンのメニューから選んだ型
				ContextMenuStrip menu = Get<ContextMenuStrip>( w, "MemoMenu" );
				// Rebuilds the split button's menu from Preference.file_newmemo. The item is found
				// by its template, but its Text shows the expanded name: [num:01] becomes 01 while
				// no メモ01.txt exists.
				Call( w, "SetupNewMenu", menu, Preference.file_newmemo, FileType.Memo );
				ToolStripItem item = Find( menu.Items, "メモ[num:01].txt" );
				Assert.Equal( "メモ01.txt", item.Text );
				item.PerformClick();
				Assert.True( File.Exists( Path.Combine( root, "メモ01.txt" ) ) );

				// ツリーとファイル一覧のコンテキストメニュー
				Find( w.FileTree.ContextMenuStrip.Items, CommandType.NewFolder ).PerformClick();
				Assert.True( Directory.Exists( Path.Combine( root, "新しいフォルダ" ) ) );
				// After docs is selected, the file list's menu creates the memo inside docs, not
				// in root.
				Select( w, Path.Combine( root, "docs" ) );
				Find( w.PanelMgr.FilerPanel.ListArea.ContextMenuStrip.Items, CommandType.NewMemo ).PerformClick();
				Assert.NotNull( Node( Path.Combine( root, "docs", date + ".txt" ) ) );
				w.Close();
			} );
		}

		[Fact]
		public void Rename_NameBoxesTreeAndList_RefusesExistingName()
		{
			Run( () =>
			{
				string root = MakeTree( NewRoot( NewSettings() ) );
				MainWindow w = Start();
				TextBox e1 = Get<TextBox>( w.PanelMgr, "E1" ), e2 = Get<TextBox>( w.PanelMgr, "E2" );
				Select( w, Path.Combine( root, "a.txt" ) );

				// 同名は断る
				e1.Text = "c";
				Call( w.PanelMgr, "OnKeyPress", e1, new KeyPressEventArgs( '\r' ) );
				Assert.Equal( "重複エラー:a.txt", Status( w ) );
				Assert.Equal( "a", e1.Text );
				Assert.True( File.Exists( Path.Combine( root, "a.txt" ) ) );

				// 名前欄，拡張子欄（種類が変わる）
				e1.Text = "a2";
				Call( w.PanelMgr, "OnKeyPress", e1, new KeyPressEventArgs( '\r' ) );
				// The extension box renames a2.txt to a2.png. The asserts show the tree label and
				// the file type both follow, Memo becoming Picture.
				e2.Text = "png";
				Call( w.PanelMgr, "OnKeyPress", e2, new KeyPressEventArgs( '\r' ) );
				Assert.True( File.Exists( Path.Combine( root, "a2.png" ) ) );
				Assert.Equal( "a2.png", w.FileTree.SelectedNode.Text );
				Assert.Equal( FileType.Picture, w.PanelMgr.NowFile.type );

				// ツリー：F2 でラベル編集，確定で名前が変わる
				Select( w, Path.Combine( root, "c.txt" ) );
				// F2 only turns on label editing. The end of the edit is then invoked directly
				// with the new label, as if the user had typed it and confirmed.
				Key( w.FileTree, Keys.F2 );
				Assert.True( w.FileTree.LabelEdit );
				Call( w.FileTree, "OnAfterLabelEdit", new NodeLabelEditEventArgs( w.FileTree.SelectedNode, "c2.txt" ) );
				Assert.True( File.Exists( Path.Combine( root, "c2.txt" ) ) );

				// ファイル一覧：F2 は一覧の編集になり（ツリーではない），確定で名前が変わる
				Select( w, Path.Combine( root, "docs" ) );
				ListViewEx list = w.PanelMgr.FilerPanel.ListArea;
				ListViewItem b = list.Items.Cast<ListViewItem>().First( i => i.Text == "b.txt" );
				b.Selected = true;
				// The list has a selected row, so F2 starts editing in the list. The tree's
				// LabelEdit staying false shows the key did not also reach the tree.
				Key( list, Keys.F2 );
				Assert.True( list.LabelEdit );
				Assert.False( w.FileTree.LabelEdit );
				Call( list, "OnAfterLabelEdit", new LabelEditEventArgs( b.Index, "b2.txt" ) );
				Assert.True( File.Exists( Path.Combine( root, "docs", "b2.txt" ) ) );
				// The same ListViewItem object is relabelled in place, not replaced.
				Assert.Equal( "b2.txt", b.Text );
				w.Close();
			} );
		}

		[Fact]
		public void Trash_FolderWithFileInside_LeavesDiskTreeListsHistoryAndBookmarks()
		{
			Run( () =>
			{
				string trash = TempTrash();
				string root = MakeTree( NewRoot( NewSettings() ) );
				MainWindow w = Start();
				string sub = Path.Combine( root, "docs", "sub" ), e = Path.Combine( sub, "e.txt" ), b = Path.Combine( root, "c.txt" );

				// Delete キーはメモの中では文字の削除：メモはゴミ箱へ行かない
				Select( w, b );
				// With c.txt open, Delete sent to the memo pad is handled as text editing, so the
				// file must still exist afterwards.
				Key( w.PanelMgr.MemoPanel.MemoPad, Keys.Delete );
				Assert.True( File.Exists( b ) );

				// ツールバーのボタン（ツリーの最後の項目を消しても何かが選ばれる）
				Call( w, "DoCommand", CommandType.Trash );
				Assert.True( File.Exists( Path.Combine( trash, "files", "c.txt" ) ) );
				Assert.Null( Node( b ) );
				Assert.NotNull( w.PanelMgr.NowFile );

				// 検索一覧でフォルダとその中のファイルを選んで Delete キー
				Select( w, sub );
				// c.txt has just been removed from root, and sub is added to the bookmarks. That
				// lets the asserts below check that trashing a folder clears its bookmark and
				// history entry.
				Preference.bookmarks_filenode.Add( Node( sub ) );
				Call( w, "SwitchSearchPanel", true );
				// Fills the search list with the folder sub and the file e.txt inside it, and then
				// selects both rows.
				w.SearchPanel.DispList( new[] { Node( sub ), Node( e ) }.Select( f => new ListViewItem( new[] { f.FileName, "", "", "" } ) { Tag = f } ).ToArray(), "t", -1 );
				foreach ( ListViewItem i in w.SearchPanel.ListArea.Items ) i.Selected = true;
				w.SearchPanel.ListArea.Focus();
				// Waits until the list reports focus before the key is sent to it.
				Pump( () => w.SearchPanel.ListArea.Focused );
				Key( w.SearchPanel.ListArea, Keys.Delete );

				// Only the folder goes to the trash, carrying e.txt inside it. No separate trash
				// entry is made for e.txt, even though its row was selected too.
				Assert.False( Directory.Exists( sub ) );
				Assert.True( File.Exists( Path.Combine( trash, "files", "sub", "e.txt" ) ) );
				Assert.True( File.Exists( Path.Combine( trash, "info", "sub.trashinfo" ) ) );
				Assert.False( File.Exists( Path.Combine( trash, "files", "e.txt" ) ) );
				Assert.Null( Node( sub ) );
				Assert.Empty( w.SearchPanel.ListArea.Items );
				Assert.Empty( Preference.bookmarks_filenode );
				Assert.DoesNotContain( Get<List<FileNode>>( w.History, "hList" ), f => f.FullPath == sub );
				w.Close();
			} );
		}

		[Fact]
		public void MoveCopy_InTree_AndFolderNotIntoItself()
		{
			Run( () =>
			{
				string root = MakeTree( NewRoot( NewSettings() ) );
				MainWindow w = Start();
				string pics = Path.Combine( root, "pics" ), docs = Path.Combine( root, "docs" );

				// 移動（左ボタン）
				FileNode[] moved = Wait( w.FileTree.MoveCopyFiles( Node( pics ), new[] { Path.Combine( root, "a.txt" ) }, DragDropEffects.Move ) );
				Assert.Equal( "a.txt", moved.Single().FileName );
				Assert.True( File.Exists( Path.Combine( pics, "a.txt" ) ) );
				Assert.False( File.Exists( Path.Combine( root, "a.txt" ) ) );
				Assert.NotNull( Node( Path.Combine( pics, "a.txt" ) ) );
				Assert.Null( Node( Path.Combine( root, "a.txt" ) ) );

				// フォルダのコピー（右ボタン）：中身ごと，元は残る
				Wait( w.FileTree.MoveCopyFiles( Node( pics ), new[] { docs }, DragDropEffects.Copy ) );
				Assert.True( File.Exists( Path.Combine( pics, "docs", "sub", "e.txt" ) ) );
				Assert.NotNull( Node( Path.Combine( pics, "docs", "sub", "e.txt" ) ) );
				Assert.True( Directory.Exists( docs ) );

				// フォルダを自分の中へは落とせない
				DragEventArgs e = new DragEventArgs( new DataObject(), 0, 0, 0, DragDropEffects.Move | DragDropEffects.Copy, DragDropEffects.None );
				// docs would be dropped into its own subfolder, so no effect is allowed.
				FileNodeTool.EnableMoveCopy( Path.Combine( docs, "sub" ), new[] { docs }, e );
				Assert.Equal( DragDropEffects.None, e.Effect );
				// a.txt from pics into root gets Move when both effects are allowed.
				FileNodeTool.EnableMoveCopy( root, new[] { Path.Combine( pics, "a.txt" ) }, e );
				Assert.Equal( DragDropEffects.Move, e.Effect );
				// 移動もコピーも許すドラッグでも，同じフォルダへの移動は受けない
				FileNodeTool.EnableMoveCopy( pics, new[] { Path.Combine( pics, "a.txt" ) }, e );
				Assert.Equal( DragDropEffects.None, e.Effect );
				w.Close();
			} );
		}

		[Fact]
		public void DupFileWindow_SkipReplaceEditedAndAutomaticRename()
		{
			Run( () =>
			{
				string trash = TempTrash();
				string root = MakeTree( NewRoot( NewSettings() ) );
				string pics = Path.Combine( root, "pics" ), src = Path.Combine( root, "a.txt" );
				// Both pics/a.txt ("old") and root/a.txt ("new") exist, so every copy of src into
				// pics meets a name clash and opens the dialog. pics/a.txt keeps "old" until the
				// last case.
				File.WriteAllText( Path.Combine( pics, "a.txt" ), "old" );
				MainWindow w = Start();
				Func<FileNode[]> copy = () => Wait( w.FileTree.MoveCopyFiles( Node( pics ), new[] { src }, DragDropEffects.Copy ) );

				// Unchecking the only row skips it: nothing is returned and the target keeps
				// "old".
				OnDupDialog( ( f, lv ) => lv.Items[0].Checked = false );
				Assert.Empty( copy() );
				Assert.Equal( "old", File.ReadAllText( Path.Combine( pics, "a.txt" ) ) );

				// Editing the row's label gives the copy a new name. It lands as a3.txt with the
				// source's content.
				OnDupDialog( ( f, lv ) => Call( f, "OnListAfterLabelEdit", lv, new LabelEditEventArgs( 0, "a3.txt" ) ) );
				Assert.Equal( "a3.txt", copy().Single().FileName );
				Assert.Equal( "new", File.ReadAllText( Path.Combine( pics, "a3.txt" ) ) );

				// BTN chooses an automatic name, giving the copy the " - コピー" suffix.
				OnDupDialog( ( f, lv ) => Get<Button>( f, "BTN" ).PerformClick() );
				Assert.Equal( "a - コピー.txt", copy().Single().FileName );

				// With the row left as it was, the copy replaces the target. The old content ends
				// up in the trash, and pics still has a single a.txt node.
				OnDupDialog( ( f, lv ) => { } );
				copy();
				Assert.Equal( "new", File.ReadAllText( Path.Combine( pics, "a.txt" ) ) );
				Assert.Equal( "old", File.ReadAllText( Path.Combine( trash, "files", "a.txt" ) ) );
				Assert.Single( Node( pics ).Items, x => x.FileName == "a.txt" );
				w.Close();
			} );
		}

		[Fact]
		public void AutoFileTitle_DateNumberingAndPendingNames()
		{
			// A fresh empty folder, so no name it tests against exists yet.
			string dir = Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), "syrirel-test-" + Guid.NewGuid().ToString( "N" ) ) ).FullName;
			FileNode parent = new FileNode( dir );
			// [num:01] gives memo01 in the empty folder. Once memo01.txt exists, the next call
			// gives memo02.
			Assert.Equal( "memo01", FileNodeTool.AutoFileTitle( parent, "memo[num:01]", "txt" ) );
			File.WriteAllText( Path.Combine( dir, "memo01.txt" ), "" );
			File.WriteAllText( Path.Combine( dir, "x.txt" ), "" );
			Assert.Equal( "memo02", FileNodeTool.AutoFileTitle( parent, "memo[num:01]", "txt" ) );
			// "[num:7]" gives memo7 when no such file exists.
			Assert.Equal( "memo7", FileNodeTool.AutoFileTitle( parent, "memo[num:7]", "txt" ) );
			// A plain title clashes with x.txt and gets "(1)". With the md extension there is no
			// clash, so collisions are checked per extension.
			Assert.Equal( "x(1)", FileNodeTool.AutoFileTitle( parent, "x", "txt" ) );
			Assert.Equal( "x", FileNodeTool.AutoFileTitle( parent, "x", "md" ) );
			// An empty template falls back to the date as yyyyMMdd.
			Assert.Equal( DateTime.Now.ToString( "yyyyMMdd" ), FileNodeTool.AutoFileTitle( parent, "", "txt" ) );

			// 一緒に移動・コピーする項目の新しい名前も避ける（除外した項目は数えない）
			var mcs = new List<MoveCopyParameter> { new MoveCopyParameter( Path.Combine( dir, "y.txt" ) ) { newTitle = "y - コピー", mode = MoveCopyMode.Rename } };
			// The pending item's newTitle counts as taken while its mode is Rename, so the call
			// with 2 returns "y - コピー(2)". After switching the item to Skip, the same call returns
			// the base name.
			Assert.Equal( "y - コピー(2)", FileNodeTool.AutoFileTitle( dir, mcs, "y - コピー", 2, "txt" ) );
			mcs[0].mode = MoveCopyMode.Skip;
			Assert.Equal( "y - コピー", FileNodeTool.AutoFileTitle( dir, mcs, "y - コピー", 2, "txt" ) );
		}

		[Fact]
		public void CopyNames_OneAndSeveral()
		{
			Run( () =>
			{
				string root = MakeTree( NewRoot( NewSettings() ) );
				MainWindow w = Start();
				Select( w, Path.Combine( root, "a.txt" ) );
				// The full path of the single selected file goes to the clipboard.
				Call( w, "DoCommand", CommandType.CopyFullPath );
				Assert.Equal( Path.Combine( root, "a.txt" ), Clipboard.GetText() );

				// ファイル一覧で複数選択
				Select( w, Path.Combine( root, "docs" ) );
				ListViewEx list = w.PanelMgr.FilerPanel.ListArea;
				// Only b.txt and d.md carry a dot, so the folder sub stays unselected. Titles are
				// copied without extensions, joined by NewLine.
				foreach ( ListViewItem i in list.Items ) i.Selected = i.Text.Contains( "." );
				list.Focus();
				Pump( () => list.Focused );
				Find( list.ContextMenuStrip.Items, CommandType.CopyFileTitle ).PerformClick();
				Assert.Equal( "b" + Environment.NewLine + "d", Clipboard.GetText() );
				w.Close();
			} );
		}

		// 引数を記録するだけのアプリ
		static AppFile Recorder( string dir, string exts, bool folder, bool multi )
		{
			// The script appends all its arguments as one line to a file named after its own path
			// plus ".log" ($0 is the script path). The app runs /bin/sh with the quoted script
			// path first in options, so each log line starts with "-o" followed by the files.
			string sh = Path.Combine( dir, "rec.sh" );
			File.WriteAllText( sh, "echo \"$*\" >> \"$0.log\"\n" );
			return new AppFile( "記録", "/bin/sh" ) { exts = exts, bfolder = folder, bmulti = multi, options = "\"" + sh + "\" -o" };
		}

		/// <summary>
		/// Splitting options on quotes puts the script path at index 1, since options starts with a
		/// quote.
		/// </summary>
		static string Log( AppFile app ) => app.options.Split( '"' )[1] + ".log";

		[Fact]
		public void Launch_ConfiguredAppFromTreeMenu_DefaultAppReportsError()
		{
			Run( () =>
			{
				string dir = NewSettings();
				string root = MakeTree( NewRoot( dir ) );
				AppFile app = Recorder( dir, "", true, false );
				Preference.apps.Add( app );
				MainWindow w = Start();
				Select( w, Path.Combine( root, "a.txt" ) );

				// The configured app appears in the tree's menu. Clicking it passes a.txt after
				// "-o", and the status reports the item count and the app's name.
				Find( w.FileTree.ContextMenuStrip.Items, app ).PerformClick();
				Assert.Equal( "-o " + Path.Combine( root, "a.txt" ), WaitLines( Log( app ), 1 )[0] );
				Assert.Equal( "1項目を記録で開きました", Status( w ) );

				// メモの表示中に加えたアプリも，前に作られたファイルリストのメニューに出る
				Select( w, root );
				Select( w, Path.Combine( root, "a.txt" ) );
				AppFile app2 = new AppFile( "二つ目", "/bin/sh" );
				// The icon index is set before the app is added. SetupAppMenu then rebuilds the
				// app menus, and the asserts show the file list's existing menu gains app2.
				FileNodeTool.SetAppIconIndex( app2 );
				Preference.apps.Add( app2 );
				Call( w, "SetupAppMenu" );
				Assert.NotNull( Find( w.PanelMgr.FilerPanel.ListArea.ContextMenuStrip.Items, app2 ) );

				// 既定アプリ（関連付け）は Mono にはない：エラーを表示
				Call( w, "DoCommand", CommandType.Launch );
				Assert.Equal( "既定アプリを実行中にエラーが発生しました", Status( w ) );
				w.Close();
			} );
		}

		[Fact]
		public void AppFile_FolderFlagExtensionFilterAndMulti()
		{
			Run( () =>
			{
				string dir = NewSettings();
				string root = MakeTree( NewRoot( dir ) );
				MainWindow w = Start();
				// A folder and a file together test how an app expands folders.
				FileNode[] sel = { Node( Path.Combine( root, "docs" ) ), Node( Path.Combine( root, "c.txt" ) ) };

				// フォルダを渡さないアプリ：中の txt だけを一度に
				AppFile app = Recorder( dir, "txt", false, true );
				Assert.Equal( 3, app.Execute( sel ) );
				string[] args = WaitLines( Log( app ), 1 )[0].Split( ' ' );
				Assert.Equal( new[] { "-o", Path.Combine( root, "docs", "sub", "e.txt" ), Path.Combine( root, "docs", "b.txt" ), Path.Combine( root, "c.txt" ) }, args );

				// フォルダを渡すアプリ：一つずつ起動
				File.Delete( Log( app ) );
				app.bfolder = true;
				app.bmulti = false;
				// With folders passed and one file per run, docs and c.txt are each launched
				// separately, returning 2 and writing two log lines.
				Assert.Equal( 2, app.Execute( sel ) );
				Assert.Equal( 2, WaitLines( Log( app ), 2 ).Length );

				// 合うファイルがない時は 0，起動できない時は -1
				Assert.Equal( 0, new AppFile( "x", app.path ) { exts = "png", options = app.options }.Execute( sel ) );
				Assert.Equal( -1, new AppFile( "x", Path.Combine( dir, "none" ) ).Execute( sel ) );
				w.Close();
			} );
		}

		[Fact]
		public void BatchRename_PatternFromMenus_Undo_AndRegex()
		{
			Run( () =>
			{
				string root = MakeTree( NewRoot( NewSettings() ) );
				string docs = Path.Combine( root, "docs" );
				MainWindow w = Start();
				Select( w, docs );
				FilerPanelClass filer = w.PanelMgr.FilerPanel;
				ListViewEx list = filer.ListArea;
				ComboBox pattern = Get<ToolStripComboBoxEx>( filer, "PatternCombo" ).ComboBox;
				ToolStripButton exec = Get<ToolStripButton>( filer, "ExecButton" ), undo = Get<ToolStripButton>( filer, "UndoButton" );
				// Checks the toolbar layout: the pattern box is wider than 100 and the run button
				// is not pushed onto the overflow.
				Assert.True( pattern.Width > 100 && !exec.IsOnOverflow );

				// パターンを挿入メニューで組み立てる
				Action<CommandType, string> insert = ( c, tail ) =>
				{
					// Clicking the menu item inserts a token. The test then appends a separator
					// and moves the caret to the end, so the next token lands after it, producing
					// the order asserted below.
					Find( pattern.ContextMenuStrip.Items, c ).PerformClick();
					pattern.Text += tail;
					pattern.SelectionStart = pattern.Text.Length;
				};
				insert( CommandType.InsertPattern_titl, "_" );
				insert( CommandType.InsertPattern_num, "-" );
				insert( CommandType.InsertPattern_date, "." );
				insert( CommandType.InsertPattern_ext, "" );
				Assert.Equal( "[title]_[num:01]-[now:date].[ext]", pattern.Text );

				// Selects b.txt and d.md but not sub. Numbering follows list order, so b gets 01
				// and d gets 02, giving names like b_01-yyyyMMdd.txt and d_02-yyyyMMdd.md.
				foreach ( ListViewItem i in list.Items ) i.Selected = i.Text.Contains( "." );
				string date = DateTime.Now.ToString( "yyyyMMdd" );
				// Enter in the pattern box runs the rename. The pump waits for the last file's new
				// name to appear on disk.
				Call( filer, "OnComboBoxKeyPress", pattern, new KeyPressEventArgs( '\r' ) );
				Pump( () => File.Exists( Path.Combine( docs, "d_02-" + date + ".md" ) ) );
				Call( list, "OnKeyUp", new KeyEventArgs( Keys.Return ) );  // Enter を離すのはリストの上：ファイルは開かない
				Assert.Equal( PanelType.Filer, w.PanelMgr.NowPanel );
				Assert.True( File.Exists( Path.Combine( docs, "b_01-" + date + ".txt" ) ) );
				// Column 4 of both renamed rows shows the rename status, and the tree under docs
				// shows the new name.
				Pump( () => list.Items.Cast<ListViewItem>().Count( i => i.SubItems[4].Text == "リネーム" ) == 2 );
				Assert.Contains( Node( docs ).tree.Nodes.Cast<TreeNode>(), n => n.Text == "b_01-" + date + ".txt" );

				// Undo restores b.txt and d.md, and both rows change their status to the restore
				// text.
				undo.PerformClick();
				Pump( () => File.Exists( Path.Combine( docs, "b.txt" ) ) && File.Exists( Path.Combine( docs, "d.md" ) ) );
				Pump( () => list.Items.Cast<ListViewItem>().Count( i => i.SubItems[4].Text == "復元" ) == 2 );

				// 正規表現の置換（@r はオプションのメニューから）
				Get<ToolStripComboBoxEx>( filer, "RenameTypeMenu" ).SelectedIndex = 1;
				ComboBox search = Get<ToolStripComboBoxEx>( filer, "SearchCombo" ).ComboBox;
				search.Text = @"^(\w)\.";
				Find( search.ContextMenuStrip.Items, CommandType.InsertOption_r ).PerformClick();
				Assert.Equal( @"@r ^(\w)\.", search.Text );
				Get<ToolStripComboBoxEx>( filer, "ReplaceCombo" ).ComboBox.Text = "$1$1.";
				exec.PerformClick();
				Pump( () => File.Exists( Path.Combine( docs, "bb.txt" ) ) && File.Exists( Path.Combine( docs, "dd.md" ) ) );
				w.Close();
			} );
		}

		[Fact]
		public void Renamer_NumberingSafeNamesAndInputErrors()
		{
			FileNode f = new FileNode( FileType.Memo, new FileNode( Path.GetTempPath() ), "b", "txt" );
			// Traced on b.txt: [name] becomes b.txt, the slash becomes "_", and [NUM] is left as
			// written. [num] becomes 7 formatted with {0:000}, so 007. The second call gives 008,
			// so the counter lives in the instance.
			RenamerClass r = new RenamerClass() { pattern = "[name]/[NUM]_[num]", pattern_num_format = "{0:000}", pattern_num_start = 7, rex = new System.Text.RegularExpressions.Regex( @"\[(name|title|ext|num)\]", System.Text.RegularExpressions.RegexOptions.IgnoreCase ) };
			Assert.Equal( "b.txt_[NUM]_007", r.Execute( "b.txt", f ) );
			Assert.Equal( "b.txt_[NUM]_008", r.Execute( "b.txt", f ) );
			// Type 1 replaces by regex. "b.txt" matches as "txt:b", and the colon becomes "_",
			// giving txt_b.
			r = new RenamerClass() { type = 1, rex = RegexTool.CreateRegex( "@r (.+)\\.(txt)", "i" ), replace = "$2:$1" };
			Assert.Equal( "txt_b", r.Execute( "b.txt", f ) );
			Assert.Equal( "b.TXT", r.Execute( "b.TXT", f ) );	// @r を書いた時は暗黙の i は付かない

			Run( () =>
			{
				string root = MakeTree( NewRoot( NewSettings() ) );
				MainWindow w = Start();
				Select( w, Path.Combine( root, "docs" ) );
				FilerPanelClass filer = w.PanelMgr.FilerPanel;
				// An empty pattern makes CreateRenamer return null and set a prompt in the status.
				Get<ToolStripComboBoxEx>( filer, "PatternCombo" ).ComboBox.Text = "";
				Assert.Null( Call( filer, "CreateRenamer" ) );
				Assert.Equal( "パターンを入力してください", Status( w ) );
				Get<ToolStripComboBoxEx>( filer, "RenameTypeMenu" ).SelectedIndex = 1;
				// "@r (" is an unclosed group. Creation fails with null and the regex error
				// status.
				Get<ToolStripComboBoxEx>( filer, "SearchCombo" ).ComboBox.Text = "@r (";
				Assert.Null( Call( filer, "CreateRenamer" ) );
				Assert.Equal( "正規表現の表記に誤りがあります", Status( w ) );
				w.Close();
			} );
		}
	}
}
