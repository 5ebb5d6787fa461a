// Stand-in for the Azuki editor control, written for SYRIREL: the document model (text, selection, undo, search, markings).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Sgry.Azuki
{
	public delegate void ContentChangedEventHandler(object sender, ContentChangedEventArgs e);
	public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

	public class ContentChangedEventArgs : EventArgs
	{
		public ContentChangedEventArgs(int index, string oldText, string newText)
		{
			Index = index; OldText = oldText; NewText = newText;
		}
		public int Index { get; }
		public string OldText { get; }
		public string NewText { get; }
	}

	public class SelectionChangedEventArgs : EventArgs
	{
		public SelectionChangedEventArgs(int oldAnchor, int oldCaret, bool byContentChanged)
		{
			OldAnchor = oldAnchor; OldCaret = oldCaret; ByContentChanged = byContentChanged;
		}
		public int OldAnchor { get; }
		public int OldCaret { get; }
		public bool ByContentChanged { get; }
	}

	public class SearchResult
	{
		public SearchResult(int begin, int end) { Begin = begin; End = end; }
		public int Begin { get; }
		public int End { get; }
	}

	/// <summary>Marking IDs (0..31); Uri marks URLs when MarksUri is on.</summary>
	public static class Marking
	{
		public const int Uri = 0;
		static readonly Dictionary<int, MarkingInfo> infos = new Dictionary<int, MarkingInfo>
			{ { Uri, new MarkingInfo(Uri, "URI") } };

		public static void Register(MarkingInfo info)
		{
			if (info == null) throw new ArgumentNullException(nameof(info));
			lock (infos) infos[info.ID] = info;
		}
		public static MarkingInfo GetMarkingInfo(int id)
		{
			lock (infos) return infos.TryGetValue(id, out var i) ? i : null;
		}
	}

	public class MarkingInfo
	{
		public MarkingInfo(int id, string name) { ID = id; Name = name; }
		public int ID { get; }
		public string Name { get; }
	}

	public class WatchPattern
	{
		public WatchPattern(int markingID, Regex pattern) { MarkingID = markingID; Pattern = pattern; }
		public int MarkingID { get; }
		public Regex Pattern { get; set; }
	}

	public class WatchPatternSet
	{
		readonly Dictionary<int, WatchPattern> map = new Dictionary<int, WatchPattern>();
		/// <summary>Registers the pattern, replacing the one with the same marking ID.</summary>
		public void Register(WatchPattern pattern) { map[pattern.MarkingID] = pattern; }
		public WatchPattern Get(int markingID) { return map.TryGetValue(markingID, out var p) ? p : null; }
		public void Unregister(int markingID) { map.Remove(markingID); }
		public void Clear() { map.Clear(); }
	}

	/// <summary>
	/// Text of the editor. Indexes are UTF-16 offsets into Text; "\r\n", "\r" and "\n" all end a line.
	/// Selection is kept as anchor and caret (either order).
	/// </summary>
	public class Document
	{
		sealed class Edit
		{
			public int Index; public string Old, New;
			public int AnchorBefore, CaretBefore, AnchorAfter, CaretAfter;
		}

		string text = "";
		int anchor, caret;
		string eolCode = "\r\n";
		List<int> lineHeads;
		readonly Stack<List<Edit>> undo = new Stack<List<Edit>>(), redo = new Stack<List<Edit>>();
		List<Edit> group;
		int groupDepth;
		Edit lastTyped;
		bool inHistory;

		static readonly Regex uriRegex = new Regex(
			@"(?:https?|ftps?|file)://[-A-Za-z0-9_.!~*'();/?:@&=+$,%#\[\]]*[-A-Za-z0-9_/~*@&=+$%#]",
			RegexOptions.IgnoreCase);

		public event ContentChangedEventHandler ContentChanged;
		public event SelectionChangedEventHandler SelectionChanged;

		// Raised before the public events, so the view is up to date when they run.
		internal event Action<int, string, string> Replaced;  // begin, old text, new text
		internal event Action SelectionMoved;

		public WatchPatternSet WatchPatterns { get; } = new WatchPatternSet();
		public bool IsDirty { get; set; }
		public bool MarksUri { get; set; }

		public string Text
		{
			get { return text; }
			set
			{
				value = value ?? "";
				if (value == text) return;
				Replace(value, 0, text.Length);
				SetSelection(0, 0);
			}
		}

		public int Length => text.Length;
		public char this[int index] => text[index];

		public string EolCode
		{
			get { return eolCode; }
			set
			{
				if (value != "\r\n" && value != "\r" && value != "\n")
					throw new ArgumentException("EolCode must be \"\\r\\n\", \"\\r\" or \"\\n\".");
				eolCode = value;
			}
		}

		// ---- lines

		List<int> Heads
		{
			get
			{
				if (lineHeads == null)
				{
					var h = new List<int> { 0 };
					for (int i = 0; i < text.Length; i++)
					{
						char c = text[i];
						if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
						if (c == '\r' || c == '\n') h.Add(i + 1);
					}
					lineHeads = h;
				}
				return lineHeads;
			}
		}

		public int LineCount => Heads.Count;

		public int GetLineHeadIndex(int lineIndex)
		{
			if (lineIndex < 0 || lineIndex >= LineCount) throw new ArgumentOutOfRangeException(nameof(lineIndex));
			return Heads[lineIndex];
		}

		public int GetLineIndexFromCharIndex(int charIndex)
		{
			if (charIndex < 0 || charIndex > text.Length) throw new ArgumentOutOfRangeException(nameof(charIndex));
			int i = Heads.BinarySearch(charIndex);
			return i >= 0 ? i : ~i - 1;
		}

		/// <summary>Content of the line without its line end.</summary>
		public string GetLineContent(int lineIndex)
		{
			int head = GetLineHeadIndex(lineIndex), end = LineEnd(lineIndex);
			return text.Substring(head, end - head);
		}

		int LineEnd(int lineIndex)
		{
			if (lineIndex + 1 >= LineCount) return text.Length;     // the last line has no line end
			int next = Heads[lineIndex + 1];
			return (next >= 2 && text[next - 2] == '\r' && text[next - 1] == '\n') ? next - 2 : next - 1;
		}

		public string GetTextInRange(int begin, int end)
		{
			CheckRange(begin, end);
			return text.Substring(begin, end - begin);
		}

		void CheckRange(int begin, int end)
		{
			if (begin < 0 || end > text.Length || begin > end)
				throw new ArgumentOutOfRangeException(nameof(begin), $"range [{begin}, {end}) is outside [0, {text.Length}]");
		}

		// ---- selection

		public int AnchorIndex => anchor;
		public int CaretIndex => caret;

		/// <summary>begin &lt;= end whatever the direction of the selection.</summary>
		public void GetSelection(out int begin, out int end)
		{
			begin = Math.Min(anchor, caret);
			end = Math.Max(anchor, caret);
		}

		public string GetSelectedText()
		{
			GetSelection(out int b, out int e);
			return text.Substring(b, e - b);
		}

		/// <summary>Selects from anchor to caret (clamped to the text); no scrolling.</summary>
		public void SetSelection(int anchor, int caret)
		{
			anchor = Math.Max(0, Math.Min(anchor, text.Length));
			caret = Math.Max(0, Math.Min(caret, text.Length));
			if (anchor == this.anchor && caret == this.caret) return;
			int oa = this.anchor, oc = this.caret;
			this.anchor = anchor; this.caret = caret;
			SelectionMoved?.Invoke();
			SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(oa, oc, false));
		}

		// ---- editing

		/// <summary>Replaces [begin, end) with text. A selection end inside [begin, end] moves to the end of the new text.</summary>
		public void Replace(string text, int begin, int end) { Replace(text, begin, end, false); }

		/// <summary>Replaces the selection.</summary>
		public void Replace(string text)
		{
			GetSelection(out int b, out int e);
			Replace(text, b, e, false);
		}

		internal void Replace(string newText, int begin, int end, bool typing)
		{
			newText = newText ?? "";
			CheckRange(begin, end);
			string old = text.Substring(begin, end - begin);
			if (old.Length == 0 && newText.Length == 0) return;

			int oa = anchor, oc = caret, delta = newText.Length - old.Length;
			text = text.Substring(0, begin) + newText + text.Substring(end);
			lineHeads = null;
			int Move(int p) => p < begin ? p : p > end ? p + delta : begin + newText.Length;
			anchor = Move(anchor); caret = Move(caret);

			Record(new Edit { Index = begin, Old = old, New = newText,
			                  AnchorBefore = oa, CaretBefore = oc, AnchorAfter = anchor, CaretAfter = caret }, typing);
			IsDirty = true;
			Replaced?.Invoke(begin, old, newText);
			ContentChanged?.Invoke(this, new ContentChangedEventArgs(begin, old, newText));
			SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(oa, oc, true));
		}

		// ---- undo

		void Record(Edit e, bool typing)
		{
			if (inHistory) return;
			redo.Clear();
			if (groupDepth > 0) { group.Add(e); lastTyped = null; return; }
			var top = undo.Count > 0 ? undo.Peek() : null;
			if (typing && lastTyped != null && top != null && top.Count == 1 && top[0] == lastTyped
			    && e.Old.Length == 0 && lastTyped.Old.Length == 0
			    && lastTyped.Index + lastTyped.New.Length == e.Index && e.New.IndexOfAny(new[] { '\r', '\n' }) < 0)
			{
				lastTyped.New += e.New;
				lastTyped.AnchorAfter = e.AnchorAfter; lastTyped.CaretAfter = e.CaretAfter;
				return;
			}
			undo.Push(new List<Edit> { e });
			lastTyped = typing ? e : null;
		}

		/// <summary>Edits until the matching EndUndo are undone as one step.</summary>
		public void BeginUndo()
		{
			if (groupDepth++ == 0) group = new List<Edit>();
		}

		public void EndUndo()
		{
			if (groupDepth == 0) return;
			if (--groupDepth == 0) CloseGroup();
		}

		void CloseGroup()
		{
			if (group != null && group.Count > 0) undo.Push(group);
			group = null; groupDepth = 0; lastTyped = null;
		}

		public bool CanUndo => undo.Count > 0 || (group != null && group.Count > 0);
		public bool CanRedo => redo.Count > 0;

		public void Undo()
		{
			if (groupDepth > 0) CloseGroup();
			if (undo.Count == 0) return;
			var step = undo.Pop();
			redo.Push(step);      // before the edits, so their events see CanRedo
			lastTyped = null;
			inHistory = true;
			try
			{
				for (int i = step.Count - 1; i >= 0; i--)
					Replace(step[i].Old, step[i].Index, step[i].Index + step[i].New.Length, false);
				SetSelection(step[0].AnchorBefore, step[0].CaretBefore);
			}
			finally { inHistory = false; }
		}

		public void Redo()
		{
			if (groupDepth > 0) CloseGroup();
			if (redo.Count == 0) return;
			var step = redo.Pop();
			undo.Push(step);
			lastTyped = null;
			inHistory = true;
			try
			{
				foreach (var e in step)
					Replace(e.New, e.Index, e.Index + e.Old.Length, false);
				SetSelection(step[step.Count - 1].AnchorAfter, step[step.Count - 1].CaretAfter);
			}
			finally { inHistory = false; }
		}

		public void ClearHistory()
		{
			undo.Clear(); redo.Clear();
			group = groupDepth > 0 ? new List<Edit>() : null;
			lastTyped = null;
		}

		// ---- search

		/// <summary>First non-empty match starting at or after begin and ending at or before end, or null.</summary>
		public SearchResult FindNext(Regex regex, int begin, int end)
		{
			CheckRange(begin, end);
			if (regex.RightToLeft)
				regex = new Regex(regex.ToString(), regex.Options & ~RegexOptions.RightToLeft, regex.MatchTimeout);
			for (var m = regex.Match(text, begin); m.Success && m.Index + m.Length <= end; m = m.NextMatch())
				if (m.Length > 0) return new SearchResult(m.Index, m.Index + m.Length);
			return null;
		}

		/// <summary>Last non-empty match inside [begin, end), or null.</summary>
		public SearchResult FindPrev(Regex regex, int begin, int end)
		{
			CheckRange(begin, end);
			if (regex.RightToLeft)
			{
				for (var m = regex.Match(text, end); m.Success && m.Index >= begin; m = m.NextMatch())
					if (m.Length > 0 && m.Index + m.Length <= end) return new SearchResult(m.Index, m.Index + m.Length);
				return null;
			}
			SearchResult last = null;
			for (var m = regex.Match(text, begin); m.Success && m.Index + m.Length <= end; m = m.NextMatch())
				if (m.Length > 0) last = new SearchResult(m.Index, m.Index + m.Length);
			return last;
		}

		// ---- markings

		/// <summary>Whether a match of the marking's pattern (URLs for Marking.Uri, else the watch pattern) covers index.</summary>
		public bool IsMarked(int index, int markingID) => FindMarked(index, markingID) != null;

		/// <summary>Text of the marked range covering index, or null.</summary>
		public string GetMarkedText(int index, int markingID) => FindMarked(index, markingID)?.Value;

		/// <summary>
		/// Marks are found fresh on each call by running the marking's regex over only the line
		/// that holds index, so a marked range never crosses a line end. Azuki instead keeps
		/// marking bits for each character in the document and updates them as the text changes.
		/// </summary>
		Match FindMarked(int index, int markingID)
		{
			if (index < 0 || index >= text.Length) return null;
			Regex rx = markingID == Marking.Uri ? (MarksUri ? uriRegex : null) : WatchPatterns.Get(markingID)?.Pattern;
			if (rx == null) return null;
			int line = GetLineIndexFromCharIndex(index), head = Heads[line], lineEnd = LineEnd(line);
			if (rx.RightToLeft) rx = new Regex(rx.ToString(), rx.Options & ~RegexOptions.RightToLeft);
			for (var m = rx.Match(text, head, lineEnd - head); m.Success && m.Index <= index; m = m.NextMatch())
				if (m.Length > 0 && index < m.Index + m.Length) return m;
			return null;
		}
	}
}
