/*
 * Drives the outline panel through one markdown memo. OpenMemo writes the text into a fresh root,
 * starts the main window and selects the file. Each test then pumps messages until the outline
 * list holds the expected number of headings. Key sends shortcut keys straight into the editor's
 * command-key handler by reflection, so heading jumps need no real keyboard. The first test checks
 * jumping from the list, moving between headings in step with the list, and rebuilding after
 * edits. The second changes the memo set's outline rule.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Sgry.Azuki.WinForms;
using Xunit;
using static SYRIREL.Tests.TestApp;

namespace SYRIREL.Tests
{
	// アウトライン
	public class OutlineTests
	{
		static void Key( AzukiControl pad, Keys keys )
		{
			Message m = new Message();
			// ProcessCmdKey is non-public, so it is looked up by reflection. If the lookup finds
			// nothing, GetMethod returns null and the Invoke call throws NullReferenceException.
			typeof( AzukiControl ).GetMethod( "ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic ).Invoke( pad, new object[] { m, keys } );
		}

		static MainWindow OpenMemo( string text, out OutlinePanelClass outline )
		{
			string root = NewRoot( NewSettings() );
			File.WriteAllText( Path.Combine( root, "n.md" ), text );
			MainWindow w = Start();
			outline = Get<OutlinePanelClass>( w, "OutlinePanel" );
			w.FileTree.SelectTree( Node( Path.Combine( root, "n.md" ) ) );
			return w;
		}

		[Fact]
		public void Outline_ListsHeadingsJumpsAndFollowsEdits()
		{
			Run( () =>
			{
				MainWindow w = OpenMemo( "# A\nx\n## B\ny\n# C\n", out OutlinePanelClass outline );
				// The text holds three heading lines (# A, ## B, # C). The x and y lines are body
				// text, so the list should reach three entries.
				Pump( () => outline.ListArea.Items.Count == 3 );
				AzukiControl pad = w.PanelMgr.MemoPanel.MemoPad;

				// 見出しの選択（Enter）でメモの見出しへ
				outline.ListArea.SelectedIndex = 2;
				Call( outline, "OnListKeyDown", outline.ListArea, new KeyEventArgs( Keys.Return ) );
				Assert.Equal( "# C", pad.GetSelectedText() );

				// Ctrl+Shift+Up/Down で見出しを移り，一覧も追う
				Key( pad, Keys.Control | Keys.Shift | Keys.Up );
				Assert.Equal( "## B", pad.GetSelectedText() );
				Assert.Equal( 1, outline.ListArea.SelectedIndex );
				Key( pad, Keys.Control | Keys.Shift | Keys.Down );
				Assert.Equal( "# C", pad.GetSelectedText() );

				// 編集後，一覧に戻ると新しい見出しが出る
				pad.Document.Replace( "# D\n", pad.TextLength, pad.TextLength );
				// Edits made in the editor reach the list only through this entry handler, so it
				// is called directly before waiting for the new count.
				Call( outline, "OnEnter", System.EventArgs.Empty );
				Pump( () => outline.ListArea.Items.Count == 4 );

				// 見出しが先頭の一つだけでも，Ctrl+Shift+Down はそこへ戻る
				pad.Document.Replace( "# A\nx\n", 0, pad.TextLength );
				Call( outline, "OnEnter", System.EventArgs.Empty );
				Pump( () => outline.ListArea.Items.Count == 1 );
				// The caret is put at the end, after the only heading, so Down has nothing further
				// to reach and must go back to # A.
				pad.SetSelection( pad.TextLength, pad.TextLength );
				Key( pad, Keys.Control | Keys.Shift | Keys.Down );
				Assert.Equal( "# A", pad.GetSelectedText() );
				w.Close();
			} );
		}

		[Fact]
		public void Outline_ReplaceAndExcludeRules()
		{
			Run( () =>
			{
				MainWindow w = OpenMemo( "# A\n```\n# code\n```\n# B\n", out OutlinePanelClass outline );
				Pump( () => outline.ListArea.Items.Count == 3 );

				// replace: は見出しの文字を置き換え，exclude: の範囲の見出しは除く
				Preference.memosets[1].outline = "^#+ .*\nreplace:^#+\\s*::・\nexclude:```.*?```";
				w.PanelMgr.MemoPanel.ChangeMemoSet();
				// Three lines match ^#+, but # code lies inside the fenced block matched by
				// exclude, so two remain. The replace rule turns each leading # run and its spaces
				// into ・.
				Pump( () => outline.ListArea.Items.Count == 2 );
				Assert.Equal( "・A", outline.ListArea.Items[0].ToString() );
				Assert.Equal( "・B", outline.ListArea.Items[1].ToString() );
				w.Close();
			} );
		}
	}
}
