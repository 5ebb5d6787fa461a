// Stand-in for the Azuki editor control, written for SYRIREL: the Windows Forms control (a multi-line TextBox kept in step with its Document).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Sgry.Azuki.Highlighter;

namespace Sgry.Azuki.WinForms
{
	/// <summary>
	/// Editor control. Document is the source of truth; the TextBox underneath shows the same characters at the
	/// same indexes (a lone "\r" is shown as "\n" so that it breaks the line, a one-for-one swap).
	/// Typing, deleting and the TextBox's own selection moves are copied into the Document.
	/// </summary>
	public class AzukiControl : TextBox, IUserInterface
	{
		const int WM_KEYDOWN = 0x100, WM_KEYUP = 0x101, WM_CHAR = 0x102, WM_SYSKEYDOWN = 0x104, WM_CONTEXTMENU = 0x7B;

		static readonly PropertyInfo vBarProp = typeof(TextBoxBase).GetProperty("UIAVScrollBar", BindingFlags.Instance | BindingFlags.NonPublic);
		static readonly PropertyInfo hBarProp = typeof(TextBoxBase).GetProperty("UIAHScrollBar", BindingFlags.Instance | BindingFlags.NonPublic);

		static readonly char[] lineEnds = { '\r', '\n' };

		readonly Document doc = new Document();
		readonly Dictionary<Keys, ActionProc> keyBinds = new Dictionary<Keys, ActionProc>();
		readonly ViewImpl view;
		ColorScheme colorScheme;
		DrawingOption drawingOption = DrawingOption.DrawsTab | DrawingOption.DrawsEol | DrawingOption.DrawsFullWidthSpace
		                              | DrawingOption.ShowsLineNumber | DrawingOption.HighlightsMatchedBracket;
		ViewType viewType = ViewType.Proportional;
		bool showsHScrollBar = true;
		bool pushing;      // the control is writing the Document's state into the TextBox
		bool fromBox;      // the Document is being updated from the TextBox
		bool eatChar;      // a key was handled in ProcessCmdKey: drop its WM_CHAR
		int pendingTop = -1;

		public AzukiControl()
		{
			Multiline = true;
			AcceptsReturn = true;
			AcceptsTab = true;
			WordWrap = false;
			HideSelection = false;
			MaxLength = int.MaxValue;
			ScrollBars = ScrollBars.Both;
			view = new ViewImpl(this);
			doc.Replaced += OnDocumentReplaced;
			doc.SelectionMoved += OnDocumentSelectionMoved;
			ColorScheme = new ColorScheme();
		}

		// ---- document and text

		public Document Document => doc;

		public override string Text
		{
			get => pushing ? base.Text : doc.Text;     // TextBox code run while pushing sees its own text
			set => doc.Text = value;
		}

		public new int TextLength => doc.Length;
		public int CaretIndex => doc.CaretIndex;
		public string GetSelectedText() => doc.GetSelectedText();
		public void SetSelection(int anchor, int caret) => doc.SetSelection(anchor, caret);
		public new void SelectAll() => doc.SetSelection(0, doc.Length);
		public int GetLineIndexFromCharIndex(int charIndex) => doc.GetLineIndexFromCharIndex(charIndex);

		public bool IsReadOnly { get => ReadOnly; set => ReadOnly = value; }

		public new bool CanUndo => doc.CanUndo;
		public bool CanRedo => doc.CanRedo;
		public void ClearHistory() => doc.ClearHistory();

		public new void Undo()
		{
			if (IsReadOnly) return;
			doc.Undo();
			ScrollToCaret();
		}

		public void Redo()
		{
			if (IsReadOnly) return;
			doc.Redo();
			ScrollToCaret();
		}

		public new void Copy()
		{
			string s = doc.GetSelectedText();
			if (s.Length > 0) Clipboard.SetText(s);
		}

		public new void Cut()
		{
			if (IsReadOnly) return;
			doc.GetSelection(out int b, out int e);
			if (b == e) return;
			Clipboard.SetText(doc.GetTextInRange(b, e));
			doc.Replace("", b, e);
			ScrollToCaret();
		}

		/// <summary>Inserts the clipboard text with its line ends changed to the document's EolCode.</summary>
		public new void Paste()
		{
			if (IsReadOnly || !Clipboard.ContainsText()) return;
			string s = Clipboard.GetText().Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", doc.EolCode);
			doc.GetSelection(out int b, out int e);
			doc.Replace(s, b, e);
			ScrollToCaret();
		}

		/// <summary>Binds keyData (key with modifiers) to an action run when the control gets that key.</summary>
		public void SetKeyBind(Keys keyData, ActionProc action)
		{
			if (action == null) keyBinds.Remove(keyData);
			else keyBinds[keyData] = action;
		}

		// ---- view settings (kept; the TextBox paints plain text)

		public IView View => view;
		public IHighlighter Highlighter { get; set; }
		public AutoIndentHook AutoIndentHook { get; set; } = AutoIndentHooks.GenericHook;
		public int TabWidth { get; set; } = 8;
		public int LeftMargin { get; set; }
		public int TopMargin { get; set; }
		public int LinePadding { get; set; }
		public int ViewWidth { get; set; }
		public HRulerIndicatorType HRulerIndicatorType { get; set; } = HRulerIndicatorType.Segment;
		public bool MarksUri { get => doc.MarksUri; set => doc.MarksUri = value; }
		public void UpdateScrollBarRange() { }

		public DrawingOption DrawingOption { get => drawingOption; set => drawingOption = value; }
		bool Opt(DrawingOption o) => (drawingOption & o) != 0;
		void Opt(DrawingOption o, bool on) => drawingOption = on ? drawingOption | o : drawingOption & ~o;
		public bool DrawsSpace { get => Opt(DrawingOption.DrawsSpace); set => Opt(DrawingOption.DrawsSpace, value); }
		public bool DrawsFullWidthSpace { get => Opt(DrawingOption.DrawsFullWidthSpace); set => Opt(DrawingOption.DrawsFullWidthSpace, value); }
		public bool DrawsTab { get => Opt(DrawingOption.DrawsTab); set => Opt(DrawingOption.DrawsTab, value); }
		public bool DrawsEolCode { get => Opt(DrawingOption.DrawsEol); set => Opt(DrawingOption.DrawsEol, value); }
		public bool DrawsEofMark { get => Opt(DrawingOption.DrawsEof); set => Opt(DrawingOption.DrawsEof, value); }
		public bool HighlightsCurrentLine { get => Opt(DrawingOption.HighlightCurrentLine); set => Opt(DrawingOption.HighlightCurrentLine, value); }
		public bool ShowsLineNumber { get => Opt(DrawingOption.ShowsLineNumber); set => Opt(DrawingOption.ShowsLineNumber, value); }
		public bool ShowsHRuler { get => Opt(DrawingOption.ShowsHRuler); set => Opt(DrawingOption.ShowsHRuler, value); }
		public bool ShowsDirtBar { get => Opt(DrawingOption.ShowsDirtBar); set => Opt(DrawingOption.ShowsDirtBar, value); }
		public bool HighlightsMatchedBracket { get => Opt(DrawingOption.HighlightsMatchedBracket); set => Opt(DrawingOption.HighlightsMatchedBracket, value); }

		/// <summary>WrappedProportional wraps lines at the control's width.</summary>
		public ViewType ViewType
		{
			get => viewType;
			set { viewType = value; WordWrap = value == ViewType.WrappedProportional; UpdateScrollBars(); }
		}

		public bool ShowsHScrollBar
		{
			get => showsHScrollBar;
			set { showsHScrollBar = value; UpdateScrollBars(); }
		}

		void UpdateScrollBars() => ScrollBars = showsHScrollBar && !WordWrap ? ScrollBars.Both : ScrollBars.Vertical;

		public FontInfo FontInfo
		{
			get => new FontInfo(Font);
			set { if (value != null) Font = value.ToFont(); }
		}

		/// <summary>Colours; ForeColor and BackColor are applied to the control.</summary>
		public ColorScheme ColorScheme
		{
			get => colorScheme;
			set
			{
				if (value == null) return;
				if (colorScheme != null) colorScheme.ColorsChanged -= OnSchemeChanged;
				colorScheme = value;
				colorScheme.ColorsChanged += OnSchemeChanged;
				OnSchemeChanged(this, EventArgs.Empty);
			}
		}

		void OnSchemeChanged(object sender, EventArgs e)
		{
			if (!colorScheme.BackColor.IsEmpty && base.BackColor != colorScheme.BackColor) base.BackColor = colorScheme.BackColor;
			if (!colorScheme.ForeColor.IsEmpty && base.ForeColor != colorScheme.ForeColor) base.ForeColor = colorScheme.ForeColor;
		}

		public override Color BackColor
		{
			get => base.BackColor;
			set { base.BackColor = value; if (colorScheme != null && colorScheme.BackColor != value) colorScheme.BackColor = value; }
		}

		public override Color ForeColor
		{
			get => base.ForeColor;
			set { base.ForeColor = value; if (colorScheme != null && colorScheme.ForeColor != value) colorScheme.ForeColor = value; }
		}

		// ---- scrolling

		ScrollBar VBar => vBarProp?.GetValue(this) as ScrollBar;   // Mono's TextBox keeps its scroll bars internal
		ScrollBar HBar => hBarProp?.GetValue(this) as ScrollBar;

		int ScrollY
		{
			get => VBar?.Value ?? 0;
			set
			{
				var bar = VBar;
				if (bar == null) return;
				int v = Math.Max(bar.Minimum, Math.Min(value, Math.Max(bar.Minimum, bar.Maximum - bar.LargeChange + 1)));
				if (bar.Value != v) bar.Value = v;
			}
		}

		/// <summary>Index of the character at a point in client coordinates.</summary>
		public int GetIndexFromPosition(Point pt)
		{
			var v = VBar;
			if (v != null) pt = new Point(pt.X + (HBar?.Value ?? 0), pt.Y + v.Value);   // Mono takes document coordinates
			int i = GetCharIndexFromPosition(pt);
			return Math.Max(0, Math.Min(i, doc.Length));
		}

		/// <summary>Logical line at the top of the view; setting it scrolls.</summary>
		public int FirstVisibleLine
		{
			get => doc.Length == 0 || !IsHandleCreated ? Math.Max(pendingTop, 0) : doc.GetLineIndexFromCharIndex(GetIndexFromPosition(new Point(1, 1)));
			set
			{
				pendingTop = Math.Max(0, value);
				if (IsHandleCreated) ApplyPendingTop();
			}
		}

		void ApplyPendingTop()
		{
			if (pendingTop < 0) return;
			int line = Math.Min(pendingTop, doc.LineCount - 1);
			pendingTop = -1;
			if (doc.Length == 0) return;
			ScrollY = GetPositionFromCharIndex(doc.GetLineHeadIndex(line)).Y - GetPositionFromCharIndex(0).Y;
		}

		public Point ScrollPos
		{
			get => new Point(HBar?.Value ?? 0, ScrollY);
			set => ScrollY = value.Y;
		}

		public new void ScrollToCaret()
		{
			PushSelection(false);
			base.ScrollToCaret();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (pendingTop >= 0) BeginInvoke((MethodInvoker)ApplyPendingTop);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			view.ResetUnit();
			base.OnFontChanged(e);
		}

		// Mono's TextBox goes back to the last height given with BoundsSpecified.Height (the designer's) when its font
		// changes; docking gives none: every height counts
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
			=> base.SetBoundsCore(x, y, width, height, specified | BoundsSpecified.Height);

		// ---- Document -> TextBox

		static string Display(string s, int begin, int end)
		{
			bool Lone(int i) => s[i] == '\r' && (i + 1 >= s.Length || s[i + 1] != '\n');
			int first = begin;
			while (first < end && !Lone(first)) first++;
			if (first == end) return begin == 0 && end == s.Length ? s : s.Substring(begin, end - begin);
			var c = s.ToCharArray(begin, end - begin);
			for (int i = first; i < end; i++)
				if (Lone(i)) c[i - begin] = '\n';
			return new string(c);
		}

		void OnDocumentReplaced(int begin, string oldText, string newText)
		{
			if (fromBox) return;
			string all = doc.Text;
			pushing = true;
			try
			{
				if (begin == 0 && newText.Length == all.Length)    // the whole text: start at the top
				{
					base.Text = Display(all, 0, all.Length);
				}
				else if (oldText.IndexOfAny(lineEnds) >= 0 || newText.IndexOfAny(lineEnds) >= 0 || (begin > 0 && all[begin - 1] == '\r'))
				{
					// Mono's TextBox stops painting its last lines after a line end is put in or taken out through
					// SelectedText (a "\r" before begin may show differently now): the whole text, at the same scroll position
					int y = ScrollY;
					base.Text = Display(all, 0, all.Length);
					doc.GetSelection(out int sb, out int se);
					base.Select(sb, se - sb);
					ScrollY = y;
				}
				else
				{
					int y = ScrollY;
					base.Select(begin, oldText.Length);
					base.SelectedText = newText;
					ScrollY = y;
				}
			}
			finally { pushing = false; }
			if (base.TextLength != all.Length) { pushing = true; try { base.Text = Display(all, 0, all.Length); } finally { pushing = false; } }
			PushSelection(true);
		}

		void OnDocumentSelectionMoved()
		{
			if (!fromBox) PushSelection(true);
		}

		void PushSelection(bool keepScroll)
		{
			doc.GetSelection(out int b, out int e);
			if (base.SelectionStart == b && base.SelectionLength == e - b) return;
			pushing = true;
			try
			{
				int y = ScrollY;
				base.Select(b, e - b);
				if (keepScroll) ScrollY = y;
			}
			finally { pushing = false; }
		}

		// ---- TextBox -> Document

		protected override void OnTextChanged(EventArgs e)
		{
			if (!pushing) TakeTextFromBox();
			base.OnTextChanged(e);
		}

		void TakeTextFromBox()
		{
			string now = base.Text, was = Display(doc.Text, 0, doc.Length);
			if (now == was) return;
			doc.GetSelection(out int selBegin, out _);
			int min = Math.Min(now.Length, was.Length), p = 0, s = 0;
			while (p < min && p < selBegin && now[p] == was[p]) p++;       // an edit in the box starts at or before the selection
			while (s < min - p && now[now.Length - 1 - s] == was[was.Length - 1 - s]) s++;
			fromBox = true;
			try { doc.Replace(now.Substring(p, now.Length - s - p), p, was.Length - s, true); }
			finally { fromBox = false; }
			if (Display(doc.Text, 0, doc.Length) != now)
			{
				pushing = true;
				try { base.Text = Display(doc.Text, 0, doc.Length); } finally { pushing = false; }
				PushSelection(false);
			}
			TakeSelectionFromBox();
		}

		void TakeSelectionFromBox()
		{
			if (pushing || !IsHandleCreated) return;
			// Mono's SelectionLength counts line ends twice across lines; its SelectedText is right
			int s = Math.Min(base.SelectionStart, doc.Length), e = Math.Min(s + base.SelectedText.Length, doc.Length);
			doc.GetSelection(out int b, out int end);
			if (s == b && e == end) return;
			int a = doc.AnchorIndex, c;
			if (s == e) a = c = s;
			else if (a == s) c = e;
			else if (a == e) c = s;
			else { a = s; c = e; }
			fromBox = true;
			try { doc.SetSelection(a, c); }
			finally { fromBox = false; }
		}

		static bool IsInputMessage(int m) =>
			(m >= 0x100 && m <= 0x10F) || (m >= 0x200 && m <= 0x20E) || (m >= 0x281 && m <= 0x291) || (m >= 0x300 && m <= 0x304);

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_CHAR && eatChar) { eatChar = false; return; }
			if (m.Msg == WM_CHAR && (int)m.WParam == '\r' && !IsReadOnly) { NewLine(); return; }   // in order with typed chars
			if (m.Msg == WM_CONTEXTMENU && ContextMenuStrip != null) { ShowContextMenuStrip(m.LParam); return; }   // Mono's TextBox would show its own menu
			if (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN || m.Msg == WM_KEYUP) eatChar = false;
			base.WndProc(ref m);
			if (IsInputMessage(m.Msg)) TakeSelectionFromBox();
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyBinds.TryGetValue(keyData, out var proc)) { proc(this); return Handled(); }
			switch (keyData)
			{
				case Keys.Control | Keys.Z: Undo(); return Handled();
				case Keys.Control | Keys.Y:
				case Keys.Control | Keys.Shift | Keys.Z: Redo(); return Handled();
				case Keys.Control | Keys.C:
				case Keys.Control | Keys.Insert: Copy(); return Handled();
				case Keys.Control | Keys.X:
				case Keys.Shift | Keys.Delete: Cut(); return Handled();
				case Keys.Control | Keys.V:
				case Keys.Shift | Keys.Insert: Paste(); return Handled();
				case Keys.Control | Keys.A: SelectAll(); return Handled();
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		void ShowContextMenuStrip(IntPtr lParam)
		{
			int lp = unchecked((int)(long)lParam);
			var pt = lp == -1 ? PointToClient(MousePosition) : PointToClient(new Point((short)(lp & 0xFFFF), (short)(lp >> 16)));
			if (!ClientRectangle.Contains(pt)) pt = Point.Empty;
			ContextMenuStrip.Show(this, pt);
		}

		bool Handled() { eatChar = true; return true; }

		/// <summary>Enter: the AutoIndentHook, or the document's EolCode.</summary>
		void NewLine()
		{
			if (AutoIndentHook == null || !AutoIndentHook(this, '\n'))
				doc.Replace(doc.EolCode);
			ScrollToCaret();
		}

		// ---- mouse: Click and DoubleClick hand out IMouseEventArgs

		protected override void OnClick(EventArgs e) => base.OnClick(ToAzukiArgs(e));
		protected override void OnDoubleClick(EventArgs e) => base.OnDoubleClick(ToAzukiArgs(e));

		EventArgs ToAzukiArgs(EventArgs e)
		{
			if (e is IMouseEventArgs) return e;
			var me = e as MouseEventArgs;
			if (me == null)
			{
				var pt = PointToClient(MousePosition);
				me = new MouseEventArgs(MouseButtons, 1, pt.X, pt.Y, 0);
			}
			return new AzukiMouseEventArgs(me, GetIndexFromPosition(me.Location), ModifierKeys);
		}

		// ---- view

		sealed class ViewImpl : IView
		{
			readonly AzukiControl c;
			int unit;
			public ViewImpl(AzukiControl c) { this.c = c; }
			public void ResetUnit() => unit = 0;

			public int HRulerUnitWidth
			{
				get
				{
					if (unit <= 0)
					{
						try { unit = TextRenderer.MeasureText("0000000000", c.Font, Size.Empty, TextFormatFlags.NoPadding).Width / 10; }
						catch { unit = 0; }
						if (unit <= 0) unit = Math.Max(1, c.Font.Height / 2);
					}
					return unit;
				}
			}

			public int LineHeight => c.Font.Height + c.LinePadding;

			public Point GetVirPosFromIndex(int index)
			{
				var d = c.doc;
				return new Point(TextUtil.ColumnOf(d, index, c.TabWidth) * HRulerUnitWidth, d.GetLineIndexFromCharIndex(index) * LineHeight);
			}

			public void SetDesiredColumn() { }
		}
	}

	/// <summary>Mouse event data of AzukiControl's Click and DoubleClick.</summary>
	public sealed class AzukiMouseEventArgs : MouseEventArgs, IMouseEventArgs
	{
		public AzukiMouseEventArgs(MouseEventArgs e, int index, Keys modifiers)
			: base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
		{
			Index = index;
			Shift = (modifiers & Keys.Shift) != 0;
			Control = (modifiers & Keys.Control) != 0;
			Alt = (modifiers & Keys.Alt) != 0;
		}
		public int Index { get; }
		public bool Shift { get; }
		public bool Control { get; }
		public bool Alt { get; }
		public bool Handled { get; set; }
	}
}
