/*
 * Provides a ToolStrip search bar that parses the query text into groups of conditions. The result
 * either drives a walk of the file tree from Preference.roots on a background task or is handed to
 * memo find and replace handlers through events. ParseSearchText fills the shared equations array
 * (OR groups of AND terms) and what_rex, which IsMatch, ScanFile and CombineRegex read later, so a
 * successful parse has to come first. DoCommand2 dispatches buttons, keys, context menu items and
 * the public Find, and reports search and replace outcomes through UpdateComboBox, which colours
 * the box, raises DispError and pushes successful text into the history. SearchTool holds static
 * helpers for that history and for inserting option and pattern tokens at the caret.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using static SYRIREL.Constants;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace SYRIREL
{
	//【〇】検索バークラス
	public class SearchBarClass : ToolStrip
	{
		//●イベント
		public event StringEventHandler			DispMessage;
		public event StringEventHandler			DispError;
		public event DispListViewEventHandler	DispList;
		public event NoArgEventHandler			SetAutoFocus;
		public event NoArgEventHandler			ResetAutoFocus;
		public event BooleanEventHandler		ShowPanel;
		public event NoArgEventHandler			SwitchPanel;
		public event MemoFindEventHandler		MemoFind;
		public event MemoFindEventHandler		MemoFindNext;
		public event MemoFindEventHandler		MemoFindPrev;
		public event MemoReplaceEventHandler	MemoReplace;
		public event RetBooleanEventHandler		IsMemo;
		public event RetBooleanEventHandler		AlreadyFind;


		//●フィールド/プロパティ
		private ToolStripButton		HistoryButton;				// [↻]ボタン
		private ToolStripButton		ScanFileButton;				// 全体検索ボタン
		private ToolStripComboBoxEx	SearchCombo;				// 検索ボックス
		private ToolStripComboBoxEx	ReplaceCombo;				// 置換ボックス
		/// <summary>
		/// True when there is more than one OR group or the first group has more than one AND term:
		/// "a and b" gives equations[0].Length 2, "a or b" gives equations.Length 2, and plain "a"
		/// gives false.
		/// </summary>
		private bool				IsMultiKeywords		// 置換で使えないキーワードの有無
										=> equations != null && (equations.Length > 1 || equations[0].Length > 1);
		/// <summary>
		/// Outer index is an OR alternative and inner index an AND term within it. ParseSearchText
		/// rebuilds it on each parse, and the background scan task reads it, which is why
		/// DoCommand2 refuses to reparse while ScanFileButton is disabled.
		/// </summary>
		private SearchEquation[][]	equations;					// 検索式
		/// <summary>
		/// Built from the text after each " what " separator and matched against a node's
		/// FileTypeName entry in ScanFile; null means no file type filter.
		/// </summary>
		private Regex				what_rex;					// 検索精度セレクタ
		/// <summary>
		/// Set by OnComboBoxKeyPress when an Enter character arrives and cleared by OnComboBoxKeyUp
		/// once the Return key has been acted on, so Return triggers a command only after a real
		/// Enter press.
		/// </summary>
		private bool				enter_key;					// EnterKeyが押されているか
		/// <summary>
		/// ScanFile indexes this array with (int)inFile.type, so the entry order has to line up
		/// with the FileType values.
		/// </summary>
		private string[]			FileTypeName;				// (ファイル種別)
		/// <summary>
		/// Content regex kept from the last whole scan that produced hits, so ReFind can replay it
		/// in the memo.
		/// </summary>
		private Regex				rex_refind;					// F5(再検索)用


		//--------------------------------------
		//●セットアップ(メインフォーム)
		//--------------------------------------
		public ToolStripButton Setup()
		{
			// (ファイル種別)
			FileTypeName = new string[]{"ルートフォルダ" , "フォルダ" , "メモファイル" , "画像ファイル" , "ブラウザファイル" , "その他ファイル"};

			// [↻]ボタン
			ImageScalingSize = ToolStripTool.IconList.ImageSize;
			ImageList = ToolStripTool.IconList;
			// OnCommandClick dispatches on the clicked item's Tag cast to CommandType and ignores
			// items whose Tag is null.
			Items.Add(HistoryButton		= ToolStripTool.NewToolStripButton(CommandType.History	 , IconType24.History	, OnCommandClick));
			Items.Add(ScanFileButton	= ToolStripTool.NewToolStripButton(CommandType.ScanFile	 , IconType24.ScanFile	, OnCommandClick));

			// 検索文字列入力欄
			Items.Add(SearchCombo	= ToolStripTool.NewToolStripComboBox(CommandType.ScanFile , Preference.search_keys_max , "検索テキスト" , Preference.search_keywords.ToArray()));
			// Both combo boxes share these handlers; OnComboBoxKeyUp tells them apart by comparing
			// the sender with the two fields.
			SearchCombo.KeyUpEx			+= OnComboBoxKeyUp;
			SearchCombo.KeyPressEx		+= OnComboBoxKeyPress;
			SearchCombo.MouseUp			+= OnComboBoxMouseUp;

			// [検索][次検索][前検索]ボタン
			Items.Add(ToolStripTool.NewToolStripButton(CommandType.Find		, IconType24.Find		, OnCommandClick));
			Items.Add(ToolStripTool.NewToolStripButton(CommandType.FindNext	, IconType24.FindNext	, OnCommandClick));
			Items.Add(ToolStripTool.NewToolStripButton(CommandType.FindPrev	, IconType24.FindPrev	, OnCommandClick));

			// 置換文字列入力欄
			Items.Add(ReplaceCombo	= ToolStripTool.NewToolStripComboBox(CommandType.ReplaceAll , Preference.search_keys_max , "置換テキスト" , Preference.search_replaces.ToArray()));
			ReplaceCombo.KeyUpEx		+= OnComboBoxKeyUp;
			ReplaceCombo.KeyPressEx		+= OnComboBoxKeyPress;
			ReplaceCombo.MouseUp		+= OnComboBoxMouseUp;

			// [置換][置換＆検索]ボタン
			Items.Add(ToolStripTool.NewToolStripButton(CommandType.ReplaceAll	, IconType24.ReplaceAll		, OnCommandClick));
			Items.Add(ToolStripTool.NewToolStripButton(CommandType.ReplaceFind	, IconType24.ReplaceFind	, OnCommandClick));

			// セパレータ
			Items.Add(ToolStripTool.NewToolStripSeparator());
			Items.Add(ToolStripTool.NewToolStripSeparator());

			// [▼]ボタン
			ToolStripButton button;
			// The [▼] button is not kept in a field; Setup returns it to the caller.
			Items.Add(button = ToolStripTool.NewToolStripButton(CommandType.ShowSearchPanel , IconType24.Show , OnCommandClick));

			// 検索文字列入力欄のコンテキストメニュー
			SearchCombo.ComboBox.ContextMenuStrip = ToolStripTool.NewContextMenuStrip();
			ToolStripItemCollection items = SearchCombo.ComboBox.ContextMenuStrip.Items;
			items.Add(ToolStripTool.NewContextMenuItem(CommandType.RemoveSearchText	, false , OnCommandClick));
			items.Add(ToolStripTool.NewToolStripSeparator());
			items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertOption_r	, true , OnCommandClick));
			items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertOption_n	, true , OnCommandClick));
			items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertOption_w	, true , OnCommandClick));
			items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertOption_q	, true , OnCommandClick));
			items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertOption_i	, true , OnCommandClick));
			items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertOption_s	, true , OnCommandClick));
			items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertOption_m	, true , OnCommandClick));
			items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertOption_b	, true , OnCommandClick));

			// 置換文字列入力欄のコンテキストメニュー
			ReplaceCombo.ComboBox.ContextMenuStrip = ToolStripTool.NewContextMenuStrip();
			ReplaceCombo.ComboBox.ContextMenuStrip.Items.Add(ToolStripTool.NewContextMenuItem(CommandType.RemoveReplaceText, false , OnCommandClick));

			// [▼]ボタンを返します
			return button;
		}

		//--------------------------------------
		//●コンボボックス・イベントHandler
		//--------------------------------------
		private void OnComboBoxMouseUp(object sender, MouseEventArgs e)
			=> ResetAutoFocus?.Invoke();

		/// <summary>
		/// An Enter character is marked handled so the combo box does not take it, and it is
		/// recorded in enter_key for the KeyUp that follows. Any other character calls
		/// ResetAutoFocus.
		/// </summary>
		private void OnComboBoxKeyPress(object sender, KeyPressEventArgs e)
		{
			switch(e.KeyChar)
			{
				case '\r':
				case '\n':
					e.Handled = true;
					enter_key = true;
					break;
				default:
					ResetAutoFocus?.Invoke();
					break;
			}
		}

		private void OnComboBoxKeyUp(object sender, KeyEventArgs e)
		{
			// HasModifier is true when any of the given bits is present, so this flag is set when
			// either Control or Shift is held, and Shift+Return qualifies as well.
			bool ctrl = HasModifier(e.Modifiers , Keys.Control | Keys.Shift);
			ToolStripComboBoxEx combo = (ToolStripComboBoxEx)sender;
			if(combo == SearchCombo)
			{
				bool shift = HasModifier(e.Modifiers , Keys.Shift);
				switch(e.KeyCode)
				{
					// Return runs a whole scan with Shift held regardless of IsMemo. Without Shift
					// it runs Find, but only when IsMemo reports true.
					case Keys.Return:
						if(enter_key || ctrl)
						{
							if(shift)	DoCommand2(CommandType.ScanFile);
							else		{if(IsMemo()) DoCommand2(CommandType.Find);}
							enter_key = false;
						}
						break;
					// F3 steps to the next match and Shift+F3 to the previous one, both only when
					// IsMemo reports true.
					case Keys.F3:
						if(IsMemo())
						{
							if(shift)	DoCommand2(CommandType.FindPrev);
							else		{if(IsMemo()) DoCommand2(CommandType.FindNext);}
						}
						break;
				}
			}
			else if(combo == ReplaceCombo)
			{
				switch(e.KeyCode)
				{
					// In the replace box, Return runs ReplaceAll and F4 runs ReplaceFind, each
					// only when IsMemo reports true.
					case Keys.Return:
						if(enter_key || ctrl)
						{
							if(IsMemo()) DoCommand2(CommandType.ReplaceAll);
							enter_key = false;
						}
						break;
					case Keys.F4:
						if(IsMemo()) DoCommand2(CommandType.ReplaceFind);
						break;
				}
			}
		}

		/// <summary>
		/// True when k1 shares at least one bit with k2, so a mask such as Control|Shift tests for
		/// either key.
		/// </summary>
		private bool HasModifier(Keys k1 , Keys k2)
			=> (k1 & k2) != 0;

		//--------------------------------------
		//●コマンド振り分け
		//--------------------------------------
		private void OnCommandClick(object sender , EventArgs e)
		{
			ToolStripItem item = (ToolStripItem)sender;
			if(item.Tag != null) DoCommand2((CommandType)item.Tag);
		}

		/// <summary>
		/// Runs on the UI thread. Tree walks go through Task.Run and the buffer of list items is
		/// read only after the await, so UI updates such as DispList and re-enabling buttons happen
		/// back on the calling context.
		/// </summary>
		public async void DoCommand2(CommandType inType)
		{
			//メッセージ表示
			DispMessage(GetTitle(inType));
			switch(inType)
			{
				case CommandType.History:
				{
					// Disabled for the duration of the walk so the button cannot start a second
					// history listing before the first returns.
					HistoryButton.Enabled = false;
					var buffer = new List<ListViewItem>();
					await Task.Run(()=>
						{
							foreach(var f in Preference.roots)
								AllFiles(f , buffer);
						}
					);
					// The panel is shown and the list replaced only when at least one file was
					// collected; with an empty tree nothing is displayed.
					if(buffer.Count > 0)
					{
						ShowPanel(true);
						DispList(buffer.ToArray() , "更新履歴" , 2);
					}
					HistoryButton.Enabled = true;
					break;
				}
				case CommandType.ScanFile:
				{
					// ScanFileButton doubles as a busy flag: while a scan runs it is disabled, and
					// both this branch and the default branch return early so equations is not
					// replaced under the background task.
					if(!ScanFileButton.Enabled) break;	// 全体検索中は検索式を入れ替えない
					var result = ParseSearchText(SearchCombo.ComboBox.Text);
					if(result == FindResult.Success)
					{
						HistoryButton.Enabled = ScanFileButton.Enabled = false;
						var buffer = new List<ListViewItem>();
						await Task.Run(()=>
							{
								try
								{
									foreach(var f in Preference.roots)
										ScanFile(f , buffer);
								}
								catch(RegexMatchTimeoutException)
								{
									result = FindResult.Timeout;
								}
							}
						);
						if(buffer.Count > 0)
						{
							ShowPanel(true);
							DispList(buffer.ToArray() , "全体検索：" + SearchCombo.ComboBox.Text.Replace("&", "&&") , -1);
							// Saved only when the scan produced hits. It can be null when no term
							// uses a content regex, in which case ReFind does nothing.
							rex_refind = CombineRegex();
						}
						else if(result != FindResult.Timeout)
							result = FindResult.NoMatch;
						SetAutoFocus();
						HistoryButton.Enabled = ScanFileButton.Enabled = true;
					}
					UpdateComboBox(inType , result);
					break;
				}
				case CommandType.ShowSearchPanel:
					SwitchPanel();
					break;
				case CommandType.RemoveSearchText:
					SearchTool.RemoveComboItem(SearchCombo.ComboBox);
					break;
				case CommandType.RemoveReplaceText:
					SearchTool.RemoveComboItem(ReplaceCombo.ComboBox);
					break;
				case CommandType.InsertOption_r:
				case CommandType.InsertOption_n:
				case CommandType.InsertOption_w:
				case CommandType.InsertOption_q:
				case CommandType.InsertOption_i:
				case CommandType.InsertOption_s:
				case CommandType.InsertOption_m:
				case CommandType.InsertOption_b:
					// Passes isFiler false, so the option is placed at the start of the term under
					// the caret rather than at the start of the text.
					if(SearchTool.InsertOption(SearchCombo.ComboBox , inType , false))
						ResetAutoFocus();
					else
						DispError("検索オプションをセットできません");
					break;
				default:
				{
					// Covers Find, FindNext, FindPrev, ReplaceAll and ReplaceFind. The text is
					// reparsed on every call and only regex terms aimed at content reach the memo.
					// A query such as "size > 100" has none, so CombineRegex returns null and the
					// result becomes RegexError.
					if(!ScanFileButton.Enabled) break;	// 全体検索中は検索式を入れ替えない
					var result = ParseSearchText(SearchCombo.ComboBox.Text);
					if(result == FindResult.Success)
					{
						Regex curr_rex = CombineRegex();
						if(curr_rex != null)
						{
							switch(inType)
							{
								case CommandType.Find:
									result = MemoFind(curr_rex);
									break;
								case CommandType.FindNext:
									result = MemoFindNext(curr_rex);
									break;
								case CommandType.FindPrev:
									result = MemoFindPrev(curr_rex);
									break;
								case CommandType.ReplaceAll:
								case CommandType.ReplaceFind:
									// Replacement is refused for queries with more than one term,
									// because the combined regex would join them as alternatives.
									result = IsMultiKeywords
												? FindResult.MultiKeyword
												: MemoReplace(curr_rex , ReplaceCombo.ComboBox.Text , inType);
									break;
							}
							//結果が良好ならフォーカスを戻す
							if(result == FindResult.Success) SetAutoFocus();
						}
						else
							result = FindResult.RegexError;
					}
					UpdateComboBox(inType , result);
					break;
				}
			}
		}

		/// <summary>
		/// Adds one backslash before an operator keyword that sits between whitespace, turning "
		/// and " into " \and " so the splitters no longer see it.
		/// </summary>
		private string Escape(string text)
			=> Regex.Replace(text, @"(\s\\*)(and|or|&&|\|\||what)(\s)", @"$1\$2$3", RegexOptions.IgnoreCase);

		/// <summary>
		/// Removes one backslash before such a keyword: " \and " becomes " and ", and " \\or "
		/// becomes " \or ", so literal keywords survive into the regex or value.
		/// </summary>
		private string Unescape(string text)
			=> Regex.Replace(text, @"(\s\\*)\\(and|or|&&|\|\||what)(\s)", @"$1$2$3", RegexOptions.IgnoreCase);

		private FindResult ParseSearchText(string inText)
		{
			// An empty box is rejected before any state changes, leaving equations and what_rex
			// from the previous parse.
			if(inText.Length == 0) return FindResult.EmptyKeyword;

			//╋ 検索文の認識←「〜を削除したい what 写真[^\s]?」
			var rex_what = new Regex(@"\s+what\s+", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
			var buffer = new StringBuilder();

			string wholetxt;
			int end;
			string src = inText.Trim();
			int tail = src.Length;
			var match = rex_what.Match(src);
			for( ; match.Success ; match = match.NextMatch())
			{
				end = match.Index + match.Length;
				wholetxt = src.Substring(end, tail-end);
				tail = match.Index;
				if(buffer.Length > 0) buffer.Append("|");
				buffer.Append(wholetxt);
			}
			if(buffer.Length > 0)
			{
				wholetxt = buffer.ToString();		// 検索文を抽出
				try
				{
					// The type filter is case-insensitive and bounded by Preference.regex_timeout
					// seconds; an invalid pattern returns SyntaxError.
					what_rex = new Regex(wholetxt , RegexOptions.IgnoreCase , TimeSpan.FromSeconds(Preference.regex_timeout));
				}
				catch
				{
					return FindResult.SyntaxError;
				}
			}
			else
				what_rex = null;
			if(tail < src.Length) src = src.Substring(0 , tail);// 検索式を抽出

			//╋ 検索式の認識←「もんだいある and もんだい or 見取り図 and now:date」
			var rex_and = new Regex(@"\s+and\s+|\s+&&\s+"		, RegexOptions.IgnoreCase);
			var rex_or  = new Regex(@"\s+or\s+|\s+\|\|\s+"		, RegexOptions.IgnoreCase);
			var rex_not = new Regex(@"^(not|!)\s+"				, RegexOptions.IgnoreCase);
			var rex_scp = new Regex(@"^(?<e>name|なまえ|名前|title|タイトル|ext|拡張子|content|内容|size|サイズ|modified|更新(日時)?|added|作成(日時)?|\s)+(?<o>//|>=|<=|=|>|<)\s*(?<v>.+?)$");
			// Reset to Preference.search_options_implicit before any term is parsed; each
			// CreateRegex call below receives it.
			RegexTool.prev_options = Preference.search_options_implicit;
			// Splitting on OR first and AND second makes AND bind tighter: "a and b or c" becomes
			// [[a, b], [c]].
			var ors = rex_or.Split(src);
			equations = new SearchEquation[ors.Length][];
			for(int p = 0 ; p < ors.Length ; p++)
			{
				var ands = rex_and.Split(ors[p]);
				equations[p] = new SearchEquation[ands.Length];
				for(int q = 0 ; q < ands.Length ; q++)
				{
					wholetxt = ands[q];
					var eq = new SearchEquation();
					match = rex_not.Match(wholetxt);
					if(match.Success)
					{
						// result false marks the term as negated; EvalEquation then counts an
						// element as a hit when the test fails.
						eq.result = false;
						wholetxt = wholetxt.Substring(match.Index + match.Length);
					}
					match = rex_scp.Match(wholetxt);
					if(match.Success)
					{
						// Each captured name ORs its flag into element, so "name title = x" tests
						// both. Whitespace captures match no case and add nothing.
						foreach(Capture capture in match.Groups["e"].Captures)
						{
							switch(capture.Value.ToLower())
							{
								case "name":
								case "なまえ":
								case "名前":	eq.element |= SearchElement.name;		break;
								case "タイトル":
								case "title":	eq.element |= SearchElement.title;		break;
								case "ext":
								case "拡張子":	eq.element |= SearchElement.ext;		break;
								case "内容":
								case "content":	eq.element |= SearchElement.content;	break;
								case "size":
								case "サイズ":	eq.element |= SearchElement.size;		break;
								case "modified":
								case "更新日時":
								case "更新":	eq.element |= SearchElement.modified;	break;
								case "added":
								case "作成日時":
								case "作成":	eq.element |= SearchElement.added;		break;
							}
						}
						// Reached when every capture was whitespace, so no element was named.
						if(eq.element == SearchElement.none) return FindResult.SyntaxError;// 属性なし
						switch(match.Groups["o"].Value)
						{
							case "//":
								if((eq.rex = RegexTool.CreateRegex(Unescape(match.Groups["v"].Value)	, RegexTool.prev_options)) != null)
									 eq.op = SearchOperator.REGEX;
								else
									return FindResult.RegexError;			// 正規表現エラー
								break;
							case "=":		eq.op = SearchOperator.EQ;		break;
							case ">":		eq.op = SearchOperator.GT;		break;
							case "<":		eq.op = SearchOperator.LT;		break;
							case ">=":		eq.op = SearchOperator.GE;		break;
							case "<=":		eq.op = SearchOperator.LE;		break;
						}
						// Regex terms keep their compiled rex. Date values are rewritten as
						// yyyy/MM/dd HH:mm and sizes as 16 hex digits, so the case-insensitive
						// string comparison in EvalEquation orders them: 255 becomes
						// 00000000000000FF, which sorts below 0000000000000100 (256). The checks
						// use ==, so a term naming several elements keeps its unescaped raw value.
						if(eq.op == SearchOperator.REGEX)
						{
						}
						else if(eq.element == SearchElement.modified || eq.element == SearchElement.added)
						{
							//(更新|作成)日時
							if(DateTime.TryParse(match.Groups["v"].Value, out DateTime dt))
								 eq.v = dt.ToString("yyyy/MM/dd HH:mm");
							else
								 return FindResult.DateTimeError;		// 日時書式エラー
						}
						else if(eq.element == SearchElement.size)
						{
							//サイズ
							if(long.TryParse(match.Groups["v"].Value, out long lint))
								eq.v = lint.ToString("X16");
							else
								return FindResult.LongIntError;			// 整数書式エラー
						}
						else
							eq.v = Unescape(match.Groups["v"].Value);
					}
					else
					{
						// A term with no element prefix becomes a regex over the default elements:
						// 1 selects name, 2 selects content, and anything else selects all.
						eq.rex = RegexTool.CreateRegex(Unescape(wholetxt) , RegexTool.prev_options);
						if(eq.rex != null)
						{
							switch(Preference.search_options_default_elements)
							{
								case 1	: eq.element = SearchElement.name;		break;
								case 2	: eq.element = SearchElement.content;	break;
								default	: eq.element = SearchElement.all;		break;
							}
							eq.op = SearchOperator.REGEX;
						}
						else
							return FindResult.RegexError;					// 正規表現エラー
					}
					equations[p][q] = eq;
				}
			}
			// Reached only when every term parsed; each failure above returns at once.
			return FindResult.Success;
		}

		//--------------------------------------
		//●名前/タイトル/・・/本文の検索(ファイラー)
		//--------------------------------------
		private bool HasElement(SearchElement e , byte x)
			=> ((byte)e & x) != 0;

		/// <summary>
		/// Walks the element bits 1 through 64 and returns true at the first selected element that
		/// satisfies the test, so several elements in one term are ORed. With a negated term this
		/// means any element that fails the test counts: for "not name // tmp" on "a.txt" the regex
		/// misses, match is false, equals result false, and the term holds.
		/// </summary>
		private bool EvalEquation(SearchEquation eq , FileNode inFile)
		{
			//検索対象となる文字列
			string text;
			string filepath = inFile.FullPath;
			bool match;
			//対象属性を評価
			for(byte x = 1 ; x <= 64 ; x <<= 1)
			{
				if(HasElement(eq.element , x))
				{
					// Elements that produce empty text are skipped entirely. That covers content
					// for non-memo files and size for folders, so such elements can never satisfy
					// a term, negated or not.
					text = "";
					switch((SearchElement)x)
					{
						case SearchElement.name		: text = inFile.FileName											; break;
						case SearchElement.title	: text = inFile.Title												; break;
						case SearchElement.ext		: text = inFile.Ext													; break;
						case SearchElement.content	: if(inFile.type == FileType.Memo) text = FileTool.Load(filepath)	; break;
						// Formatted as 16 hex digits so it compares as text against the value
						// ParseSearchText stored in the same form.
						case SearchElement.size		: if(inFile.IsFile) text = FileTool.GetFileLengthL(filepath).ToString("X16")			; break;
						case SearchElement.modified	: text = FileTool.GetModifiedDate(filepath)							; break;
						case SearchElement.added	: text = FileTool.GetAddedDate(filepath)							; break;
					}
					if(text.Length != 0)
					{
						// The starting value is the opposite of result, so an operator that no
						// case handles never counts as a hit.
						match = !eq.result;
						switch(eq.op)
						{
							case SearchOperator.REGEX	: match = eq.rex.IsMatch(text);						break;
							case SearchOperator.EQ		: match = string.Compare(text , eq.v , true) == 0;	break;
							case SearchOperator.GT		: match = string.Compare(text , eq.v , true) >  0;	break;
							case SearchOperator.LT		: match = string.Compare(text , eq.v , true) <  0;	break;
							case SearchOperator.GE		: match = string.Compare(text , eq.v , true) >= 0;	break;
							case SearchOperator.LE		: match = string.Compare(text , eq.v , true) <= 0;	break;
						}
						if(match == eq.result) return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Evaluates the OR of AND groups. Each group stops at its first failing term, and the
		/// first group that passes returns true. A null equations returns false.
		/// </summary>
		private bool IsMatch(FileNode inFile)
		{
			if(equations != null)
			{
				foreach(var ands in equations)
				{
					//検索条件
					bool match = true;
					foreach(var eq in ands)
						if(!(match &= EvalEquation(eq , inFile))) break;
					//結果のリストを構築
					if(match) return true;
				}
			}
			return false;
		}

		//--------------------------------------
		//●マッチしたファイル名をリストへ(ファイラー)
		//--------------------------------------
		private void ScanFile(FileNode inFile , List<ListViewItem> buffer)
		{
			// Nodes that do not exist are skipped together with their children. The what filter
			// only decides whether this node is added; folders are still descended even when their
			// own type fails it.
			if(inFile.Exists)
			{
				if(what_rex == null || what_rex.IsMatch(FileTypeName[(int)inFile.type]))
				{
					if(IsMatch(inFile))
						buffer.Add(NewListViewItem(inFile));
				}
				if(inFile.IsFolder)
					foreach(var f in inFile.Items) ScanFile(f , buffer);
			}
		}

		//--------------------------------------
		//●全てのファイルの検索(ファイラー)
		//--------------------------------------
		private void AllFiles(FileNode inFile , List<ListViewItem> buffer)
		{
			// Lists every non-folder node under the given one, with no existence check and no
			// filtering.
			if(inFile.IsFolder)
			{
				foreach(var f in inFile.Items) AllFiles(f , buffer);
			}
			else
				buffer.Add(NewListViewItem(inFile));
		}

		//--------------------------------------
		//●リストに入れる１行を構築
		//--------------------------------------
		private ListViewItem NewListViewItem(FileNode inFile)
		{
			// Built inside Task.Run for both scan and history. Column 1 holds formatted size text
			// from GetFileLength using Preference.filer_aboutsize, while the raw length goes into
			// SubItems[1].Tag and the node into the item's Tag.
			var full_path = inFile.FullPath;
			var item = new ListViewItem(new string[]
						{
							// 0.ファイル名
							inFile.FileName ,
							// 1.サイズ
							FileTool.GetFileLength(inFile , Preference.filer_aboutsize , out long len) ,
							// 2.更新
							FileTool.GetModifiedDate(full_path) ,
							// 3.作成
							FileTool.GetAddedDate(full_path)
						} , inFile.ImageIndex)
			{
				ForeColor = inFile.tree.ForeColor ,
				ToolTipText = full_path ,
				Tag = inFile
			};
			item.SubItems[1].Tag = len;
			return item;
		}

		//--------------------------------------
		//●メモファイルの検索
		//--------------------------------------
		private Regex CombineRegex()
		{
			// Joins every regex term that includes content with "|", ignoring the AND/OR grouping
			// and any negation, and merges their options. "foo and content // bar" therefore
			// yields "foo|bar" when the default elements include content, with one term's
			// IgnoreCase applying to all.
			var bf = new StringBuilder();
			RegexOptions ro = RegexOptions.None;
			if(equations != null)
			{
				foreach(var ands in equations)
				{
					foreach(var eq in ands)
					{
						if(eq.op == SearchOperator.REGEX && HasElement(eq.element , (byte)SearchElement.content))
						{
							if(bf.Length > 0) bf.Append("|");
							bf.Append(eq.rex.ToString());
							ro |= eq.rex.Options;
						}
					}
				}
			}
			if(bf.Length > 0)
			{
				try
				{
					// Returns null when no term qualifies or the joined pattern fails to compile.
					return new Regex(bf.ToString() , ro , TimeSpan.FromSeconds(Preference.regex_timeout));
				}
				catch{}
			}
			return null;
		}

		//--------------------------------------
		//●検索バーを更新
		//--------------------------------------
		private void UpdateComboBox(CommandType inType , FindResult result)
		{
			// Error results paint the search box and raise DispError. NoMatch and Success restore
			// its colour from the replace box.
			switch(result)
			{
				case FindResult.NullObject:
					SearchCombo.ComboBox.BackColor = Color.Pink;
					DispError("Null Object !!!");
					break;
				case FindResult.EmptyKeyword:
					SearchCombo.ComboBox.BackColor = Color.Tomato;
					DispError("検索テキストを入力してください");
					break;
				case FindResult.MultiKeyword:
					SearchCombo.ComboBox.BackColor = Color.Tomato;
					DispError("置換では複数キーワードを指定できません");
					break;
				case FindResult.SyntaxError:
					SearchCombo.ComboBox.BackColor = Color.Tomato;
					DispError("検索書式に誤りがあります");
					break;
				case FindResult.DateTimeError:
					SearchCombo.ComboBox.BackColor = Color.Tomato;
					DispError("日時表記に誤りがあります");
					break;
				case FindResult.LongIntError:
					SearchCombo.ComboBox.BackColor = Color.Tomato;
					DispError("整数表記に誤りがあります");
					break;
				case FindResult.RegexError:
					SearchCombo.ComboBox.BackColor = Color.Tomato;
					DispError("正規表現の表記に誤りがあります");
					break;
				case FindResult.Timeout:
					SearchCombo.ComboBox.BackColor = Color.Tomato;
					DispError("正規表現エンジンがタイムアウトしました");
					break;
				case FindResult.NoMatch:
					SearchCombo.ComboBox.BackColor = ReplaceCombo.ComboBox.BackColor;
					DispError("なにも見つかりません");
					break;
				case FindResult.Success:
					SearchCombo.ComboBox.BackColor = ReplaceCombo.ComboBox.BackColor;
					// On success, history is updated only when Control is not held. For FindNext
					// and FindPrev it is updated only when AlreadyFind returns false, and the
					// replace box history is touched only for the two replace commands.
					if(!HasModifier(ModifierKeys , Keys.Control))
					{
						if((inType != CommandType.FindNext && inType != CommandType.FindPrev) || !AlreadyFind())
						{
							SearchTool.UpdateComboBox(SearchCombo.ComboBox , Preference.search_keys_max);
							if(inType == CommandType.ReplaceAll || inType == CommandType.ReplaceFind)
								SearchTool.UpdateComboBox(ReplaceCombo.ComboBox , Preference.search_keys_max);
						}
					}
					break;
			}
		}

		//--------------------------------------
		//●Preferenceへ書き出し
		//--------------------------------------
		public void SaveComboBox()
		{
			SearchTool.SaveComboBox(SearchCombo.ComboBox  , Preference.search_keywords);
			SearchTool.SaveComboBox(ReplaceCombo.ComboBox , Preference.search_replaces);
		}

		//--------------------------------------
		//●(パブリック)メモ内検索
		//--------------------------------------
		public void Find(string inText)
		{
			// Setting the text first means DoCommand2 parses it, and it enters the history on
			// success like typed input.
			SearchCombo.ComboBox.Text = inText;
			DoCommand2(CommandType.Find);
		}

		//--------------------------------------
		//●(パブリック)全体検索結果
		//--------------------------------------
		public void ReFind()
		{
			// Replays the last whole-scan content regex in the memo; the FindResult is discarded
			// and the search box is not updated.
			if(rex_refind != null)
				MemoFind(rex_refind);
		}

	}

	//【〇】検索式クラス
	public class SearchEquation
	{
		public	SearchOperator	op;
		public	SearchElement	element;
		public	Regex			rex;
		/// <summary>
		/// Comparison value after normalization: a date or hex size string, or the unescaped text.
		/// </summary>
		public	string			v;
		/// <summary>
		/// true means the term must match; false marks a term negated with "not" or "!".
		/// </summary>
		public	bool			result;
		public	SearchEquation()
		{
			element	= SearchElement.none;
			result	= true;
		}
	}

	//【〇】検索ユーティリティ
	public class SearchTool
	{
		//--------------------------------------
		//●検索テキストボックスを更新
		//--------------------------------------
		public static void UpdateComboBox(ComboBox inCombo , int max)
		{
			// Empty text leaves the history untouched. Otherwise case-insensitive duplicates are
			// removed, the text is put first and the list is cut to max. Items ["Foo", "bar"] with
			// text "foo" become ["foo", "bar"] with index 0 selected.
			if(inCombo.Text.Length == 0) return;
			inCombo.BeginUpdate();
			var txt = inCombo.Text;
			int i = 0;
			for( ; i < inCombo.Items.Count ; )
			{
				if(string.Compare(txt , (string)inCombo.Items[i] , true) == 0)
					 inCombo.Items.RemoveAt(i);
				else i++;
			}
			inCombo.Items.Insert(0 , txt);
			while(inCombo.Items.Count > max) inCombo.Items.RemoveAt(max);
			inCombo.SelectedIndex = 0;
			inCombo.EndUpdate();
		}

		//--------------------------------------
		//●検索テキストボックスの項目を削除
		//--------------------------------------
		public static void RemoveComboItem(ComboBox inCombo)
		{
			int i;
			// Acts only when an item is selected. The item now at the same index is selected, or
			// the last one if the removed item was at the end, and the text is cleared once the
			// list is empty.
			if((i = inCombo.SelectedIndex) >= 0)
			{
				inCombo.Items.RemoveAt(i);
				if(inCombo.Items.Count > 0)
					inCombo.SelectedIndex = Math.Min(i , inCombo.Items.Count - 1);
				else
					inCombo.Text = "";
			}
		}

		//--------------------------------------
		//●(クラスメソッド)Preferenceへ書き出し
		//--------------------------------------
		public static void SaveComboBox(ComboBox inCombo , List<string> inList)
		{
			//△要素を格納
			inList.Clear();
			// Replaces the list contents with the combo items in display order.
			foreach(string txt in inCombo.Items) inList.Add(txt);
		}

		//--------------------------------------
		//●オプションの挿入
		//--------------------------------------
		public static bool InsertOption(ComboBox inCombo , CommandType inType , bool isFiler)
		{
			// The option letter is the last character of the command name, so InsertOption_r gives
			// "r".
			var name = inType.ToString();
			name = name.Substring(name.Length-1 , 1);
			int pos;
			if(isFiler)
				pos = 0;
			else
			{
				var rex_and = new Regex(@"\s(and|or|not|&&|\|\|)\s+"																				, RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
				var rex_cmp = new Regex(@"\s*(name|なまえ|名前|title|タイトル|ext|拡張子|content|内容|size|サイズ|modified|更新(日時)?|added|作成(日時)?|\s)+(//|>=|<=|=|>|<)\s*"	, RegexOptions.IgnoreCase);
				// With RightToLeft the search runs leftwards from the caret, finding the nearest
				// operator keyword before it; pos becomes the start of the term under the caret,
				// or 0 when there is none.
				var match = rex_and.Match(inCombo.Text, inCombo.SelectionStart);
				pos = match.Success ? match.Index + match.Length : 0;
				match = rex_cmp.Match(inCombo.Text, pos);
				if(match.Success && match.Index == pos)
				{
					// Group 4 is the operator. A term starting with an element prefix accepts
					// options only after "//"; comparison operators return false.
					if(match.Groups[4].Value == "//")
						pos = match.Index + match.Length;
					else
						return false;
				}
			}
			var rex = new Regex(@"\s*@([rnwqismb]+)\s"																										, RegexOptions.IgnoreCase);
			var m = rex.Match(inCombo.Text , pos);
			// An existing "@letters " group at pos gets the letter appended, and a letter already
			// there returns false. Otherwise "@x " is inserted. For "foo and bar" with the caret
			// at the end and option r, pos is 8, the text becomes "foo and @r bar", and the caret
			// lands at 10, right after the r.
			if(m.Success && m.Index == pos)
			{
				if(m.Groups[1].Value.ToLower().Contains(name))
				{
					return false;
				}
				pos = m.Groups[1].Index + m.Groups[1].Length;
				inCombo.Text = inCombo.Text.Insert(pos , name);
				pos += 1;
			}
			else
			{
				inCombo.Text = inCombo.Text.Insert(pos , string.Format("@{0} " , name));
				pos += 2;
			}
			inCombo.SelectionLength = 0;
			inCombo.SelectionStart	= pos;
			return true;
		}

		//--------------------------------------
		//●検索パターンの挿入
		//--------------------------------------
		public static void InsertPattern(ComboBox inCombo , CommandType inType)
		{
			// The selection is removed first and the placeholder goes where it started. For
			// InsertPattern_date, "[now:date]" is inserted and the caret moves 10 characters on,
			// past the closing bracket. An unlisted type inserts "[]".
			int pos = inCombo.SelectionStart;
			int len = inCombo.SelectionLength;
			//選択中の文字列があったら削除
			if(len > 0) inCombo.Text = inCombo.Text.Remove(pos , len);
			//日時置換
			string name = "";
			switch(inType)
			{
				case CommandType.InsertPattern_name:	name = "name"	; break;
				case CommandType.InsertPattern_titl:	name = "title"	; break;
				case CommandType.InsertPattern_ext:		name = "ext"	; break;
				case CommandType.InsertPattern_now:		name = "now"	; break;
				case CommandType.InsertPattern_date:	name = "now:date"; break;
				case CommandType.InsertPattern_time:	name = "now:time"; break;
				case CommandType.InsertPattern_num:		name = "num:01"	; break;
			}
			inCombo.Text = inCombo.Text.Insert(pos , string.Format("[{0}]" , name));
			inCombo.SelectionStart	= pos + name.Length + 2;
			inCombo.SelectionLength	= 0;
		}

	}

}
