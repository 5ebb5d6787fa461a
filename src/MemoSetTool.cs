/*
 * Turns the extension lists in the preferences into regexes that sort paths by file kind, and
 * styles an Azuki editor control from a MemoSet. SetupDictionary must run before GetFileType or
 * IsMemo, because it creates file_rex and fills it by position: the joined memo extensions at
 * index 0, viewer extensions at 1 and browser extensions at 2. It also gives each memo set with
 * extensions its own rex_ext, which FindMemoSetFromExt relies on through ExtIsMatch. SetMemoSet
 * applies a set's font, display flags, colours, markings and highlighter, and then applies word
 * wrap through SetWordWrap.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Sgry.Azuki;
using Sgry.Azuki.Highlighter;
using Sgry.Azuki.WinForms;

namespace SYRIREL
{
	public class MemoSetTool
	{
		/// <summary>
		/// Position matters: index 0 is memo, 1 is picture and 2 is browser, and GetFileType reads
		/// them by index in that order.
		/// </summary>
		private static List<Regex>	file_rex;
		/// <summary>
		/// Every memo set's extension pattern joined with "|", so one regex can test whether a path
		/// belongs to any memo set.
		/// </summary>
		public  static string		all_memo_exts;

		// 検索結果のマーキングID
		public  const int			search_result_marking	=30;

		/// <summary>
		/// Rebuilds file_rex from scratch on each call. Sets whose exts is empty are left out of
		/// the joined pattern and are given no rex_ext here.
		/// </summary>
		public static void SetupDictionary()
		{
			file_rex =new List<Regex>();

			StringBuilder	sb =new StringBuilder();
			foreach(MemoSet s in Preference.memosets)
			{
				if (s.exts.Length > 0)
				{
					// The separator goes only between entries, so sets "txt|md" and "ini" join to
					// "txt|md|ini".
					if (sb.Length > 0)
					{
						sb.Append("|");
					}
					sb.Append(s.exts);
					s.rex_ext =CreateRegex(s.exts);
				}
			}
			file_rex.Add(CreateRegex(all_memo_exts =sb.ToString()));
			file_rex.Add(CreateRegex(Preference.viewer_exts));
			file_rex.Add(CreateRegex(Preference.browser_exts));
		}

		/// <summary>
		/// Wraps the alternation in a group anchored to the end of the path after a dot, so
		/// "txt|md" becomes "\.(txt|md)$".
		/// </summary>
		public static Regex CreateRegex(string inPattern)
		{
			return RegexTool.CreateRegex(string.Format("\\.({0})$", inPattern), "ri");
		}

		/// <summary>
		/// Returns the first set in Preference.memosets order whose ExtIsMatch accepts ext, or null
		/// when none does.
		/// </summary>
		public static MemoSet FindMemoSetFromExt(string ext)
		{
			return Preference.memosets.Find(
				(MemoSet s) => { return s.ExtIsMatch(ext); }
				);
		}

		/// <summary>
		/// The checks run in order and the first match wins, so an extension listed both as memo
		/// and as viewer is treated as Memo.
		/// </summary>
		public static FileType GetFileType(string inPath)
		{
			if (IsMemo(inPath))
			{	// メモ
				return FileType.Memo;
			}
			else if (file_rex[1]!=null && file_rex[1].IsMatch(inPath))
			{	// 画像ファイル
				return FileType.Picture;
			}
			else if (file_rex[2]!=null && file_rex[2].IsMatch(inPath))
			{	// ブラウズできる画像形式
				return FileType.Browser;
			}
			else
			{	// その他
				return FileType.Other;
			}
		}

		/// <summary>
		/// Requires SetupDictionary to have run first, because file_rex is created only there.
		/// </summary>
		public static bool IsMemo(string inPath)
		{
			return file_rex[0]!=null && file_rex[0].IsMatch(inPath);
		}

		public static void SetMemoSet(AzukiControl inAzuki, MemoSet inSet, bool wrap)
		{
			inAzuki.Font					=new Font(inSet.f_name, inSet.f_size);

			inAzuki.DrawsFullWidthSpace		=false;
			inAzuki.DrawsSpace				=false;
			inAzuki.HighlightsMatchedBracket=true;
			inAzuki.HRulerIndicatorType		=HRulerIndicatorType.Segment;

			inAzuki.DrawsEolCode			=inSet.eol;
			inAzuki.DrawsEofMark			=inSet.eof;
			inAzuki.DrawsTab				=inSet.tab;
			inAzuki.HighlightsCurrentLine	=inSet.ul;
			inAzuki.ShowsDirtBar			=inSet.dirt;
			inAzuki.HighlightsMatchedBracket=inSet.bra;
			inAzuki.ShowsHRuler				=inSet.ruler;
			inAzuki.ShowsLineNumber			=inSet.lnum;
			inAzuki.LeftMargin				=inSet.left;
			inAzuki.TopMargin				=inSet.top;
			inAzuki.LinePadding				=inSet.lpad;
			inAzuki.TabWidth				=inSet.tabw;
			inAzuki.MarksUri				=inSet.url;
			// indt selects the C-style auto-indent hook; otherwise the generic hook is used.
			inAzuki.AutoIndentHook			=(inSet.indt ? AutoIndentHooks.CHook : AutoIndentHooks.GenericHook);

			// A fresh scheme replaces the previous one, so no colours from a set applied earlier
			// carry over.
			inAzuki.ColorScheme				=new ColorScheme();
			inAzuki.ColorScheme.BackColor		=inSet.bg_text;
			inAzuki.ColorScheme.ForeColor		=inSet.fg_text;
			inAzuki.ColorScheme.SelectionBack	=inSet.bg_sel;
			inAzuki.ColorScheme.SelectionFore	=inSet.fg_sel;
			inAzuki.ColorScheme.LineNumberBack	=inSet.bg_line;
			inAzuki.ColorScheme.LineNumberFore	=inSet.fg_line;
			inAzuki.ColorScheme.HRulerIndicator	=inSet.bg_indct;
			inAzuki.ColorScheme.MatchedBracketBack	=inSet.bg_bra;
			inAzuki.ColorScheme.MatchedBracketFore	=inSet.fg_bra;
			inAzuki.ColorScheme.EolColor			=inSet.fg_eol;
			inAzuki.ColorScheme.EofColor			=inSet.fg_eof;
			inAzuki.ColorScheme.HighlightColor		=inSet.fg_ul;
			inAzuki.ColorScheme.DirtyLineBar		=inSet.fg_dirt;
			inAzuki.ColorScheme.CleanedLineBar		=inSet.fg_clean;

			// 独自のマーキング方法
			inAzuki.ColorScheme.SetMarkingDecoration(search_result_marking, new BgColorTextDecoration(inSet.bg_search));
			inAzuki.ColorScheme.SetMarkingDecoration(Marking.Uri, new UnderlineTextDecoration(LineStyle.Waved, Color.Transparent));

			// ハイライトの設定
			if (inSet.IsAzuki)
			{
				// Per-class colours are copied only for built-in Azuki types; the User type hands
				// the same highlight list to UserHighlighter instead.
				foreach(HighlightParameter h in inSet.highlights)
				{
					inAzuki.ColorScheme.SetColor(h.klass, h.ForeColor, h.BackColor);
				}
			}

			// A type not listed here leaves the control's current highlighter unchanged.
			switch (inSet.type)
			{
			case MemoSetType.None:
				inAzuki.Highlighter	=null;
				break;
			case MemoSetType.Azuki_XML:
				inAzuki.Highlighter	=Highlighters.Xml;
				break;
			case MemoSetType.Azuki_INI:
				inAzuki.Highlighter	=Highlighters.Ini;
				break;
			case MemoSetType.Azuki_CPP:
				inAzuki.Highlighter	=Highlighters.Cpp;
				break;
			case MemoSetType.Azuki_CS:
				inAzuki.Highlighter	=Highlighters.CSharp;
				break;
			case MemoSetType.Azuki_JAVA:
				inAzuki.Highlighter	=Highlighters.Java;
				break;
			case MemoSetType.Azuki_JAVASCRIPT:
				inAzuki.Highlighter	=Highlighters.JavaScript;
				break;
			case MemoSetType.Azuki_RUBY:
				inAzuki.Highlighter	=Highlighters.Ruby;
				break;
			case MemoSetType.Azuki_PYTHON:
				inAzuki.Highlighter	=Highlighters.Python;
				break;
			case MemoSetType.User:
				// Receives the scheme built above, so the user highlighter shares the colours just
				// set.
				inAzuki.Highlighter	=new UserHighlighter(inSet.highlights, inAzuki.ColorScheme);
				break;
			}
			SetWordWrap(inAzuki, wrap);
		}

		/// <summary>
		/// When b is true, wrapping replaces horizontal scrolling. ViewWidth is reset to the
		/// current client width so lines wrap at the visible edge, then the scroll range is
		/// recomputed and the control repainted.
		/// </summary>
		public static void SetWordWrap(AzukiControl inAzuki, bool b)
		{
			inAzuki.ShowsHScrollBar	=!b;
			inAzuki.ViewType		=(b ? ViewType.WrappedProportional : ViewType.Proportional);
			inAzuki.ViewWidth		=inAzuki.ClientSize.Width;
			inAzuki.UpdateScrollBarRange();
			inAzuki.Invalidate();
		}
	}
}
