/*
 * A UserControl that stacks a status strip above a details-view ListViewEx used to show search
 * results. Setup forwards the list's events to this panel's own public events, so the owner
 * subscribes to the panel rather than to the list. Command clicks come back through OnCommandClick
 * and DoCommand2. DispList refills the list, and both status labels are updated from it. Setup
 * must run after the owner has attached its handlers, and before the list raises anything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.ComponentModel;

namespace SYRIREL
{
    public class SearchPanelClass : UserControl
    {
        private IContainer components;
        public ListViewEx ListArea;
        public event StringEventHandler DispMessage;
        public event StringEventHandler DispError;
        public event FileDragEventHandler StartDragDrop;
        public event NoArgEventHandler SetAutoFocus;
        public event NoArgEventHandler ResetAutoFocus;
        public event RetBooleanEventHandler EnableFocus;
        public event NoArgEventHandler EnableMainControls;
        public event FileNodeEventHandler SelectTree;
        public event CommandTypeEventHandler DoCommand;
        private ToolStripStatusLabel L1;
        private ToolStripStatusLabel L2;
        public event NoArgEventHandler ReFind;
        public StatusStrip StatBar;

        public SearchPanelClass()
        {
            //この呼び出しはデザイナで必要です。
            InitializeComponent();
        }

        /// <summary>
        /// Each forwarding line builds a delegate from this panel's event as it stands at this
        /// moment. Handlers that the owner adds to those events after Setup are therefore never
        /// reached from the list.
        /// </summary>
        public void Setup(EventHandler yEvent)
        {
            // OnCommandClick expects its sender to be a ToolStripItem whose Tag holds a
            // CommandType.
            EventHandler ev = new EventHandler(OnCommandClick);

            //ListArea
            ListArea.Setup(0, Preference.search_columns, Preference.search_orders, ev, yEvent);
            ListArea.StartDragDrop += new FileDragEventHandler(this.StartDragDrop);
            ListArea.DragEnter += new DragEventHandler(OnListAreaDragEnter);
            ListArea.QueryContinueDrag += new QueryContinueDragEventHandler(OnListAreaQueryContinueDrag);
            ListArea.GiveFeedback += new GiveFeedbackEventHandler(OnListAreaGiveFeedback);
            ListArea.SelectedIndexChangedEx += new EventHandler(OnListSelectedIndexChanged);
            ListArea.SetAutoFocus += new NoArgEventHandler(this.SetAutoFocus);
            ListArea.ResetAutoFocus += new NoArgEventHandler(this.ResetAutoFocus);
            ListArea.EnableFocus += new RetBooleanEventHandler(this.EnableFocus);
            ListArea.SelectTree += new FileNodeEventHandler(this.SelectTree);
            ListArea.EnableMainControls += new NoArgEventHandler(this.EnableMainControls);
            ListArea.DispError += new StringEventHandler(this.DispError);
            ListArea.ReFind += new NoArgEventHandler(this.ReFind);
        }

        public void UpdateSkin()
        {
            Preference.UpdateSkin(StatBar);
        }

        public void UpdateFontAndColor()
        {
            ListArea.UpdateFontAndColor(Preference.color_bg_search);
        }

        #region change list action

        /// <summary>
        /// The drag image is still moved, but Effect is set to None, so nothing can be dropped onto
        /// the result list.
        /// </summary>
        private void OnListAreaDragEnter(object sender, DragEventArgs e)
        {
            DragTool.ImageDragEnter();
            e.Effect = DragDropEffects.None;
        }

        private void OnListAreaQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            DragTool.ImageDragMove();
        }

        /// <summary>
        /// Left empty, so the default drag cursors stay in use.
        /// </summary>
        private void OnListAreaGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the "items / selected" label in step with the selection.
        /// </summary>
        private void OnListSelectedIndexChanged(object sender, EventArgs e)
        {
            DispListCount();
        }

        #endregion change list action

        #region command action

        private void OnCommandClick(Object sender, EventArgs e)
        {
            ToolStripItem item = (ToolStripItem)sender;

            // Items without a Tag are ignored rather than run as a command.
            if (item.Tag != null)
            {
                DoCommand2((CommandType)item.Tag);
            }
        }

        /// <summary>
        /// The status message is shown first for every type. File operations are handed to the
        /// owner through DoCommand, while select-all and rename act on the list directly. Any other
        /// type shows only the message. DispMessage and DoCommand are raised without a null check,
        /// so the owner must subscribe to both.
        /// </summary>
        private void DoCommand2(CommandType inType)
        {
            DispMessage(Constants.GetTitle(inType));

            switch (inType)
            {
                case CommandType.Launch:
                case CommandType.Trash:
                case CommandType.CopyFileName:
                case CommandType.CopyFileTitle:
                case CommandType.CopyFullPath:
                    DoCommand(inType);
                    break;
                case CommandType.SelectAll:
                    ListArea.SelectAll();
                    break;
                case CommandType.Rename:
                    ListArea.StartLabelEdit();
                    break;
                    //その他、ありえない
            }
        }
        #endregion command action

        #region change list

        public void Clear()
        {
            // Since the list is null, the sort column argument is never used here.
            DispList(null, string.Empty, 0);
        }

        /// <summary>
        /// The sort is reset before the items are cleared, so the new rows are added unsorted
        /// inside one BeginUpdate/EndUpdate batch. A negative sortColumn leaves them in the given
        /// order. For example, sortColumn 2 sorts descending on column 2. A null list just empties
        /// the view.
        /// </summary>
        public void DispList(ListViewItem[] inList, string title, int sortColumn)
        {
            ListArea.ResetSort();
            ListArea.BeginUpdate();
            ListArea.Items.Clear();
            if (inList != null)
            {
                ListArea.Items.AddRange(inList);

                if (sortColumn >= 0)
                {
                    ListArea.SetSort(sortColumn, SortOrder.Descending);
                }
            }
            ListArea.EndUpdate();
            L1.Text = title;

            DispListCount();
        }

        /// <summary>
        /// For example, 120 results with 3 selected shows "120 / 3".
        /// </summary>
        private void DispListCount()
        {
            L2.Text = string.Format("{0} / {1}", ListArea.Items.Count, ListArea.SelectedItems.Count);
        }

        /// <summary>
        /// The following four methods pass straight through to ListArea without changing the status
        /// labels.
        /// </summary>
        public void RemoveList()
        {
            ListArea.RemoveList();
        }

        public void RenameList(FileNode inFile)
        {
            ListArea.RenameList(inFile);
        }

        public void ChangeEditDate(FileNode inFile)
        {
            ListArea.ChangeEditDate(inFile);
        }


        public void UpdateAllSize()
        {
            ListArea.UpdateAllSize();
        }


        #endregion change list

        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only on an explicit Dispose, before the base class
            // releases the control.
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
            StatBar = new StatusStrip();
            L1 = new ToolStripStatusLabel();
            L2 = new ToolStripStatusLabel();
            ListArea = new ListViewEx();
            StatBar.SuspendLayout();
            SuspendLayout();
            // 
            // StatBar
            // 
            StatBar.Dock = DockStyle.Top;
            StatBar.Items.AddRange(new ToolStripItem[] { L1, L2 });
            StatBar.Location = new Point(0, 0);
            StatBar.Name = "StatBar";
            StatBar.ShowItemToolTips = true;
            StatBar.Size = new Size(150, 22);
            StatBar.SizingGrip = false;
            StatBar.TabIndex = 3;
            // 
            // L1
            // 
            L1.BorderSides = ToolStripStatusLabelBorderSides.Right;
            L1.DisplayStyle = ToolStripItemDisplayStyle.Text;
            L1.Font = new Font("Yu Gothic UI Semibold", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 128);
            L1.Name = "L1";
            L1.Size = new Size(104, 17);
            L1.Spring = true;
            L1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // L2
            // 
            L2.DisplayStyle = ToolStripItemDisplayStyle.Text;
            L2.Font = new Font("Yu Gothic UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 128);
            L2.Name = "L2";
            L2.Size = new Size(0, 17);
            L2.ToolTipText = "検索項目";
            // 
            // ListArea
            // 
            ListArea.AllowColumnReorder = true;
            ListArea.AllowDrop = true;
            ListArea.Dock = DockStyle.Fill;
            ListArea.FullRowSelect = true;
            ListArea.GridLines = true;
            ListArea.HideSelection = false;
            ListArea.Location = new Point(0, 22);
            ListArea.Name = "ListArea";
            ListArea.ShowItemToolTips = true;
            ListArea.Size = new Size(150, 128);
            ListArea.TabIndex = 1;
            ListArea.UseCompatibleStateImageBehavior = false;
            ListArea.View = View.Details;
            // 
            // SearchPanelClass
            // 
            AllowDrop = true;
            AutoScaleMode = AutoScaleMode.None;
            Controls.Add(ListArea);
            Controls.Add(StatBar);
            Name = "SearchPanelClass";
            StatBar.ResumeLayout(false);
            StatBar.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
