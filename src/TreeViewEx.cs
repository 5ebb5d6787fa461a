/*
 * Shows the folders and files under the configured root folders as a tree, and turns user actions
 * on it into FileNodeTool calls and into events that the host window handles. Load reads the
 * FileNode data on a worker thread, then builds the matching TreeNodes on the UI thread, linking
 * each pair through TreeNode.Tag and FileNode.tree. Drags out of the tree and drops into it go
 * through the DragTreeNodeTracker and DragTool. Moves, copies, removals and reloads run with the
 * block flag raised, so selection changes are cancelled until they finish. Setup must run before
 * SetupAppMenu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Web;

namespace SYRIREL
{

    /// <summary>
    /// Most handlers cast a node's Tag straight to FileNode, so every node added to this tree must
    /// carry one.
    /// </summary>
    public class TreeViewEx : TreeView
    {


        // ┏━━━━┓
        // ┃ コンストラクタ ┃
        // ┗━━━━┛

        public TreeViewEx()
        {

            // デザイナによる初期化
            InitializeComponent();

            // ドラッグ管理の初期化
            tracker = new DragTreeNodeTracker(this);

        }

        /// <summary>
        /// IntPtr overload, used to fetch the label edit box and to set its selection.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Ansi)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);

        /// <summary>
        /// int overload, used to send WM_HSCROLL in EnsureVisibleWithoutRightScrolling.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        private const int WM_HSCROLL = 0x0114;
        private const int SB_LEFT = 6;
        private const int EM_SETSEL = 0xB1;
        private const int TVM_GETEDITCONTROL = 0x1117;

        /// <summary>
        /// Tracks the node under the cursor while something is dragged over the tree. It is created
        /// in the constructor and given fresh brushes in UpdateFontAndColor.
        /// </summary>
        private DragTreeNodeTracker tracker;
        /// <summary>
        /// Bold copy of the tree font, given to folder nodes by NewTree and UpdateFontAndColor.
        /// </summary>
        private Font bFont;
        private IContainer components;

        /// <summary>
        /// Host callbacks. Each is raised with Invoke and no null check, so each one must have a
        /// handler before the tree is loaded or used.
        /// </summary>
        public event FileNodeEventHandler DispFile;
        public event RetBooleanEventHandler FlushFile;
        public event FileNodeEventHandler PushHistory;
        public event StringEventHandler DispMessage;
        public event StringEventHandler DispError;
        public event StringEventHandler DispNotFound;
        public event StringEventHandler DispTitle;
        public event NoArgEventHandler EnableMainControls;
        public event RetBooleanEventHandler EnableFocus;
        public event NoArgEventHandler SetAutoFocus;
        public event NoArgEventHandler ResetAutoFocus;
        public event NoArgEventHandler ClearSearch;
        public event CommandTypeEventHandler DoCommand;
        public event FileNodeEventHandler ReloadFiler;


        // ┏━━━━━━━━━━━━━━━━━┓
        // ┃ 初期化 ┃
        // ┗━━━━━━━━━━━━━━━━━┛




        // コンテキストメニューの作成
        private ToolStripMenuItem AppMenu;
        /// <summary>
        /// Builds the context menu. Most commands go to the host's xEvent handler, while Trash,
        /// Launch and Rename go to OnContextMenuClick through eve.
        /// </summary>
        public void Setup(EventHandler xEvent)
        {

            var eve = new EventHandler(OnContextMenuClick);
            this.ContextMenuStrip = ToolStripTool.NewContextMenuStrip();
            var items = this.ContextMenuStrip.Items;
            ToolStripMenuItem item;

            items.Add(item = ToolStripTool.NewContextMenuItem("フォルダツリーを開閉", IconType24.TreeView));
            item.DropDownItems.Add(ToolStripTool.NewContextMenuItem(CommandType.ExpandAllTree, true, xEvent));
            item.DropDownItems.Add(ToolStripTool.NewContextMenuItem(CommandType.ExpandLowerTree, true, xEvent));
            item.DropDownItems.Add(ToolStripTool.NewContextMenuItem(CommandType.CollapseOtherTree, true, xEvent));
            item.DropDownItems.Add(ToolStripTool.NewContextMenuItem(CommandType.CollapseLowerTree, true, xEvent));
            items.Add(ToolStripTool.NewToolStripSeparator());

            items.Add(ToolStripTool.NewContextMenuItem(CommandType.Refresh, true, xEvent));
            items.Add(ToolStripTool.NewToolStripSeparator());

            items.Add(ToolStripTool.NewContextMenuItem(CommandType.GoBack, true, xEvent));
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.GoForward, true, xEvent));
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.GotoParent, true, xEvent));
            items.Add(ToolStripTool.NewToolStripSeparator());

            items.Add(ToolStripTool.NewContextMenuItem(CommandType.NewMemo, true, xEvent));
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.NewFolder, true, xEvent));
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.Trash, true, eve));
            items.Add(ToolStripTool.NewToolStripSeparator());

            items.Add(AppMenu = ToolStripTool.NewContextMenuItem("アプリケーション", IconType24.Launch));
            // AppMenu keeps this Launch item and the separator below as its first two entries, and
            // SetupAppMenu adds the per-application items after them.
            AppMenu.DropDownItems.Add(ToolStripTool.NewContextMenuItem(CommandType.Launch, true, eve));
            AppMenu.DropDownItems.Add(ToolStripTool.NewToolStripSeparator());

            items.Add(item = ToolStripTool.NewContextMenuItem("コピー", IconType24.Copy));
            item.DropDownItems.Add(ToolStripTool.NewContextMenuItem(CommandType.CopyFileName, true, xEvent));
            item.DropDownItems.Add(ToolStripTool.NewContextMenuItem(CommandType.CopyFileTitle, true, xEvent));
            item.DropDownItems.Add(ToolStripTool.NewContextMenuItem(CommandType.CopyFullPath, true, xEvent));

            items.Add(ToolStripTool.NewToolStripSeparator());
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.Rename, true, eve));
        }

        /// <summary>
        /// Rebuilds the application entries. Every AppMenu item after the first two is removed,
        /// then one item is added per Preference.apps entry, with its icon taken from AppIconList
        /// by iconIndex and the app object handed to the item.
        /// </summary>
        public void SetupAppMenu(EventHandler xEvent)
        {
            while (AppMenu.DropDownItems.Count > 2) AppMenu.DropDownItems.RemoveAt(2);
            foreach (var app in Preference.apps)
            {
                var icon = FileNodeTool.AppIconList.Images[app.iconIndex];
                var item = ToolStripTool.NewContextMenuItem(app.name, icon, Keys.None, app, xEvent);
                item.ImageScaling = ToolStripItemImageScaling.None;
                AppMenu.DropDownItems.Add(item);
            }
        }



        // フォントと色の設定・更新
        public void UpdateFontAndColor()
        {
            // Each call replaces Font and bFont, then walks all roots so existing nodes pick up
            // the new fonts and colors. With no nodes yet, the walk is skipped.
            this.Font = new Font(Preference.font_Name, Preference.font_Size);
            bFont = new Font(this.Font, FontStyle.Bold);
            this.BackColor = Preference.color_bg_tree;
            tracker.SetupBrush();
            if (Nodes.Count > 0)
            {
                BeginUpdate();
                foreach (FileNode fn in Preference.roots) UpdateFontAndColor(fn);
                EndUpdate();
            }
        }

        /// <summary>
        /// Recursive. Folders get bFont and have their Items handled in turn, while files get the
        /// plain font; colors come from each FileNode.
        /// </summary>
        private void UpdateFontAndColor(FileNode inFile)
        {
            inFile.tree.ForeColor = inFile.ForeColor;
            if (inFile.IsFolder)
            {
                inFile.tree.NodeFont = bFont;
                foreach (FileNode fn in inFile.Items) UpdateFontAndColor(fn);
            }
            else
            {
                inFile.tree.NodeFont = this.Font;
            }
        }




        // フォルダツリードラッグ
        public void StartDragDrop(FileNode[] inFiles, ItemDragEventArgs e)
        {

            // The host is called before the files leave the tree; its return value is not used.
            FlushFile.Invoke();
            var dataObject = new DataObject();
            dataObject.SetData(DataFormats.FileDrop, FileNodeTool.GetFilePaths(inFiles));
            // Left-button drags offer Move, and any other button offers Copy.
            var effects = e.Button == MouseButtons.Left ? DragDropEffects.Move : DragDropEffects.Copy;
            // Blocks until the drop finishes.
            this.DoDragDrop(dataObject, effects);
            // A move counts as done when the first dragged file no longer exists on disk, and only
            // then are the nodes removed here.
            if (effects == DragDropEffects.Move && !inFiles[0].Exists)
            {
                // 自分が操作したファイルがTreeViewの移動を妨げないか
                var file = Array.Find(inFiles, f => f.tree == SelectedNode);
                TreeNode nextTree = null;
                if (file != null)
                {
                    if (file.parent.Items.Count > 1)
                    {
                        int position = file.parent.Items.IndexOf(file);
                        // Picks the sibling to select in place of the removed node: the one above
                        // it, or the second item when it was first. For example, with three items,
                        // position 0 gives index 1 and position 2 also gives index 1.
                        nextTree = file.parent.Items[position != 0 ? position - 1 : 1].tree;
                    }
                    else
                    {
                        // An only child is replaced by its parent folder.
                        nextTree = file.parent.tree;
                    }
                }

                // 移動したので、TreeViewにあったら削除
                block = true;
                // block is raised around the removal, so the selection changes it causes are
                // cancelled in OnBeforeSelect.
                FileNodeTool.RemoveFiles(inFiles);
                block = false;
                if (nextTree != null) SelectedNode = nextTree;
            }
        }

        /// <summary>
        /// Starts a drag of the selected node only, and root folders are refused. With ghostimage
        /// on, a drag image built from the tree is shown for the length of the drag. Any exception
        /// ends as a generic error message.
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            try
            {
                if (SelectedNode != null)
                {
                    var drag = (FileNode)SelectedNode.Tag;
                    if (drag.type != FileType.Root)
                    {
                        var files = new FileNode[] { drag };

                        if (Preference.ghostimage)
                        {
                            var point = DragTool.CreateDragTreeImage(this); // 戻り値を見ると、アイコンが何ピクセルオフセットされているか
                            if (DragTool.ImageList_BeginDrag(DragTool.DragImageList.Handle, 0, point.X, point.Y))
                            {
                                StartDragDrop(files, e);
                                // Runs after DoDragDrop inside StartDragDrop has returned.
                                DragTool.ImageList_EndDrag();
                            }
                            else
                            {
                                DispError.Invoke("ドラッグを開始できません");
                            }
                        }
                        else
                        {
                            StartDragDrop(files, e);
                        }
                    }
                    else
                    {
                        DispError.Invoke("ルートフォルダは移動できません");
                    }
                }
            }
            catch (Exception)
            {
                DispError.Invoke("おや？");
            }
        }

        /// <summary>
        /// Accepts drops that carry BrowserTool.x_moz_url data or a file list, offering whatever
        /// effects the source allows; anything else is refused.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            // Shows the drag image over this control.
            DragTool.ImageDragEnter();
            drgevent.Effect =
            drgevent.Data.GetDataPresent(BrowserTool.x_moz_url) ||
            drgevent.Data.GetDataPresent(DataFormats.FileDrop) ? drgevent.AllowedEffect : DragDropEffects.None;
        }

        /// <summary>
        /// Only file lists are tracked, so browser data keeps the effect set in OnDragEnter.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            if (drgevent.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var target = tracker.GetTargetTree(drgevent, out var point);
                // Move and copy effects are recomputed only when the tracker reports a change for
                // this target and point, not on every mouse move.
                if (tracker.IsOtherTree(target, point))
                {
                    if (target != null)
                    {
                        // Effects are decided from the target node's Mother path and the dragged
                        // paths, and are written into drgevent.
                        FileNodeTool.EnableMoveCopy(
                            ((FileNode)target.Tag).Mother.FullPath,
                            (string[])drgevent.Data.GetData(DataFormats.FileDrop, false),
                            drgevent);
                    }
                    // The tracker is updated even when the cursor is over no node.
                    tracker.UpdateTracking(target);
                }
            }
        }

        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent)
        {
            // Moves the drag image with the cursor for as long as the source keeps dragging.
            DragTool.ImageDragMove();
        }

        /// <summary>
        /// Empty override: base is not called, so the GiveFeedback event is not raised here.
        /// </summary>
        protected override void OnGiveFeedback(GiveFeedbackEventArgs gfbevent)
        {
        }

        protected override void OnDragLeave(EventArgs e)
        {
            // Clears the target highlight when the drag leaves without a drop.
            tracker.StopTracking();
        }

        /// <summary>
        /// Drops file lists into the target's Mother folder with the effect set during the drag,
        /// then selects the result. Anything else is handled as browser data.
        /// </summary>
        protected override async void OnDragDrop(DragEventArgs drgevent)
        {
            tracker.StopTracking();
            DragTool.ImageDragLeave();
            if (drgevent.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var target = tracker.GetTargetTree(drgevent);
                if (target != null)
                {
                    var dst = ((FileNode)target.Tag).Mother;
                    var selection = await MoveCopyFiles(dst, (string[])drgevent.Data.GetData(DataFormats.FileDrop, false), drgevent.Effect);
                    // An empty result means every item was cancelled, and nothing is selected.
                    if (selection.Length > 0)
                    {
                        // One result is selected directly. Several are recorded as selections in
                        // the destination's AuxFolder, and the folder is shown instead of any one
                        // file.
                        if (selection.Length == 1)
                        {
                            SelectTree(selection[0]);
                        }
                        else
                        {
                            ((AuxFolder)dst.aux).AddSelects(selection, -1);
                            if (dst.tree != SelectedNode)
                            {
                                SelectTree(dst);
                            }
                            else
                            {
                                // Selecting an already selected node raises no AfterSelect, so the
                                // filer is reloaded directly.
                                ReloadFiler.Invoke(dst);
                            }
                        }
                        EnableMainControls.Invoke();
                    }
                }
            }
            else
            {
                DragDropFromBrowser(drgevent);
            }
        }

        /// <summary>
        /// Turns browser drag data into a new favorite in the selected node's Mother and selects
        /// it. This needs a selected node and at least two entries back from GetDragDropData.
        /// </summary>
        public void DragDropFromBrowser(DragEventArgs e)
        {
            var data = BrowserTool.GetDragDropData(e);
            if (data.Length > 1)
            {
                var parent = ((FileNode)SelectedNode.Tag).Mother;
                InsertNewTree(parent.NewFavorite(data[1], data[0]), true);
            }
            else
            {
                DispError.Invoke("URLとタイトルを取得できません");
            }
        }

        /// <summary>
        /// Runs the move or copy with block raised so tree changes cannot move the selection. It
        /// then reports the count, such as 3 items moved, or that all were cancelled when the
        /// result is empty, and returns the resulting FileNodes.
        /// </summary>
        public async Task<FileNode[]> MoveCopyFiles(FileNode dst, string[] srcs, DragDropEffects effect)
        {
            block = true;
            var files = await FileNodeTool.MoveCopyFiles(dst, srcs, effect);
            block = false;
            int count = files.Length;
            if (count > 0)
            {
                DispMessage.Invoke(string.Format("{0}項目を{1}しました", count, FileNodeTool.GetEffectText(effect)));
            }
            else
            {
                DispMessage.Invoke(string.Format("すべての{0}を中止しました", FileNodeTool.GetEffectText(effect)));
            }
            return files;
        }
        /// <summary>
        /// While true, OnBeforeSelect cancels every selection change. It is raised during Load,
        /// moves, copies and removals.
        /// </summary>
        private bool block;

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            if (block) e.Cancel = true;
        }

        /// <summary>
        /// For an existing file, folders chosen by mouse or keyboard are expanded, then history,
        /// display and title go to the host and the path is saved. A missing file has its node
        /// dropped and the host told, and when the last root goes, Load rebuilds from the default
        /// root.
        /// </summary>
        protected override async void OnAfterSelect(TreeViewEventArgs e)
        {
            if (e.Node != null && e.Node.Tag != null)
            {
                FileNode theFile = (FileNode)e.Node.Tag;
                if (theFile.Exists) // 存在したら
                {
                    if (e.Action == TreeViewAction.ByMouse || e.Action == TreeViewAction.ByKeyboard)
                    {
                        if (!e.Node.IsExpanded && theFile.IsFolder) e.Node.Expand();
                    }
                    PushHistory.Invoke(theFile);
                    DispFile.Invoke(theFile);
                    DispTitle.Invoke(e.Node.FullPath);
                    // Load reselects this path when the tree is rebuilt.
                    Preference.file_select_path = theFile.FullPath;
                }
                else // 存在しなくても
                {
                    if (theFile.type == FileType.Root)
                    {
                        Preference.roots.Remove(theFile);
                        e.Node.Remove();
                        if (Preference.roots.Count == 0) await Load();
                    }
                    else // 削除
                    {
                        FileNodeTool.RemoveFiles(theFile);
                    }
                    DispNotFound.Invoke(theFile.FileName);
                }
            }
        }

        /// <summary>
        /// Image index 1 marks an open folder and 2 a closed one. Only Folder nodes switch, so
        /// roots and files keep their own icons.
        /// </summary>
        protected override void OnAfterExpand(TreeViewEventArgs e)
        {
            if (((FileNode)e.Node.Tag).type == FileType.Folder)
            {
                e.Node.SelectedImageIndex = e.Node.ImageIndex = 1;
            }
        }

        protected override void OnAfterCollapse(TreeViewEventArgs e)
        {
            if (((FileNode)e.Node.Tag).type == FileType.Folder)
            {
                e.Node.SelectedImageIndex = e.Node.ImageIndex = 2;
            }
        }

        /// <summary>
        /// Double-clicking a file node launches it through the host.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            if (SelectedNode != null && ((FileNode)SelectedNode.Tag).IsFile)
                DoCommand.Invoke(CommandType.Launch);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);  // Mono の TreeView はここで選択を確定する
            SetAutoFocus.Invoke();
        }

        protected override void OnMouseHover(EventArgs e)
        {
            // Takes focus on hover only when the host allows it and the tree does not already have
            // it.
            if (EnableFocus.Invoke() && !this.Focused) this.Focus();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            EnableMainControls.Invoke();
        }




        /// <summary>
        /// Selects the label's name without its extension in the native edit box; for example,
        /// "note.txt" gives 4 and selects "note".
        /// </summary>
        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
        {
            if (e.Node != null)
            {
                var hEdit = SendMessage(this.Handle, TVM_GETEDITCONTROL, 0, IntPtr.Zero);
                int pos = System.IO.Path.GetFileNameWithoutExtension(e.Node.Text).Length;
                SendMessage(hEdit, EM_SETSEL, 0, (IntPtr)pos);
            }
        }

        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            // The edit is always cancelled, so the control never changes the label itself. A
            // non-empty new name goes to RenameFile instead, and LabelEdit stays off until the
            // next Rename command.
            e.CancelEdit = true;
            LabelEdit = false;
            if (e.Label != null && e.Label.Length > 0)
            {
                FileNodeTool.RenameFile((FileNode)SelectedNode.Tag, e.Label);
            }
            SetAutoFocus.Invoke();
        }

        /// <summary>
        /// Handles the Trash, Launch and Rename items wired to eve in Setup; each item's Tag holds
        /// its CommandType.
        /// </summary>
        private void OnContextMenuClick(object sender, EventArgs e)
        {
            var item = (ToolStripItem)sender;
            if (item.Tag != null)
            {
                var cm = (CommandType)item.Tag;
                switch (cm)
                {
                    case CommandType.Trash:
                    case CommandType.Launch:
                        DoCommand.Invoke(cm);
                        break;

                    case CommandType.Rename:
                        DispMessage.Invoke(Constants.GetTitle(cm));
                        // Rename turns LabelEdit on just for this edit, and OnAfterLabelEdit calls
                        // SetAutoFocus again when it ends.
                        ResetAutoFocus.Invoke();
                        LabelEdit = true;
                        SelectedNode.BeginEdit();
                        break;
                }
            }
        }


        // 削除されたルートフォルダを一掃
        private void CheckRoots()
        {
            // count is the index in the live list of the next root, so RemoveAt(count) drops the
            // missing one. For roots A, B (missing) and C, A makes count 1, B is removed at index
            // 1, and C makes count 2. The copy being iterated is unaffected.
            int count = 0;
            foreach (var file in new List<FileNode>(Preference.roots))
            {
                if (file.Exists)
                    count++;
                else
                    Preference.roots.RemoveAt(count);
            }
            // An empty list gets the default root folder, so the rebuild always has at least one
            // root.
            if (Preference.roots.Count == 0) Preference.roots.Add(new FileNode(Preference.RootFolder()));
        }

        /// <summary>
        /// Rebuilds the whole tree. It prunes missing roots, reloads each root in order, reapplies
        /// bookmarks and expanded folders, and restores the last selected file and its filer state.
        /// Nodes are cleared with block raised, so nothing is selected until the end.
        /// </summary>
        public async Task Load()
        {
            CheckRoots();

            // ブックマークの再読み込み（nodeが記録されていた）
            if (Preference.bookmarks_filenode.Count > 0)
            {
                // Bookmarks held as FileNodes are turned back into paths because the nodes are
                // about to be replaced, and LoadTree turns matching paths into the new FileNodes.
                Preference.bookmarks_path.Clear();
                foreach (var bm in Preference.bookmarks_filenode) Preference.bookmarks_path.Add(bm.FullPath);
                Preference.bookmarks_filenode.Clear();
            }
            while (ImageList.Images.Count > 4) ImageList.Images.RemoveAt(4);

            // TreeViewのノードを一掃
            block = true;
            BeginUpdate();
            Nodes.Clear();

            // 再構築
            foreach (var root in Preference.roots) await Load(root, true);
            // Paths that matched no node are dropped.
            Preference.bookmarks_path.Clear();
            // When no expanded folders were saved, the first root is opened.
            if (Preference.file_expand.Count == 0 && Nodes.Count > 0) Nodes[0].Expand();

            // （ファイラ復元）
            var tgtFile = FileNodeTool.PathToFileNode(Preference.file_select_path);
            // State is restored only into a node whose FullPath equals the saved path exactly.
            if (tgtFile != null && tgtFile.FullPath == Preference.file_select_path)
            {
                // Saved folder state is deserialized against the new node and then merged into its
                // AuxFolder, while other state is assigned as is.
                if (AuxBase.IsFolder(Preference.file_select_aux))
                {
                    var nowAux = (AuxFolder)tgtFile.aux;
                    var savedAux = (AuxFolder)Preference.file_select_aux;
                    FileNodeTool.DeserializeFilerSelection(tgtFile, savedAux);
                    nowAux.Merge(savedAux);
                }
                else
                {
                    tgtFile.aux = Preference.file_select_aux;
                }
            }

            block = false;
            EndUpdate();

            // フォーカス有効化
            SelectTree(tgtFile);
            ClearSearch.Invoke();
            // file_expand is only needed while LoadTree runs.
            Preference.file_expand.Clear();
        }

        /// <summary>
        /// Clears the root's children and rebuilds it, setting its tooltip to the full path. With b
        /// true the node joins the top-level Nodes; with b false it is built but not attached.
        /// </summary>
        public async Task Load(FileNode inRoot, bool b)
        {
            inRoot.Clear();
            await Load(b ? Nodes : null, inRoot);
            inRoot.tree.ToolTipText = inRoot.FullPath;
        }

        /// <summary>
        /// Reads the folders on a thread-pool thread, then builds TreeNodes on the UI thread
        /// through Invoke, because the control may only be touched there.
        /// </summary>
        public async Task Load(TreeNodeCollection inNodes, FileNode inFile)
        {
            await Task.Run(() =>
            {
                LoadFileNode(inFile);
                this.Invoke(new MethodInvoker(() => LoadTree(inNodes, inFile)));
            });
        }

        /// <summary>
        /// Fills Items recursively from disk, subfolders first. Paths of 260 or more characters are
        /// logged and skipped, and hidden folders are skipped unless file_entry_invisible is set.
        /// Files of FileType.Other are kept only with file_entry_nodef, and hidden ones among them
        /// only with file_entry_invisible as well. A subfolder that fails with access denied is
        /// logged and kept with whatever was read before the error.
        /// </summary>
        private void LoadFileNode(FileNode inFile)
        {
            if (inFile.IsFolder)
            {
                // ディレクトリにあるサブディレクトリを束ねてインスタンス化
                string dir = inFile.FullPath;
                foreach (var subdir in Directory.GetDirectories(dir))
                {
                    if (subdir.Length >= 260)
                    {
                        FileTool.RecordError("TooLongPath : " + subdir);
                        continue;
                    }
                    if (FileTool.IsInvisible(subdir) && !Preference.file_entry_invisible) continue;
                    var node = inFile.AddFolder(subdir);
                    try { LoadFileNode(node); }
                    catch (UnauthorizedAccessException) { FileTool.RecordError("AccessDenied : " + subdir); }
                }

                // ディレクトリにあるファイルを束ねてインスタンス化
                foreach (var subfile in Directory.GetFiles(dir))
                {
                    if (subfile.Length >= 260)
                    {
                        FileTool.RecordError("TooLongPath : " + subfile);
                        continue;
                    }
                    var ftype = MemoSetTool.GetFileType(subfile);
                    if (ftype == FileType.Other)
                    {
                        if (!Preference.file_entry_nodef) continue;
                        if (FileTool.IsInvisible(subfile) && !Preference.file_entry_invisible) continue;
                    }
                    inFile.AddFile(subfile, ftype);
                }

                // 大文字小文字区別無しで間にフォルダがあるように配列を整序
                inFile.Items.Sort(new FileNodeComparer());
            }
        }

        /// <summary>
        /// Builds the TreeNode for inFile and all its descendants on the UI thread. It matches
        /// waiting bookmark paths to the new FileNodes and expands folders listed in file_expand.
        /// </summary>
        private void LoadTree(TreeNodeCollection inNodes, FileNode inFile)
        {
            var node = NewTree(inFile);
            string path = inFile.FullPath;
            if (inNodes != null) inNodes.Add(node);
            if (Preference.bookmarks_path.Count > 0)
            {
                var index = Preference.bookmarks_path.IndexOf(path);
                if (index >= 0)
                {
                    Preference.bookmarks_filenode.Add(inFile);
                    // Each matched path is removed so it is matched only once.
                    Preference.bookmarks_path.RemoveAt(index);
                }
            }
            if (inFile.IsFolder)
            {
                foreach (var file in inFile.Items) LoadTree(node.Nodes, file);
                if (Preference.file_expand.Exists(p => p == path)) node.Expand();
            }
        }

        public void InsertNewTree(FileNode inFile, bool select)
        {
            // Sorting first makes the FileNode's index in Items the position to insert at among
            // the parent's child nodes, which follow the Items order.
            if (inFile.parent.Items.Count > 1) inFile.parent.Items.Sort(new FileNodeComparer());
            int index = inFile.parent.Items.IndexOf(inFile);
            if (index >= 0)
            {
                var node = NewTree(inFile);
                BeginUpdate();
                inFile.parent.tree.Nodes.Insert(index, node);
                EndUpdate();
                if (select) SelectTree(inFile);
            }
        }

        /// <summary>
        /// Creates the TreeNode for a FileNode and links the two both ways, using the full path as
        /// Name. A FileNode without an image index gets its icon from ChangeFileIcon instead.
        /// </summary>
        public TreeNode NewTree(FileNode inFile)
        {
            var node = new TreeNode(inFile.FileName);
            node.ForeColor = inFile.ForeColor;
            node.NodeFont = inFile.IsFolder ? bFont : this.Font;
            node.Tag = inFile;
            inFile.tree = node;
            node.Name = inFile.FullPath;
            if (inFile.ImageIndex < 0)
            {
                FileNodeTool.ChangeFileIcon(inFile);
            }
            else
            {
                node.ImageIndex = node.SelectedImageIndex = inFile.ImageIndex;
            }
            return node;
        }

        public void SelectTree(FileNode inFile)
        {
            // Falls back to the first root when inFile is null, as after a failed restore in Load,
            // or when its node has left the tree.
            SelectedNode = (inFile != null && inFile.tree.TreeView != null) ? inFile.tree : (Nodes.Count > 0 ? Nodes[0] : null);
            EnsureVisibleWithoutRightScrolling(SelectedNode);
        }

        public void ExpandAllTree()
        {
            BeginUpdate();
            ExpandAll();
            if (SelectedNode != null) EnsureVisibleWithoutRightScrolling(SelectedNode);
            EndUpdate();
        }

        /// <summary>
        /// Collapses everything, then reopens the selected item's Mother and reselects the item.
        /// This needs a selected node.
        /// </summary>
        public void CollapseOtherTree()
        {
            BeginUpdate();
            var file = (FileNode)SelectedNode.Tag;
            CollapseAll();
            file.Mother.tree.Expand();
            SelectTree(file);
            EndUpdate();
        }

        /// <summary>
        /// Expands or collapses the selected folder and every folder below it, then brings the
        /// selection back into view. This needs a selected node.
        /// </summary>
        public void OperateLowerTree(bool open)
        {
            BeginUpdate();
            var file = (FileNode)SelectedNode.Tag;
            OperateLowerTree(file, open);
            EnsureVisibleWithoutRightScrolling(SelectedNode);
            EndUpdate();
        }

        /// <summary>
        /// Children are handled before their parent.
        /// </summary>
        public void OperateLowerTree(FileNode inFile, bool open)
        {
            if (inFile.IsFolder)
            {
                foreach (FileNode file in inFile.Items) OperateLowerTree(file, open);
                if (open)
                    inFile.tree.Expand();
                else
                    inFile.tree.Collapse();
            }
        }

        /// <summary>
        /// EnsureVisible may scroll right to show a deep node's text, so WM_HSCROLL with SB_LEFT
        /// scrolls back to the left edge.
        /// </summary>
        public void EnsureVisibleWithoutRightScrolling(TreeNode inTree)
        {
            inTree.EnsureVisible();
            SendMessage(this.Handle, WM_HSCROLL, SB_LEFT, 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }


    }
}
