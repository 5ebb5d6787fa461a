/*
 * Exercises the image viewer and browser panels with files made during the test. Picture writes
 * solid blue bitmaps in a given format, Webp holds the bytes of a WebP file, and Html writes a
 * page whose title and body come from one string. Select waits until both the shown file and the
 * panel type match. Button finds a panel's toolbar item by its CommandType tag, and Idle pumps
 * messages for a fixed time. OnDialog polls for a matching form and answers it from a timer tick,
 * so modal windows opened by a command are handled. MozUrl builds a drag event carrying a link.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static SYRIREL.Tests.TestApp;

namespace SYRIREL.Tests
{
	// 画像ビューアとブラウザパネル
	public class ViewerBrowserTests
	{
		// 3x2 の赤い WebP（cwebp -lossless）
		static readonly byte[] Webp = {
			0x52, 0x49, 0x46, 0x46, 0x1C, 0x00, 0x00, 0x00, 0x57, 0x45, 0x42, 0x50, 0x56, 0x50, 0x38, 0x4C,
			0x0F, 0x00, 0x00, 0x00, 0x2F, 0x02, 0x40, 0x00, 0x00, 0x07, 0x10, 0xFD, 0x8F, 0xFE, 0x07, 0x22,
			0xA2, 0xFF, 0x01, 0x00 };

		static void Picture( string path, int w, int h, ImageFormat f )
		{
			using ( Bitmap b = new Bitmap( w, h ) )
			{
				// A solid fill gives every pixel the same known colour, so any sample point can be
				// compared between file and screen.
				using ( Graphics g = Graphics.FromImage( b ) ) g.Clear( Color.Blue );
				b.Save( path, f );
			}
		}

		// 画面に描かれた色
		static Color OnScreen( Control c, Point p )
		{
			// Refresh repaints at once, so the pixel copied from the screen reflects the current
			// image. The result needs the window visible and uncovered.
			c.Refresh();
			using ( Bitmap b = new Bitmap( 1, 1 ) )
			{
				using ( Graphics g = Graphics.FromImage( b ) ) g.CopyFromScreen( c.PointToScreen( p ), Point.Empty, new Size( 1, 1 ) );
				return b.GetPixel( 0, 0 );
			}
		}

		static void Html( string path, string title )
		{
			File.WriteAllText( path, "<html><head><title>" + title + "</title></head><body><p>" + title + " body</p></body></html>" );
		}

		static void Select( MainWindow w, string path, PanelType panel )
		{
			w.FileTree.SelectTree( Node( path ) );
			// Both the file and the panel type are checked, because the previous panel can still
			// be current while the new file is loading.
			Pump( () => w.PanelMgr.NowFile.FullPath == path && w.PanelMgr.NowPanel == panel );
		}

		static ToolStripItem Button( Control panel, CommandType type )
		{
			// First throws if the toolbar has no item tagged with that command.
			return Get<ToolStrip>( panel, "CmdBar" ).Items.Cast<ToolStripItem>().First( i => i.Tag is CommandType t && t == type );
		}

		// メッセージを処理しながら待つ（ビューアはスクロールを 50ms 後に戻す）
		static void Idle( int ms )
		{
			Stopwatch sw = Stopwatch.StartNew();
			while ( sw.ElapsedMilliseconds < ms ) { Application.DoEvents(); Thread.Sleep( 10 ); }
		}

		// 次に開くモーダルなウィンドウに答える
		static System.Windows.Forms.Timer OnDialog( Func<Form, bool> match, Action<Form> answer )
		{
			// A WinForms timer ticks through the UI thread's message loop, which keeps running
			// inside a modal window. The answer therefore arrives while the command that opened
			// the window is still blocked. The timer stops itself after answering, and callers
			// dispose it afterwards.
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 50 };
			t.Tick += delegate
			{
				Form f = Application.OpenForms.Cast<Form>().FirstOrDefault( match );
				// Visible is checked so a form that exists but is not yet shown is left alone
				// until a later tick.
				if ( f != null && f.Visible ) { t.Stop(); answer( f ); }
			};
			t.Start();
			return t;
		}

		static DragEventArgs MozUrl( string text )
		{
			DataObject d = new DataObject();
			// The text is encoded as UTF-16 and given as a stream. Callers pass the URL and the
			// title on separate lines.
			d.SetData( BrowserTool.x_moz_url, new MemoryStream( Encoding.Unicode.GetBytes( text ) ) );
			return new DragEventArgs( d, 0, 0, 0, DragDropEffects.Copy | DragDropEffects.Link, DragDropEffects.Copy );
		}

		[Fact]
		public void Viewer_ShowsEachFormat_Zooms_Copies_Reloads_AndKeepsPlacePerPicture()
		{
			Run( () =>
			{
				string root = NewRoot( NewSettings() );
				string big = Path.Combine( root, "big.png" );
				Picture( big, 1200, 900, ImageFormat.Png );
				Picture( Path.Combine( root, "b.jpg" ), 300, 200, ImageFormat.Jpeg );
				Picture( Path.Combine( root, "c.gif" ), 40, 30, ImageFormat.Gif );
				Picture( Path.Combine( root, "d.bmp" ), 50, 40, ImageFormat.Bmp );
				File.WriteAllBytes( Path.Combine( root, "e.webp" ), Webp );
				MainWindow w = Start();
				w.Size = new Size( 900, 650 );
				ToolStripStatusLabel info = Get<ToolStripStatusLabel>( w, "Info" );

				Image prev = null;
				foreach ( string name in new[] { "big.png", "b.jpg", "c.gif", "d.bmp", "e.webp" } )
				{
					Select( w, Path.Combine( root, name ), PanelType.Viewer );
					Image img = w.PanelMgr.ViewerPanel.PB.Canvas.Image;
					Assert.NotNull( img );
					if ( prev != null ) Assert.Throws<ArgumentException>( () => prev.Width );	// 前の絵は解放済み
					prev = img;
					// The status text must start with the picture's size. For example, the
					// 1200x900 picture gives 1200 X 900 px.
					Assert.StartsWith( img.Width + " X " + img.Height + " px", info.Text );
					Color shown = OnScreen( w.PanelMgr.ViewerPanel.PB.Canvas, new Point( 1, 1 ) ), pixel = ( (Bitmap)img ).GetPixel( 1, 1 );
					// The summed RGB difference between screen and picture at (1,1) must stay
					// under 24, allowing small changes in how the colour reaches the screen.
					Assert.True( Math.Abs( shown.R - pixel.R ) + Math.Abs( shown.G - pixel.G ) + Math.Abs( shown.B - pixel.B ) < 24, name + ": " + shown );
				}
				// The loop ends on e.webp, so the last canvas image is the WebP, with its 3x2
				// size.
				Assert.Equal( new Size( 3, 2 ), w.PanelMgr.ViewerPanel.PB.Canvas.Image.Size );

				Select( w, big, PanelType.Viewer );
				ViewerPanelClass v = w.PanelMgr.ViewerPanel;
				ToolStripComboBoxEx zoom = Get<ToolStripComboBoxEx>( v, "ZoomMenu" );
				// The combo box hosted in the toolstrip item must be as wide as the item itself.
				Assert.Equal( zoom.Width, zoom.ComboBox.Width );
				zoom.SelectedIndex = 2;     // 50%
				// Index 2 is 50%, so the 1200x900 picture is laid out at 600x450.
				Assert.Equal( new Size( 600, 450 ), v.PB.Canvas.Size );
				zoom.SelectedIndex = zoom.Items.Count - 1;     // ウィンドウに合わせる
				Assert.Equal( v.PB.ClientSize, v.PB.Canvas.Size );
				zoom.SelectedIndex = 4;
				Button( v, CommandType.ZoomIn ).PerformClick();
				// One ZoomIn from index 4 gives 1800x1350, which is 150% of 1200x900. Two ZoomOut
				// steps then land on 75%.
				Assert.Equal( new Size( 1800, 1350 ), v.PB.Canvas.Size );
				Button( v, CommandType.ZoomOut ).PerformClick();
				Button( v, CommandType.ZoomOut ).PerformClick();
				Assert.Equal( "75%", zoom.ComboBox.Text );

				Clipboard.Clear();
				Button( v, CommandType.Copy ).PerformClick();
				// The clipboard is cleared first, so ContainsImage can only be true if Copy placed
				// the picture there.
				Assert.True( Clipboard.ContainsImage() );

				// 絵ごとの位置と倍率：別の絵を見て戻っても元のまま
				Idle( 100 );
				v.PB.SetScroll( new Point( 120, 90 ) );
				Select( w, Path.Combine( root, "b.jpg" ), PanelType.Viewer );
				Assert.Equal( "100%", zoom.ComboBox.Text );
				Clipboard.GetImage();	// 写した絵は別の絵を見ても解放されていない（Mono はここで絵を直列化する）
				Select( w, big, PanelType.Viewer );
				// Coming back to big.png restores both its scroll offset (120, 90) and its 75%
				// scale, although b.jpg was shown at 100% in between.
				Pump( () => v.PB.Scroll_X.Value == 120 && v.PB.Scroll_Y.Value == 90 );
				Assert.Equal( "75%", zoom.ComboBox.Text );

				Picture( big, 200, 100, ImageFormat.Png );
				// The file is rewritten at 200x100, and Reload must read the new size from disk.
				Button( v, CommandType.Reload ).PerformClick();
				Assert.Equal( new Size( 200, 100 ), v.PB.Canvas.Image.Size );
				Idle( 100 );
				w.Close();
			} );
		}

		[Fact]
		public void Viewer_ZoomButtonsStopAtTheEnds_AndANewPictureTakesInheritedOrInitialScale()
		{
			Run( () =>
			{
				string root = NewRoot( NewSettings() );
				foreach ( string n in new[] { "a.png", "b.png", "c.png" } ) Picture( Path.Combine( root, n ), 40, 20, ImageFormat.Png );
				MainWindow w = Start();
				Select( w, Path.Combine( root, "a.png" ), PanelType.Viewer );
				ViewerPanelClass v = w.PanelMgr.ViewerPanel;
				ToolStripComboBoxEx zoom = Get<ToolStripComboBoxEx>( v, "ZoomMenu" );
				ToolStripItem zin = Button( v, CommandType.ZoomIn ), zout = Button( v, CommandType.ZoomOut );

				zoom.SelectedIndex = 0;                                     // 10%
				Assert.True( zin.Enabled );
				Assert.False( zout.Enabled );

				// The next-to-last index plus one ZoomIn reaches the last scale. That gives 160x80
				// for the 40x20 picture and disables ZoomIn.
				zoom.SelectedIndex = Preference.viewer_scales.Length - 2;   // 300%
				zin.PerformClick();                                         // 400% が最大
				Assert.Equal( new Size( 160, 80 ), v.PB.Canvas.Size );
				Assert.False( zin.Enabled );
				Assert.True( zout.Enabled );

				// An index equal to the scale count selects the fit-to-window item after the
				// scales, where both zoom buttons are disabled.
				zoom.SelectedIndex = Preference.viewer_scales.Length;       // ウィンドウに合わせる
				Assert.False( zin.Enabled );
				Assert.False( zout.Enabled );

				// 初めての絵：引き継ぎありなら前の絵の倍率，なしなら最初の倍率
				zoom.SelectedIndex = 1;
				Preference.viewer_inherit = true;
				Select( w, Path.Combine( root, "b.png" ), PanelType.Viewer );
				Assert.Equal( 1, zoom.SelectedIndex );
				// Index 1 gives 10x5 for the 40x20 picture, which is 25%, and the new picture
				// takes that scale.
				Assert.Equal( new Size( 10, 5 ), v.PB.Canvas.Size );
				Preference.viewer_inherit = false;
				Select( w, Path.Combine( root, "c.png" ), PanelType.Viewer );
				// With inheritance off, a picture not seen before starts at viewer_initial_scale,
				// whatever the previous picture used.
				Assert.Equal( Preference.viewer_initial_scale, zoom.SelectedIndex );
				Idle( 100 );
				w.Close();
			} );
		}

		[Fact]
		public void Viewer_PictureChangedOutside_IsReloadedOnlyWhenTheUserSaysYes()
		{
			Run( () =>
			{
				string root = NewRoot( NewSettings() );
				string p = Path.Combine( root, "p.png" );
				Picture( p, 40, 20, ImageFormat.Png );
				MainWindow w = Start();
				Select( w, p, PanelType.Viewer );
				PictureBox canvas = w.PanelMgr.ViewerPanel.PB.Canvas;
				int asked = 0;
				// Takes focus away from the canvas and gives it back, so the viewer checks the
				// file. The timer answers the message box with the given result and counts how
				// often it appeared. It is disposed even if no box came.
				Action<DialogResult> focusCanvas = answer =>
				{
					w.FileTree.Focus();
					Pump( () => !canvas.Focused );
					var t = OnDialog( f => f.GetType().Name == "MessageBoxForm", f => { asked++; f.DialogResult = answer; } );
					canvas.Focus();     // マウスが来た時のオートフォーカスと同じ
					Idle( 300 );
					t.Dispose();
				};

				Picture( p, 80, 60, ImageFormat.Png );
				// The write time is pushed ahead so the change is seen even if the rewrite fell
				// within the file system's time resolution.
				File.SetLastWriteTime( p, DateTime.Now.AddMinutes( 1 ) );
				focusCanvas( DialogResult.No );
				Assert.Equal( 1, asked );
				Assert.Equal( new Size( 40, 20 ), canvas.Image.Size );
				focusCanvas( DialogResult.Yes );     // いいえの後は同じ変更をもう尋ねない
				Assert.Equal( 1, asked );

				// A new write time counts as a new change, so the question comes again, and Yes
				// loads the 80x60 picture.
				File.SetLastWriteTime( p, DateTime.Now.AddMinutes( 2 ) );
				focusCanvas( DialogResult.Yes );
				Assert.Equal( 2, asked );
				Assert.Equal( new Size( 80, 60 ), canvas.Image.Size );
				Idle( 100 );
				w.Close();
			} );
		}

		[Fact]
		public void Browser_OpensPagesAndFavourites_Navigates_AddsAndDropsFavourites_ClearsData()
		{
			Run( () =>
			{
				// This file is written only for the final check. It is removed in finally, so a
				// failure there does not leave it behind for later tests.
				string run = Path.Combine( Path.GetTempPath(), "SYRIREL-test-other.run" );
				string root = NewRoot( NewSettings() );
				string page = Path.Combine( root, "page.html" ), page2 = Path.Combine( root, "page2.html" );
				Html( page, "First" );
				Html( page2, "Second" );
				File.WriteAllText( Path.Combine( root, "fav.url" ), "[InternetShortcut]\r\nURL=" + new Uri( page2 ).AbsoluteUri + "\r\n" );
				File.WriteAllText( Path.Combine( root, "memo.txt" ), "memo line" );
				MainWindow w = Start();
				ToolStripStatusLabel message = Get<ToolStripStatusLabel>( w, "Message" );

				// ブラウザパネルがまだない時の，設定ウィンドウからのクリア
				var t = OnDialog( f => f is PrefWindow, f => { Get<NoArgEventHandler>( f, "ClearAllBrowserDataAsync" )(); f.DialogResult = DialogResult.Cancel; } );
				Call( w, "DoCommand", CommandType.Option );
				t.Dispose();
				Assert.Equal( "ブラウザパネルをまだ起動していないのでクリアできません", message.Text );

				Select( w, page, PanelType.Browser );
				// Page loads are asynchronous, so each step waits for the window title, which
				// begins with the page title.
				Pump( () => w.Text.StartsWith( "First - " ) );
				BrowserPanelClass b = w.PanelMgr.BrowserPanel;
				ToolStripTextBox address = Get<ToolStripTextBox>( b, "AddressBox" );
				Assert.Equal( address.Width, address.TextBox.Width );
				address.Text = new Uri( page2 ).AbsoluteUri;
				// Enter in the address box is simulated by calling its key-press handler with a
				// carriage return.
				Call( b, "OnAddressBoxKeyPress", address, new KeyPressEventArgs( '\r' ) );
				Pump( () => w.Text.StartsWith( "Second - " ) );
				Button( b, CommandType.PrevPage ).PerformClick();
				Pump( () => w.Text.StartsWith( "First - " ) );
				Button( b, CommandType.NextPage ).PerformClick();
				Pump( () => w.Text.StartsWith( "Second - " ) );
				Button( b, CommandType.HomePage ).PerformClick();
				Pump( () => w.Text.StartsWith( "First - " ) );
				Html( page, "First again" );
				Button( b, CommandType.ReloadBrowser ).PerformClick();
				Pump( () => w.Text.StartsWith( "First again - " ) );
				b.Navigate( page2 );
				// Navigating to page2 and at once pressing ReloadBrowser stops the load. The
				// source stays on page, and the test waits for HomePage to be enabled again.
				Button( b, CommandType.ReloadBrowser ).PerformClick();     // 読み込み中は中止
				Pump( () => Button( b, CommandType.HomePage ).Enabled );
				Assert.Equal( new Uri( page ), b.Browser2.Source );

				// お気に入りに追加：ページのタイトルと URL の .url ファイル
				Button( b, CommandType.AddFavorite ).PerformClick();
				// The favourite file is named from the page title and written into root. Its URL
				// line must hold the page path.
				string fav = Path.Combine( root, "First again.url" );
				Assert.Contains( "URL=" + page, File.ReadAllLines( fav ) );
				Pump( () => w.PanelMgr.NowFile.FullPath == fav && w.Text.StartsWith( "First again - " ) );

				Select( w, Path.Combine( root, "fav.url" ), PanelType.Browser );
				Pump( () => w.Text.StartsWith( "Second - " ) );

				// ブラウザからのリンクをツリーとファイル一覧へ落とす
				Call( w.FileTree, "OnDragDrop", MozUrl( "https://example.com/a\nSite A" ) );
				// The drop must write Site A.url holding the dropped URL. The second drop ends
				// with a newline and must give the same result.
				Assert.Contains( "URL=https://example.com/a", File.ReadAllLines( Path.Combine( root, "Site A.url" ) ) );
				Select( w, root, PanelType.Filer );
				Call( w.PanelMgr.FilerPanel, "OnListAreaDragDrop", w.PanelMgr.FilerPanel.ListArea, MozUrl( "https://example.com/b\nSite B\n" ) );
				Assert.Contains( "URL=https://example.com/b", File.ReadAllLines( Path.Combine( root, "Site B.url" ) ) );

				// 表示モード：メモをブラウザで，そしてメモに戻す
				ToolStripMenuItem[] modes = Get<ToolStripMenuItem[]>( w, "PanelMenus" );
				Select( w, Path.Combine( root, "memo.txt" ), PanelType.MemoPad );
				// modes[3] shows the memo in the browser and modes[1] switches back. The memo text
				// must be unchanged after the round trip.
				Call( w, "OnSelectPanelType", modes[3], EventArgs.Empty );
				Pump( () => w.PanelMgr.NowPanel == PanelType.Browser && b.CurrentUrl == new Uri( Path.Combine( root, "memo.txt" ) ).AbsoluteUri );
				Call( w, "OnSelectPanelType", modes[1], EventArgs.Empty );
				Pump( () => w.PanelMgr.NowPanel == PanelType.MemoPad );
				Assert.Equal( "memo line", w.PanelMgr.MemoPanel.MemoPad.Text );

				// 設定ウィンドウからのクリア：他の SYRIREL が動いている間はしない
				File.WriteAllText( run, "1\n1" );     // pid 1 は常に動いている
				try
				{
					t = OnDialog( f => f is PrefWindow, f => { Get<NoArgEventHandler>( f, "ClearAllBrowserDataAsync" )(); f.DialogResult = DialogResult.Cancel; } );
					Call( w, "DoCommand", CommandType.Option );
					t.Dispose();
				}
				finally
				{
					File.Delete( run );
				}
				// With the run file present, the clear request must be refused with this message
				// instead of clearing.
				Assert.Equal( "他にTMNが起動中なので，今はクリアできません", message.Text );
				w.Close();
			} );
		}

		[Fact]
		public void Favourite_UrlIsReadFromTheInternetShortcutBlock_TitleIsMadeAFileName_DropNeedsUrlAndTitle()
		{
			Run( () =>
			{
				string root = NewRoot( NewSettings() );
				string a = Path.Combine( root, "a.url" ), b = Path.Combine( root, "b.WEBSITE" ), c = Path.Combine( root, "c.url" );
				string page = Path.Combine( root, "p.html" );
				// Only URL lines inside the InternetShortcut section count, leading blanks are
				// allowed, and the first such line wins. So the home URL is the first one in that
				// section.
				File.WriteAllText( a, "[Other]\r\nURL=http://wrong/\r\n[InternetShortcut]\r\n  URL=http://right/\r\nURL=http://later/\r\n" );
				File.WriteAllText( b, "[InternetShortcut]\nURL=" + new Uri( page ).AbsoluteUri + "\n" );
				File.WriteAllText( c, "URL=http://nosection/\n[DEFAULT]\nBASEURL=http://x/\n" );
				Html( page, "a/b:c*d?e<f>g|h \"q\"; 0123456789012345678901234567890123456789012345678901234567890" );
				MainWindow w = Start();

				Select( w, a, PanelType.Browser );
				BrowserPanelClass br = w.PanelMgr.BrowserPanel;
				Assert.Equal( "http://right/", br.HomeUrl );

				// c.url has a URL line only outside any InternetShortcut section, so loading
				// reports NoData.
				Assert.Equal( "NoData", Call( br, "LoadFavoriteFile", c ) );

				// 不正な URL はその旨のページになる
				ToolStripTextBox address = Get<ToolStripTextBox>( br, "AddressBox" );
				address.Text = "not a url";
				Call( br, "OnAddressBoxKeyPress", address, new KeyPressEventArgs( '\r' ) );
				// An address that is not a URL leaves the browser on a blank page, and the test
				// waits for loading to end.
				Pump( () => br.CurrentUrl == "about:blank" && Button( br, CommandType.HomePage ).Enabled );

				// .website も（表示モードでブラウザにすれば）.url と同じ；ファイル名に使えない文字は空白，55 文字まで
				Select( w, b, PanelType.None );
				Call( w, "OnSelectPanelType", Get<ToolStripMenuItem[]>( w, "PanelMenus" )[3], EventArgs.Empty );
				Pump( () => br.CurrentUrl == new Uri( page ).AbsoluteUri );
				Button( br, CommandType.AddFavorite ).PerformClick();
				// Each of / : * ? < > | " and ; becomes a blank. The name is then cut to 55
				// characters and trimmed before .url is added.
				string name = "a b c d e f g h  q   0123456789012345678901234567890123456";
				Assert.Equal( name.Substring( 0, 55 ).Trim() + ".url", Path.GetFileName( w.PanelMgr.NowFile.FullPath ) );

				// タイトルのないリンクは登録しない
				int count = Directory.GetFiles( root ).Length;
				// A link with no title line is refused with a status message, and the file count
				// in root must stay the same.
				Call( w.FileTree, "OnDragDrop", MozUrl( "https://example.com/only-url" ) );
				Assert.Equal( "URLとタイトルを取得できません", Get<ToolStripStatusLabel>( w, "Message" ).Text );
				Assert.Equal( count, Directory.GetFiles( root ).Length );
				w.Close();
			} );
		}
	}
}
