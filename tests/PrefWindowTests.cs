/*
 * Tests the settings window as the main window opens it. A test changes controls, closes the
 * window with a named button, then checks Preference and the main window. WithPrefWindow hooks
 * Application.Idle before issuing the command, so the edit runs from the message loop once the
 * window is visible, even if DoCommand does not return until the window closes. OK (GO1) must
 * store the values and rebuild the main window's menus and file types. Cancel (GO2) must keep the
 * old values and undo a live skin preview.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static SYRIREL.Tests.TestApp;

namespace SYRIREL.Tests
{
	// 設定ウィンドウ
	public class PrefWindowTests
	{
		// MainWindow が開いた設定ウィンドウを操作して閉じる
		static void WithPrefWindow( MainWindow w, CommandType open, Action<PrefWindow> edit, string button )
		{
			EventHandler idle = null;
			idle = delegate
			{
				foreach ( Form f in Application.OpenForms )
				{
					if ( f is PrefWindow pw && pw.Visible )
					{
						// The handler is unhooked before acting so it cannot run again for the
						// same window while the click is processed.
						Application.Idle -= idle;
						edit( pw );
						Get<Button>( pw, button ).PerformClick();
						return;
					}
				}
			};
			Application.Idle += idle;
			Call( w, "DoCommand", open );
		}

		[Fact]
		public void Ok_WritesSettingsAndMainWindowRebuilds()
		{
			Run( () =>
			{
				string root = NewRoot( NewSettings() );
				File.WriteAllText( Path.Combine( root, "a.tif" ), "" );
				MainWindow w = Start();
				Assert.Equal( FileType.Other, Node( Path.Combine( root, "a.tif" ) ).type );

				// 拡張子とアプリケーションを変えて OK
				WithPrefWindow( w, CommandType.Option, pw =>
				{
					Get<TextBox>( pw, "txtViewerExts" ).Text += "|tif";
					Call( Get<object>( pw, "appEd" ), "Add" );
					Get<TextBox>( pw, "txtAppName" ).Text = "touch";
					Get<CheckBox>( pw, "chkAppUrl" ).Checked = true;

					// URL を開くブラウザ：アプリのページで加えたものも並ぶ
					ComboBox urlBrowser = Get<ComboBox>( pw, "cmbUrlBrowser" );
					Get<TabControl>( pw, "TC" ).SelectedTab = (TabPage)urlBrowser.Parent;
					urlBrowser.SelectedIndex = 2;
				}, "GO1" );
				Assert.Contains( "tif", Preference.viewer_exts );
				Assert.Equal( "touch", Preference.apps[0].name );
				Assert.Equal( 2, Preference.memosets_browser );
				// The app added in the window must appear at once in the main window's application
				// drop-down, without a restart.
				Assert.Contains( Get<ToolStripDropDownButton>( w, "AppButton" ).DropDownItems.Cast<ToolStripItem>(), i => i.Text == "touch" );

				// 更新すると画像として現れる
				Call( w, "DoCommand", CommandType.Refresh );
				// Refresh rebuilds the tree nodes, so the lookup can be null for a while. Pumping
				// until it returns waits out the rebuild before the new type is read.
				Pump( () => Node( Path.Combine( root, "a.tif" ) ) != null );
				Assert.Equal( FileType.Picture, Node( Path.Combine( root, "a.tif" ) ).type );
				w.Close();
			} );
		}

		[Fact]
		public void Cancel_KeepsSettingsAndTakesBackSkinPreview()
		{
			Run( () =>
			{
				NewSettings();
				MainWindow w = Start();
				ToolStrip bar = Get<ToolStrip>( w, "CmdBar" );
				Color before = bar.BackColor;

				WithPrefWindow( w, CommandType.Option, pw =>
				{
					Get<TextBox>( pw, "txtViewerExts" ).Text = "xyz";
					Get<Button>( pw, "btnSkinColor" ).Tag = Color.Red;
					Get<ComboBox>( pw, "cmbSkinType" ).SelectedIndex = 2;	// 色のプレビュー
					Assert.Equal( Color.Red, bar.BackColor );
				}, "GO2" );
				// After GO2, neither the text nor the skin type is kept. The bar's colour also
				// returns to the value read before the window opened, even though the preview had
				// already painted it red.
				Assert.NotEqual( "xyz", Preference.viewer_exts );
				Assert.Equal( 0, Preference.skin_type );
				Assert.Equal( before, bar.BackColor );
				w.Close();
			} );
		}
	}
}
