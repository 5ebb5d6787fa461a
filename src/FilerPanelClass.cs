/*
 * Shows the contents of one folder as a detail list with a toolbar for renaming the selected
 * entries in bulk, either by a name pattern or by regex search and replace, and it supports
 * undoing the last rename per entry. LoadFolder fills the list from a FileNode and restores its
 * saved selection and scroll position, and SaveFolder writes that state, the column layout and the
 * combo histories back. The toolbar and context menus all route through OnCommandClick, and
 * RenameFiles does the renaming on a worker task while marshalling each list update back to the UI
 * thread. Drops of files onto the list are handed to the host through MoveCopyFiles, after which
 * the folder is reloaded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SYRIREL
{
    public partial class FilerPanelClass : UserControl
    {
        /// <summary>
        /// Tree control whose drawing is suspended together with the list while a rename batch
        /// runs.
        /// </summary>
        TreeViewEx mTreeViewEx;

        /// <summary>
        /// Folder currently listed; set only by LoadFolder when the folder exists, and read by drag
        /// handling, renaming and SaveFolder.
        /// </summary>
        FileNode mFile;

        /// <summary>
        /// Index 0 selects pattern renaming, and any other index selects search and replace; this
        /// decides which combos are visible and how CreateRenamer builds the renamer.
        /// </summary>
        ToolStripComboBoxEx RenameTypeMenu;
        ToolStripComboBoxEx PatternCombo;
        ToolStripComboBoxEx SearchCombo;
        ToolStripComboBoxEx ReplaceCombo;
        ToolStripButton ExecButton;
        ToolStripButton UndoButton;

        /// <summary>
        /// Host-facing events; most are raised here with null checks, and several are passed
        /// straight through to ListArea by Setup.
        /// </summary>
        public event StringEventHandler DispMessage;
        public event StringEventHandler DispError;
        public event StringEventHandler DispNotFound;
        public event Integer2EventHandler DispFilerInfo;
        public event FileDragEventHandler StartDragDrop;
        public event NoArgEventHandler SetAutoFocus;
        public event NoArgEventHandler ResetAutoFocus;
        public event RetBooleanEventHandler EnableFocus;
        public event NoArgEventHandler EnableMainControls;
        public event FileNodeEventHandler SelectTree;
        public event MoveCopyFilesEventHandler MoveCopyFiles;
        public event CommandTypeEventHandler DoCommand;
        public event DragEventHandler DragDropFromBrowser;

        /// <summary>
        /// True when any of the four combo editors or the list itself holds keyboard focus.
        /// </summary>
        public bool IsFocused
        {
            get { return RenameTypeMenu.ComboBox.Focused || PatternCombo.ComboBox.Focused || SearchCombo.ComboBox.Focused || ReplaceCombo.ComboBox.Focused || ListArea.Focused; }
        }

        /// <summary>
        /// InitializeComponent must run first because everything below uses CmdBar and ListArea;
        /// yEvent is only handed on to the list setup.
        /// </summary>
        public FilerPanelClass(TreeViewEx inTV, EventHandler yEvent)
        {
            InitializeComponent();

            mTreeViewEx = inTV;

            UpdateSkin();
            UpdateFontAndColor();

            // One shared click handler serves the toolbar buttons and every context menu item;
            // OnCommandClick tells them apart by the CommandType stored in each item's Tag.
            EventHandler ev = new EventHandler(OnCommandClick);
            var items = CmdBar.Items;

            CmdBar.ImageScalingSize = ToolStripTool.IconList.ImageSize;
            CmdBar.ImageList = ToolStripTool.IconList;

            items.Add(RenameTypeMenu = ToolStripTool.NewToolStripComboBox(CommandType.RenameType, 85, 5, Constants.GetTitle(CommandType.RenameType), new[] { "パターン変換", "文字列置換" }));
            RenameTypeMenu.SelectedIndexChangedEx += OnComboBoxSelectedIndexChanged;

            items.Add(ToolStripTool.NewToolStripSeparator());

            items.Add(PatternCombo = ToolStripTool.NewToolStripComboBox(CommandType.EditRoot, Preference.search_keys_max, "パターン", Preference.filer_patterns.ToArray()));
            // Each history combo starts showing its most recent saved entry, and stays blank when
            // the history is empty.
            if (Preference.filer_patterns.Count > 0) PatternCombo.SelectedIndex = 0;
            PatternCombo.KeyPressEx += OnComboBoxKeyPress;
            PatternCombo.MouseUp += OnComboBoxMouseUp;

            items.Add(SearchCombo = ToolStripTool.NewToolStripComboBox(CommandType.EditRoot, Preference.search_keys_max, "検索テキスト", Preference.filer_keywords.ToArray()));
            if (Preference.filer_keywords.Count > 0) SearchCombo.SelectedIndex = 0;
            SearchCombo.KeyPressEx += OnComboBoxKeyPress;
            SearchCombo.MouseUp += OnComboBoxMouseUp;

            items.Add(ReplaceCombo = ToolStripTool.NewToolStripComboBox(CommandType.EditRoot, Preference.search_keys_max, "置換テキスト", Preference.filer_replaces.ToArray()));
            if (Preference.filer_replaces.Count > 0) ReplaceCombo.SelectedIndex = 0;
            ReplaceCombo.KeyPressEx += OnComboBoxKeyPress;
            ReplaceCombo.MouseUp += OnComboBoxMouseUp;

            items.Add(ToolStripTool.NewToolStripSeparator());

            items.Add(ExecButton = ToolStripTool.NewToolStripButton(CommandType.ExecRename, IconType24.ReplaceAll, ev));
            items.Add(UndoButton = ToolStripTool.NewToolStripButton(CommandType.UndoRename, IconType24.Undo, ev));

            // メニュー
            RenameTypeMenu.SelectedIndex = Preference.filer_rename_type;

            PatternCombo.ComboBox.ContextMenuStrip = ToolStripTool.NewContextMenuStrip();
            items = PatternCombo.ComboBox.ContextMenuStrip.Items;
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.RemovePattern, false, ev));
            items.Add(ToolStripTool.NewToolStripSeparator());
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertPattern_name, true, ev));
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertPattern_titl, true, ev));
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertPattern_ext, true, ev));
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertPattern_now, true, ev));
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertPattern_date, true, ev));
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertPattern_time, true, ev));
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertPattern_num, true, ev));

            SearchCombo.ComboBox.ContextMenuStrip = ToolStripTool.NewContextMenuStrip();
            items = SearchCombo.ComboBox.ContextMenuStrip.Items;
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.RemoveSearchText, false, ev));
            items.Add(ToolStripTool.NewToolStripSeparator());
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertOption_r, true, ev));
            items.Add(ToolStripTool.NewContextMenuItem(CommandType.InsertOption_b, true, ev));

            ReplaceCombo.ComboBox.ContextMenuStrip = ToolStripTool.NewContextMenuStrip();
            ReplaceCombo.ComboBox.ContextMenuStrip.Items.Add(ToolStripTool.NewContextMenuItem(CommandType.RemoveReplaceText, false, ev));

            // リストの設定
            ListArea.Setup(1, Preference.filer_columns, Preference.filer_orders, ev, yEvent);
        }

        /// <summary>
        /// Subscribing with an event field copies the delegates attached to it at this moment, so
        /// the host must subscribe to StartDragDrop, SetAutoFocus, ResetAutoFocus, EnableFocus,
        /// SelectTree, EnableMainControls and DispError before calling Setup; later subscribers are
        /// not reached through ListArea.
        /// </summary>
        public void Setup()
        {
            ListArea.StartDragDrop += StartDragDrop;
            ListArea.DragEnter += OnListAreaDragEnter;
            ListArea.DragOver += OnListAreaDragOver;
            ListArea.QueryContinueDrag += OnListAreaQueryContinueDrag;
            ListArea.GiveFeedback += OnListAreaGiveFeedback;
            ListArea.DragLeave += OnListAreaDragLeave;
            ListArea.DragDrop += OnListAreaDragDrop;
            ListArea.SetAutoFocus += SetAutoFocus;
            ListArea.ResetAutoFocus += ResetAutoFocus;
            ListArea.EnableFocus += EnableFocus;
            ListArea.SelectTree += SelectTree;
            ListArea.SelectedIndexChangedEx += OnListAreaSelectedIndexChanged;
            ListArea.EnableMainControls += EnableMainControls;
            ListArea.DispError += DispError;
        }

        public void UpdateSkin()
        {
            Preference.UpdateSkin(CmdBar);
        }

        public void UpdateFontAndColor()
        {
            ListArea.UpdateFontAndColor(Preference.color_bg_filer);
        }

        /// <summary>
        /// Clicking into a combo hands focus control back to the host.
        /// </summary>
        private void OnComboBoxMouseUp(object sender, MouseEventArgs e)
        {
            ResetAutoFocus?.Invoke();
        }

        /// <summary>
        /// Example: index 0 shows only the pattern box; index 1 hides it and shows the search and
        /// replace boxes.
        /// </summary>
        private void OnComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            bool b = RenameTypeMenu.SelectedIndex != 0;
            PatternCombo.Visible = !b;
            SearchCombo.Visible = b;
            ReplaceCombo.Visible = b;
        }

        /// <summary>
        /// Enter or line feed in any combo runs the rename at once and is marked handled so the
        /// combo does not process the key itself; any other key just resets the host's auto focus.
        /// </summary>
        private void OnComboBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            int c = e.KeyChar;
            if (c == '\r' || c == '\n')
            {
                e.Handled = true;
                RenameFiles(CommandType.ExecRename);
                return;
            }
            ResetAutoFocus?.Invoke();
        }

        /// <summary>
        /// Enables or disables only the ExecRename and UndoRename toolbar items, both following
        /// whether anything is selected; the Tag type check skips separators and items tagged
        /// otherwise.
        /// </summary>
        private void EnableControls()
        {
            bool b = ListArea.SelectedItems.Count > 0;
            foreach (ToolStripItem item in CmdBar.Items)
            {
                if (item.Tag != null && item.Tag.GetType() == typeof(CommandType))
                {
                    CommandType c = (CommandType)item.Tag;
                    switch (c)
                    {
                        case CommandType.ExecRename:
                        case CommandType.UndoRename:
                            item.Enabled = b;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reports the total item count and the selected count to the host.
        /// </summary>
        private void DispFilerStatus()
        {
            DispFilerInfo?.Invoke(ListArea.Items.Count, ListArea.SelectedItems.Count);
        }

        private void OnListAreaSelectedIndexChanged(object sender, EventArgs e)
        {
            DispFilerStatus();
            EnableControls();
        }

        /// <summary>
        /// Accepts a drop only when it carries a browser URL or a file list; in that case the
        /// offered effect is used unchanged.
        /// </summary>
        private void OnListAreaDragEnter(object sender, DragEventArgs e)
        {
            DragTool.ImageDragEnter();
            e.Effect = e.Data.GetDataPresent(BrowserTool.x_moz_url) || e.Data.GetDataPresent(DataFormats.FileDrop) ?
                e.AllowedEffect : DragDropEffects.None;
        }

        /// <summary>
        /// Only file drops get per-position feedback here; the allowed effect is recomputed for the
        /// folder under the pointer.
        /// </summary>
        private void OnListAreaDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var pt = new Point();
                ListViewItem lvi = ListArea.tracker.GetTargetListItem(e, out pt);
                // Over empty list space the target is the listed folder itself.
                if (lvi == null)
                {
                    FileNodeTool.EnableMoveCopy(mFile.FullPath, (string[])e.Data.GetData(DataFormats.FileDrop, false), e);
                    return;
                }
                // Over an item the target is that item's Mother node, and the tracker is updated
                // so the same item is not reevaluated while IsOtherListItem keeps returning false.
                if (ListArea.tracker.IsOtherListItem(lvi, pt))
                {
                    if (lvi != null)
                    {
                        FileNodeTool.EnableMoveCopy(((FileNode)lvi.Tag).Mother.FullPath, (string[])e.Data.GetData(DataFormats.FileDrop, false), e);
                    }
                    ListArea.tracker.UpdateTracking(lvi);
                }
            }
        }

        private void OnListAreaDragLeave(object sender, EventArgs e)
        {
            ListArea.tracker.StopTracking();
        }

        private void OnListAreaQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            DragTool.ImageDragMove();
        }

        private void OnListAreaGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }

        /// <summary>
        /// async void so the move or copy can be awaited on the UI thread; tracking and the drag
        /// image are stopped first so no highlight remains if the operation takes time.
        /// </summary>
        private async void OnListAreaDragDrop(object sender, DragEventArgs e)
        {
            ListArea.tracker.StopTracking();
            DragTool.ImageDragLeave();

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Point pt = ListArea.PointToClient(new Point(e.X, e.Y));
                ListViewItem lvi = ListArea.GetItemAt(pt.X, pt.Y);
                // Same target rule as in OnListAreaDragOver: the Mother of the item under the drop
                // point, or the listed folder when nothing is there.
                FileNode target = lvi != null ? ((FileNode)lvi.Tag).Mother : mFile;
                var added = await MoveCopyFiles(target, (string[])e.Data.GetData(DataFormats.FileDrop, false), e.Effect);
                // New entries are recorded as selections of the listed folder so that the
                // following LoadFolder shows them selected.
                if (added.Length > 0)
                {
                    ((AuxFolder)mFile.aux).AddSelects(added, -1);
                }
                // Reloads even when nothing was added, so the list reflects whatever the move or
                // copy changed.
                LoadFolder(mFile);
            }
            else
            {
                // Anything that is not a file list, such as a browser URL accepted in DragEnter,
                // goes to the host.
                DragDropFromBrowser(sender, e);
            }
        }

        /// <summary>
        /// Every item is expected to carry a CommandType in its Tag; items without a Tag do
        /// nothing, and the command title is shown before the command is dispatched.
        /// </summary>
        private void OnCommandClick(object sender, EventArgs e)
        {
            ToolStripItem item = (ToolStripItem)sender;

            if (item.Tag != null)
            {
                CommandType c = (CommandType)item.Tag;
                DispMessage?.Invoke(Constants.GetTitle(c));
                switch (c)
                {
                    case CommandType.ExecRename:
                    case CommandType.UndoRename:
                        RenameFiles(c);
                        break;
                    case CommandType.RemovePattern:
                        SearchTool.RemoveComboItem(PatternCombo.ComboBox);
                        break;
                    case CommandType.RemoveSearchText:
                        SearchTool.RemoveComboItem(SearchCombo.ComboBox);
                        break;
                    case CommandType.RemoveReplaceText:
                        SearchTool.RemoveComboItem(ReplaceCombo.ComboBox);
                        break;
                    case CommandType.InsertOption_r:
                    case CommandType.InsertOption_b:
                        // On success control returns to the host's auto focus; if the option
                        // cannot be inserted the user gets an error instead.
                        if (SearchTool.InsertOption(SearchCombo.ComboBox, c, true))
                        {
                            ResetAutoFocus?.Invoke();
                            break;
                        }
                        DispError?.Invoke("検索オプションをセットできません");
                        break;
                    case CommandType.InsertPattern_name:
                    case CommandType.InsertPattern_titl:
                    case CommandType.InsertPattern_ext:
                    case CommandType.InsertPattern_now:
                    case CommandType.InsertPattern_date:
                    case CommandType.InsertPattern_time:
                    case CommandType.InsertPattern_num:
                        // Auto focus is reset before the placeholder is inserted into the pattern
                        // text.
                        ResetAutoFocus?.Invoke();
                        SearchTool.InsertPattern(PatternCombo.ComboBox, c);
                        break;
                    case CommandType.Rename:
                        ListArea.StartLabelEdit();
                        break;
                    case CommandType.NewFolder:
                    case CommandType.NewMemo:
                    case CommandType.Launch:
                    case CommandType.CopyFileName:
                    case CommandType.CopyFileTitle:
                    case CommandType.CopyFullPath:
                        DoCommand?.Invoke(c);
                        break;
                    case CommandType.Trash:
                        DoCommand?.Invoke(c);
                        break;
                    case CommandType.SelectAll:
                        ListArea.SelectAll();
                        break;
                }
            }
        }

        /// <summary>
        /// Renames the selected entries, or with UndoRename restores each one's previous name,
        /// counting unchanged, failed and successful entries for the final message.
        /// </summary>
        private async void RenameFiles(CommandType inType)
        {
            RenamerClass renamer = null;
            if (inType != CommandType.UndoRename)
            {
                // With no usable renamer the method leaves before touching buttons or drawing
                // state, so the UI stays as it was.
                if ((renamer = CreateRenamer()) == null) return;
            }
            int count_equ = 0, count_err = 0, count_ok = 0;
            // Both buttons stay disabled for the whole run and are enabled again unconditionally
            // at the end.
            ExecButton.Enabled = UndoButton.Enabled = false;
            ListArea.BeginUpdate();
            mTreeViewEx.BeginUpdate();
            // Takes a snapshot of the selection on the UI thread so that the worker loop below
            // does not enumerate the live SelectedItems collection.
            ListViewItem[] items = new ListViewItem[ListArea.SelectedItems.Count];
            for (int i = 0; i < ListArea.SelectedItems.Count; i++)
            {
                items[i] = ListArea.SelectedItems[i];
            }
            // Each per-item UI change goes through this.Invoke, which blocks the worker until the
            // UI thread has applied it.
            await Task.Run(() =>
            {
                FileNode file;
                foreach (ListViewItem lvi in items)
                {
                    file = (FileNode)lvi.Tag;
                    string old_name = file.FileName;
                    string new_name;
                    if (inType == CommandType.ExecRename)
                    {
                        new_name = renamer.Execute(old_name, file);
                    }
                    else
                    {
                        // Entries that were never renamed in this list have no stored previous
                        // name and are skipped without being counted.
                        if (lvi.SubItems[0].Tag == null) continue;
                        new_name = (string)lvi.SubItems[0].Tag;
                    }
                    // Unchanged names count as no change and leave the file untouched.
                    if (FileNodeTool.Equ(old_name, new_name))
                    {
                        this.Invoke((MethodInvoker)(() => { DispResult(lvi, "変化なし"); }));
                        count_equ++;
                    }
                    else if (mFile.Items.Exists(f => FileNodeTool.Equ(f.FileName, new_name)))
                    {
                        this.Invoke((MethodInvoker)(() => { DispResult(lvi, "重複エラー"); }));
                        count_err++;
                    }
                    else
                    {
                        // names[0] is the base and names[1] the extension; b records whether the
                        // extension changed, since only then can the icon and colour differ.
                        string[] names = FileNodeTool.SplitFileName(new_name, file.IsFile);
                        bool b = !FileNodeTool.Equ(file.Ext, names[1]);
                        string msg;
                        if (FileNodeTool.RenameCommon(file, names[0], names[1], out msg))
                        {
                            this.Invoke((MethodInvoker)(() =>
                            {
                                FileNodeTool.PostRename(file, b);
                                if (b)
                                {
                                    if (lvi.ImageIndex != file.ImageIndex) lvi.ImageIndex = file.ImageIndex;
                                    if (lvi.ForeColor != file.ForeColor) lvi.ForeColor = file.ForeColor;
                                }
                                lvi.Text = new_name;
                                // The name before this rename is stored for undo. Example: a.txt
                                // renamed to b.txt stores a.txt, and Undo then renames b.txt back
                                // to a.txt and stores b.txt, so a second Undo repeats the rename.
                                lvi.SubItems[0].Tag = old_name;
                                DispResult(lvi, inType == CommandType.ExecRename ? "リネーム" : "復元");
                            }));
                            count_ok++;
                        }
                        else
                        {
                            this.Invoke((MethodInvoker)(() => { DispResult(lvi, $"{msg}エラー"); }));
                            count_err++;
                        }
                    }
                }
            });

            ListArea.EndUpdate();
            mTreeViewEx.EndUpdate();

            // Only a batch with at least one success re-sorts, refreshes and stores history; a
            // batch with no success just plays the error sound.
            if (count_ok > 0)
            {
                await Task.Run(() =>
                {
                    this.Invoke((MethodInvoker)(() =>
                    {
                        // Names changed, so a list sorted by the name column is sorted again.
                        if (ListArea.sorter.Column == 0) ListArea.SetSort(0, SortOrder.Ascending);
                        FileNodeTool.PostRenameList(mFile);
                    }));
                });

                // Undo has no renamer, so the combo histories are only updated after a real
                // rename.
                if (renamer != null)
                {
                    if (renamer.type == 1)
                    {
                        // The used search and replace texts go into their histories, and the
                        // search box loses any error colour; ReplaceCombo serves as the normal
                        // colour because RenameError never colours it.
                        SearchTool.UpdateComboBox(SearchCombo.ComboBox, Preference.filer_keys_max);
                        SearchTool.UpdateComboBox(ReplaceCombo.ComboBox, Preference.filer_keys_max);
                        SearchCombo.ComboBox.BackColor = ReplaceCombo.ComboBox.BackColor;
                    }
                    else
                    {
                        // Same for the pattern box when pattern mode was used.
                        SearchTool.UpdateComboBox(PatternCombo.ComboBox, Preference.filer_keys_max);
                        PatternCombo.ComboBox.BackColor = ReplaceCombo.ComboBox.BackColor;
                    }
                }
                WinAPI.SoundSuccess();
            }
            else
            {
                WinAPI.SoundError();
            }

            DispMessage?.Invoke($"{(inType == CommandType.ExecRename ? "リネーム" : "復元")}完了 （成功：{count_ok}，失敗：{count_err}，変化なし：{count_equ}）");
            
            SetAutoFocus?.Invoke();
            ListArea.Focus();
            DispFilerStatus();
            ExecButton.Enabled = UndoButton.Enabled = true;
        }

        /// <summary>
        /// Returns null after reporting an error when the active input is empty or the regex does
        /// not compile; otherwise the renamer carries the mode and what Execute needs.
        /// </summary>
        private RenamerClass CreateRenamer()
        {
            RenamerClass renamer = new RenamerClass();
            renamer.type = RenameTypeMenu.SelectedIndex;
            if (renamer.type == 0)
            {
                if (PatternCombo.ComboBox.Text.Length > 0)
                {
                    // Matches [now], [now:date], [now:time], [now:<date letters>] and [num] or
                    // [num:<digits>], all case-insensitively; a bracket with any other content
                    // does not match and stays literal.
                    Regex rx = new Regex(@"\[((?<key>now)(:(?<val>date|time|[-_ymdhs年月日時分秒]+))?|(?<key>num)(:(?<val>\d+))?)\]", RegexOptions.IgnoreCase);
                    // [now...] tokens become fixed text here, so every file in one batch gets the
                    // same time string; [num:...] is reduced to [num] while its format and start
                    // value are kept on the renamer.
                    renamer.pattern = rx.Replace(PatternCombo.ComboBox.Text, m=> {
                        var g = m.Groups["key"];
                        if (g.Success)
                        {
                            string key = g.Value.ToLower();
                            g = m.Groups["val"];
                            string val = g.Success ? g.Value : "";
                            switch (key)
                            {
                                case "now":
                                    return TextTool.DateTimeString(val);
                                case "num":
                                    renamer.pattern_num_format = TextTool.NumString(val, out renamer.pattern_num_start);
                                    return "[num]";
                            }
                        }
                        return m.Value;
                    });
                    // After the replacement only [name], [title], [ext] and [num] remain as
                    // placeholders for the renamer to expand per file.
                    renamer.rex = new Regex(@"\[(name|title|ext|num)\]", RegexOptions.IgnoreCase);
                    return renamer;
                }
            }
            else
            {
                if (SearchCombo.ComboBox.Text.Length > 0)
                {
                    // Search mode compiles the search text with the implicit search options; a
                    // null result is treated as an invalid pattern.
                    if ((renamer.rex = RegexTool.CreateRegex(SearchCombo.ComboBox.Text, Preference.search_options_implicit)) != null)
                    {
                        renamer.replace = ReplaceCombo.ComboBox.Text;
                        return renamer;
                    }
                    RenameError(FindResult.RegexError);
                    return null;
                }
            }
            // Reached for an empty pattern in pattern mode or an empty search text in search mode.
            RenameError(FindResult.EmptyKeyword);
            return null;
        }

        /// <summary>
        /// Colours the combo that the current mode uses and shows the matching message; the colour
        /// is cleared only after a later successful rename.
        /// </summary>
        private void RenameError(FindResult result)
        {
            ToolStripComboBoxEx theCombo = RenameTypeMenu.SelectedIndex == 0 ? PatternCombo : SearchCombo;
            switch (result)
            {
                case FindResult.EmptyKeyword:
                    theCombo.ComboBox.BackColor = Color.Tomato;
                    DispError?.Invoke($"{theCombo.ToolTipText}を入力してください");
                    break;
                case FindResult.RegexError:
                    theCombo.ComboBox.BackColor = Color.Tomato;
                    DispError?.Invoke("正規表現の表記に誤りがあります");
                    break;
            }
        }

        /// <summary>
        /// Column 4 is the result column, which NewListViewItem fills with "-".
        /// </summary>
        private void DispResult(ListViewItem inItem, string text)
        {
            inItem.SubItems[4].Text = text;
        }

        /// <summary>
        /// Builds a row with name, size text, modified date, added date and the result column, in
        /// that order, which DispResult and the undo Tag on SubItems[0] rely on.
        /// </summary>
        private ListViewItem NewListViewItem(FileNode inFile)
        {
            string thePath = inFile.FullPath;
            ListViewItem lvi = new ListViewItem(
                new []
                {
                    inFile.FileName,
                    FileTool.GetFileLength(inFile, Preference.filer_aboutsize,  out long len),
                    FileTool.GetModifiedDate(thePath),
                    FileTool.GetAddedDate(thePath),
                    "-"
                },
                inFile.ImageIndex)
            {
                ForeColor = inFile.tree.ForeColor,
                Tag = inFile
            };
            // The raw length from GetFileLength is kept on the size cell next to its formatted
            // text.
            lvi.SubItems[1].Tag = len;
            return lvi;
        }

        public void UpdateAllSize()
        {
            ListArea.UpdateAllSize();
        }

        public void RemoveList()
        {
            ListArea.RemoveList();
        }

        public void RenameList(FileNode inFile)
        {
            ListArea.RenameList(inFile);
        }

        /// <summary>
        /// A missing folder only raises DispNotFound and leaves mFile and the list unchanged.
        /// </summary>
        public void LoadFolder(FileNode inFile)
        {
            if (inFile.Exists)
            {
                mFile = inFile;
                var aux = (AuxFolder)mFile.aux;
                ListViewItem lvi;
                ListViewItem sel = null;
                // Rows are built and their selection set before the list is cleared, so the list
                // is inside BeginUpdate only for the swap.
                List<ListViewItem> items = new List<ListViewItem>();
                foreach (FileNode file in mFile.Items)
                {
                    items.Add(lvi = NewListViewItem(file));
                    // The selection saved by SaveFolder or added after a drop is restored; sel
                    // ends up as the last selected row.
                    lvi.Selected = aux.selects.Contains(file);
                    if (lvi.Selected) sel = lvi;
                }
                ListArea.BeginUpdate();
                ListArea.Items.Clear();
                ListArea.SetSort(0, SortOrder.Ascending);
                ListArea.Items.AddRange(items.ToArray());
                // Scrolling to the last row first makes the following EnsureVisible scroll upward,
                // which leaves the saved top row at the top of the view rather than at the bottom.
                if (aux.top >= 0 && aux.top < ListArea.Items.Count)
                {
                    ListArea.Items[ListArea.Items.Count - 1].EnsureVisible();
                    ListArea.Items[aux.top].EnsureVisible();
                }
                else if (aux.top == -1 && sel != null)
                {
                    sel.EnsureVisible();
                }
                ListArea.EndUpdate();
                DispFilerStatus();
                EnableControls();
            }
            else
            {
                DispNotFound?.Invoke(inFile.FileName);
            }
        }

        /// <summary>
        /// Assumes LoadFolder has already set mFile, and that the preference arrays have at least
        /// as many slots as the list has columns.
        /// </summary>
        public void SaveFolder()
        {
            for (int i = 0; i < ListArea.Columns.Count; i++)
            {
                Preference.filer_columns[i] = ListArea.Columns[i].Width;
                Preference.filer_orders[i] = ListArea.Columns[i].DisplayIndex;
            }
            Preference.filer_rename_type = RenameTypeMenu.SelectedIndex;
            SearchTool.SaveComboBox(PatternCombo.ComboBox, Preference.filer_patterns);
            SearchTool.SaveComboBox(SearchCombo.ComboBox, Preference.filer_keywords);
            SearchTool.SaveComboBox(ReplaceCombo.ComboBox, Preference.filer_replaces);

            var aux = (AuxFolder)mFile.aux;
            // The saved selection is replaced, not merged, and becomes empty when nothing is
            // selected.
            aux.selects.Clear();
            if (ListArea.SelectedItems.Count > 0)
            {
                foreach (ListViewItem lvi in ListArea.SelectedItems)
                {
                    aux.selects.Add((FileNode)lvi.Tag);
                }
            }
            // Zero is stored when the list has no visible top item.
            aux.top = ListArea.TopItem != null ? ListArea.TopItem.Index : 0;
        }
    }
}
