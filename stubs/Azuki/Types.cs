// Stand-in for the Azuki editor control, written for SYRIREL: interfaces, actions, colours and view settings.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Sgry.Azuki
{
	/// <summary>What key bindings, actions and indent hooks get to work on.</summary>
	public interface IUserInterface
	{
		Document Document { get; }
		int TabWidth { get; }
		bool IsReadOnly { get; }
		int CaretIndex { get; }
		string GetSelectedText();
		void SetSelection(int anchor, int caret);
		void ScrollToCaret();
	}

	public delegate void ActionProc(IUserInterface ui);

	/// <summary>Mouse event data; Index is the character under the pointer.</summary>
	public interface IMouseEventArgs
	{
		int Index { get; }
		Point Location { get; }
		MouseButtons Button { get; }
		int Clicks { get; }
		bool Shift { get; }
		bool Control { get; }
		bool Alt { get; }
		bool Handled { get; set; }
	}

	public interface IView
	{
		/// <summary>Virtual position of index: X = column * HRulerUnitWidth (tabs to TabWidth stops, wide chars 2 columns), Y = line * LineHeight.</summary>
		Point GetVirPosFromIndex(int index);
		int HRulerUnitWidth { get; }
		int LineHeight { get; }
		void SetDesiredColumn();
	}

	/// <summary>Edits on the lines the selection touches (one undo step each).</summary>
	public static class Actions
	{
		static readonly char[] blanks = { ' ', '\t', '\u3000' };

		public static void TrimLeadingSpace(IUserInterface ui) => EditSelectedLines(ui, (l, tw) => l.TrimStart(blanks));
		public static void TrimTrailingSpace(IUserInterface ui) => EditSelectedLines(ui, (l, tw) => l.TrimEnd(blanks));
		public static void ConvertTabsToSpaces(IUserInterface ui) => EditSelectedLines(ui, TabsToSpaces);
		public static void ConvertSpacesToTabs(IUserInterface ui) => EditSelectedLines(ui, SpacesToTabs);

		static void EditSelectedLines(IUserInterface ui, Func<string, int, string> edit)
		{
			if (ui.IsReadOnly) return;
			var doc = ui.Document;
			doc.GetSelection(out int b, out int e);
			int first = doc.GetLineIndexFromCharIndex(b), last = doc.GetLineIndexFromCharIndex(e);
			if (e > b && last > first && doc.GetLineHeadIndex(last) == e) last--;   // selection ends at a line head
			int begin = doc.GetLineHeadIndex(first);
			int end = doc.GetLineHeadIndex(last) + doc.GetLineContent(last).Length;
			var sb = new StringBuilder();
			for (int i = first; i <= last; i++)
			{
				int head = doc.GetLineHeadIndex(i), lineEnd = head + doc.GetLineContent(i).Length;
				sb.Append(edit(doc.GetLineContent(i), Math.Max(1, ui.TabWidth)));
				if (i < last) sb.Append(doc.GetTextInRange(lineEnd, doc.GetLineHeadIndex(i + 1)));   // keep each line end
			}
			string result = sb.ToString();
			if (result == doc.GetTextInRange(begin, end)) return;
			doc.BeginUndo();
			doc.Replace(result, begin, end);
			doc.SetSelection(begin, begin + result.Length);
			doc.EndUndo();
		}

		static string TabsToSpaces(string line, int tabWidth)
		{
			var sb = new StringBuilder();
			int col = 0;
			foreach (char c in line)
			{
				if (c == '\t') { int n = tabWidth - col % tabWidth; sb.Append(' ', n); col += n; }
				else { sb.Append(c); col += TextUtil.Columns(c); }
			}
			return sb.ToString();
		}

		static string SpacesToTabs(string line, int tabWidth)
		{
			var sb = new StringBuilder();
			int col = 0, spaces = 0;
			foreach (char c in line)
			{
				if (c == ' ')
				{
					spaces++; col++;
					if (col % tabWidth == 0) { sb.Append(spaces > 1 ? "\t" : " "); spaces = 0; }
				}
				else if (c == '\t') { spaces = 0; sb.Append('\t'); col += tabWidth - col % tabWidth; }
				else { sb.Append(' ', spaces); spaces = 0; sb.Append(c); col += TextUtil.Columns(c); }
			}
			return sb.Append(' ', spaces).ToString();
		}
	}

	internal static class TextUtil
	{
		/// <summary>Columns a character takes: 2 for East Asian wide ones, 0 for a low surrogate.</summary>
		public static int Columns(char c)
		{
			if (char.IsLowSurrogate(c)) return 0;
			if (char.IsHighSurrogate(c)) return 2;
			if (c < 0x1100) return 1;
			if (c <= 0x115F || (c >= 0x2E80 && c <= 0xA4CF) || (c >= 0xAC00 && c <= 0xD7A3) || (c >= 0xF900 && c <= 0xFAFF)
			    || (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60) || (c >= 0xFFE0 && c <= 0xFFE6)) return 2;
			return 1;
		}

		/// <summary>Column of index within its line (tabs to tabWidth stops).</summary>
		public static int ColumnOf(Document doc, int index, int tabWidth)
		{
			int head = doc.GetLineHeadIndex(doc.GetLineIndexFromCharIndex(index)), col = 0;
			tabWidth = Math.Max(1, tabWidth);
			for (int i = head; i < index; i++)
				col += doc[i] == '\t' ? tabWidth - col % tabWidth : Columns(doc[i]);
			return col;
		}
	}

	/// <summary>Called for Enter; returns true when it inserted the line end itself.</summary>
	public delegate bool AutoIndentHook(IUserInterface ui, char ch);

	public static class AutoIndentHooks
	{
		/// <summary>New line with the indentation of the current line.</summary>
		public static readonly AutoIndentHook GenericHook = (ui, ch) => NewLine(ui, ch, false);
		/// <summary>Like GenericHook, one tab deeper after a line ending in '{'.</summary>
		public static readonly AutoIndentHook CHook = (ui, ch) => NewLine(ui, ch, true);

		static bool NewLine(IUserInterface ui, char ch, bool braces)
		{
			if (ch != '\n' && ch != '\r') return false;
			var doc = ui.Document;
			doc.GetSelection(out int b, out int e);
			int head = doc.GetLineHeadIndex(doc.GetLineIndexFromCharIndex(b)), i = head;
			while (i < b && (doc[i] == ' ' || doc[i] == '\t' || doc[i] == '\u3000')) i++;
			string indent = doc.GetTextInRange(head, i);
			if (braces && doc.GetTextInRange(head, b).TrimEnd().EndsWith("{")) indent += "\t";
			doc.Replace(doc.EolCode + indent, b, e);
			return true;
		}
	}

	[Flags]
	public enum DrawingOption
	{
		None = 0,
		DrawsSpace = 0x1,
		DrawsFullWidthSpace = 0x2,
		DrawsTab = 0x4,
		DrawsEol = 0x8,
		HighlightCurrentLine = 0x10,
		ShowsLineNumber = 0x20,
		ShowsHRuler = 0x40,
		ShowsDirtBar = 0x80,
		HighlightsMatchedBracket = 0x100,
		DrawsEof = 0x200,
	}

	public enum ViewType { Proportional, WrappedProportional }

	public enum HRulerIndicatorType { Position, Segment, CharInverse }

	public enum LineStyle { None, Solid, Dotted, Dashed, Waved, Double }

	/// <summary>Classes of characters a highlighter assigns; values above the named ones are free for user classes.</summary>
	public enum CharClass : byte
	{
		Normal, Number, String, Comment, DocComment, Keyword, Keyword2, Keyword3, Macro, Character,
		Type, Regex, Annotation, Selecter, Property, Value, ElementName, Entity, Attribute, AttributeValue,
		EmbededScript, Delimiter, CDataSection, Heading1, Heading2, Heading3, Heading4, Heading5, Heading6,
		IndexLine, AddedLine, DeletedLine,
	}

	public class FontInfo
	{
		public FontInfo() { Name = SystemFonts.DefaultFont.Name; Size = (int)SystemFonts.DefaultFont.Size; }
		public FontInfo(Font font) { Name = font.Name; Size = (int)Math.Round(font.Size); Style = font.Style; }
		public FontInfo(string name, int size, FontStyle style) { Name = name; Size = size; Style = style; }
		public string Name { get; set; }
		public int Size { get; set; }
		public FontStyle Style { get; set; }
		public Font ToFont() => new Font(Name, Size, Style);
	}

	public abstract class TextDecoration { }

	public class BgColorTextDecoration : TextDecoration
	{
		public BgColorTextDecoration(Color background) { BackgroundColor = background; }
		public Color BackgroundColor { get; set; }
	}

	public class UnderlineTextDecoration : TextDecoration
	{
		public UnderlineTextDecoration(LineStyle lineStyle, Color lineColor) { LineStyle = lineStyle; LineColor = lineColor; }
		public LineStyle LineStyle { get; set; }
		public Color LineColor { get; set; }
	}

	/// <summary>Colours of the editor. The stand-in paints ForeColor and BackColor; the rest is kept.</summary>
	public class ColorScheme
	{
		readonly Color[] fore = new Color[256], back = new Color[256];
		readonly Dictionary<int, TextDecoration> decorations = new Dictionary<int, TextDecoration>();
		Color foreColor = SystemColors.WindowText, backColor = SystemColors.Window;

		internal event EventHandler ColorsChanged;

		public Color ForeColor { get => foreColor; set { foreColor = value; ColorsChanged?.Invoke(this, EventArgs.Empty); } }
		public Color BackColor { get => backColor; set { backColor = value; ColorsChanged?.Invoke(this, EventArgs.Empty); } }
		public Color SelectionFore { get; set; } = SystemColors.HighlightText;
		public Color SelectionBack { get; set; } = SystemColors.Highlight;
		public Color LineNumberFore { get; set; } = Color.Gray;
		public Color LineNumberBack { get; set; } = Color.WhiteSmoke;
		public Color HRulerIndicator { get; set; } = Color.Black;
		public Color MatchedBracketFore { get; set; } = Color.Empty;
		public Color MatchedBracketBack { get; set; } = Color.LightBlue;
		public Color EolColor { get; set; } = Color.Silver;
		public Color EofColor { get; set; } = Color.Silver;
		public Color HighlightColor { get; set; } = Color.Navy;
		public Color DirtyLineBar { get; set; } = Color.Orange;
		public Color CleanedLineBar { get; set; } = Color.LimeGreen;

		public void SetColor(CharClass klass, Color foreColor, Color backColor)
		{
			fore[(byte)klass] = foreColor;
			back[(byte)klass] = backColor;
		}

		/// <summary>What SetColor stored for klass (Color.Empty for both if nothing was).</summary>
		public void GetColor(CharClass klass, out Color foreColor, out Color backColor)
		{
			foreColor = fore[(byte)klass];
			backColor = back[(byte)klass];
		}

		public void SetMarkingDecoration(int markingID, TextDecoration decoration) { decorations[markingID] = decoration; }
		public TextDecoration GetMarkingDecoration(int markingID) => decorations.TryGetValue(markingID, out var d) ? d : null;
	}
}
