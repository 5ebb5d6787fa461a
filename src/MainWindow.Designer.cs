namespace SYRIREL
{
	partial class MainWindow
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.StatusStrip StatBar;
		private System.Windows.Forms.ToolStripContainer TSContainer;
		private System.Windows.Forms.SplitContainer Splitter1;
		private System.Windows.Forms.SplitContainer Splitter2;
		private System.Windows.Forms.ImageList IconList16;
		private System.Windows.Forms.ToolStripStatusLabel Message;
		private System.Windows.Forms.ToolStripStatusLabel Info;
		private System.Windows.Forms.ImageList IconList24;
		public TreeViewEx FileTree;
		public PanelManagerClass PanelMgr;
		public SearchPanelClass SearchPanel;
		private System.Windows.Forms.ToolStripStatusLabel StatIme;
		private System.Windows.Forms.ToolStripStatusLabel StatIns;
		private System.Windows.Forms.ToolStripStatusLabel StatCaps;
		private System.Windows.Forms.ToolStripStatusLabel StatNum;
		private System.Windows.Forms.ToolStripDropDownButton MenuEolCode;
		private System.Windows.Forms.ToolStripDropDownButton MenuEncode;
		private System.Windows.Forms.ToolStripDropDownButton MenuAttribute;
		private SearchBarClass SearchBar;
		private System.Windows.Forms.ToolStripStatusLabel FocusInfo;
		private System.Windows.Forms.ToolStripDropDownButton MenuMemoSet;
		private System.Windows.Forms.ToolStripDropDownButton MenuDispMode;
		private System.Windows.Forms.TabControl SideTab;
		private System.Windows.Forms.TabPage TP1;
		private System.Windows.Forms.TabPage TP2;
		private OutlinePanelClass OutlinePanel;
		private System.Windows.Forms.ImageList AppIconList16;

		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
			this.StatBar = new System.Windows.Forms.StatusStrip();
			this.Message = new System.Windows.Forms.ToolStripStatusLabel();
			this.FocusInfo = new System.Windows.Forms.ToolStripStatusLabel();
			this.StatIme = new System.Windows.Forms.ToolStripStatusLabel();
			this.StatIns = new System.Windows.Forms.ToolStripStatusLabel();
			this.StatCaps = new System.Windows.Forms.ToolStripStatusLabel();
			this.StatNum = new System.Windows.Forms.ToolStripStatusLabel();
			this.Info = new System.Windows.Forms.ToolStripStatusLabel();
			this.MenuEolCode = new System.Windows.Forms.ToolStripDropDownButton();
			this.MenuEncode = new System.Windows.Forms.ToolStripDropDownButton();
			this.MenuMemoSet = new System.Windows.Forms.ToolStripDropDownButton();
			this.MenuAttribute = new System.Windows.Forms.ToolStripDropDownButton();
			this.MenuDispMode = new System.Windows.Forms.ToolStripDropDownButton();
			this.TSContainer = new System.Windows.Forms.ToolStripContainer();
			this.Splitter1 = new System.Windows.Forms.SplitContainer();
			this.SideTab = new System.Windows.Forms.TabControl();
			this.TP1 = new System.Windows.Forms.TabPage();
			this.FileTree = new TreeViewEx();
			this.IconList16 = new System.Windows.Forms.ImageList(this.components);
			this.TP2 = new System.Windows.Forms.TabPage();
			this.OutlinePanel = new OutlinePanelClass();
			this.Splitter2 = new System.Windows.Forms.SplitContainer();
			this.PanelMgr = new PanelManagerClass();
			this.SearchPanel = new SearchPanelClass();
			this.SearchBar = new SearchBarClass();
			this.IconList24 = new System.Windows.Forms.ImageList(this.components);
			this.AppIconList16 = new System.Windows.Forms.ImageList(this.components);
			this.StatBar.SuspendLayout();
			this.TSContainer.ContentPanel.SuspendLayout();
			this.TSContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.Splitter1)).BeginInit();
			this.Splitter1.Panel1.SuspendLayout();
			this.Splitter1.Panel2.SuspendLayout();
			this.Splitter1.SuspendLayout();
			this.SideTab.SuspendLayout();
			this.TP1.SuspendLayout();
			this.TP2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.Splitter2)).BeginInit();
			this.Splitter2.Panel1.SuspendLayout();
			this.Splitter2.Panel2.SuspendLayout();
			this.Splitter2.SuspendLayout();
			this.SuspendLayout();
			// 
			// StatBar
			// 
			this.StatBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.Message,
			this.FocusInfo,
			this.StatIme,
			this.StatIns,
			this.StatCaps,
			this.StatNum,
			this.Info,
			this.MenuEolCode,
			this.MenuEncode,
			this.MenuMemoSet,
			this.MenuAttribute,
			this.MenuDispMode});
			this.StatBar.Location = new System.Drawing.Point(0, 447);
			this.StatBar.Name = "StatBar";
			this.StatBar.ShowItemToolTips = true;
			this.StatBar.Size = new System.Drawing.Size(692, 24);
			this.StatBar.TabIndex = 0;
			// 
			// Message
			// 
			this.Message.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.Message.Name = "Message";
			this.Message.Size = new System.Drawing.Size(518, 19);
			this.Message.Spring = true;
			this.Message.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// FocusInfo
			// 
			this.FocusInfo.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
			this.FocusInfo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.FocusInfo.Name = "FocusInfo";
			this.FocusInfo.Size = new System.Drawing.Size(4, 19);
			this.FocusInfo.ToolTipText = "オートフォーカス";
			// 
			// StatIme
			// 
			this.StatIme.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
			this.StatIme.Name = "StatIme";
			this.StatIme.Size = new System.Drawing.Size(4, 19);
			this.StatIme.ToolTipText = "IMEモード";
			// 
			// StatIns
			// 
			this.StatIns.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
			this.StatIns.Name = "StatIns";
			this.StatIns.Size = new System.Drawing.Size(4, 19);
			this.StatIns.ToolTipText = "編集モード";
			// 
			// StatCaps
			// 
			this.StatCaps.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
			this.StatCaps.Name = "StatCaps";
			this.StatCaps.Size = new System.Drawing.Size(39, 19);
			this.StatCaps.Text = "CAPS";
			this.StatCaps.ToolTipText = "CapsLock";
			// 
			// StatNum
			// 
			this.StatNum.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)));
			this.StatNum.Name = "StatNum";
			this.StatNum.Size = new System.Drawing.Size(39, 19);
			this.StatNum.Text = "NUM";
			this.StatNum.ToolTipText = "NumLock";
			// 
			// Info
			// 
			this.Info.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Right)));
			this.Info.Name = "Info";
			this.Info.Size = new System.Drawing.Size(4, 19);
			// 
			// MenuEolCode
			// 
			this.MenuEolCode.AutoToolTip = false;
			this.MenuEolCode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.MenuEolCode.Image = ((System.Drawing.Image)(resources.GetObject("MenuEolCode.Image")));
			this.MenuEolCode.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.MenuEolCode.Name = "MenuEolCode";
			this.MenuEolCode.Size = new System.Drawing.Size(13, 22);
			this.MenuEolCode.ToolTipText = "改行コード";
			// 
			// MenuEncode
			// 
			this.MenuEncode.AutoToolTip = false;
			this.MenuEncode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.MenuEncode.Image = ((System.Drawing.Image)(resources.GetObject("MenuEncode.Image")));
			this.MenuEncode.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.MenuEncode.Name = "MenuEncode";
			this.MenuEncode.Size = new System.Drawing.Size(13, 22);
			this.MenuEncode.ToolTipText = "文字コード";
			// 
			// MenuMemoSet
			// 
			this.MenuMemoSet.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.MenuMemoSet.Image = ((System.Drawing.Image)(resources.GetObject("MenuMemoSet.Image")));
			this.MenuMemoSet.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.MenuMemoSet.Name = "MenuMemoSet";
			this.MenuMemoSet.Size = new System.Drawing.Size(13, 22);
			this.MenuMemoSet.ToolTipText = "メモセット";
			// 
			// MenuAttribute
			// 
			this.MenuAttribute.AutoToolTip = false;
			this.MenuAttribute.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.MenuAttribute.Image = ((System.Drawing.Image)(resources.GetObject("MenuAttribute.Image")));
			this.MenuAttribute.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.MenuAttribute.Name = "MenuAttribute";
			this.MenuAttribute.Size = new System.Drawing.Size(13, 22);
			this.MenuAttribute.ToolTipText = "編集可否";
			// 
			// MenuDispMode
			// 
			this.MenuDispMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.MenuDispMode.Image = ((System.Drawing.Image)(resources.GetObject("MenuDispMode.Image")));
			this.MenuDispMode.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.MenuDispMode.Name = "MenuDispMode";
			this.MenuDispMode.Size = new System.Drawing.Size(13, 22);
			this.MenuDispMode.ToolTipText = "表示モード";
			// 
			// TSContainer
			// 
			this.TSContainer.BottomToolStripPanel.Tag = "B";
			this.TSContainer.BottomToolStripPanel.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.OnToolBarAdded);
			this.TSContainer.ContentPanel.Controls.Add(this.Splitter1);
			this.TSContainer.ContentPanel.Size = new System.Drawing.Size(692, 422);
			this.TSContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TSContainer.LeftToolStripPanel.Tag = "L";
			this.TSContainer.LeftToolStripPanel.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.OnToolBarAdded);
			this.TSContainer.Location = new System.Drawing.Point(0, 0);
			this.TSContainer.Name = "TSContainer";
			this.TSContainer.RightToolStripPanel.Tag = "R";
			this.TSContainer.RightToolStripPanel.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.OnToolBarAdded);
			this.TSContainer.Size = new System.Drawing.Size(692, 447);
			this.TSContainer.TabIndex = 1;
			this.TSContainer.TopToolStripPanel.Tag = "T";
			this.TSContainer.TopToolStripPanel.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.OnToolBarAdded);
			// 
			// Splitter1
			// 
			this.Splitter1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Splitter1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.Splitter1.Location = new System.Drawing.Point(0, 0);
			this.Splitter1.Name = "Splitter1";
			this.Splitter1.Panel1.Controls.Add(this.SideTab);
			this.Splitter1.Panel2.Controls.Add(this.Splitter2);
			this.Splitter1.Panel2.Controls.Add(this.SearchBar);
			this.Splitter1.Size = new System.Drawing.Size(692, 422);
			this.Splitter1.SplitterDistance = 200;
			this.Splitter1.TabIndex = 0;
			this.Splitter1.TabStop = false;
			// 
			// SideTab
			// 
			this.SideTab.Controls.Add(this.TP1);
			this.SideTab.Controls.Add(this.TP2);
			this.SideTab.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SideTab.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.SideTab.ItemSize = new System.Drawing.Size(85, 23);
			this.SideTab.Location = new System.Drawing.Point(0, 0);
			this.SideTab.Margin = new System.Windows.Forms.Padding(0);
			this.SideTab.Name = "SideTab";
			this.SideTab.Padding = new System.Drawing.Point(0, 0);
			this.SideTab.SelectedIndex = 0;
			this.SideTab.Size = new System.Drawing.Size(200, 422);
			this.SideTab.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
			this.SideTab.TabIndex = 0;
			// 
			// TP1
			// 
			this.TP1.Controls.Add(this.FileTree);
			this.TP1.Location = new System.Drawing.Point(4, 27);
			this.TP1.Margin = new System.Windows.Forms.Padding(0);
			this.TP1.Name = "TP1";
			this.TP1.Size = new System.Drawing.Size(192, 391);
			this.TP1.TabIndex = 0;
			this.TP1.Text = "ファイルツリー";
			this.TP1.UseVisualStyleBackColor = true;
			// 
			// FileTree
			// 
			this.FileTree.AllowDrop = true;
			this.FileTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.FileTree.FullRowSelect = true;
			this.FileTree.HideSelection = false;
			this.FileTree.ImageIndex = 0;
			this.FileTree.ImageList = this.IconList16;
			this.FileTree.Location = new System.Drawing.Point(0, 0);
			this.FileTree.Margin = new System.Windows.Forms.Padding(0);
			this.FileTree.Name = "FileTree";
			this.FileTree.SelectedImageIndex = 0;
			this.FileTree.ShowNodeToolTips = true;
			this.FileTree.Size = new System.Drawing.Size(192, 391);
			this.FileTree.TabIndex = 0;
			// 
			// IconList16
			// 
			this.IconList16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IconList16.ImageStream")));
			this.IconList16.TransparentColor = System.Drawing.Color.Transparent;
			this.IconList16.Images.SetKeyName(0, "root_s.png");
			this.IconList16.Images.SetKeyName(1, "FolderOpen.png");
			this.IconList16.Images.SetKeyName(2, "FolderClose.png");
			this.IconList16.Images.SetKeyName(3, "outline.png");
			// 
			// TP2
			// 
			this.TP2.Controls.Add(this.OutlinePanel);
			this.TP2.Location = new System.Drawing.Point(4, 27);
			this.TP2.Margin = new System.Windows.Forms.Padding(0);
			this.TP2.Name = "TP2";
			this.TP2.Size = new System.Drawing.Size(192, 391);
			this.TP2.TabIndex = 1;
			this.TP2.Text = "アウトライン";
			this.TP2.UseVisualStyleBackColor = true;
			// 
			// OutlinePanel
			// 
			this.OutlinePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.OutlinePanel.Location = new System.Drawing.Point(0, 0);
			this.OutlinePanel.Margin = new System.Windows.Forms.Padding(0);
			this.OutlinePanel.Name = "OutlinePanel";
			this.OutlinePanel.Size = new System.Drawing.Size(192, 391);
			this.OutlinePanel.TabIndex = 0;
			// 
			// Splitter2
			// 
			this.Splitter2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Splitter2.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.Splitter2.Location = new System.Drawing.Point(0, 0);
			this.Splitter2.Name = "Splitter2";
			this.Splitter2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.Splitter2.Panel1.Controls.Add(this.PanelMgr);
			this.Splitter2.Panel2.Controls.Add(this.SearchPanel);
			this.Splitter2.Panel2Collapsed = true;
			this.Splitter2.Size = new System.Drawing.Size(488, 397);
			this.Splitter2.SplitterDistance = 227;
			this.Splitter2.SplitterWidth = 3;
			this.Splitter2.TabIndex = 0;
			this.Splitter2.TabStop = false;
			// 
			// PanelMgr
			// 
			this.PanelMgr.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PanelMgr.Location = new System.Drawing.Point(0, 0);
			this.PanelMgr.Name = "PanelMgr";
			this.PanelMgr.Size = new System.Drawing.Size(488, 397);
			this.PanelMgr.TabIndex = 0;
			// 
			// SearchPanel
			// 
			this.SearchPanel.AllowDrop = true;
			this.SearchPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SearchPanel.Location = new System.Drawing.Point(0, 0);
			this.SearchPanel.Name = "SearchPanel";
			this.SearchPanel.Size = new System.Drawing.Size(150, 46);
			this.SearchPanel.TabIndex = 0;
			// 
			// SearchBar
			// 
			this.SearchBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.SearchBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.SearchBar.Location = new System.Drawing.Point(0, 397);
			this.SearchBar.Name = "SearchBar";
			this.SearchBar.Padding = new System.Windows.Forms.Padding(5, 3, 5, 3);
			this.SearchBar.Size = new System.Drawing.Size(488, 25);
			this.SearchBar.Stretch = true;
			this.SearchBar.TabIndex = 1;
			// 
			// IconList24
			// 
			this.IconList24.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IconList24.ImageStream")));
			this.IconList24.TransparentColor = System.Drawing.Color.Transparent;
			this.IconList24.Images.SetKeyName(0, "Root.png");
			this.IconList24.Images.SetKeyName(1, "Bookmark.png");
			this.IconList24.Images.SetKeyName(2, "Refresh.png");
			this.IconList24.Images.SetKeyName(3, "NewFolder.png");
			this.IconList24.Images.SetKeyName(4, "NewMemo.png");
			this.IconList24.Images.SetKeyName(5, "Trash.png");
			this.IconList24.Images.SetKeyName(6, "GoBack.png");
			this.IconList24.Images.SetKeyName(7, "GoForward.png");
			this.IconList24.Images.SetKeyName(8, "GotoParent.png");
			this.IconList24.Images.SetKeyName(9, "Tree.png");
			this.IconList24.Images.SetKeyName(10, "Launch.png");
			this.IconList24.Images.SetKeyName(11, "Show2.png");
			this.IconList24.Images.SetKeyName(12, "Hide2.png");
			this.IconList24.Images.SetKeyName(13, "Options.png");
			this.IconList24.Images.SetKeyName(14, "Save.png");
			this.IconList24.Images.SetKeyName(15, "Undo.png");
			this.IconList24.Images.SetKeyName(16, "Redo.png");
			this.IconList24.Images.SetKeyName(17, "Copy.png");
			this.IconList24.Images.SetKeyName(18, "Cut.png");
			this.IconList24.Images.SetKeyName(19, "Paste.png");
			this.IconList24.Images.SetKeyName(20, "Format.png");
			this.IconList24.Images.SetKeyName(21, "Template3.png");
			this.IconList24.Images.SetKeyName(22, "WordWrap.png");
			this.IconList24.Images.SetKeyName(23, "ZoomIn.png");
			this.IconList24.Images.SetKeyName(24, "ZoomOut.png");
			this.IconList24.Images.SetKeyName(25, "Stop.png");
			this.IconList24.Images.SetKeyName(26, "Home.png");
			this.IconList24.Images.SetKeyName(27, "Favorite.png");
			this.IconList24.Images.SetKeyName(28, "Navigate.png");
			this.IconList24.Images.SetKeyName(29, "History.png");
			this.IconList24.Images.SetKeyName(30, "ScanFile.png");
			this.IconList24.Images.SetKeyName(31, "Find2.png");
			this.IconList24.Images.SetKeyName(32, "FindNext.png");
			this.IconList24.Images.SetKeyName(33, "FindPrev.png");
			this.IconList24.Images.SetKeyName(34, "ReplaceAll.png");
			this.IconList24.Images.SetKeyName(35, "ReplaceFind.png");
			this.IconList24.Images.SetKeyName(36, "Show.png");
			this.IconList24.Images.SetKeyName(37, "Hide.png");
			// 
			// AppIconList16
			// 
			this.AppIconList16.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.AppIconList16.ImageSize = new System.Drawing.Size(16, 16);
			this.AppIconList16.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// MainWindow
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(692, 471);
			this.Controls.Add(this.TSContainer);
			this.Controls.Add(this.StatBar);
			this.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(600, 400);
			this.Name = "MainWindow";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
			this.Load += new System.EventHandler(this.OnLoad);
			this.Shown += new System.EventHandler(this.OnShown);
			this.StatBar.ResumeLayout(false);
			this.StatBar.PerformLayout();
			this.TSContainer.ContentPanel.ResumeLayout(false);
			this.TSContainer.ResumeLayout(false);
			this.TSContainer.PerformLayout();
			this.Splitter1.Panel1.ResumeLayout(false);
			this.Splitter1.Panel2.ResumeLayout(false);
			this.Splitter1.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.Splitter1)).EndInit();
			this.Splitter1.ResumeLayout(false);
			this.SideTab.ResumeLayout(false);
			this.TP1.ResumeLayout(false);
			this.TP2.ResumeLayout(false);
			this.Splitter2.Panel1.ResumeLayout(false);
			this.Splitter2.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.Splitter2)).EndInit();
			this.Splitter2.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
