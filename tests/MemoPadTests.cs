/*
 * Drives the memo pad end to end through the running main window. Each UI test makes fresh
 * settings and a root folder, writes a memo file, starts the app and selects the file with a
 * simulated tree click. It then presses toolbar or context-menu items and checks the editor text,
 * the status bar and the bytes on disk. Private handlers and fields are reached by name through
 * the shared TestApp helpers. Answer must be started before the action that opens a modal window,
 * because that action blocks until the window closes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Sgry.Azuki;
using Sgry.Azuki.WinForms;
using Xunit;
using static SYRIREL.Tests.TestApp;

namespace SYRIREL.Tests
{
	// メモパッド（開く・編集・保存，整形，状態バー，定型句，URL とドロップ，検索バー）とその規則
	public class MemoPadTests
	{
		/// <summary>
		/// Builds the exact file contents: the encoding's preamble only when bom is true, then the
		/// encoded text. With Encoding.Unicode and bom it starts with FF FE and is followed by the
		/// UTF-16LE body.
		/// </summary>
		static byte[] Bytes( Encoding enc, bool bom, string text )
		{
			byte[] body = enc.GetBytes( text ), pre = bom ? enc.GetPreamble() : new byte[0];
			byte[] all = new byte[pre.Length + body.Length];
			pre.CopyTo( all, 0 );
			body.CopyTo( all, pre.Length );
			return all;
		}

		// メモを作ってツリーで選び，メモパッドで開く
		static MemoPanelClass Open( out MainWindow w, out string path, byte[] content, string name = "m.txt" )
		{
			// The memo is written before Start, so the tree already holds it when Select looks up
			// its node.
			string root = NewRoot( NewSettings() );
			path = Path.Combine( root, name );
			File.WriteAllBytes( path, content );
			w = Start();
			return Select( w, path );
		}

		/// <summary>
		/// Returns only once the panel manager shows the memo pad for exactly this path, so callers
		/// can use the pad straight away.
		/// </summary>
		static MemoPanelClass Select( MainWindow w, string path )
		{
			// マウスでクリック（Mono の TreeView は MouseUp で選択を確定する）
			System.Drawing.Rectangle r = Node( path ).tree.Bounds;
			// One left click in client coordinates, 2 pixels right of the node's left edge and
			// halfway down its height.
			MouseEventArgs e = new MouseEventArgs( MouseButtons.Left, 1, r.X + 2, r.Y + r.Height / 2, 0 );
			// Both protected handlers get the same arguments; without the up event the selection
			// would never be confirmed, which the comment above notes.
			Call( w.FileTree, "OnMouseDown", e );
			Call( w.FileTree, "OnMouseUp", e );
			Pump( () => w.PanelMgr.NowPanel == PanelType.MemoPad && w.PanelMgr.NowFile.FullPath == path );
			return w.PanelMgr.MemoPanel;
		}

		// メモパッドのツールバーと右クリックメニューの，コマンド（または定型句）の項目
		static ToolStripItem Item( MemoPanelClass mp, object tag )
		{
			// The command bar is searched first and the pad's context menu second, so a tag
			// present in both resolves to the toolbar item. The assertion fails here, not at a
			// later null dereference.
			ToolStripItem item = Find( Get<ToolStrip>( mp, "CmdBar" ).Items, tag ) ?? Find( mp.MemoPad.ContextMenuStrip.Items, tag );
			Assert.NotNull( item );
			return item;
		}

		// 押せる項目を押す（Mono の PerformClick は無効な項目も押してしまう）
		static void Click( MemoPanelClass mp, object tag )
		{
			ToolStripItem item = Item( mp, tag );
			// The message names the tag, so a failure shows which command was greyed out.
			Assert.True( item.Enabled, tag + " is disabled" );
			item.PerformClick();
		}

		// 次に開くモーダルなウィンドウ（メッセージボックス，設定ウィンドウ）を調べて答える
		static void Answer( DialogResult r, Action<Form> check = null )
		{
			// Polls every 50 ms on the UI thread; ShowDialog runs its own message loop, so the
			// ticks keep firing while the caller is blocked inside the click.
			Timer t = new Timer() { Interval = 50 };
			t.Tick += delegate
			{
				foreach ( Form f in Application.OpenForms )
				{
					if ( f.Modal )
					{
						// The timer is disposed at the first modal form, so each Answer answers
						// one window only. check sees the window while it is still open, and
						// setting DialogResult then closes it and returns r from ShowDialog.
						t.Dispose();
						check?.Invoke( f );
						f.DialogResult = r;
						return;
					}
				}
			};
			t.Start();
		}

		/// <summary>
		/// Depth-first search: a child that doesn't match has its own children searched before the
		/// next sibling. Returns the first hit in that order, or null.
		/// </summary>
		static T Ctl<T>( Control c, Func<T, bool> match ) where T : Control
		{
			foreach ( Control x in c.Controls )
			{
				T hit = ( x as T != null && match( (T)x ) ) ? (T)x : Ctl( x, match );
				if ( hit != null ) return hit;
			}
			return null;
		}

		/// <summary>
		/// Text of a main-window status item found by field name; for example "Info" reads as
		/// "line, column".
		/// </summary>
		static string Status( MainWindow w, string name )
		{
			return Get<ToolStripItem>( w, name ).Text;
		}

		/// <summary>
		/// Both ends are compared as one "b-e" string, so a failure shows the whole selection.
		/// </summary>
		static void Selection( AzukiControl pad, int begin, int end )
		{
			pad.Document.GetSelection( out int b, out int e );
			Assert.Equal( begin + "-" + end, b + "-" + e );
		}

		[Fact]
		public void OpenEditSaveReload_KeepsEncodingLineEndsAndOffersOutsideChanges()
		{
			Run( () =>
			{
				// UTF-16LE with BOM and CR-only line ends; the status bar must report both as they
				// were read.
				MemoPanelClass mp = Open( out MainWindow w, out string path, Bytes( Encoding.Unicode, true, "一行目\r二行目\r" ) );
				AzukiControl pad = mp.MemoPad;
				Assert.Equal( "一行目\r二行目\r", pad.Text );
				Assert.Equal( "UTF-16LE", Status( w, "MenuEncode" ) );
				Assert.Equal( "CR", Status( w, "MenuEolCode" ) );

				// キャレットの行と桁（全角は 2 桁）
				pad.SetSelection( 5, 5 );
				Assert.Equal( "2, 3", Status( w, "Info" ) );

				// 編集，元に戻す，やり直し，保存ボタン（BOM と CR のまま）
				pad.Document.Replace( "X", 0, 0 );
				Click( mp, CommandType.Undo );
				Assert.Equal( "一行目\r二行目\r", pad.Text );
				Click( mp, CommandType.Redo );
				Click( mp, CommandType.Save );
				// The saved bytes still start with the UTF-16LE BOM and keep CR, so saving reuses
				// the encoding and line end that were read.
				Assert.Equal( Bytes( Encoding.Unicode, true, "X一行目\r二行目\r" ), File.ReadAllBytes( path ) );

				// すべて選択，切り取り，貼り付け，コピー
				Click( mp, CommandType.SelectAll );
				// Cutting the whole text leaves it empty; Paste restores it, and copy plus paste
				// at offset 0 then doubles it.
				Click( mp, CommandType.Cut );
				Assert.Equal( "", pad.Text );
				Click( mp, CommandType.Paste );
				Click( mp, CommandType.SelectAll );
				Click( mp, CommandType.Copy );
				pad.SetSelection( 0, 0 );
				Click( mp, CommandType.Paste );
				Assert.Equal( "X一行目\r二行目\rX一行目\r二行目\r", pad.Text );

				// メモの Delete キーは，ほかのメニューの Delete（ゴミ箱へ）にならない
				Message key = Message.Create( pad.Handle, 0x100, (IntPtr)(int)Keys.Delete, IntPtr.Zero );
				// A Delete key-down goes through PreProcessMessage, where shortcuts are handled.
				// The memo file must still exist afterwards.
				pad.PreProcessMessage( ref key );
				Assert.True( File.Exists( path ) );

				// 行をまたぐ TextBox 自身の選択（キーやマウスで選んだ時と同じく，入力のメッセージで取り込む）
				( (TextBox)pad ).Select( 0, 10 );
				MethodInfo wp = typeof( AzukiControl ).GetMethod( "WndProc", BindingFlags.Instance | BindingFlags.NonPublic );
				wp.Invoke( pad, new object[] { Message.Create( pad.Handle, 0x101, (IntPtr)(int)Keys.ShiftKey, IntPtr.Zero ) } );
				Selection( pad, 0, 10 );

				// 再読み込みは確認してから
				Answer( DialogResult.Yes );
				// Reload asks first, so Yes is armed beforehand. The text returns to the last
				// saved content, which drops the doubled paste.
				Click( mp, CommandType.Reload );
				Assert.Equal( "X一行目\r二行目\r", pad.Text );

				// 外で書き換えられたメモは，フォーカスが来た時に読み直すか尋ねる
				File.WriteAllBytes( path, Bytes( Encoding.Unicode, true, "外\r" ) );
				// The write time is moved a minute ahead so it surely differs from the time
				// recorded when the file was loaded. The focus handler sees the change and asks,
				// and Yes reloads "外\r".
				File.SetLastWriteTime( path, DateTime.Now.AddMinutes( 1 ) );
				Answer( DialogResult.Yes );
				Call( mp, "OnMemoGotFocus", pad, EventArgs.Empty );
				Assert.Equal( "外\r", pad.Text );
				w.Close();
			} );
		}

		[Fact]
		public void FormatCommands_ChangeTheSelection()
		{
			Run( () =>
			{
				MemoPanelClass mp = Open( out MainWindow w, out string path, Encoding.UTF8.GetBytes( "あ\n" ) );
				// Each row holds a command, the text it starts from and the expected result. Tab
				// conversion expects "a" plus a tab to become "a" plus 3 spaces and back, and
				// SortTextRev reverses the line order.
				object[,] cases =
				{
					{ CommandType.TrimLeadingSpace, " \ta\n　b", "a\nb" },
					{ CommandType.TrimTrailingSpace, "a \nb\t", "a\nb" },
					{ CommandType.ConvertTabsToSpaces, "a\tb", "a   b" },
					{ CommandType.ConvertSpacesToTabs, "a   b", "a\tb" },
					{ CommandType.SortTextAsc, "b\nc\na", "a\nb\nc" },
					{ CommandType.SortTextDesc, "b\nc\na", "c\nb\na" },
					{ CommandType.SortTextRev, "b\nc\na", "a\nc\nb" },
					{ CommandType.RemoveEolCode, "a\nb\nc", "abc" },
					{ CommandType.RemoveEmptyLines, "a\n\n\nb", "a\nb" },
					{ CommandType.UrlEncode, "a b&", "a+b%26" },
					{ CommandType.UrlDecode, "a+b%26", "a b&" },
					{ CommandType.HtmlEncode, "<a&>", "&lt;a&amp;&gt;" },
					{ CommandType.HtmlDecode, "&lt;a&amp;&gt;", "<a&>" },
				};
				for ( int i = 0; i < cases.GetLength( 0 ); i++ )
				{
					// The whole text is replaced and selected before each command, because the
					// formats act on the selection.
					mp.MemoPad.Text = (string)cases[i, 1];
					Click( mp, CommandType.SelectAll );
					Click( mp, cases[i, 0] );
					Assert.Equal( (string)cases[i, 2], mp.MemoPad.Text );
				}
				w.Close();
			} );
		}

		[Fact]
		public void StatusBar_WrapMemoSetLineEndAndEncodingRewriteTheFile()
		{
			Run( () =>
			{
				// 最初の改行が改行コードを決める
				MemoPanelClass mp = Open( out MainWindow w, out string path, Encoding.UTF8.GetBytes( "あ\nい\r\nう" ) );
				AzukiControl pad = mp.MemoPad;
				// The text mixes "\n" and "\r\n", but only the first line end decides the
				// document's code.
				Assert.Equal( "\n", pad.Document.EolCode );

				// 折り返し：状態バーの行は論理行のまま
				Click( mp, CommandType.SetWordWrap );
				Assert.Equal( ViewType.WrappedProportional, pad.ViewType );
				pad.SetSelection( 6, 6 );
				Assert.Equal( "3, 3", Status( w, "Info" ) );
				pad.SetSelection( 2, 2 );
				Assert.Equal( "2, 1", Status( w, "Info" ) );

				// メモセット
				ToolStripDropDownButton sets = Get<ToolStripDropDownButton>( w, "MenuMemoSet" );
				// The opening handler runs first so the memo-set drop-down is filled before
				// "Markdown" is looked up.
				Call( w, "OnMenuMemoSetOpening", sets, EventArgs.Empty );
				Find( sets.DropDownItems, "Markdown" ).PerformClick();
				Assert.Equal( "Markdown", sets.Text );
				Assert.Equal( "Markdown", mp.mAux.memo_name );
				Assert.Equal( mp.ClientSize.Height, pad.Bottom );  // フォントが変わっても高さはそのまま

				// 改行コードと文字コードは，すぐにファイルを書き直す
				Get<ToolStripDropDownButton>( w, "MenuEolCode" ).DropDownItems[0].PerformClick();
				// Item 0 sets CR+LF and rewrites the file at once, turning the first lone "\n"
				// into "\r\n" too.
				Assert.Equal( Encoding.UTF8.GetBytes( "あ\r\nい\r\nう" ), File.ReadAllBytes( path ) );
				Assert.Equal( "CR+LF", Status( w, "MenuEolCode" ) );
				Get<ToolStripDropDownButton>( w, "MenuEncode" ).DropDownItems[6].PerformClick();
				// Item 6 re-encodes the file as code page 932, which the status bar names
				// Shift_JIS. After the rewrite the undo history is empty.
				Assert.Equal( Encoding.GetEncoding( 932 ).GetBytes( "あ\r\nい\r\nう" ), File.ReadAllBytes( path ) );
				Assert.Equal( "Shift_JIS", Status( w, "MenuEncode" ) );
				Assert.False( pad.CanUndo );

				// 書き込めないときは，編集と元に戻す履歴を残す
				pad.Document.Replace( "え", 0, 0 );
				// A directory now stands at the memo's path, so the next line-end rewrite can't
				// write the file. The edit must stay dirty and undoable.
				File.Delete( path );
				Directory.CreateDirectory( path );
				Get<ToolStripDropDownButton>( w, "MenuEolCode" ).DropDownItems[2].PerformClick();
				Assert.True( pad.Document.IsDirty );
				Assert.True( pad.CanUndo );
				w.Close();
			} );
		}

		[Fact]
		public void Phrases_InsertCreateEditRemove()
		{
			Run( () =>
			{
				string root = NewRoot( NewSettings() );
				string path = Path.Combine( root, "p.txt" );
				File.WriteAllText( path, "abc" );
				MainWindow w = Start();
				Phrase p = new Phrase( "囲む", "<{{select}}{{caret}}>" );
				// The phrase is added after Start; its menu item is found later by the phrase
				// object itself as the tag.
				Preference.phrases.Add( p );
				MemoPanelClass mp = Select( w, path );

				// 挿入：選択を囲んでキャレットを {{caret}} の位置に
				mp.MemoPad.SetSelection( 0, 3 );
				Click( mp, p );
				Assert.Equal( "<abc>", mp.MemoPad.Text );
				Selection( mp.MemoPad, 4, 4 );

				// 作成と編集は設定ウィンドウの定型句のページを開く
				Action<string> opensPhrase = name => Answer( DialogResult.Cancel, f =>
				{
					Assert.Equal( "定型句", Ctl<TabControl>( f, t => true ).SelectedTab.Text );
					Assert.NotNull( Ctl<TextBox>( f, t => t.Text == name ) );
				} );
				// Creating a phrase is expected to show a new phrase's default name.
				opensPhrase( new Phrase().name );
				Click( mp, CommandType.CreatePhrase );

				ToolStripItem item = Find( Get<ToolStripDropDownButton>( mp, "PhraseButton" ).DropDownItems, p );
				// The field is set to p's drop-down item before the sub-commands run. Edit then
				// expects p's name, and remove deletes p.
				typeof( MemoPanelClass ).GetField( "sourceItem", BindingFlags.Instance | BindingFlags.NonPublic ).SetValue( mp, item );
				opensPhrase( "囲む" );
				// A throwaway menu item carries the command in its Tag, which is all the click
				// handler is given here.
				Call( mp, "OnCommandClick", new ToolStripMenuItem() { Tag = CommandType.SubPhraseEdit }, EventArgs.Empty );

				// 削除：設定とメニューから
				Call( mp, "OnCommandClick", new ToolStripMenuItem() { Tag = CommandType.SubPhraseRemove }, EventArgs.Empty );
				Assert.DoesNotContain( p, Preference.phrases );
				Assert.Null( Find( Get<ToolStripDropDownButton>( mp, "PhraseButton" ).DropDownItems, p ) );
				w.Close();
			} );
		}

		[Fact]
		public void Urls_OpenInBrowserPanelOrDefaultBrowser_SearchWeb_AndDrops()
		{
			Run( () =>
			{
				// The URL starts at index 3, after "go ".
				MemoPanelClass mp = Open( out MainWindow w, out string path, Encoding.UTF8.GetBytes( "go https://example.com/a now\n" ) );
				string dir = Path.GetDirectoryName( path );
				AuxFile aux = (AuxFile)w.PanelMgr.NowFile.aux;
				// Raises a double-click at character index 8, which falls inside the URL, with the
				// given modifier keys.
				Action<Keys> doubleClick = keys => Call( mp, "OnMemoDoubleClick", mp.MemoPad,
					new AzukiMouseEventArgs( new MouseEventArgs( MouseButtons.Left, 2, 0, 0, 0 ), 8, keys ) );

				// ダブルクリックした URL をブラウザパネルで
				doubleClick( Keys.None );
				Pump( () => w.PanelMgr.NowPanel == PanelType.Browser );
				// browser_prev_url on the file's aux record holds the URL the browser panel
				// opened.
				Assert.Equal( "https://example.com/a", aux.browser_prev_url );

				// 既定のブラウザ：Mono では開けないので，そのエラーを出す
				w.PanelMgr.DispAll( PanelType.MemoPad );
				// Setting 1 switches URL opening to the default browser; under Mono that launch
				// fails, and only the status message shows it.
				Preference.memosets_browser = 1;
				doubleClick( Keys.None );
				Assert.Equal( "デフォルトブラウザを実行中にエラーが発生しました", Status( w, "Message" ) );

				// 選択を Web で検索
				mp.MemoPad.SetSelection( 0, 2 );
				Click( mp, CommandType.SearchWeb );
				Pump( () => w.PanelMgr.NowPanel == PanelType.Browser );
				Assert.Equal( "https://www.google.com/search?q=go", aux.browser_prev_url );

				// ファイル（メモだけ，名前順），URL，テキストのドロップ
				w.PanelMgr.DispAll( PanelType.MemoPad );
				mp.MemoPad.Text = "";
				File.WriteAllText( Path.Combine( dir, "d1.txt" ), "one\n" );
				File.WriteAllText( Path.Combine( dir, "d2.txt" ), "two\n" );
				File.WriteAllBytes( Path.Combine( dir, "p.png" ), new byte[] { 0x89, 0x50 } );
				// The dropped files are out of name order and include a PNG. Only the two memos
				// are inserted, sorted by name.
				DataObject files = new DataObject( DataFormats.FileDrop,
					new string[] { Path.Combine( dir, "d2.txt" ), Path.Combine( dir, "p.png" ), Path.Combine( dir, "d1.txt" ) } );
				DataObject url = new DataObject();
				// The URL drop is UTF-16 text holding the URL and a title on separate lines; only
				// the URL is inserted.
				url.SetData( BrowserTool.x_moz_url, new MemoryStream( Encoding.Unicode.GetBytes( "https://x.y/\nTitle" ) ) );
				foreach ( DataObject d in new DataObject[] { files, url, new DataObject( DataFormats.UnicodeText, "|text" ) } )
				{
					// Each drop lands after the previous insertion, which the expected text shows.
					Call( mp, "OnMemoDragDrop", mp.MemoPad, new DragEventArgs( d, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy ) );
				}
				Assert.Equal( "one\ntwo\nhttps://x.y/|text", mp.MemoPad.Text );
				w.Close();
			} );
		}

		[Fact]
		public void SearchBar_FindReplaceClearOptionsAndReadOnly()
		{
			Run( () =>
			{
				// Plain "apple" matches at 0, 13 and 19; the one at 19 is "APPLE", so plain search
				// ignores case.
				MemoPanelClass mp = Open( out MainWindow w, out string path, Encoding.UTF8.GetBytes( "apple banana apple\nAPPLE\n" ) );
				AzukiControl pad = mp.MemoPad;
				SearchBarClass bar = Get<SearchBarClass>( w, "SearchBar" );
				ComboBox find = Get<ToolStripComboBoxEx>( bar, "SearchCombo" ).ComboBox;
				ComboBox replace = Get<ToolStripComboBoxEx>( bar, "ReplaceCombo" ).ComboBox;

				find.Text = "apple";
				bar.DoCommand2( CommandType.Find );
				Selection( pad, 0, 5 );
				bar.DoCommand2( CommandType.FindNext );
				bar.DoCommand2( CommandType.FindNext );
				Selection( pad, 19, 24 );
				bar.DoCommand2( CommandType.FindPrev );
				Selection( pad, 13, 18 );

				// すべて置換は回数を知らせ，一度で元に戻る
				replace.Text = "pear";
				// All 3 matches, "APPLE" included, become "pear", and one Undo restores them all.
				bar.DoCommand2( CommandType.ReplaceAll );
				Assert.Equal( "pear banana pear\npear\n", pad.Text );
				Assert.Equal( "テキスト置換を3回実行しました", Status( w, "Message" ) );
				Click( mp, CommandType.Undo );
				Assert.Equal( "apple banana apple\nAPPLE\n", pad.Text );

				// 置換して次を検索
				pad.SetSelection( 0, 5 );
				// "pear" is one character shorter, so the next "apple", at 13 before, is selected
				// at 12-17.
				bar.DoCommand2( CommandType.ReplaceFind );
				Assert.Equal( "pear banana apple\nAPPLE\n", pad.Text );
				Selection( pad, 12, 17 );

				// 検索強調の解除
				Click( mp, CommandType.ResetFind );
				Assert.Null( mp.SearchRegex );

				// @ オプション（@r だけなら大文字小文字を区別する）
				find.Text = "A.PLE";
				find.SelectionStart = 0;
				// The option goes in at the caret, at offset 0. "@r A.PLE" is case-sensitive, so
				// it matches only "APPLE", now at 18-23.
				bar.DoCommand2( CommandType.InsertOption_r );
				Assert.Equal( "@r A.PLE", find.Text );
				bar.DoCommand2( CommandType.Find );
				Selection( pad, 18, 23 );
				string text = find.Text;
				find.Text = "name//abc";
				find.SelectionStart = 0;
				// With a "name//" prefix, the option goes after the prefix even though the caret
				// is at 0.
				bar.DoCommand2( CommandType.InsertOption_i );
				Assert.Equal( "name//@i abc", find.Text );
				find.Text = text;

				// 属性メニューで編集不可にすると編集を受け付けない
				ToolStripDropDownButton attr = Get<ToolStripDropDownButton>( w, "MenuAttribute" );
				// The attribute items are found by their Tag: false makes the pad and the file
				// read-only, true undoes it. Edit commands, Undo included, are then disabled.
				Find( attr.DropDownItems, false ).PerformClick();
				Assert.True( pad.IsReadOnly );
				Assert.True( new FileInfo( path ).IsReadOnly );
				Click( mp, CommandType.SelectAll );
				foreach ( CommandType c in new CommandType[] { CommandType.Cut, CommandType.Paste, CommandType.TrimLeadingSpace, CommandType.Undo } )
				{
					Assert.False( Item( mp, c ).Enabled );
				}
				Find( attr.DropDownItems, true ).PerformClick();
				Assert.False( pad.IsReadOnly );
				w.Close();
			} );
		}

		[Fact]
		public void DetectEncode_ByBomAndByteCounts()
		{
			// Runs FileTool.Load without a window. Each case writes bytes, loads them, and checks
			// the text and the detected encoding index: 0 for UTF-8 with BOM, 1 without, 2 and 3
			// for UTF-16 LE and BE, 6 for code page 932.
			NewSettings();
			string dir = Path.Combine( Path.GetTempPath(), "syrirel-enc-" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( dir );
			const string jp = "日本語のテキストです。";
			object[,] cases =
			{
				{ Bytes( Encoding.UTF8, true, jp ), 0, jp },
				{ Encoding.UTF8.GetBytes( jp ), 1, jp },
				{ Bytes( Encoding.Unicode, true, jp ), 2, jp },
				{ Bytes( Encoding.BigEndianUnicode, true, jp ), 3, jp },
				{ Encoding.GetEncoding( 932 ).GetBytes( jp ), 6, jp },
				{ Encoding.GetEncoding( 50220 ).GetBytes( jp ), 7, jp },
				{ Encoding.GetEncoding( 51932 ).GetBytes( jp ), 8, jp },
				{ Encoding.ASCII.GetBytes( "abc" ), 6, "abc" },
				{ new byte[0], Preference.file_encode, "" },
			};
			for ( int i = 0; i < cases.GetLength( 0 ); i++ )
			{
				string path = Path.Combine( dir, i + ".txt" );
				File.WriteAllBytes( path, (byte[])cases[i, 0] );
				Assert.Equal( (string)cases[i, 2], FileTool.Load( path, out int index ) );
				Assert.Equal( (int)cases[i, 1], index );
			}
		}

		[Fact]
		public void ReplaceAll_CountsEachReplacement_SkipsEmptyMatches()
		{
			Run( () =>
			{
				MemoPanelClass mp = Open( out MainWindow w, out string path, Encoding.UTF8.GetBytes( "aaa\nb@c" ) );
				// 置換文字列に元の語があっても先へ進む
				Assert.Equal( FindResult.Success, mp.Replace( new Regex( "a" ), "aa", CommandType.ReplaceAll ) );
				Assert.Equal( "aaaaaa\nb@c", mp.MemoPad.Text );
				Assert.Equal( "テキスト置換を3回実行しました", Status( w, "Message" ) );
				// グループの参照
				Assert.Equal( FindResult.Success, mp.Replace( new Regex( @"(\w)@(\w)" ), "$2@$1", CommandType.ReplaceAll ) );
				Assert.Equal( "aaaaaa\nc@b", mp.MemoPad.Text );
				// 空の一致と一致なしは置換しない
				Assert.Equal( FindResult.NoMatch, mp.Replace( new Regex( "^" ), "x", CommandType.ReplaceAll ) );
				Assert.Equal( FindResult.NoMatch, mp.Replace( new Regex( "z" ), "x", CommandType.ReplaceAll ) );
				Assert.Equal( "aaaaaa\nc@b", mp.MemoPad.Text );
				// 時間切れは知らせ，元に戻すのまとまりを閉じる
				Preference.regex_timeout = 0.05;
				// Thirty more a's before "aaaaaa\nc@b" leave "(a+)+b" no b right after the a's, so
				// matching backtracks until the timeout.
				mp.MemoPad.Document.Replace( new string( 'a', 30 ), 0, 0 );
				string before = mp.MemoPad.Text;
				Assert.Equal( FindResult.Timeout, mp.Replace( new Regex( "(a+)+b" ), "x", CommandType.ReplaceAll ) );
				Assert.Equal( FindResult.Success, mp.Replace( new Regex( "c" ), "d", CommandType.ReplaceAll ) );
				// One Undo after the later replacement returns exactly to before, so the timed-out
				// run left no undo step that merges with it.
				mp.MemoPad.Undo();
				Assert.Equal( before, mp.MemoPad.Text );
				w.Close();
			} );
		}

		[Fact]
		public void PhraseExpansion_EachForm()
		{
			Run( () =>
			{
				MemoPanelClass mp = Open( out MainWindow w, out string path, Encoding.UTF8.GetBytes( "あ\n" ) );
				AzukiControl pad = mp.MemoPad;
				// Sets the text, selects all of it and expands the phrase through the private
				// InsertPhrase, returning the result.
				Func<string, string, string> insert = ( phrase, selected ) =>
				{
					pad.Text = selected;
					pad.SetSelection( 0, selected.Length );
					Call( mp, "InsertPhrase", phrase );
					return pad.Text;
				};
				// {{spc:3}} gives 3 spaces, {{spcw}} one full-width space, {{tab:2}} 2 tabs and
				// {{eol:2}} 2 line ends; a count that isn't a number leaves the tag as written.
				Assert.Equal( "   |　|\t\t|\n\n", insert( "{{spc:3}}|{{spcw}}|{{tab:2}}|{{eol:2}}", "" ) );
				Assert.Equal( "{{spc:x}}", insert( "{{spc:x}}", "" ) );
				Assert.Equal( DateTime.Now.ToString( "yyyy" ), insert( "{{now:yyyy}}", "" ) );
				// 選択なしの {{select}} はそのまま，置換つきは正規表現で，書式が違えばエラー
				Assert.Equal( "[{{select}}]", insert( "[{{select}}]", "" ) );
				// After the colon comes regex/replacement applied to the selection: "banana" with
				// a/X gives "bXnXnX". "\/" is a literal slash, and text with no slash separator
				// expands to "<書式エラー>".
				Assert.Equal( "bXnXnX", insert( "{{select:a/X}}", "banana" ) );
				Assert.Equal( "a/b", insert( @"{{select:-/\/}}", "a-b" ) );
				Assert.Equal( "<書式エラー>", insert( "{{select:ab}}", "banana" ) );
				Clipboard.SetText( "C" );
				Assert.Equal( "<C>", insert( "<{{clip}}>", "" ) );
				// {{caret:文字}} はその文字を選んだ状態に
				Assert.Equal( "[sel]", insert( "[{{caret:sel}}]", "" ) );
				Selection( pad, 1, 4 );
				w.Close();
			} );
		}
	}
}
