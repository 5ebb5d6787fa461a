/*
 * Shows an image file in a PictureBoxEx with a tool bar and a canvas context menu for reload, zoom
 * and copy, all routed through OnCommandClick by each item's CommandType tag. LoadFile displays
 * the file, records its write time, sets the zoom from the node's AuxFile or from preferences, and
 * restores the scroll position a moment later. SaveFile writes scroll and zoom back to the
 * AuxFile. The block flag stops command handling while code changes the zoom selection itself or
 * while the reload question is open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SYRIREL
{
    public class ViewerPanelClass : UserControl
    {
        /// <summary>
        /// DispMessage is raised without a null check in OnCommandClick, so a handler must be
        /// attached before any command runs.
        /// </summary>
        public event StringEventHandler DispMessage;
        public event StringEventHandler DispNotFound;
        public event ImageEventHandler DispImageInfo;

        //object上イベント
        public event MouseEventHandler Mgr_MouseUp;
        public event EventHandler Mgr_MouseHover;
        public event EventHandler Mgr_GotFocus;
        /// <summary>
        /// The selected index is the zoom scale. When the last item is selected, OnResize refits
        /// the canvas to the panel.
        /// </summary>
        private ToolStripComboBoxEx ZoomMenu;
        private FileNode mFile;
        private EventHandler mEvent;
        private DateTime oldModified;
        /// <summary>
        /// Set while the panel changes the zoom selection or asks about reloading, so that the
        /// resulting events do nothing.
        /// </summary>
        private bool block;
        /// <summary>
        /// Holds the one-shot timer that restores scrolling, replaced on each LoadFile.
        /// </summary>
        private System.Threading.Timer timer;
        private System.ComponentModel.IContainer components;
        private ToolStrip CmdBar;
        public PictureBoxEx PB;

        public bool IsFocused
        {
            get { return ZoomMenu.ComboBox.Focused || PB.Canvas.Focused; }
        }

        public ViewerPanelClass()
        {
            InitializeComponent();
            UpdateSkin();

            // One handler serves every button and menu item, and each item is told apart by its
            // Tag.
            mEvent = new EventHandler(this.OnCommandClick);

            ToolStripItemCollection items = CmdBar.Items;
            CmdBar.ImageScalingSize = ToolStripTool.IconList.ImageSize;
            CmdBar.ImageList = ToolStripTool.IconList;

            items.Add(ToolStripTool.NewToolStripButton(CommandType.Reload, IconType24.Refresh, mEvent));
            items.Add(ToolStripTool.NewToolStripSeparator());

            items.Add(ToolStripTool.NewToolStripSeparator());

            items.Add(ZoomMenu = ToolStripTool.NewToolStripComboBox(CommandType.Zoom, 80, 15, Constants.GetTitle(CommandType.Zoom), null));
            Preference.SetupZoomMenu(ZoomMenu.ComboBox);
            ZoomMenu.SelectedIndexChangedEx += mEvent;

            items.Add(ToolStripTool.NewToolStripSeparator());

            items.Add(ToolStripTool.NewToolStripButton(CommandType.ZoomIn, IconType24.ZoomIn, mEvent));
            items.Add(ToolStripTool.NewToolStripButton(CommandType.ZoomOut, IconType24.ZoomOut, mEvent));

            items.Add(ToolStripTool.NewToolStripSeparator());

            items.Add(ToolStripTool.NewToolStripButton(CommandType.Copy, IconType24.Copy, mEvent));

            /*  メニュー：コンテキスト  */
            PB.Canvas.ContextMenuStrip = ToolStripTool.NewContextMenuStrip();
            ToolStripItemCollection ctmenu = PB.Canvas.ContextMenuStrip.Items;

            ctmenu.Add(ToolStripTool.NewContextMenuItem(CommandType.Reload, true, mEvent));
            ctmenu.Add(ToolStripTool.NewToolStripSeparator());
            ctmenu.Add(ToolStripTool.NewContextMenuItem(CommandType.ZoomIn, true, mEvent));
            ctmenu.Add(ToolStripTool.NewContextMenuItem(CommandType.ZoomOut, true, mEvent));
            ctmenu.Add(ToolStripTool.NewToolStripSeparator());
            ctmenu.Add(ToolStripTool.NewContextMenuItem(CommandType.Copy, true, mEvent));

            block = false;
        }

        public void UpdateSkin()
        {
            Preference.UpdateSkin(CmdBar);
        }

        public void SetupOtherEventHandler()
        {
            // Each wrapper binds to the delegates subscribed at this moment, so Mgr_ handlers must
            // be attached before this call. Later subscriptions are not forwarded.
            PB.Canvas.MouseUp += new MouseEventHandler(Mgr_MouseUp);
            PB.Canvas.MouseHover += new EventHandler(Mgr_MouseHover);
            PB.Canvas.GotFocus += new EventHandler(Mgr_GotFocus);
            PB.Canvas.GotFocus += new EventHandler(this.Canvas_GotFocus);
        }

        /// <summary>
        /// ZoomIn is enabled only below the last scale index and ZoomOut only above 0. With five
        /// scales, scale 4 disables ZoomIn and scale 0 disables ZoomOut.
        /// </summary>
        private void EnableControls(int scale)
        {
            bool[] b = new bool[]
            {
                (scale >= 0 && scale < Preference.viewer_scales.Length - 1),
                (scale > 0 && scale <= Preference.viewer_scales.Length - 1),
            };

            EnableControls(CmdBar.Items, b);
            if (PB.Canvas != null)
            {
                EnableControls(PB.Canvas.ContextMenuStrip.Items, b);
            }
        }

        private void EnableControls(ToolStripItemCollection inItems, bool[] b)
        {
            foreach (ToolStripItem item in inItems)
            {
                // Untagged items such as separators are left alone. Tagged items other than the
                // zoom commands are always enabled.
                if (item.Tag != null)
                {
                    var e = true;
                    switch ((CommandType)item.Tag)
                    {
                        case CommandType.ZoomIn: e = b[0]; break;
                        case CommandType.ZoomOut: e = b[1]; break;
                    }
                    item.Enabled = e;
                }
            }
        }

        //コマンドメニュークリック
        private void OnCommandClick(object sender, EventArgs e)
        {
            if (block)
            {
                return;
            }

            ToolStripItem item = (ToolStripItem)sender;
            if (item.Tag != null)
            {
                CommandType cType = ((CommandType)item.Tag);
                // The command's title is shown as a status message before the command runs.
                DispMessage(Constants.GetTitle(cType));

                switch (cType)
                {
                    case CommandType.Reload: LoadFile(mFile); break;
                    case CommandType.Copy: PB.Copy(); break;

                    case CommandType.Zoom: ResizeCanvas(ZoomMenu.SelectedIndex); break;
                    case CommandType.ZoomIn:
                        // SetZoomMenu changes the selection with block set, so the combo's change
                        // event is ignored and the resize happens only once.
                        if (ZoomMenu.SelectedIndex < ZoomMenu.Items.Count - 1) SetZoomMenu(ZoomMenu.SelectedIndex + 1);
                        break;
                    case CommandType.ZoomOut:
                        if (ZoomMenu.SelectedIndex > 0) SetZoomMenu(ZoomMenu.SelectedIndex - 1);
                        break;
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (ZoomMenu.SelectedIndex == ZoomMenu.Items.Count - 1)
            {
                PB.MatchSizeCanvas();
            }
        }

        private void Canvas_GotFocus(object sender, EventArgs e)
        {
            // The flag stays set while the question is shown, because focus returning to the
            // canvas after the dialog closes would otherwise ask again. On yes, SaveFile stores
            // the current scroll and zoom so that LoadFile restores them. On no, the newer time is
            // accepted so the user is not asked again until the file changes.
            if (!block && mFile != null)
            {
                DateTime eModified = File.GetLastWriteTime(mFile.FullPath);
                if (eModified > oldModified)
                {
                    block = true;
                    if (Preference.SayYesOrNo(ParentForm, "どうやら，外部アプリケーションでで編集されています\r\nそれを読み込みますか？　(やり直しはできません)"))
                    {
                        SaveFile();
                        LoadFile(mFile);
                    }
                    else
                    {
                        oldModified = eModified;
                    }
                    block = false;
                }
            }
        }

        //指定倍率でキャンバスをリサイズ
        private void ResizeCanvas(int scale)
        {
            // The buttons are updated only when the picture box reports that the resize happened.
            if (PB.ResizeCanvas(scale))
            {
                EnableControls(scale);
            }
        }

        //指定倍率のズームメニュー
        private void SetZoomMenu(int scale)
        {
            // An out-of-range scale selects the last item.
            int eScale = ((scale < 0 || scale >= ZoomMenu.Items.Count) ? ZoomMenu.Items.Count - 1 : scale);
            if (eScale != ZoomMenu.SelectedIndex)
            {
                block = true;
                ZoomMenu.SelectedIndex = eScale;
                block = false;
                ResizeCanvas(eScale);
            }
        }

        private void SetZoomMenu(FileNode inFile)
        {
            // Reads mFile, which LoadFile sets just before this call. A saved scale of -1 means
            // none was stored, so the last saved scale is used when inheritance is on, or the
            // initial scale otherwise.
            AuxFile a = (AuxFile)mFile.aux;
            int scale;
            if (a.viewer_scale != -1)
            {
                scale = a.viewer_scale;
            }
            else
            {
                scale = (Preference.viewer_inherit ? Preference.viewer_inherit_scale : Preference.viewer_initial_scale);
            }
            if (scale != ZoomMenu.SelectedIndex)
            {
                block = true;
                ZoomMenu.SelectedIndex = scale;
                block = false;
            }
            // The resize runs even when the index is unchanged, because a newly loaded image still
            // needs scaling.
            ResizeCanvas(scale);
        }

        //canvasの破棄
        public void DisposeCanvas()
        {
            PB.DisposeCanvas();
        }

        public void LoadFile(FileNode inFile)
        {
            // For a missing file, only DispNotFound is raised and the previous mFile stays.
            if (inFile.Exists)
            {
                mFile = inFile;
                PB.DisplayImage(mFile.FullPath);
                oldModified = File.GetLastWriteTime(mFile.FullPath);
                SetZoomMenu(mFile);

                //Scrollの再設定
                //Scroll を調整するのに，50msほどウェイトがいります．
                //UIスレッドに投げるのでなくタイマーすると，UI表示にかかる時間をキャンセルできて便利です．
                timer = new System.Threading.Timer((s) =>
                {
                    this.Invoke(new MethodInvoker(() =>
                    {
                        AuxFile aux = (AuxFile)mFile.aux;
                        PB.SetScroll(new Point(aux.viewer_x, aux.viewer_y));
                    }));
                }, null, 50, Timeout.Infinite);

                DispImageInfo(PB.Canvas.Image);
            }
            else
            {
                //Notfound
                DispNotFound(inFile.FileName);
            }
        }

        /// <summary>
        /// Needs a file loaded by LoadFile. The zoom is also stored as the inherited scale, so the
        /// next file without a saved scale opens at this zoom when inheritance is on.
        /// </summary>
        public void SaveFile()
        {
            AuxFile aux = (AuxFile)mFile.aux;
            aux.viewer_x = PB.Scroll_X.Value;
            aux.viewer_y = PB.Scroll_Y.Value;

            //基準スケールに設定
            Preference.viewer_inherit_scale = aux.viewer_scale = ZoomMenu.SelectedIndex;
        }

        public void ClearContent()
        {
            PB.ClearImage();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tool strip and the fill-docked picture box. The constructor adds the buttons
        /// and menu items afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            this.CmdBar = new ToolStrip();
            this.PB = new PictureBoxEx();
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
            this.CmdBar.TabIndex = 1;
            // 
            // PB
            // 
            this.PB.AutoScroll = true;
            this.PB.Dock = DockStyle.Fill;
            this.PB.Location = new Point(0, 25);
            this.PB.Name = "PB";
            this.PB.Size = new Size(150, 125);
            this.PB.TabIndex = 2;
            // 
            // ViewerPanelClass
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.PB);
            this.Controls.Add(this.CmdBar);
            this.Name = "ViewerPanelClass";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
