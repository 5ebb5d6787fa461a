/*
 * Exercises navigation and search in the running main window: bookmarks, the app menu, root
 * editing, panel toggles, the search bar's tree scan and its parser, and the result list. Tests
 * build a small tree with MakeFiles, whose names, sizes, contents and dates fit the queries, then
 * start the app. They drive it through private handlers and window procedures by reflection, so no
 * real mouse or keyboard is needed. Dialogs are answered from timers, because the command that
 * opens them blocks, and Restart checks what stays in the settings.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using static SYRIREL.Tests.TestApp;

namespace SYRIREL.Tests
{
	// ブックマーク，ルート，パネル，全体検索，リスト
	public class NavigationSearchTests
	{
		static string P( params string[] parts ) => Path.Combine( parts );

		/// <summary>
		/// big.bin, at 5000 zero bytes, is the only file over 1000 bytes. f2.txt, dated 2020, is
		/// the oldest, and note.md, 5 minutes ahead, is the newest. "hello" appears in f2.txt,
		/// f10.txt and note.md, and f2 and f10 test natural name order.
		/// </summary>
		static string MakeFiles( string root )
		{
			Directory.CreateDirectory( P( root, "sub" ) );
			File.WriteAllText( P( root, "sub", "b.txt" ), "b" );
			File.WriteAllText( P( root, "f2.txt" ), "hello world" );
			File.WriteAllText( P( root, "f10.txt" ), "second\nhello" );
			File.WriteAllText( P( root, "note.md" ), "# head\nmarkdown hello" );
			File.WriteAllBytes( P( root, "big.bin" ), new byte[5000] );
			File.SetLastWriteTime( P( root, "f2.txt" ), new DateTime( 2020, 1, 5 ) );
			File.SetLastWriteTime( P( root, "note.md" ), DateTime.Now.AddMinutes( 5 ) );
			return root;
		}

		static void Select( MainWindow w, FileNode f )
		{
			TestApp.Select( w, f.FullPath );
		}

		// ドロップダウンの項目の上で右クリック（Mono の順：押す，WM_CONTEXTMENU，ドロップダウンが閉じてから離す）
		static void RightClick( NativeContextMenuStrip n, ToolStripDropDown d, ToolStripItem item, bool windowsOrder = false )
		{
			// The cursor is put 10 pixels into the item, halfway down, and one pump lets the
			// drop-down see the item under it.
			Cursor.Position = d.PointToScreen( new Point( item.Bounds.X + 10, item.Bounds.Y + item.Bounds.Height / 2 ) );
			Pump( () => true );
			MethodInfo wp = typeof( NativeContextMenuStrip ).GetMethod( "WndProc", BindingFlags.Instance | BindingFlags.NonPublic );
			// 0x204 and 0x205 are right button down and up, and 0x7B is WM_CONTEXTMENU. In the
			// Mono order, 0 is not sent: it marks where the drop-down is closed.
			foreach ( int msg in windowsOrder ? new[] { 0x204, 0x205, 0x7B } : new[] { 0x204, 0x7B, 0, 0x205 } )
			{
				if ( msg == 0 )
					d.Close();
				else
					wp.Invoke( n, new object[] { Message.Create( d.Handle, msg, IntPtr.Zero, IntPtr.Zero ) } );
			}
		}

		[Fact]
		public void Bookmarks_AddListSelectRemoveFollowAndRestart()
		{
			Run( () =>
			{
				string dir = NewSettings();
				string root = MakeFiles( NewRoot( dir ) );
				MainWindow w = Start();
				FileNode f10 = Node( P( root, "f10.txt" ) ), b = Node( P( root, "sub", "b.txt" ) ), f2 = Node( P( root, "f2.txt" ) );
				// f10 is added twice, so the last add only reports that the 1 selected item is
				// already bookmarked.
				foreach ( FileNode f in new[] { f10, b, f2, f10 } )
				{
					Select( w, f );
					Call( w, "DoCommand", CommandType.AddBookmarks );
				}
				Assert.Equal( "1 件の選択項目がブックマークに登録済みです", Status( w ) );

				// ツリーの順にアイコン付きで並び，クリックで選択
				ToolStripDropDownButton button = Get<ToolStripDropDownButton>( w, "BookmarkButton" );
				button.ShowDropDown();
				Pump( () => button.DropDownItems.Count == 5 );
				// After the first two fixed items come the bookmarks in tree order: the folder's
				// b.txt, then f2 before f10 by natural order, 5 items in all.
				Assert.Equal( new object[] { b, f2, f10 }, button.DropDownItems.Cast<ToolStripItem>().Skip( 2 ).Select( i => i.Tag ) );
				Assert.NotNull( button.DropDownItems[2].Image );
				Select( w, b );
				// Item 4 is f10; clicking it moves the selection there from b.
				button.DropDownItems[4].PerformClick();
				button.DropDown.Close();
				Pump( () => w.PanelMgr.NowFile == f10 );

				// 右クリックのサブメニューで削除
				NativeContextMenuStrip native = Get<NativeContextMenuStrip>( w, "SubBookmarkMenu" );
				ContextMenuStrip sub = null;
				// The handler captures the submenu that the native menu would show, so the test
				// can click it.
				native.ShowContextMenu += e => sub = e.ContextMenuToShow;
				button.ShowDropDown();
				Pump( () => button.DropDown.Visible );
				// Item 3 is f2, and the submenu's first item removes that bookmark.
				RightClick( native, button.DropDown, button.DropDownItems[3] );
				Assert.NotNull( sub );
				sub.Items[0].PerformClick();
				sub.Close();
				Assert.DoesNotContain( f2, Preference.bookmarks_filenode );

				// 名前の変更と移動についていき，次の起動でも残る
				FileNodeTool.RenameFile( f10, "f11.txt" );
				// The bookmark follows the rename to f11.txt and the move into sub; the move runs
				// as a task, so its completion is awaited before closing.
				Task<FileNode[]> t = w.FileTree.MoveCopyFiles( Node( P( root, "sub" ) ), new[] { P( root, "f11.txt" ) }, DragDropEffects.Move );
				Pump( () => t.IsCompleted );
				w.Close();
				w = Restart( dir );
				Assert.Equal( new[] { P( root, "sub", "b.txt" ), P( root, "sub", "f11.txt" ) },
					Preference.bookmarks_filenode.Select( f => f.FullPath ).OrderBy( s => s ) );
				w.Close();
			} );
		}

		[Fact]
		public void AppMenu_SubMenuOncePerRightClickInEitherOrder_NotForLeadingItems()
		{
			Run( () =>
			{
				NewSettings();
				Preference.apps.Add( new AppFile( "/bin/cat" ) );
				Preference.apps.Add( new AppFile( "/bin/ls" ) );
				MainWindow w = Start();
				ToolStripDropDownButton button = Get<ToolStripDropDownButton>( w, "AppButton" );
				ToolStripDropDown d = button.DropDown;
				NativeContextMenuStrip n = Get<NativeContextMenuStrip>( w, "SubAppMenu" );
				int shown = 0;
				ContextMenuStrip sub = null;
				n.ShowContextMenu += e => { shown++; sub = e.ContextMenuToShow; };
				foreach ( bool windowsOrder in new[] { false, true } )
				{
					// For each message order, item 3 (the second app) is right-clicked, then item
					// 0.
					foreach ( int i in new[] { 3, 0 } )	// 0 は既定アプリ（サブメニューの対象外）
					{
						button.ShowDropDown();
						Pump( () => d.Visible );
						RightClick( n, d, d.Items[i], windowsOrder );
						sub?.Close();
					}
				}
				// 2 submenus in 2 orders: one per right-click on item 3, even though both
				// button-up and WM_CONTEXTMENU arrive, and none for item 0.
				Assert.Equal( 2, shown );
				Assert.Same( d.Items[3], n.SourceItem );

				// 削除項目でアプリケーションが消える
				sub.Items[1].PerformClick();
				Assert.Equal( new[] { "cat" }, Preference.apps.Select( a => a.name ) );
				Assert.Equal( 3, d.Items.Count );
				d.Close();
				Pump( () => !d.Visible );
				w.Close();
			} );
		}

		// ルート編集ダイアログを開いて操作する
		static void EditRoot( MainWindow w, params string[] clicks )
		{
			// Waits until the dialog is visible with a selected row, then stops and plays the
			// clicks. "#n" leaves only row n selected, and any other string clicks the button
			// field of that name.
			Timer t = new Timer { Interval = 50 };
			t.Tick += delegate
			{
				EditRootWindow d = Application.OpenForms.OfType<EditRootWindow>().FirstOrDefault();
				ListView lv = ( d == null ) ? null : Get<ListView>( d, "LV" );
				if ( lv == null || !d.Visible || lv.SelectedItems.Count == 0 ) return;
				t.Stop();
				foreach ( string c in clicks )
				{
					if ( c.StartsWith( "#" ) )
					{
						lv.SelectedItems.Cast<ListViewItem>().ToList().ForEach( i => i.Selected = false );
						lv.Items[int.Parse( c.Substring( 1 ) )].Selected = true;
					}
					else
						Get<Button>( d, c ).PerformClick();
				}
			};
			t.Start();
			// DoCommand blocks while the dialog is open, so the timer is set up first and disposed
			// only after it closes.
			Call( w, "DoCommand", CommandType.EditRoot );
			t.Dispose();
		}

		/// <summary>
		/// Full paths of the top-level tree nodes in display order.
		/// </summary>
		static string[] TreeRoots( MainWindow w ) => w.FileTree.Nodes.Cast<TreeNode>().Select( n => ( (FileNode)n.Tag ).FullPath ).ToArray();

		[Fact]
		public void EditRoot_MovesAndRemounts_CancelKeeps_EmptyMountsEmergencyRoot()
		{
			Run( () =>
			{
				string dir = NewSettings();
				string r1 = NewRoot( dir ), r2 = P( dir, "two" );
				Directory.CreateDirectory( r2 );
				Preference.root_paths.Add( r2 );
				MainWindow w = Start();

				// This sequence ends without changing anything: the roots keep their order.
				EditRoot( w, "#1", "B03", "GO2" );
				Assert.Equal( new[] { r1, r2 }, TreeRoots( w ) );

				// Ending with GO1 applies the change: the two roots swap in the tree and in the
				// settings.
				EditRoot( w, "#1", "B03", "GO1" );
				Pump( () => TreeRoots( w ).SequenceEqual( new[] { r2, r1 } ) );
				Assert.Equal( new[] { r2, r1 }, Preference.roots.Select( r => r.FullPath ) );

				// ルートメニューに並び，選ぶとそのルートへ
				ToolStripDropDownButton rb = Get<ToolStripDropDownButton>( w, "RootButton" );
				// After the two fixed items the menu lists roots by folder name, so item 3 is r1.
				Assert.Equal( new[] { "two", "memo" }, rb.DropDownItems.Cast<ToolStripItem>().Skip( 2 ).Select( i => i.Text ) );
				rb.DropDownItems[3].PerformClick();
				Pump( () => w.PanelMgr.NowFile.FullPath == r1 );

				// Pressing B02 twice on row 0 empties the list; applying it mounts the emergency
				// root folder and reports that.
				EditRoot( w, "#0", "B02", "B02", "GO1" );
				Pump( () => TreeRoots( w ).SequenceEqual( new[] { Preference.RootFolder() } ) );
				Assert.Equal( "配列が空になったので，非常用のルートフォルダをマウントしました", Status( w ) );
				w.Close();
			} );
		}

		static void Key( MainWindow w, Keys k )
		{
			// Sends k through the form's command-key path with a key-down message, as a shortcut
			// would arrive.
			typeof( MainWindow ).GetMethod( "ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic )
				.Invoke( w, new object[] { Message.Create( w.Handle, 0x100, IntPtr.Zero, IntPtr.Zero ), k } );
		}

		[Fact]
		public void Panels_KeysButtonsDisplayModeAttributeAndToolBarDock()
		{
			Run( () =>
			{
				string dir = NewSettings();
				string root = MakeFiles( NewRoot( dir ) );
				// Set before Start so the command bar is built docked on the right.
				Preference.tb_dock = "R";
				MainWindow w = Start();
				Assert.Same( Get<ToolStripContainer>( w, "TSContainer" ).RightToolStripPanel, Get<ToolStrip>( w, "CmdBar" ).Parent );

				SplitContainer s1 = Get<SplitContainer>( w, "Splitter1" ), s2 = Get<SplitContainer>( w, "Splitter2" );
				// F12 collapses the side panel and its button brings it back; F11 opens the search
				// panel and its button hides it.
				Key( w, Keys.F12 );
				Assert.True( s1.Panel1Collapsed );
				Get<ToolStripButton>( w, "ShowSidePanelButton" ).PerformClick();
				Assert.False( s1.Panel1Collapsed );
				Key( w, Keys.F11 );
				Assert.False( s2.Panel2Collapsed );
				Get<ToolStripButton>( w, "ShowSearchPanelButton" ).PerformClick();
				Assert.True( s2.Panel2Collapsed );

				// 表示モードはファイルごとに残る
				FileNode bin = Node( P( root, "big.bin" ) ), note = Node( P( root, "note.md" ) );
				Select( w, bin );
				// big.bin has no panel of its own; choosing PanelMenus[1] shows it in the memo
				// pad, and that choice is kept after visiting note.md.
				Assert.Equal( PanelType.None, w.PanelMgr.NowPanel );
				Call( w, "OnSelectPanelType", Get<ToolStripMenuItem[]>( w, "PanelMenus" )[1], EventArgs.Empty );
				Assert.Equal( PanelType.MemoPad, w.PanelMgr.NowPanel );
				Select( w, note );
				Select( w, bin );
				Assert.Equal( PanelType.MemoPad, w.PanelMgr.NowPanel );

				// 属性メニューはディスク上の読み取り専用を切り替える
				Select( w, note );
				ToolStripItemCollection attr = Get<ToolStripDropDownButton>( w, "MenuAttribute" ).DropDownItems;
				// Item 1 sets the read-only attribute on disk and item 0 clears it.
				Call( w, "OnSelectAttribute", attr[1], EventArgs.Empty );
				Assert.True( File.GetAttributes( note.FullPath ).HasFlag( FileAttributes.ReadOnly ) );
				Call( w, "OnSelectAttribute", attr[0], EventArgs.Empty );
				Assert.False( File.GetAttributes( note.FullPath ).HasFlag( FileAttributes.ReadOnly ) );

				w.Close();
				w = Restart( dir );
				Assert.Equal( "R", Preference.tb_dock );
				w.Close();
			} );
		}

		static SearchBarClass Bar( MainWindow w ) => Get<SearchBarClass>( w, "SearchBar" );
		static ComboBox Combo( MainWindow w ) => Get<ToolStripComboBoxEx>( Bar( w ), "SearchCombo" ).ComboBox;
		static string[] Listed( MainWindow w ) => w.SearchPanel.ListArea.Items.Cast<ListViewItem>().Select( i => i.Text ).ToArray();

		/// <summary>
		/// Clears the list, runs the command and waits up to 20000 ms for the scan and history
		/// buttons to come back. It also needs a panel title or a status other than the command's
		/// title, which covers scans that stop with an error.
		/// </summary>
		static void Scan( MainWindow w, string text, CommandType type = CommandType.ScanFile )
		{
			SearchBarClass bar = Bar( w );
			ToolStripStatusLabel title = Get<ToolStripStatusLabel>( w.SearchPanel, "L1" );
			w.SearchPanel.Clear();
			Combo( w ).Text = text;
			bar.DoCommand2( type );
			Pump( () => Get<ToolStripButton>( bar, "ScanFileButton" ).Enabled && Get<ToolStripButton>( bar, "HistoryButton" ).Enabled
				&& ( title.Text.Length > 0 || Status( w ) != Constants.GetTitle( type ) ), 20000 );	// 誤りの音がスレッドプールを占めると遅れる
		}

		[Fact]
		public void Search_FindsInTree_History_ReFind_Keywords()
		{
			Run( () =>
			{
				string dir = NewSettings();
				string root = MakeFiles( NewRoot( dir ) );
				// A 10 MB file keeps the content scan busy long enough for the next steps to
				// happen while it runs.
				File.WriteAllText( P( root, "a0.txt" ), new string( 'x', 10000000 ) );
				MainWindow w = Start();
				ToolStripComboBoxEx box = Get<ToolStripComboBoxEx>( Bar( w ), "SearchCombo" );
				Assert.True( box.ComboBox.Width == box.Width && box.Width > 20 );	// Mono でも入力できる幅

				// The regex on names finds only f2.txt and f10.txt, opens the search panel and
				// becomes the first history entry.
				Scan( w, "name//@r ^f\\d" );
				Assert.Equal( new[] { "f10.txt", "f2.txt" }, Listed( w ).OrderBy( s => s ) );
				Assert.False( Get<SplitContainer>( w, "Splitter2" ).Panel2Collapsed );
				Assert.Equal( "name//@r ^f\\d", Combo( w ).Items[0] );

				// 全体検索中の検索（Enter, F3）は，その検索式を入れ替えない（大きな a0.txt を読む間に）
				w.SearchPanel.Clear();
				Combo( w ).Text = "content//second";
				Bar( w ).DoCommand2( CommandType.ScanFile );
				Combo( w ).Text = "content//hello";
				// FindNext with other text during the scan must not replace the running query, so
				// only f10.txt, the file containing "second", is listed.
				Bar( w ).DoCommand2( CommandType.FindNext );
				Combo( w ).Text = "content//second";
				Pump( () => Get<ToolStripButton>( Bar( w ), "ScanFileButton" ).Enabled, 20000 );
				Assert.Equal( new[] { "f10.txt" }, Listed( w ) );

				// 誤りは色と文言で
				Scan( w, "size>1k" );
				Assert.Equal( Color.Tomato, Combo( w ).BackColor );
				Assert.Equal( "整数表記に誤りがあります", Status( w ) );
				Scan( w, "" );
				Assert.Equal( "検索テキストを入力してください", Status( w ) );

				// 更新履歴は新しい順
				Scan( w, "", CommandType.History );
				Assert.Equal( "note.md", Listed( w )[0] );
				Assert.Equal( "f2.txt", Listed( w ).Last() );

				// 一覧のメモを開くと同じ語を探す
				Scan( w, "hello" );
				ListViewEx list = w.SearchPanel.ListArea;
				list.Items.Cast<ListViewItem>().First( i => i.Text == "f10.txt" ).Selected = true;
				// Opening a listed file from a content search selects the searched word in the
				// memo.
				Call( list, "Launch" );
				Pump( () => w.PanelMgr.NowPanel == PanelType.MemoPad && w.PanelMgr.NowFile.FileName == "f10.txt" );
				Pump( () => w.PanelMgr.MemoPanel.MemoPad.GetSelectedText() == "hello" );

				// 履歴の削除と次の起動
				Combo( w ).SelectedIndex = Combo( w ).Items.IndexOf( "name//@r ^f\\d" );
				Bar( w ).DoCommand2( CommandType.RemoveSearchText );
				w.Close();
				w = Restart( dir );
				// After removing the name query, the history kept for the next start is "hello"
				// then "content//second", newest first; the failed and empty queries are absent.
				Assert.Equal( new object[] { "hello", "content//second" }, Combo( w ).Items.Cast<object>() );
				w.Close();
			} );
		}

		/// <summary>
		/// Calls the private parser, which fills the bar's equations and what_rex.
		/// </summary>
		static FindResult Parse( SearchBarClass bar, string text ) => (FindResult)Call( bar, "ParseSearchText", text );

		[Fact]
		public void ParseSearchText_ErrorResultsAndEquations()
		{
			Run( () =>
			{
				NewSettings();
				SearchBarClass bar = new SearchBarClass();
				Assert.Equal( FindResult.EmptyKeyword, Parse( bar, "" ) );
				Assert.Equal( FindResult.SyntaxError, Parse( bar, "x what [" ) );
				Assert.Equal( FindResult.DateTimeError, Parse( bar, "modified>=abc" ) );
				Assert.Equal( FindResult.LongIntError, Parse( bar, "size>1k" ) );
				Assert.Equal( FindResult.RegexError, Parse( bar, "name//@r (" ) );
				Assert.Equal( FindResult.RegexError, Parse( bar, "@r [" ) );

				// "or" splits the query into groups, [not name//a, size>=10] and [ext=md]. "not"
				// clears the first condition's result, and "what メモ" goes to what_rex.
				Assert.Equal( FindResult.Success, Parse( bar, "not name//a and size>=10 or ext=md what メモ" ) );
				SearchEquation[][] eq = Get<SearchEquation[][]>( bar, "equations" );
				Assert.Equal( new[] { 2, 1 }, eq.Select( a => a.Length ) );
				Assert.False( eq[0][0].result );
				Assert.Equal( SearchElement.name, eq[0][0].element );
				Assert.Equal( SearchOperator.GE, eq[0][1].op );
				// Size 10 is kept as 16 hex digits, so 10 becomes "000000000000000A".
				Assert.Equal( "000000000000000A", eq[0][1].v );
				Assert.Equal( SearchElement.ext, eq[1][0].element );
				Assert.Equal( "メモ", Get<System.Text.RegularExpressions.Regex>( bar, "what_rex" ).ToString() );
			} );
		}

		[Fact]
		public void ScanFile_EvaluatesAndOrNotWhatSizeAndDates()
		{
			Run( () =>
			{
				string root = MakeFiles( NewRoot( NewSettings() ) );
				MainWindow w = Start();
				// Each query with the sorted names it must find; "b what フォルダ" finds only the
				// folder sub, and the date query only the 2020 file.
				var cases = new (string q, string[] found)[]
				{
					( "title=note", new[] { "note.md" } ),
					( "hello and name//note", new[] { "note.md" } ),
					( "ext=md or size>1000", new[] { "big.bin", "note.md" } ),
					( "not name//f and ext=txt", new[] { "b.txt" } ),
					( "hello what メモ", new[] { "f10.txt", "f2.txt", "note.md" } ),
					( "b what フォルダ", new[] { "sub" } ),
					( "modified<2021/1/1", new[] { "f2.txt" } ),
				};
				foreach ( var c in cases )
				{
					Scan( w, c.q );
					Assert.True( c.found.SequenceEqual( Listed( w ).OrderBy( s => s, StringComparer.Ordinal ) ), c.q + " : " + string.Join( ",", Listed( w ) ) );
				}
				w.Close();
			} );
		}

		[Fact]
		public void Lists_SortByColumn_ContextMenuSelectsAllAndCopies_StatusCounts()
		{
			Run( () =>
			{
				string root = MakeFiles( NewRoot( NewSettings() ) );
				MainWindow w = Start();
				ListViewEx list = w.SearchPanel.ListArea;
				// "." matches every name, the root folder "memo" and sub included. Sorting by the
				// first column puts folders first, then files in natural order.
				Scan( w, "name//@r ." );
				list.SetSort( 0, SortOrder.Ascending );
				Assert.Equal( new[] { "memo", "sub", "b.txt", "big.bin", "f2.txt", "f10.txt", "note.md" }, Listed( w ) );
				// Descending by the second column puts big.bin, the largest file, first;
				// descending by the third column puts f2.txt, the oldest, last.
				list.SetSort( 1, SortOrder.Descending );
				Assert.Equal( "big.bin", Listed( w )[0] );
				list.SetSort( 2, SortOrder.Descending );
				Assert.Equal( "f2.txt", Listed( w ).Last() );

				// 右クリックメニュー：すべて選択，名前のコピー，件数
				ToolStripItem Menu( CommandType t ) => list.ContextMenuStrip.Items.Cast<ToolStripItem>()
					.Concat( list.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany( m => m.DropDownItems.Cast<ToolStripItem>() ) )
					.First( i => t.Equals( i.Tag ) );
				list.Focus();
				Pump( () => list.Focused );
				Menu( CommandType.SelectAll ).PerformClick();
				// The count reads as selected / total: all 7 are selected.
				Assert.Equal( "7 / 7", Get<ToolStripStatusLabel>( w.SearchPanel, "L2" ).Text );
				list.SetSort( 0, SortOrder.Ascending );
				// Only b.txt and note.md stay selected, and UpdateStatus is called so the menu
				// knows the selection; their names are copied in list order, joined by NewLine.
				list.SelectedItems.Cast<ListViewItem>().Where( i => i.Text != "b.txt" && i.Text != "note.md" ).ToList().ForEach( i => i.Selected = false );
				Call( list, "UpdateStatus" );	// 右クリックの時と同じく選択を知らせる
				Menu( CommandType.CopyFileName ).PerformClick();
				Assert.Equal( "b.txt" + Environment.NewLine + "note.md", Clipboard.GetText() );
				w.Close();
			} );
		}

		[Fact]
		public void ListComparer_FoldersFirstNaturalNamesSizeByValue()
		{
			Run( () =>
			{
				string root = MakeFiles( NewRoot( NewSettings() ) );
				MainWindow w = Start();
				// Sizes are kept as numbers in the size cell's Tag, and -1 marks the folder.
				ListViewItem Item( string name, string file, long len )
				{
					ListViewItem i = new ListViewItem( new[] { name, TextTool.SizeString( len, true ), "", "" } ) { Tag = Node( P( root, file ) ) };
					i.SubItems[1].Tag = len;
					return i;
				}
				ListViewItem[] items = { Item( "f10.txt", "f10.txt", 900 ), Item( "sub", "sub", -1 ), Item( "F2.txt", "f2.txt", 2048 ), Item( "big.bin", "big.bin", 5000 ) };
				ListViewItemComparer c = new ListViewItemComparer
				{
					Modes = new[] { ListViewItemComparer.ComparerMode.FileName, ListViewItemComparer.ComparerMode.Size,
						ListViewItemComparer.ComparerMode.String, ListViewItemComparer.ComparerMode.String }
				};
				string[] Sorted( int col, SortOrder o )
				{
					c.Column = col;
					c.Order = o;
					ListViewItem[] a = (ListViewItem[])items.Clone();
					Array.Sort( a, c );
					return a.Select( i => i.Text ).ToArray();
				}
				// Ascending: folder first, then names in natural order ignoring case. Descending
				// reverses the whole order, so the folder comes last.
				Assert.Equal( new[] { "sub", "big.bin", "F2.txt", "f10.txt" }, Sorted( 0, SortOrder.Ascending ) );
				Assert.Equal( new[] { "f10.txt", "F2.txt", "big.bin", "sub" }, Sorted( 0, SortOrder.Descending ) );
				// Sizes sort by the Tag values -1, 900, 2048 and 5000, not by their display text.
				Assert.Equal( new[] { "sub", "f10.txt", "F2.txt", "big.bin" }, Sorted( 1, SortOrder.Ascending ) );
				// With no sort order, any two items compare as equal.
				c.Order = SortOrder.None;
				Assert.Equal( 0, ( (System.Collections.IComparer)c ).Compare( items[0], items[1] ) );
				w.Close();
			} );
		}
	}
}
