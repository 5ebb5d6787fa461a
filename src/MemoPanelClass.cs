/*
 * A user control that pairs a text editor (MemoPad) with a command toolbar and a context menu, and
 * loads, edits and writes back one file using its detected encoding and end-of-line code. Clicks
 * on toolbar and menu items are routed through OnCommandClick, which dispatches on the CommandType
 * or Phrase stored in each item's Tag. EnableControls reads the same tags to enable or disable
 * items from a small array of state flags. Search, replace and the outline list are driven by
 * regular expressions, and the outline is built on a worker task from a snapshot of the text.
 * Per-file state such as selection, scroll line, wrap mode, search regex and memo set name is kept
 * in the file's AuxFile, so LoadFile must run before any member that reads mAux.
 */
using System;
using System.IO;
using System.Web;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Sgry.Azuki;
using Sgry.Azuki.WinForms;

using Type  = System.Type;
using Uri   = System.Uri;

namespace SYRIREL
{
	public class MemoPanelClass : UserControl
	{
		/// <summary>
		/// Notifications to the host: status text, error text, the name of a missing file, a URL
		/// for the browser panel, and the name of the memo set that was applied. Events in this
		/// class are invoked without a null check, so the host must subscribe to each one.
		/// </summary>
		public event StringEventHandler   DispMessage, DispError, DispNotFound,
		                                  OpenURL, DispMemoSet;
		/// <summary>
		/// These report the encoding index from FileTool.Load and the index of the current EOL
		/// string in Constants.EolCode, after a load or a change.
		/// </summary>
		public event IntegerEventHandler  DispEncode, DispEolCode;
		/// <summary>
		/// Receives the caret's line and column, both one-based, from DoDispCaretInfo.
		/// </summary>
		public event Integer2EventHandler DispCaretInfo;
		public event StringEventHandler   FindSelectedText;
		public event NoArgEventHandler    ResetAutoFocus;
		public event BooleansEventHandler EnableSearchControls;
		public event IntegerEventHandler  OpenPrefWindow;
		/// <summary>
		/// The outline events let the host own the list UI. This class pushes entries to it and
		/// pulls the list's scroll position and selection back from it in SavePositions.
		/// </summary>
		public event DispOutlineListEventHandler  DispOutlineList;
		/// <summary>
		/// Raised on every content change, so the host can decide when to rebuild the outline.
		/// </summary>
		public event NoArgEventHandler            SetOutlineUpdateFlag;
		public event RetIntegerEventHandler       GetOutlineTopIndex;
		public event RetIntegerArrayEventHandler  GetOutlineSelectedIndex;
		/// <summary>
		/// Receives the index of the outline entry that Ctrl+Shift+Up or Ctrl+Shift+Down moved to.
		/// </summary>
		public event IntegerEventHandler          SelectOutlineList;

		/// <summary>
		/// Stays null until LoadFile succeeds for the first time. OnMemoGotFocus checks for null,
		/// while mAux, SaveFile and WriteFile dereference it directly.
		/// </summary>
		private FileNode  mFile = null;
		/// <summary>
		/// Filled by FileTool.Load's out parameter and passed back to FileTool.Save. ChangeEncode
		/// updates it and rewrites the file.
		/// </summary>
		private int       encode_index = 0;

		private EventHandler xEvent;  // イベントハンドラの 1つ目に追加される
		private ToolStripDropDownButton FormatButton, PhraseButton;
		private ToolStripMenuItem FormatMenuItem, PhraseMenuItem;
		/// <summary>
		/// The phrase item whose edit/remove sub-menu was opened, recorded through SendSourceItem.
		/// SubPhraseEdit and SubPhraseRemove act on its Phrase tag.
		/// </summary>
		private ToolStripItem     sourceItem;

		private ToolStripButton   WordWrapButton;
		private ToolStripMenuItem WordWrapMenuItem;
		/// <summary>
		/// The one character that DoDispCaretInfo counts as a line break. For "\r\n" it is '\r', so
		/// each CRLF is counted once; for "\n" it is '\n'.
		/// </summary>
		private char      cEol = '\n';
		private int       prevCaretIndex = 0;  // 最後に記憶したキャレット位置
		private int       prevLineIndex = 0;   // 最後に記憶したキャレット位置の行インデックス
		/// <summary>
		/// All four are built in the constructor and are used only by phrase expansion
		/// (ExpandEnvironment, InsertPhrase, ReplaceEnvironment).
		/// </summary>
		private Regex     rex_env, rex_env_caret, rex_env_split, rex_env_escape;
		/// <summary>
		/// Outline entries sorted by Begin. UpdateOutlineParameters replaces the whole list, and
		/// the Ctrl+Shift+Up/Down key bindings read it.
		/// </summary>
		private List<OutlineParameter>  outline_parameters;
		/// <summary>
		/// Rebuilt from the current memo set's outline text by SetupOutlineRegexes: heading
		/// patterns, rewrite rules applied to heading text, and patterns for regions where headings
		/// are ignored.
		/// </summary>
		private List<Regex>             outline_regexes;
		private List<ReplaceParameter>  outline_replaces;
		private List<ExcludeParameter>  outline_excludes;

		/// <summary>
		/// The file's last write time as recorded after a load or a write. OnMemoGotFocus compares
		/// it with the time on disk to detect edits made outside this panel.
		/// </summary>
		private DateTime  oldModified = new DateTime();
		/// <summary>
		/// Set while the external-change prompt is open, so that focus returning to the editor
		/// after the dialog closes does not ask again.
		/// </summary>
		private bool      block;


		public Boolean IsFocused { get { return MemoPad.Focused; } }
		/// <summary>
		/// Valid only after LoadFile has set mFile, because it casts mFile.aux directly.
		/// </summary>
		public AuxFile  mAux  { get { return (AuxFile)mFile.aux; } }


		/// <summary>
		/// コンストラクタ
		/// </summary>

		public MemoPanelClass(EventHandler inEvent)
		{
			// Must run first, because it creates CmdBar and MemoPad, which every later step uses.
			InitializeComponent();
			UpdateSkin();

			// One delegate is shared by nearly every item, so all clicks funnel into
			// OnCommandClick, which tells them apart by Tag.
			xEvent = new EventHandler(OnCommandClick);

			// ツールバーにツールボタンを追加する
			var cmdItems = CmdBar.Items;
			// The toolbar uses the shared icon list, and its image size is taken from that list so
			// icons are not rescaled.
			CmdBar.ImageScalingSize = ToolStripTool.IconList.ImageSize;
			CmdBar.ImageList = ToolStripTool.IconList;

			cmdItems.Add(ToolStripTool.NewToolStripButton(CommandType.Reload,
			                                              IconType24.Refresh,
			                                              xEvent));
			cmdItems.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			cmdItems.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			cmdItems.Add(ToolStripTool.NewToolStripButton(CommandType.Save,
			                                              IconType24.Save,
			                                              xEvent));
			cmdItems.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			cmdItems.Add(ToolStripTool.NewToolStripButton(CommandType.Undo,
			                                              IconType24.Undo,
			                                              xEvent));
			cmdItems.Add(ToolStripTool.NewToolStripButton(CommandType.Redo,
			                                              IconType24.Redo,
			                                              xEvent));
			cmdItems.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			cmdItems.Add(ToolStripTool.NewToolStripButton(CommandType.Copy,
			                                              IconType24.Copy,
			                                              xEvent));
			cmdItems.Add(ToolStripTool.NewToolStripButton(CommandType.Cut,
			                                              IconType24.Cut,
			                                              xEvent));
			cmdItems.Add(ToolStripTool.NewToolStripButton(CommandType.Paste,
			                                              IconType24.Paste,
			                                              xEvent));
			cmdItems.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			// The toolbar's format drop-down gets the format commands without shortcut keys. The
			// context-menu copy at FormatMenuItem gets them with shortcuts.
			cmdItems.Add(FormatButton = ToolStripTool.NewToolStripDropDownButton("選択テキストを整形",
			                                                                     IconType24.Format));
			SetupFormatMenu(FormatButton.DropDownItems, false, xEvent);
			// The phrase drop-downs are filled later by SetupPhraseMenu, after both the button and
			// the context item exist.
			cmdItems.Add(PhraseButton = ToolStripTool.NewToolStripDropDownButton("定型文を挿入",
			                                                                     IconType24.Phrase));
			cmdItems.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			cmdItems.Add(WordWrapButton = ToolStripTool.NewToolStripButton(CommandType.SetWordWrap,
			                                                               IconType24.WordWrap,
			                                                               xEvent));

			// メモ作成パネルにコンテキストメニューを追加する

			MemoPad.ContextMenuStrip = ToolStripTool.NewContextMenuStrip();
			var menuItems = MemoPad.ContextMenuStrip.Items;
			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.Reload, true,
			                                               xEvent));
			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.Save, true,
			                                               xEvent));
			menuItems.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.Undo, true,
			                                               xEvent));
			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.Redo, true,
			                                               xEvent));
			menuItems.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.Copy, true,
			                                               xEvent));
			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.Cut, true,
			                                               xEvent));
			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.Paste, true,
			                                               xEvent));
			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.SelectAll, true,
			                                               xEvent));
			menuItems.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			// The context-menu format entry reuses the toolbar button's tooltip as its caption, so
			// the two always show the same text.
			menuItems.Add(FormatMenuItem = ToolStripTool.NewContextMenuItem(FormatButton.ToolTipText,
			                                                                IconType24.Format));
			SetupFormatMenu(FormatMenuItem.DropDownItems, true, xEvent);
			menuItems.Add(PhraseMenuItem = ToolStripTool.NewContextMenuItem(PhraseButton.ToolTipText,
			                                                                IconType24.Phrase));
			menuItems.Add(ToolStripTool.NewToolStripSeparator());

			menuItems.Add(WordWrapMenuItem = ToolStripTool.NewContextMenuItem(CommandType.SetWordWrap, true,
			                                                                  xEvent));

			menuItems.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.Find, true,
			                                               xEvent));
			// FindNext, FindPrev and ReplaceFind are wired to the host's inEvent, not to
			// OnCommandClick. That is why OnCommandClick does nothing for them.
			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.FindNext, true,
			                                               inEvent));
			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.FindPrev, true,
			                                               inEvent));
			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.ResetFind, true,
			                                               xEvent));
			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.ReplaceFind, true,
			                                               inEvent));
			menuItems.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			menuItems.Add(ToolStripTool.NewContextMenuItem(CommandType.SearchWeb, true,
			                                               xEvent));

// 定型文メニューを構築する

			SetupPhraseMenu();

// メモ作成パネルのイベントハンドラを登録する

			MemoPad.Resize += new EventHandler(OnMemoResize);
			MemoPad.MouseUp += delegate { ResetAutoFocus(); };
			MemoPad.GotFocus += new EventHandler(OnMemoGotFocus);
			MemoPad.Click += new EventHandler(OnMemoClick);
			MemoPad.DoubleClick += new EventHandler(OnMemoDoubleClick);
			MemoPad.Document.ContentChanged += new ContentChangedEventHandler(OnMemoContentChanged);
			MemoPad.Document.SelectionChanged += new SelectionChangedEventHandler(OnMemoSelectionChanged);
			MemoPad.KeyDown += new KeyEventHandler(OnMemoKeyDown);
			MemoPad.DragEnter += new DragEventHandler(OnMemoDragEnter);
			MemoPad.DragDrop += new DragEventHandler(OnMemoDragDrop);

			// Ctrl+Shift+Down jumps to the first outline entry that starts after the caret, and
			// wraps to the first entry when none follows. Example: entries begin at 10, 50 and 90;
			// with the caret at 50 this picks 90, and with the caret at 95 it wraps to 10.
			MemoPad.SetKeyBind(Keys.Down | Keys.Shift | Keys.Control,
			                   delegate(IUserInterface ui)
			{
				if (outline_parameters.Count > 0)
				{
					int caret = ui.Document.CaretIndex;
					int idx = outline_parameters.FindIndex(delegate(OutlineParameter q) { return q.Begin > caret; });
					if (idx < 0)
						idx = outline_parameters.FindIndex(delegate(OutlineParameter q) { return q.Begin >= 0; });
					OutlineParameter p = outline_parameters[idx];
					// Passing End as the anchor and Begin as the caret selects the heading with
					// the caret at its start. GotoSelection then scrolls that line to the top.
					GotoSelection(p.End, p.Begin);
					SelectOutlineList(idx);
				}
			});
			// Ctrl+Shift+Up jumps to the last outline entry that starts before the caret. When
			// none does, the search is repeated from the document length, which wraps to the last
			// entry. Example: entries at 10, 50 and 90 with the caret at 10 select the entry at
			// 90.
			MemoPad.SetKeyBind(Keys.Up | Keys.Shift | Keys.Control,
			                   delegate(IUserInterface ui)
			{
				if (outline_parameters.Count > 0)
				{
					int caret = ui.Document.CaretIndex;
					int idx = outline_parameters.FindLastIndex(delegate(OutlineParameter q) { return q.Begin < caret; });
					if (idx < 0)
					{
						caret = ui.Document.Length;
						idx = outline_parameters.FindLastIndex(delegate(OutlineParameter q) { return q.Begin < caret; });
					}
					OutlineParameter p = outline_parameters[idx];
					GotoSelection(p.End, p.Begin);
					SelectOutlineList(idx);
				}
			});
// 環境パターン
			rex_env = new Regex(@"\{\{((?<key>now|select|clip)(:(?<val>.+?[^\\\\]))?|(?<key>spc|spcw|tab|eol)(:(?<val>\d+))?)\}\}", RegexOptions.IgnoreCase);
			// Matches {{caret}} or {{caret:text}}. Group 2 holds the text that InsertPhrase leaves
			// selected.
			rex_env_caret = new Regex(@"\{\{caret(:(.+?[^\\\\]))?\}\}", RegexOptions.IgnoreCase);
			// Splits a "pattern/replacement" argument only at slashes not preceded by a backslash.
			rex_env_split = new Regex(@"(?<!\\)/");
			// Turns "\/" into "/" and "\}" into "}" once the argument has been split.
			rex_env_escape = new Regex(@"\\(/|\})");

			MemoPad.ImeMode = Preference.memo_imemode;
			block = false;
		}

//
// 公開用メソッド
//

		public void DisposeMemoPad()
		{
			// After this, MemoPad is null, so no member that touches the editor may be called.
			MemoPad.Dispose();
			MemoPad = null;
		}


		public void UpdateSkin()
		{
			Preference.UpdateSkin(CmdBar);
		}


		private void OnCommandClick(Object sender, EventArgs e)
		{
			// The sender is always a ToolStripItem. Its Tag is either a CommandType or a Phrase;
			// any other tag, or no tag, is ignored.
			ToolStripItem mi = (ToolStripItem)sender;

			if (mi.Tag != null)
			{
				Type type = mi.Tag.GetType();
				if (type == typeof(CommandType))
				{
					CommandType cmd = (CommandType)mi.Tag;
					// The command's title is shown in the status area before the command runs.
					DispMessage(Constants.GetTitle(cmd));

					switch (cmd)
					{
						// None of these commands is attached to an item in this panel.
						case CommandType.Zoom:
						case CommandType.ZoomIn:
						case CommandType.ZoomOut:
						case CommandType.History:
						case CommandType.ScanFile:
							// 発生しない
							break;

						// These items call the host's handler, so nothing is done here.
						case CommandType.FindNext:
						case CommandType.FindPrev:
						case CommandType.ReplaceAll:
						case CommandType.ReplaceFind:
							break;

						case CommandType.Reload:
							// After confirmation, LoadFile replaces the text and clears undo
							// history, which is why the prompt warns that the reload cannot be
							// undone.
							if (Preference.SayYesOrNo(ParentForm,
							                          "編集中の文書を破棄して，ファイルを再読み込みします\r\n" +
							                          "本当に実行しますか？　(やり直しはできません)"))
								LoadFile(mFile);
							break;

						case CommandType.Save:
							SaveFile();
							break;

						case CommandType.Undo:
							MemoPad.Undo();
							break;
						case CommandType.Redo:
							MemoPad.Redo();
							break;

						case CommandType.Copy:
							MemoPad.Copy();
							break;
						case CommandType.Cut:
							MemoPad.Cut();
							break;
						case CommandType.Paste:
							MemoPad.Paste();
							break;

						case CommandType.TrimLeadingSpace:
							Actions.TrimLeadingSpace(MemoPad);
							break;
						case CommandType.TrimTrailingSpace:
							Actions.TrimTrailingSpace(MemoPad);
							break;
						case CommandType.ConvertTabsToSpaces:
							Actions.ConvertTabsToSpaces(MemoPad);
							break;
						case CommandType.ConvertSpacesToTabs:
							Actions.ConvertSpacesToTabs(MemoPad);
							break;
						case CommandType.SortTextAsc:
						case CommandType.SortTextDesc:
						case CommandType.SortTextRev:
							SortText(cmd);
							break;
						case CommandType.RemoveEolCode:
						case CommandType.RemoveEmptyLines:
							RemoveEolCode(cmd);
							break;
						case CommandType.UrlEncode:
						case CommandType.UrlDecode:
						case CommandType.HtmlEncode:
						case CommandType.HtmlDecode:
							CodecText(cmd);
							break;
						
						case CommandType.CreatePhrase:
							OpenPrefWindow(-1);
							break;
						case CommandType.SubPhraseEdit:
							// Edits the phrase whose sub-menu was opened, passing its index in
							// Preference.phrases. CreatePhrase passes -1 instead.
							int  idx = Preference.phrases.IndexOf((Phrase)sourceItem.Tag);
							OpenPrefWindow(idx);
							break;
						case CommandType.SubPhraseRemove:
							// Removes the phrase from the preferences and its item from the
							// collection that owns it. The owner is either a context-menu item or
							// the toolbar drop-down button, and the cast matches each case.
							Preference.phrases.Remove((Phrase)sourceItem.Tag);
							ToolStripItem  owner = sourceItem.OwnerItem;
							var list = owner.GetType() == typeof(ToolStripMenuItem) ?
							               ((ToolStripMenuItem)owner).DropDownItems : ((ToolStripDropDownButton)owner).DropDownItems;
							list.Remove(sourceItem);
							break;
						case CommandType.SetWordWrap:
							// The WordWrapMode setter also writes the new mode into mAux. Turning
							// wrap off resets the incremental line counter, because
							// DoDispCaretInfo stops updating it while wrap is off and the cached
							// values would be stale when wrap comes back on.
							WordWrapMode = !WordWrapMode;
							MemoSetTool.SetWordWrap(MemoPad, WordWrapMode);
							ScrollToCaret();
							if (!WordWrapMode)
								ResetPrevCaretIndex();
							DoDispCaretInfo();
							break;
						
						case CommandType.SelectAll:
							MemoPad.SelectAll();
							break;

						case CommandType.Find:
							FindSelectedText(MemoPad.GetSelectedText());
							break;
						case CommandType.ResetFind:
							// Replaces the highlight pattern so that earlier hits are no longer
							// marked, then forgets SearchRegex, which disables ResetFind through
							// flag 6.
							MemoPad.Document.WatchPatterns.Get(MemoSetTool.search_result_marking).Pattern = new Regex(String.Empty);
							MemoPad.Refresh();
							SearchRegex = null;
							EnableControls(false);
							break;
						case CommandType.SearchWeb:
							// The "%s" placeholder in the configured search URL is replaced with
							// the URL-escaped selected text.
							OpenURL(Preference.browser_websearch
							                  .Replace("%s", Uri.EscapeDataString(MemoPad.GetSelectedText())));
							break;
					}
				}

				else if (type == typeof(Phrase))
				{
					// A Phrase tag inserts the phrase content after its {{...}} tokens have been
					// expanded.
					DispMessage(PhraseButton.ToolTipText);
					InsertPhrase(((Phrase)mi.Tag).content);
				}
			}
		}


		private void OnMemoGotFocus(Object sender, EventArgs e)
		{
			// A write time newer than the recorded one means another program changed the file. Yes
			// saves the selection and scroll position first so that the reload restores them. No
			// adopts the new time, so the prompt does not return until the file changes again.
			if (!block && mFile != null)
			{
				DateTime currentModified = File.GetLastWriteTime(mFile.FullPath);
				if (currentModified > oldModified)
				{
					block = true;
					if (Preference.SayYesOrNo(ParentForm,
					                          "どうやら，外部アプリケーションで編集されています\r\n" +
					                          "それを読み込みますか？　(やり直しはできません)"))
					{
						SavePositions();
						LoadFile(mFile);
					}
					else
					{
						oldModified = currentModified;
					}
					block = false;
				}
			}
		}


		private void OnMemoClick(Object sender, EventArgs e)
		{
		}


		private void OnMemoDoubleClick(Object sender, EventArgs e)
		{
			// The editor raises double clicks with its own mouse argument type, which carries the
			// character index and the modifier state.
			IMouseEventArgs  args = (IMouseEventArgs)e;

			// Acts only when the clicked character is marked as a URI. An index equal to the
			// length lies past the last character and is skipped.
			if (args.Index < MemoPad.Document.Length && MemoPad.Document.IsMarked(args.Index, Marking.Uri))
			{
				String  url = MemoPad.Document.GetMarkedText(args.Index, Marking.Uri);
				// Marking the event as handled keeps the editor from applying its own double-click
				// behaviour on the URL.
				args.Handled = true;

				if (args.Control)  // コントロールキーを押している場合はメニュー表示
				{
					// Each menu item's Tag is its index: 0 is the browser panel, 1 is the default
					// browser, and 2 onward are the configured browsers. DispBrowser decodes the
					// index the same way.
					EventHandler  handler = delegate(Object ss, EventArgs ee)
					{
						var item2 = ss as ToolStripMenuItem;
						DispBrowser((int)item2.Tag, url);
					};
					var  menuStrip = new ContextMenuStrip();
					var  items = menuStrip.Items;
					int  cnt = 0;

					items.Add(ToolStripTool.NewContextMenuItem("ブラウザパネル",         cnt++, handler));
					items.Add(ToolStripTool.NewContextMenuItem("デフォルトブラウザ", cnt++, handler));
					foreach (var app in Preference.memosets_browsers)
					{
						ToolStripMenuItem item;
						items.Add(item = ToolStripTool.NewContextMenuItem(app.name, FileNodeTool.AppIconList.Images[app.iconIndex],
						                                                  Keys.None, cnt++, handler));
						item.ImageScaling = ToolStripItemImageScaling.None;
					}
					// The saved choice is checked before the separator is inserted at 1, so at
					// this point item positions still equal their tag indices.
					if (Preference.memosets_browser >= 0 && Preference.memosets_browser < items.Count)
						((ToolStripMenuItem)items[Preference.memosets_browser]).Checked = true;

					items.Insert(1, ToolStripTool.NewToolStripSeparator());  // 区切りチッチ
					// Collapses the selection to the clicked point before the menu is shown.
					MemoPad.SetSelection(args.Index, args.Index);
					menuStrip.Show(MemoPad, args.Location);
				}
				else
				{
					DispBrowser(Preference.memosets_browser, url);
				}
			}
		}


		/// <summary>
		/// The index follows the menu's tag order. Example: 3 means
		/// Preference.memosets_browsers[1]. Execute returning 0 means the URL could not be opened,
		/// and a negative value means an error. The browser panel case leaves result at 1, so no
		/// message is shown for it.
		/// </summary>
		private void DispBrowser(int index, String url)
		{
			AppFile   app = null;
			int       result = 1;

			switch (index)
			{
				case 0:  // ブラウザパネル
					OpenURL(url);
					break;
				case 1:
					app = new AppFile();
					app.name = "デフォルトブラウザ";
					result = app.Execute(url);
					break;
				default:
					// Removes the two fixed entries so the index addresses the configured browser
					// list.
					index -= 2;
					if (index >= 0 && index < Preference.memosets_browsers.Count)
					{
						app = Preference.memosets_browsers[index];
						result = app.Execute(url);
					}
					else
					{
						DispError("該当するブラウザが見つかりません");
						return;
					}
					break;
			}
			if (result == 0)
				DispError(String.Concat(app.name, "で開くことはできません"));
			else if (result < 0)
				DispError(String.Concat(app.name, "を実行中にエラーが発生しました"));
		}


		private void OnMemoResize(Object sender, EventArgs e)
		{
			// Keeps the editor's view width equal to its visible client width on every resize.
			MemoPad.ViewWidth = MemoPad.ClientSize.Width;
		}


		private void OnMemoContentChanged(Object sender, ContentChangedEventArgs e)
		{
			// A content change can alter undo, redo, save and search availability, so the host's
			// search controls are refreshed too, and the outline is flagged as out of date.
			EnableControls(true);
			SetOutlineUpdateFlag();
		}


		private void OnMemoSelectionChanged(Object sender, SelectionChangedEventArgs e)
		{
			// A selection change only affects items that need a selection, so the host's search
			// controls are not refreshed.
			EnableControls(false);
			DoDispCaretInfo();
		}


		/// <summary>
		/// In logical-line mode with wrap on, the line number is tracked incrementally by counting
		/// cEol between the previous and the current caret. Example: previous caret 10 on line
		/// index 2 and new caret 25, with one break in [10,25), gives line index 3, shown as 4.
		/// Otherwise the editor computes the line. The column is the caret's virtual X divided by
		/// the ruler unit width. Both values are shown one-based.
		/// </summary>
		private void DoDispCaretInfo()
		{
			int  line, col;

			if (Preference.memosets_logical_line && WordWrapMode)
			{
				if (MemoPad.CaretIndex > MemoPad.Document.Length)
				{
					line = -2;  // とりあえずテキスト末尾であることを知らせる。-1だと状態バーの「計算中」表示になるので。
				}
				else
				{
					// An unchanged caret returns early, so no event is raised.
					if (MemoPad.CaretIndex == prevCaretIndex)
						return;
					if (prevCaretIndex > MemoPad.Document.Length)  // 文字数が減ってしまった場合を対策
						prevCaretIndex = prevLineIndex = 0;
					
					int  i = 0;
					// Moving forward counts breaks in [prev, caret) and adds them. Moving back
					// counts breaks in [caret, prev) and subtracts them.
					if (MemoPad.CaretIndex > prevCaretIndex)
					{
						for (int c = prevCaretIndex; c < MemoPad.CaretIndex; c++)
						{
							if (MemoPad.Document[c] == cEol)
								i++;
						}
						line = prevLineIndex + i;
					}
					else  // MemoPad.CaretIndex < prevCaretIndex
					{
						for (int c = MemoPad.CaretIndex; c < prevCaretIndex; c++)
						{
							if (MemoPad.Document[c] == cEol)
								i++;
						}
						line = prevLineIndex - i;
					}
					prevCaretIndex = MemoPad.CaretIndex;
					prevLineIndex = line;
				}
			}
			else
				line = MemoPad.GetLineIndexFromCharIndex(MemoPad.CaretIndex);

			col = MemoPad.View.GetVirPosFromIndex(MemoPad.CaretIndex).X / MemoPad.View.HRulerUnitWidth;
			DispCaretInfo(line + 1, col + 1);
		}


		private void ResetPrevCaretIndex()
		{
			prevCaretIndex = prevLineIndex = 0;
		}


		private void OnMemoKeyDown(Object sender, KeyEventArgs e)
		{
			// Ctrl plus a number-pad digit is re-sent as Ctrl plus the same main-row digit.
			// Example: Ctrl+NumPad3 sends "^3".
			if (e.Modifiers == Keys.Control && e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9)
			{
				int num = e.KeyCode - Keys.NumPad0;
				SendKeys.Send(String.Format("^{0}", num));
			}
			// Any key press asks the host to reset its automatic focus handling, the same as a
			// mouse-up in the editor.
			ResetAutoFocus();
		}


		private void OnMemoDragEnter(Object sender, DragEventArgs e)
		{
			// A drag is accepted only when it carries files, a Mozilla URL or Unicode text.
			e.Effect = (e.Data.GetDataPresent(DataFormats.FileDrop) ||
			            e.Data.GetDataPresent(BrowserTool.x_moz_url) ||
			            e.Data.GetDataPresent(DataFormats.UnicodeText)) ? e.AllowedEffect : DragDropEffects.None;
		}


		private void OnMemoDragDrop(Object sender, DragEventArgs e)
		{
			Boolean  accept = false;

			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				var  filenames = (String[])e.Data.GetData(DataFormats.FileDrop, false);
				// Folders sort before files. Within each group, file names are compared with
				// WinAPI.CompareString.
				Array.Sort(filenames, delegate(String p1, String p2)
				{
					Boolean isDir1 = FileTool.IsFolder(p1);
					Boolean isDir2 = FileTool.IsFolder(p2);
					if (isDir1 == isDir2)
						return WinAPI.CompareString(Path.GetFileName(p1), Path.GetFileName(p2));
					else
						return isDir1 ? -1 : 1;
				});
				foreach (var filename in filenames)
				{
					// Only names that MemoSetTool.IsMemo accepts are loaded. Each file's text is
					// inserted in the sorted order.
					if (MemoSetTool.IsMemo(filename))
					{
						InsertText(FileTool.Load(filename));
						accept = true;
					}
				}
			}
			else if (e.Data.GetDataPresent(BrowserTool.x_moz_url))
			{
				var  inTexts = BrowserTool.GetDragDropData(e);
				if (inTexts.Length > 0)
				{
					InsertText(inTexts[0]);
					// The first string is always inserted. With Ctrl held and a second string
					// present, an EOL and that second string are appended.
					if ((ModifierKeys == Keys.Control) && (inTexts.Length > 1))
					{
						InsertText(MemoPad.Document.EolCode);
						InsertText(inTexts[1]);
					}
					accept = true;
				}
			}
			else if (e.Data.GetDataPresent(DataFormats.UnicodeText))
			{
				InsertText((String)e.Data.GetData(DataFormats.UnicodeText));
				accept = true;
			}

			if (accept)
			{
				// After a successful drop, the parent window is brought forward and the caret is
				// scrolled into view.
				WinAPI.WakeupWindow(ParentForm.Handle);
				ScrollToCaret();
			}
		}


		public void EnableControls(Boolean with)
		{
			int  begin, end;
			// Only the first eight flags are set; the rest stay false. A read-only document makes
			// flag 1 false, which in turn disables undo, redo, paste, save, the format commands
			// and phrases.
			Boolean[] bs = new Boolean[15];
//  要素の意味   0: テキストあり / 1: 編集可能 /  2: 選択テキスト有 /
//             3: アンドゥバッファ有 / 4: リドゥバッファ有 / 5: 書込可＆選択テキスト有 /
//             6: 検索可能 / 7: Dirty

			bs[0] = MemoPad.TextLength > 0;
			bs[1] = !MemoPad.IsReadOnly;
			MemoPad.Document.GetSelection(out begin, out end);
			bs[2] = begin != end;
			bs[3] = bs[1] && MemoPad.CanUndo;
			bs[4] = bs[1] && MemoPad.CanRedo;
			bs[5] = bs[1] && bs[2];
			// ResetFind is enabled only when there is text and a search regex is remembered.
			bs[6] = bs[0] && SearchRegex != null;
			bs[7] = bs[1] && MemoPad.Document.IsDirty;

			        // Nested drop-downs are passed one by one, because the helper below does not
			        // recurse into sub-items.
			        EnableControls(CmdBar.Items, bs);
			        EnableControls(MemoPad.ContextMenuStrip.Items, bs);
			        EnableControls(FormatButton.DropDownItems, bs);
			        EnableControls(FormatMenuItem.DropDownItems, bs);
			        EnableControls(PhraseButton.DropDownItems, bs);
			        EnableControls(PhraseMenuItem.DropDownItems, bs);
			// Only callers that pass true also forward the flags to the host's search controls.
			if (with)  EnableSearchControls(bs);
		}


		/// <summary>
		/// Items without a Tag, such as separators and drop-down parents, keep their state. bb
		/// starts as true, so any command not listed stays enabled. Phrase items need an editable
		/// document.
		/// </summary>
		private void EnableControls(ToolStripItemCollection inItems, Boolean[] b)
		{
			Boolean bb;

			foreach (ToolStripItem item in inItems)
			{
				if (item.Tag != null)
				{
					bb = true;
					Type type = item.Tag.GetType();

					if (type == typeof(CommandType))
					{
						CommandType cmd = (CommandType)item.Tag;
						switch (cmd)
						{
							case CommandType.Zoom:          case CommandType.ZoomIn:
							case CommandType.ZoomOut:       case CommandType.History:
							case CommandType.ScanFile:      case CommandType.CreatePhrase:
							case CommandType.SubPhraseEdit: case CommandType.SubPhraseRemove:
							case CommandType.SetWordWrap:
								break;
							case CommandType.FindNext: case CommandType.FindPrev:
								bb = b[0]; break;
							case CommandType.Paste: case CommandType.ReplaceAll: case CommandType.ReplaceFind:
								bb = b[1]; break;
							case CommandType.Copy: case CommandType.Find: case CommandType.SearchWeb:
								bb = b[2]; break;
							case CommandType.ResetFind:
								bb = b[6]; break;
							case CommandType.Save:
								bb = b[7]; break;
							case CommandType.Undo:
								bb = b[3]; break;
							case CommandType.Redo:
								bb = b[4]; break;
							case CommandType.Cut:
							case CommandType.TrimLeadingSpace: case CommandType.TrimTrailingSpace:
							case CommandType.ConvertTabsToSpaces: case CommandType.ConvertSpacesToTabs:
							case CommandType.SortTextAsc: case CommandType.SortTextDesc: case CommandType.SortTextRev:
							case CommandType.RemoveEolCode: case CommandType.RemoveEmptyLines:
							case CommandType.UrlEncode: case CommandType.UrlDecode:
							case CommandType.HtmlEncode: case CommandType.HtmlDecode:
								bb = b[5]; break;
							case CommandType.SelectAll:
								bb = b[0]; break;
							default:
								break;
						}
					}
					else if (type == typeof(Phrase))
						bb = b[1];
					item.Enabled = bb;
				}
			}
		}


		/// <summary>
		/// Searches from the start of the document.
		/// </summary>
		public FindResult Find(Regex inRex)
		{
			return FindNext(inRex, 0);
		}


		public FindResult FindNext(Regex inRex)
		{
			int  selBegin, selEnd;

			MemoPad.Document.GetSelection(out selBegin, out selEnd);
			// Starting at the end of the selection keeps the current match from being found again.
			return FindNext(inRex, Math.Max(selBegin, selEnd));
		}


		/// <summary>
		/// A null regex returns RegexError. A start outside [0, Length) returns NoMatch, so a
		/// search that starts at the very end finds nothing. The pattern is rebuilt without
		/// RightToLeft and with the preference's timeout in seconds. The highlight pattern is
		/// registered again only when the pattern text or its options differ from SearchRegex. The
		/// caret is left at the end of the match.
		/// </summary>
		private FindResult FindNext(Regex inRex, int index)
		{
			if (inRex == null)
				return FindResult.RegexError;

			if (index >= 0 && index < MemoPad.Document.Length)
			{
				var rex = new Regex(inRex.ToString(),
				                    inRex.Options & ~RegexOptions.RightToLeft,
				                    TimeSpan.FromSeconds(Preference.regex_timeout));
				try
				{
					SearchResult result = MemoPad.Document.FindNext(rex, index, MemoPad.Document.Length);

					if (result != null)
					{
						if ((SearchRegex == null) ||
						    (SearchRegex.ToString() != inRex.ToString()) ||
						    (SearchRegex.Options    != inRex.Options))
						{
							SearchRegex = inRex;
							MemoPad.Document.WatchPatterns.Register(new WatchPattern(MemoSetTool.search_result_marking, inRex));
						}
						GotoSelectionAndFocus(result.Begin, result.End);
						return FindResult.Success;
					}
				}
				catch (RegexMatchTimeoutException)
				{
					return FindResult.Timeout;
				}
			}
			return FindResult.NoMatch;
		}


		public FindResult FindPrev(Regex inRex)
		{
			if (inRex == null)
				return FindResult.RegexError;

			int  selBegin, selEnd;
			MemoPad.Document.GetSelection(out selBegin, out selEnd);
			int  index = Math.Min(selBegin, selEnd);

			// Unlike FindNext, this accepts index == Length, so a backward search can start at the
			// end of the text. The regex gets RightToLeft and is run over [0, index). The
			// selection is anchored at End with the caret at Begin, ready for the next backward
			// step.
			if (index >= 0 && index <= MemoPad.Document.Length)
			{
				var rex = new Regex(inRex.ToString(),
				                    inRex.Options | RegexOptions.RightToLeft,
				                    TimeSpan.FromSeconds(Preference.regex_timeout));
				try
				{
					SearchResult result = MemoPad.Document.FindPrev(rex, 0, index);

					if (result != null)
					{
						if ((SearchRegex == null) ||
						    (SearchRegex.ToString() != inRex.ToString()) ||
						    (SearchRegex.Options    != inRex.Options))
						{
							SearchRegex = inRex;
							MemoPad.Document.WatchPatterns.Register(new WatchPattern(MemoSetTool.search_result_marking, inRex));
						}
						GotoSelectionAndFocus(result.End, result.Begin);
						return FindResult.Success;
					}
				}
				catch (RegexMatchTimeoutException)
				{
					return FindResult.Timeout;
				}
			}
			return FindResult.NoMatch;
		}


		/// <summary>
		/// ReplaceAll starts at 0 and wraps every replacement in a single undo group. ReplaceFind
		/// starts at the selection start, replaces one match and then searches for the next one. A
		/// regex timeout returns Timeout; otherwise the result is Success when at least one
		/// replacement was made.
		/// </summary>
		public FindResult Replace(Regex inRex, String inReplace, CommandType inType)
		{
			if (inRex == null)
				return FindResult.RegexError;

			int    index, cnt = 0, selStart, selEnd;
			Regex  rex;
			String rep;

			index = 0;
			if (inType == CommandType.ReplaceFind)  // 置換後検索なら開始位置は選択範囲の先頭
			{
				MemoPad.Document.GetSelection(out selStart, out selEnd);
				index = Math.Min(selStart, selEnd);
			}
			rex = new Regex(inRex.ToString(), inRex.Options & ~RegexOptions.RightToLeft,
			                TimeSpan.FromSeconds(Preference.regex_timeout));
			if (inType == CommandType.ReplaceAll)  // 全置換
				MemoPad.Document.BeginUndo();
			while (index >= 0 && index < MemoPad.Document.Length)
			{
				try
				{
					SearchResult result = MemoPad.Document.FindNext(rex, index, MemoPad.Document.Length);
					if (result != null)
					{
						// The regex is applied to the matched text alone so that group references
						// expand. Example: pattern (\d+) with replacement "<$1>" turns the match
						// "42" into "<42>".
						rep = rex.Replace(MemoPad.Document.GetTextInRange(result.Begin, result.End), inReplace);
						MemoPad.Document.Replace(rep, result.Begin, result.End);
						// Searching continues after the inserted text, so a replacement that
						// itself matches is not replaced again. Example: a match at 5–8 replaced
						// with "abcd" continues at 9.
						index = result.Begin + rep.Length;
						MemoPad.Document.SetSelection(result.Begin, index);
						if (result.Begin == result.End)  // 空の一致は次の文字から探す
							index++;
						cnt++;
						if (inType == CommandType.ReplaceFind)  // 置換後検索
						{
							// The follow-up search starts at the end of the replacement. Finding a
							// match returns Success with it selected. Otherwise the loop ends, and
							// the replacement already made still yields Success.
							if (FindNext(inRex) == FindResult.Success)
								return FindResult.Success;
							else
								break;
						}
					}
					else  // ヒットするものがなくなれば終わり
					{
						break;
					}
				}
				catch (RegexMatchTimeoutException)
				{
					// The undo group is closed before returning, so a timeout does not leave it
					// open.
					if (inType == CommandType.ReplaceAll)  // 全置換
						MemoPad.Document.EndUndo();
					return FindResult.Timeout;
				}
			}

			if (inType == CommandType.ReplaceAll)  // 全置換
				MemoPad.Document.EndUndo();
			if (cnt > 0)
			{
				ScrollToCaret();
				if (inType == CommandType.ReplaceAll)  // 全置換
					DispMessage(String.Format("テキスト置換を{0}回実行しました", cnt));
				return FindResult.Success;
			}
			return FindResult.NoMatch;
		}


		/// <summary>
		/// Both format menus are built from this one list, and shortcut decides whether items show
		/// key bindings.
		/// </summary>
		private void SetupFormatMenu(ToolStripItemCollection inMenu, Boolean shortcut, EventHandler inEvent)
		{
			inMenu.Add(ToolStripTool.NewContextMenuItem(CommandType.TrimLeadingSpace,     shortcut, inEvent));
			inMenu.Add(ToolStripTool.NewContextMenuItem(CommandType.TrimTrailingSpace,    shortcut, inEvent));
			inMenu.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			inMenu.Add(ToolStripTool.NewContextMenuItem(CommandType.ConvertTabsToSpaces,  shortcut, inEvent));
			inMenu.Add(ToolStripTool.NewContextMenuItem(CommandType.ConvertSpacesToTabs,  shortcut, inEvent));
			inMenu.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			inMenu.Add(ToolStripTool.NewContextMenuItem(CommandType.SortTextAsc,          shortcut, inEvent));
			inMenu.Add(ToolStripTool.NewContextMenuItem(CommandType.SortTextDesc,         shortcut, inEvent));
			inMenu.Add(ToolStripTool.NewContextMenuItem(CommandType.SortTextRev,          shortcut, inEvent));
			inMenu.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			inMenu.Add(ToolStripTool.NewContextMenuItem(CommandType.RemoveEolCode,        shortcut, inEvent));
			inMenu.Add(ToolStripTool.NewContextMenuItem(CommandType.RemoveEmptyLines,     shortcut, inEvent));
			inMenu.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			inMenu.Add(ToolStripTool.NewContextMenuItem(CommandType.UrlEncode,            shortcut, inEvent));
			inMenu.Add(ToolStripTool.NewContextMenuItem(CommandType.UrlDecode,            shortcut, inEvent));
			inMenu.Add(ToolStripTool.NewContextMenuItem(CommandType.HtmlEncode,           shortcut, inEvent));
			inMenu.Add(ToolStripTool.NewContextMenuItem(CommandType.HtmlDecode,           shortcut, inEvent));
		}


		/// <summary>
		/// Rebuilds both phrase menus from Preference.phrases. It is safe to call again after the
		/// phrases change, because each menu is cleared first.
		/// </summary>
		public void SetupPhraseMenu()
		{
			SetupPhraseMenu(PhraseButton.DropDown, false);
			SetupPhraseMenu(PhraseMenuItem.DropDown, true);
		}


		private void SetupPhraseMenu(ToolStripDropDown dropdown, Boolean shortcut)
		{
			// Attaches the edit/remove sub-menu. 2 equals the number of fixed items (the create
			// entry and a separator) added at the top below.
			CreateSubMenu(dropdown, 2);

			var  stack = new Stack<ToolStripItemCollection>();
			var  menu = dropdown.Items;

			menu.Clear();
			menu.Add(ToolStripTool.NewContextMenuItem(CommandType.CreatePhrase, false, xEvent));
			menu.Add(ToolStripTool.NewToolStripSeparator());  // 区切りチッチ

			ToolStripMenuItem  item;
			var  num = 0;

			// Phrase names form a small grammar: "-" is a separator, "<<Name" opens a sub-menu and
			// pushes the parent collection, and ">>" pops back to the parent. A ">>" with nothing
			// to pop stops the build, so later phrases are not shown. Example: A, <<Sub, B, >>, C
			// gives A, a Sub menu holding B, and then C.
			foreach (Phrase p in Preference.phrases)
			{
				String  name = p.name.Trim();

				if (name == "-")
				{
					menu.Add(new ToolStripSeparator());
				}
				else if (name.StartsWith("<<"))  // サブメニューの開始
				{
					stack.Push(menu);
					menu.Add(item = new ToolStripMenuItem(name.Substring(2).Trim()));
					CreateSubMenu(item.DropDown, 0);
					menu = item.DropDownItems;
				}
				else if (name == ">>")  // サブメニューの終了
				{
					if (stack.Count <= 0)  // スタックは空
						break;
					menu = stack.Pop();
				}
				else
				{
					// The first ten phrase items across all levels get Ctrl+NumPad0 to
					// Ctrl+NumPad9, but only in the context menu. In the example above, A gets 0,
					// B gets 1 and C gets 2.
					Keys  key = (Keys)((shortcut && num < 10) ? ((int)Keys.Control | (int)GetNumericKeys(num)) : 0);
					menu.Add(ToolStripTool.NewContextMenuItem(ToolStripTool.EscapeMenuString(name),
					                                          key, p, xEvent));
					num ++;
				}
			}
		}


		private void CreateSubMenu(ToolStripDropDown dropdown, int skip)
		{
			var  sub = ToolStripTool.CreateSubMenu(dropdown,
			                                       new CommandType[]
			                                       {CommandType.SubPhraseEdit, CommandType.SubPhraseRemove},
			                                       xEvent, skip);
			// Records the item for which the sub-menu was opened, so that the edit and remove
			// commands know which phrase to act on.
			sub.SendSourceItem += delegate(ToolStripItem x) { sourceItem = x; };
		}


		private Keys GetNumericKeys(int num)
		{
			// Example: 3 becomes Keys.NumPad3. Callers pass only 0 to 9.
			return (Keys)Enum.Parse(typeof(Keys), "NumPad" + num);
		}


		/// <summary>
		/// Replaces the selection with the text. With an empty selection, the text is inserted at
		/// the caret.
		/// </summary>
		private void InsertText(String inText)
		{
			int  selBegin, selEnd;

			MemoPad.Document.GetSelection(out selBegin, out selEnd);
			MemoPad.Document.Replace(inText, selBegin, selEnd);
		}


		/// <summary>
		/// Expands the environment tokens first. Then the first {{caret}} marker is removed,
		/// keeping its text if it has any, and any later markers are simply removed. The marker's
		/// index is recorded at the same time.
		/// </summary>
		private void InsertPhrase(String inText)
		{
			String  text = ExpandEnvironment(inText);

			int     index = -1, select = 0;
			text = rex_env_caret.Replace(text,
			                        delegate(Match m)
			                        {
										// Only the first marker sets index. No earlier marker was
										// removed before it, so m.Index is also its position in
										// the resulting text.
										if (index == -1)
										{
											index = m.Index;
											if (m.Groups[2].Length > 0)
											{
												String result = rex_env_escape.Replace(m.Groups[2].Value, "$1");
													select = result.Length;
												return result;
											}
										}
										return "";
										});

			InsertText(text);
			if (index != -1)
			{
				// The caret is taken to sit at the end of the inserted text. Example: "Hello
				// {{caret:name}}!" becomes "Hello name!" with index 6 and select 4. Inserted at
				// 100, end is 111 and begin is 111−11+6=106, so "name" is selected.
				int  diff = text.Length;
				int  begin, end;

				MemoPad.Document.GetSelection(out begin, out end);
				begin = end - diff + index;
				end = begin + select;
				MemoPad.Document.SetSelection(begin, end);
			}
			ScrollToCaret();
		}


		private void ScrollToCaret()
		{
			// Resetting the desired column makes later up/down moves keep the caret's new column.
			MemoPad.View.SetDesiredColumn();
			MemoPad.ScrollToCaret();
			MemoPad.Invalidate();
		}


		/// <summary>
		/// Puts the line holding end at the top of the view without moving focus. The outline keys
		/// use it with end set to the heading's start.
		/// </summary>
		public void GotoSelection(int begin, int end)
		{
			MemoPad.Document.SetSelection(begin, end);
			MemoPad.FirstVisibleLine = MemoPad.GetLineIndexFromCharIndex(end);
			MemoPad.Invalidate();
		}


		public void GotoSelectionAndFocus(int begin, int end)
		{
			MemoPad.Document.SetSelection(begin, end);
			ScrollToCaret();
			MemoPad.Focus();
		}


		private String ExpandEnvironment(String inText)
		{
			// One timestamp is taken for the whole expansion, so repeated {{now}} tokens agree.
			DateTime now = DateTime.Now;
			return rex_env.Replace(inText,
			                        delegate(Match m) 
			                        {
			                        	try
			                        	{
											Group g;
											String key, val, sel;

											g = m.Groups["key"];
											if (g.Success)
											{
												key = g.Value.ToLower();
												g = m.Groups["val"];
												val = g.Success ? g.Value : "";
												sel = "";
												switch (key)
												{
													case "now":
														return TextTool.DateTimeString(now, val);
													case "select":
														sel = MemoPad.GetSelectedText();
														// An empty selection or clipboard text leaves the
														// token in place. Otherwise the optional
														// "pattern/replacement" argument is applied through
														// ReplaceEnvironment.
														return (sel.Length == 0) ? m.Value : ReplaceEnvironment(sel, val);
													case "clip":
														IDataObject data = Clipboard.GetDataObject();
														if (data.GetDataPresent(DataFormats.Text))
														{
															sel = (String)data.GetData(DataFormats.Text);
															return (sel.Length == 0) ? m.Value : ReplaceEnvironment(sel, val);
														}
														return m.Value;
													case "spc":
														// The digit argument is passed as text to
														// TextTool.CharString together with the character to
														// use.
														return TextTool.CharString(" ", val);
													case "spcw":
														return TextTool.CharString("　", val);
													case "tab":
														return TextTool.CharString("\t", val);
													case "eol":
														return TextTool.CharString(MemoPad.Document.EolCode, val);
												}
											}
										}
										catch
										{
										}
			                        	// Any exception, for example a bad date format or a
			                        	// clipboard failure, leaves the token's original text in
			                        	// place.
			                        	return m.Value;
			                        });
		}


		/// <summary>
		/// The argument must split at unescaped slashes into exactly two parts. Both are unescaped,
		/// and the first is compiled by RegexTool.CreateRegex, which returns null on failure.
		/// Example: {{select:\s+/_}} turns the selection "a b" into "a_b". An empty argument
		/// returns the source unchanged; any other shape yields the error text.
		/// </summary>
		private String ReplaceEnvironment(String source, String arg)
		{
			if (arg.Length > 0)
			{
				String[]  stra = rex_env_split.Split(arg);
				if (stra.Length == 2)
				{
					for (int i = 0; i < 2; i++)
					 	stra[i] = rex_env_escape.Replace(stra[i], "$1");
					Regex rex = RegexTool.CreateRegex(stra[0]);
					if (rex != null)
						return rex.Replace(source, stra[1]);
					else
						return "<書式エラー>";
				}
				else
				{
					return "<書式エラー>";
				}
			}
			else
			{
				return source;
			}
		}


		/// <summary>
		/// Returns the val group with "\]" turned into "]", or an empty string when the group did
		/// not match.
		/// </summary>
		private String GetValGroup(Match m)
		{
			Group g = m.Groups["val"];
			return g.Success ? g.Value.Replace(@"\]", "]") : "";
		}


		/// <summary>
		/// Splits the selection at the document's EOL and needs at least two pieces. Asc uses
		/// culture-aware String.Compare, Desc negates it, and Rev only reverses the order. Example:
		/// "b\na\nc" sorted Asc becomes "a\nb\nc". A selection that ends with an EOL adds an empty
		/// last piece, which Asc sorts first.
		/// </summary>
		private void SortText(CommandType inType)
		{
		 	String[]  strings = MemoPad.GetSelectedText().Split(new String[]{MemoPad.Document.EolCode}, StringSplitOptions.None);

			if (strings.Length > 1)
			{
				int  begin, end;
				MemoPad.Document.GetSelection(out begin, out end);
				switch (inType)
				{
					case CommandType.SortTextAsc:
						Array.Sort(strings, delegate(String x, String y) { return String.Compare(x, y); });
						break;
					case CommandType.SortTextDesc:
						Array.Sort(strings, delegate(String x, String y) { return -String.Compare(x, y); });
						break;
					case CommandType.SortTextRev:
						Array.Reverse(strings);
						break;
				}
				MemoPad.Document.Replace(String.Join(MemoPad.Document.EolCode, strings), begin, end);
			}
		}


		/// <summary>
		/// Does nothing unless the selection contains an EOL. RemoveEolCode joins all of its lines.
		/// RemoveEmptyLines collapses any run of two or more EOLs into one; for example "a\n\n\nb"
		/// becomes "a\nb".
		/// </summary>
		private void RemoveEolCode(CommandType inType)
		{
			String  str = MemoPad.GetSelectedText();

			if (str.Contains(MemoPad.Document.EolCode))
			{
				int  begin, end;
				MemoPad.Document.GetSelection(out begin, out end);
				switch (inType)
				{
					case CommandType.RemoveEolCode:
						str = str.Replace(MemoPad.Document.EolCode, "");
						break;
					case CommandType.RemoveEmptyLines:
						Regex  rex = new Regex(String.Format(@"({0}){{2,}}", MemoPad.Document.EolCode));
						str = rex.Replace(str, MemoPad.Document.EolCode);
						break;
				}
				MemoPad.Document.Replace(str, begin, end);
			}
		}


		/// <summary>
		/// The selection is encoded or decoded with HttpUtility and replaced even when it is empty.
		/// For example, UrlEncode turns spaces into "+".
		/// </summary>
		private void CodecText(CommandType inType)
		{
		 	String  str = MemoPad.GetSelectedText();
			int     begin, end;
			MemoPad.Document.GetSelection(out begin, out end);
			switch (inType)
			{
				case CommandType.UrlEncode:   str = HttpUtility.UrlEncode(str);    break;
				case CommandType.UrlDecode:   str = HttpUtility.UrlDecode(str);    break;
				case CommandType.HtmlEncode:  str = HttpUtility.HtmlEncode(str);   break;
				case CommandType.HtmlDecode:  str = HttpUtility.HtmlDecode(str);   break;
			}
			MemoPad.Document.Replace(str, begin, end);
		}


		/// <summary>
		/// The first CR or LF in the text decides the EOL: a CR followed by LF gives "\r\n", and
		/// otherwise that character alone is used. Example: "a\rb\nc" gives "\r". Text with no line
		/// break, or empty text, uses the preference default.
		/// </summary>
		private void CheckEolCode()
		{
			String str = MemoPad.Text;
			if (str.Length > 0)
			{
				int  pos = str.IndexOfAny(new char[]{'\r', '\n'});
				if (pos >= 0)
				{
					if (pos < str.Length - 1 && str[pos] == '\r' && str[pos + 1] == '\n')
						MemoPad.Document.EolCode = "\r\n";
					else
						MemoPad.Document.EolCode = str[pos].ToString();
					return;
				}
			}
			MemoPad.Document.EolCode = Constants.EolCode[Preference.file_eolcode];
		}


		/// <summary>
		/// GetEolChar must follow the EolCode assignment so that caret line counting uses the new
		/// break character. The text is rebuilt from line contents joined with the new EOL and
		/// written at once. Undo history and the dirty flag are cleared only when the write
		/// succeeds.
		/// </summary>
		public void ChangeEolCode(int index)
		{
			String  eol = Constants.EolCode[index];

			if (MemoPad.Document.EolCode != eol)
			{
				MemoPad.Document.EolCode = eol;
				GetEolChar();

				// EOLで分割して配列に入れてから、新EOLで結合して書き戻している。
				String[]  lines = new String[MemoPad.Document.LineCount];
				for (int i = 0; i < MemoPad.Document.LineCount; i++)
					lines[i] = MemoPad.Document.GetLineContent(i);
				MemoPad.Document.Replace(String.Join(eol, lines), 0, MemoPad.Document.Length);

				if (WriteFile())
				{
					MemoPad.ClearHistory();
					MemoPad.Document.IsDirty = false;
				}
				EnableControls(true);
				DispEolCode(index);
			}
		}


		private void GetEolChar()
		{
			cEol = MemoPad.Document.EolCode.Contains("\r") ? '\r' : '\n';
		}


		/// <summary>
		/// Nothing happens when the index is unchanged. Otherwise the new index is used by
		/// WriteFile at once.
		/// </summary>
		public void ChangeEncode(int index)
		{
			if (encode_index != index)
			{
				encode_index = index;
				if (WriteFile())  // 文字コード変更は即保存する（バイナリで処理されダーティをもたないから）
				{
					MemoPad.ClearHistory();
					MemoPad.Document.IsDirty = false;
				}
				EnableControls(true);
				DispEncode(index);
			}
		}


		/// <summary>
		/// Each non-blank line of the memo set's outline text becomes one rule.
		/// "replace:pattern/replacement" or "replace:pattern::replacement" rewrites heading text,
		/// "exclude:pattern" marks regions where headings are ignored, and any other line is a
		/// heading pattern with Multiline, so ^ and $ match at each line. Lines that fail to
		/// compile are skipped.
		/// </summary>
		private void SetupOutlineRegexes(String inText)
		{
			outline_regexes  = new List<Regex>();
			outline_replaces = new List<ReplaceParameter>();
			outline_excludes = new List<ExcludeParameter>();

			using (StringReader strReader = new StringReader(inText))
			{
				String s;
				while ((s = strReader.ReadLine()) != null)
				{
					if ((s = s.Trim()).Length > 0)
					{
						try
						{
							Regex rex;
							if (s.StartsWith("replace:", StringComparison.CurrentCultureIgnoreCase))
							{
								s = s.Substring(8);
								String[] parts = Regex.Split(s, @"(::|(?<!\\)/)");
								if (parts.Length == 3)
								{
									for (int k = 0; k < parts.Length; k++)
										parts[k] = parts[k].Replace(@"\/", "/").Trim();
									rex = new Regex(parts[0], RegexOptions.IgnoreCase);
									outline_replaces.Add(new ReplaceParameter(rex, parts[2]));
								}
							}
							else if (s.StartsWith("exclude:", StringComparison.CurrentCultureIgnoreCase))
							{
								rex = new Regex(s.Substring(8), RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
								outline_excludes.Add(new ExcludeParameter(rex));
							}
							else
							{
								rex = new Regex(s, RegexOptions.Multiline);
								outline_regexes.Add(rex);
							}
						}
						catch
						{
						}
					}
				}
			}
		}


		/// <summary>
		/// The list is emptied at once, so the key bindings see no entries while the worker runs.
		/// The worker uses only the text snapshot and the rule lists. After the await, the method
		/// resumes on the UI thread's context, and the Invoke branch covers being called from any
		/// other thread.
		/// </summary>
		public async void UpdateOutlineParameters(int topIndex, int[] selectedIndex)
		{
			outline_parameters = new List<OutlineParameter>();
			var parameters = new List<OutlineParameter>();
			String text = MemoPad.Text;  // 作業スレッドでは控えた本文とリストだけを扱う
			await Task.Run(delegate
			{
				Match m;

				foreach (var ex in outline_excludes)
				{
					ex.ranges = new List<int[]>();
					foreach (Match em in ex.rex.Matches(text))
					{
						if (em.Success)
							ex.ranges.Add(new int[]{em.Index, em.Index + em.Length});
					}
				}

				foreach (Regex rex in outline_regexes)
				{
					m = rex.Match(text);
					while (m.Success)
					{
						// A heading is dropped only when its start lies strictly inside an
						// excluded range. Example: with an excluded range [100,200), a match at
						// 150 is dropped and a match at 100 is kept.
						if (!outline_excludes.Exists(delegate(ExcludeParameter p) { return p.ranges.Exists(delegate(int[] q) { return m.Index > q[0] && m.Index < q[1]; }); }))
						{
							String s = m.Value.Trim();
							if (outline_replaces.Count > 0)
							{
								// The replace rules run in their configured order over the trimmed
								// heading text.
								foreach (var rp in outline_replaces)
									s = rp.rex.Replace(s, rp.replace);
							}
							parameters.Add(new OutlineParameter(s, m.Index, m.Index + m.Length));
						}
						m = m.NextMatch();
					}
				}
				// Entries from every heading pattern are merged and ordered by position in the
				// text.
				if (parameters.Count > 1)
					parameters.Sort(delegate(OutlineParameter x, OutlineParameter y) { return x.Begin > y.Begin ? 1 : -1; });
			});
			outline_parameters = parameters;
			if (InvokeRequired)
				Invoke((MethodInvoker)delegate { DispOutlineList(outline_parameters.ToArray(), topIndex, selectedIndex); });
			else
				DispOutlineList(outline_parameters.ToArray(), topIndex, selectedIndex);
		}


		/// <summary>
		/// The memo set is chosen by saved name first, then by a match on the file name's
		/// extension, then as the first set. memo_wrap set to 1 forces wrap on, 0 forces it off,
		/// and -1 uses the set's default. The outline rules are rebuilt and a rebuild is started
		/// that restores the saved list position and selection.
		/// </summary>
		public void ChangeMemoSet(String name)
		{
			MemoSet  set = null;
			if (name.Length > 0)
			{
				set = Preference.memosets.Find(delegate(MemoSet s) { return s.name == name; });
			}
			if (set == null)
			{
				set = Preference.memosets.Find(delegate(MemoSet s) { return s.ExtIsMatch(mFile.FileName); });
			}
			if (set == null)
			{
				set = Preference.memosets[0];
			}

			WordWrapMode = (mAux.memo_wrap == 1) || (mAux.memo_wrap == -1 && set.wrap);
			MemoSetTool.SetMemoSet(MemoPad, set, WordWrapMode);
			DispMemoSet(mAux.memo_name = set.name);
			SetupOutlineRegexes(set.outline);
			UpdateOutlineParameters(mAux.memo_outline_top, mAux.memo_outline_selected);
		}


		public void ChangeMemoSet()
		{
			// An empty saved name falls through to choosing the set by the file's extension.
			ChangeMemoSet(mAux.memo_name);
		}


		/// <summary>
		/// The toolbar button's check state is the stored value. The setter keeps the button and
		/// the menu item in step and saves the mode into mAux.memo_wrap as 1 or 0.
		/// </summary>
		private Boolean WordWrapMode
		{
			get { return WordWrapButton.CheckState == CheckState.Checked; }
			set { WordWrapButton.CheckState  = WordWrapMenuItem.CheckState = value ? CheckState.Checked : CheckState.Unchecked;
			      mAux.memo_wrap = value ? 1 : 0 ; }
		}


		/// <summary>
		/// The search regex is stored per file in its AuxFile, so returning to a file restores its
		/// search highlight.
		/// </summary>
		public Regex SearchRegex
		{
			get { return mAux.memo_rex; }
			set { mAux.memo_rex = value; }
		}


		/// <summary>
		/// Steps run in order: load the text, record the write time, detect the EOL, set cEol,
		/// reset the line cache, apply the memo set (which needs mFile), restore the highlight,
		/// restore the selection and scroll position, and then clear history and the dirty flag so
		/// that the load itself cannot be undone. A missing file is only reported and the current
		/// text is kept.
		/// </summary>
		public void LoadFile(FileNode inFile)
		{
			if (inFile.Exists)
			{
				mFile = inFile;

				String  filepath = mFile.FullPath;
				MemoPad.Text = FileTool.Load(filepath, out encode_index);
				UpdateModified(filepath);

				CheckEolCode();
				GetEolChar();
				ResetPrevCaretIndex();
				ChangeMemoSet();

				if (SearchRegex != null)
				{
					MemoPad.Document.WatchPatterns.Register(new WatchPattern(MemoSetTool.search_result_marking, SearchRegex));
				}
				else if (MemoPad.Document.WatchPatterns.Get(MemoSetTool.search_result_marking) != null)
				{
					MemoPad.Document.WatchPatterns.Get(MemoSetTool.search_result_marking).Pattern = new Regex(String.Empty);
				}

				AuxFile  aux = (AuxFile)mFile.aux;
				// The saved selection is restored only when both ends fit the current text, which
				// may be shorter than when it was saved.
				if (aux.memo_begin <= MemoPad.TextLength && aux.memo_end <= MemoPad.TextLength)
				{
					MemoPad.Document.SetSelection(aux.memo_begin, aux.memo_end);
					MemoPad.View.SetDesiredColumn();
				}
				// -1 means no top line was saved.
				if (aux.memo_top != -1)
				{
					MemoPad.FirstVisibleLine = aux.memo_top;
				}

				MemoPad.ClearHistory();
				MemoPad.Document.IsDirty = false;
				MemoPad.UpdateScrollBarRange();
				DispEncode(encode_index);
				DispEolCode(Array.IndexOf(Constants.EolCode, MemoPad.Document.EolCode));  // 変更の可能性があるので CheckEolCode() の後に置く
				EnableControls(true);
			}
			else  // ファイルなし
			{
				DispNotFound(inFile.FileName);
				MemoPad.Text = MemoPad.Text;
			}
		}


		/// <summary>
		/// Always saves the positions. Returns true whenever a write was attempted, that is when
		/// the document is writable and dirty, even if the write failed, and false when there was
		/// nothing to save.
		/// </summary>
		public Boolean SaveFile()
		{
			Boolean ret = false;

			SavePositions();
			if (!MemoPad.IsReadOnly && MemoPad.Document.IsDirty)
			{
				const String mes = "{0} を保存{1}";
				if (WriteFile())
				{
					DispMessage(String.Format(mes, mFile.FileName, "しました"));
					MemoPad.Document.IsDirty = false;
					EnableControls(false);
				}
				else
				{
					DispError(String.Format(mes, mFile.FileName, "できません"));
				}
				ret = true;
			}
			return ret;
		}


		private Boolean WriteFile()
		{
			String   filepath = mFile.FullPath;
			Boolean  ret = FileTool.Save(filepath, MemoPad.Text, encode_index);
			// Recording the new write time keeps this panel's own save from being taken as an
			// outside change in OnMemoGotFocus.
			UpdateModified(filepath);
			return ret;
		}


		/// <summary>
		/// Stores the selection, the first visible line, and the host outline list's top index and
		/// selection, which LoadFile and ChangeMemoSet restore later.
		/// </summary>
		private void SavePositions()
		{
			AuxFile  aux = (AuxFile)mFile.aux;
			MemoPad.Document.GetSelection(out aux.memo_begin, out aux.memo_end);
			aux.memo_top = MemoPad.FirstVisibleLine;
			aux.memo_outline_top = GetOutlineTopIndex();
			aux.memo_outline_selected = GetOutlineSelectedIndex();
		}


		private void UpdateModified(String path)
		{
			oldModified = File.GetLastWriteTime(path);
		}


		public void ClearContent()
		{
			MemoPad.ResetText();
		}

//
// デザイナ
//

		private System.ComponentModel.IContainer components = null;
		private ToolStrip    CmdBar;
		public  AzukiControl MemoPad;


		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// CmdBar is added last, so it is docked first along the top, and MemoPad's Fill takes the
		/// remaining space.
		/// </summary>
		private void InitializeComponent()
		{
			FontInfo fontInfo1 = new FontInfo();
			this.CmdBar = new ToolStrip();
			this.MemoPad = new AzukiControl();
			this.SuspendLayout();
			//
			// CmdBar
			//
			this.CmdBar.GripStyle = ToolStripGripStyle.Hidden;
			this.CmdBar.Location = new Point(0, 0);
			this.CmdBar.Name = "CmdBar";
			this.CmdBar.Padding = new Padding(5, 2, 5, 2);
			this.CmdBar.Size = new Size(150, 25);
			this.CmdBar.Stretch = true;
			this.CmdBar.TabIndex = 0;
			//
			// MemoPad
			//
			this.MemoPad.AllowDrop = true;
			this.MemoPad.BackColor = Color.FromArgb(255, 250, 240);
			this.MemoPad.Cursor = Cursors.IBeam;
			this.MemoPad.Dock = DockStyle.Fill;
			this.MemoPad.DrawingOption = DrawingOption.DrawsFullWidthSpace | DrawingOption.DrawsTab
			                           | DrawingOption.DrawsEol | DrawingOption.HighlightCurrentLine
			                           | DrawingOption.ShowsLineNumber | DrawingOption.ShowsDirtBar;
			this.MemoPad.FirstVisibleLine = 0;
			this.MemoPad.Font = new Font("MS UI Gothic", 9F);
			fontInfo1.Name = "MS UI Gothic";
			fontInfo1.Size = 9;
			fontInfo1.Style = FontStyle.Regular;
			this.MemoPad.FontInfo = fontInfo1;
			this.MemoPad.ForeColor = Color.Black;
			this.MemoPad.HighlightsMatchedBracket = false;
			this.MemoPad.Location = new Point(0, 25);
			this.MemoPad.Name = "MemoPad";
			this.MemoPad.ScrollPos = new Point(0, 0);
			this.MemoPad.Size = new Size(150, 125);
			this.MemoPad.TabIndex = 1;
			this.MemoPad.ViewWidth = 4129;
			//
			// MemoPanelClass
			//
			this.AutoScaleDimensions = new SizeF(6F, 12F);
			this.AutoScaleMode = AutoScaleMode.None;
			this.Controls.Add(this.MemoPad);
			this.Controls.Add(this.CmdBar);
			this.Name = "MemoPanelClass";
			this.ResumeLayout(false);
			this.PerformLayout();
		}


		/// <summary>
		/// A pattern paired with its replacement text, applied to every outline heading.
		/// </summary>
		private class ReplaceParameter
		{
			public Regex rex;
			public String replace;

			public ReplaceParameter(Regex inRex, String inRep)
			{
				rex = inRex;
				replace = inRep;
			}
		}

		/// <summary>
		/// A pattern together with the [start, end) ranges it matched in the latest text snapshot.
		/// UpdateOutlineParameters refills ranges before checking any heading.
		/// </summary>
		private class ExcludeParameter
		{
			public Regex rex;
			public List<int[]> ranges;

			public ExcludeParameter(Regex inRex)
			{
				rex = inRex;
			}
		}
	}
}
