/*
 * Shows the outline headings of the current memo as a list. A click or Enter passes the heading's
 * range to the host through GotoSelection. After an edit the host calls SetUpdateFlag, and the
 * refresh is lazy. When the panel becomes visible, is entered, the mouse enters the list or the
 * list gets focus, CheckUpdate saves the top row and selection and raises UpdateOutlineParameters.
 * A later DispOutlineList with a negative top and null selection then restores that saved
 * position. Setup must be called after construction to attach the handlers and the menu.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace SYRIREL
{
    // アウトライン（メモの見出し一覧）パネル
    public class OutlinePanelClass : UserControl
    {
        private IContainer components;
        public ListBox ListArea;
        public event NoArgEventHandler EnableMainControls;
        public event RetBooleanEventHandler EnableFocus;
        public event NoArgEventHandler SetAutoFocus;
        public event NoArgEventHandler ResetAutoFocus;
        public event Integer2EventHandler GotoSelection;
        public event NoArgEventHandler UpdateOutlineParameters;
        public event NoArgEventHandler OpenPrefWindow;

        // 表示中の見出し
        private OutlineParameter[] outlines = new OutlineParameter[0];

        // メモが編集されて一覧が古くなっている
        private bool update_flag = false;

        // 一覧の更新を頼んだ時の表示位置（更新後に戻す）
        private int keep_top = -1;
        private int[] keep_selected = null;

        public OutlinePanelClass()
        {
            //この呼び出しはデザイナで必要です。
            InitializeComponent();
        }

        public void Setup()
        {
            //ListArea
            //（イベントはこの後で登録されるので、呼び出し時に参照する）
            ListArea.MouseUp += new MouseEventHandler(OnListMouseUp);
            ListArea.MouseHover += new EventHandler(OnListMouseHover);
            // Each way into the panel calls CheckUpdate, which returns at once while the list is
            // current.
            ListArea.MouseEnter += delegate { CheckUpdate(); };
            ListArea.GotFocus += new EventHandler(OnListGotFocus);
            ListArea.KeyDown += new KeyEventHandler(OnListKeyDown);
            VisibleChanged += delegate { if (Visible) CheckUpdate(); };
            Enter += delegate { CheckUpdate(); };

            //コンテキストメニュー
            ListArea.ContextMenuStrip = ToolStripTool.NewContextMenuStrip();
            ListArea.ContextMenuStrip.Items.Add(ToolStripTool.NewContextMenuItem("アウトラインの設定...", (int)IconType24.Option, Keys.None, null, OnPrefClick));
            // ResetAutoFocus is raised before the menu appears.
            ListArea.ContextMenuStrip.Opening += delegate { ResetAutoFocus?.Invoke(); };
        }

        public void UpdateSkin()
        {
            Preference.UpdateSkin(this);
        }

        public void UpdateFontAndColor()
        {
            //サイドタブのファイルツリーと同じ背景色にする
            ListArea.Font = new Font(Preference.font_Name, Preference.font_Size);
            ListArea.BackColor = Preference.color_bg_tree;
        }

        #region change list action

        private void OnListMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // IndexFromPoint returns -1 for empty space below the items. In that case Goto is
                // skipped, but SetAutoFocus is still raised.
                int idx = ListArea.IndexFromPoint(e.Location);
                if (idx >= 0 && idx < outlines.Length)
                {
                    ListArea.SelectedIndex = idx;
                    Goto(idx);
                }
                SetAutoFocus?.Invoke();
            }
        }

        private void OnListMouseHover(object sender, EventArgs e)
        {
            // マウスが来たら自動的にフォーカスを得る
            if (EnableFocus != null && EnableFocus() && !ListArea.Focused)
                ListArea.Focus();
        }

        private void OnListGotFocus(object sender, EventArgs e)
        {
            CheckUpdate();
            EnableMainControls?.Invoke();
        }

        private void OnListKeyDown(object sender, KeyEventArgs e)
        {
            // Only a bare Enter counts. When nothing is selected, SelectedIndex is -1, which Goto
            // ignores.
            if (e.KeyCode == Keys.Return && e.Modifiers == Keys.None)
            {
                e.Handled = true;
                Goto(ListArea.SelectedIndex);
            }
        }

        private void OnPrefClick(object sender, EventArgs e)
        {
            OpenPrefWindow?.Invoke();
        }

        // 見出しを選択してスクロールする（Ctrl+Shift+Down と同じ引数の順）
        private void Goto(int idx)
        {
            if (idx < 0 || idx >= outlines.Length) return;
            OutlineParameter p = outlines[idx];
            // Example: a heading with Begin 120 and End 135 raises GotoSelection(135, 120).
            GotoSelection?.Invoke(p.End, p.Begin);
        }

        // 一覧が古ければ更新を頼む
        private void CheckUpdate()
        {
            // The flag is cleared before the handler runs, so a CheckUpdate reached again during
            // the update returns immediately.
            if (!update_flag || UpdateOutlineParameters == null) return;
            update_flag = false;
            keep_top = GetTopIndex();
            keep_selected = GetSelectedIndex();
            UpdateOutlineParameters();
        }

        #endregion change list action

        #region change list

        public void DispOutlineList(OutlineParameter[] list, int topIndex, int[] selectedIndex)
        {
            // 更新依頼の結果なら、元の表示位置に戻す
            if (topIndex < 0 && selectedIndex == null)
            {
                topIndex = keep_top;
                selectedIndex = keep_selected;
            }
            // The saved position is used once. A later explicit call cannot pick up stale values.
            keep_top = -1;
            keep_selected = null;
            update_flag = false;

            // A null list becomes an empty array, so the bounds checks on outlines.Length stay
            // valid.
            outlines = (list != null) ? list : new OutlineParameter[0];

            // Suspends redrawing while the items are cleared and refilled.
            ListArea.BeginUpdate();
            ListArea.Items.Clear();
            ListArea.Items.AddRange(outlines);
            if (selectedIndex != null)
            {
                foreach (int i in selectedIndex)
                {
                    // Indices that no longer exist are skipped. For example, a saved selection [7]
                    // after an edit leaves 5 headings selects nothing.
                    if (i >= 0 && i < outlines.Length)
                        ListArea.SetSelected(i, true);
                }
            }
            if (topIndex >= 0 && topIndex < outlines.Length)
                ListArea.TopIndex = topIndex;
            ListArea.EndUpdate();
        }

        public void ClearOutlineList()
        {
            DispOutlineList(null, -1, null);
        }

        public void SetUpdateFlag()
        {
            update_flag = true;
        }

        public int GetTopIndex()
        {
            // Returns -1 for an empty list, the value DispOutlineList treats as "no top row".
            return (ListArea.Items.Count > 0) ? ListArea.TopIndex : -1;
        }

        public int[] GetSelectedIndex()
        {
            // Returns null rather than an empty array, so the result can stand for "no selection"
            // in DispOutlineList.
            if (ListArea.SelectedIndices.Count == 0) return null;
            int[] rc = new int[ListArea.SelectedIndices.Count];
            ListArea.SelectedIndices.CopyTo(rc, 0);
            return rc;
        }

        public void SelectList(int idx)
        {
            // Out-of-range indices are ignored and leave the current selection unchanged.
            if (idx >= 0 && idx < ListArea.Items.Count)
                ListArea.SelectedIndex = idx;
        }

        #endregion change list

        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            ListArea = new ListBox();
            SuspendLayout();
            // 
            // ListArea
            // 
            ListArea.BorderStyle = BorderStyle.None;
            ListArea.Dock = DockStyle.Fill;
            ListArea.HorizontalScrollbar = true;
            ListArea.IntegralHeight = false;
            ListArea.Location = new Point(0, 0);
            ListArea.Name = "ListArea";
            ListArea.Size = new Size(150, 150);
            ListArea.TabIndex = 0;
            // 
            // OutlinePanelClass
            // 
            AutoScaleMode = AutoScaleMode.None;
            Controls.Add(ListArea);
            Name = "OutlinePanelClass";
            ResumeLayout(false);
        }
        #endregion
    }
}
