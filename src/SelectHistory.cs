/*
 * Keeps a back/forward history of selected file nodes, like a browser: hList holds entries oldest
 * first and selected indexes the current one. Store adds a newly selected node and discards any
 * forward entries. GoBack, GoForward and the drop-down menu move the index and raise SetAutoFocus
 * and SelectTree. The enable flag is cleared during those events so that a Store call they trigger
 * leaves the history unchanged. Remove drops entries whose nodes have left their tree.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;

namespace SYRIREL
{
    public class SelectHistory
    {
        //------------------------------------------------------------
        // 属性

        private List<FileNode>     hList;
        /// <summary>
        /// Index into hList of the current entry; -1 when the list is empty.
        /// </summary>
        private int                selected;

        private ToolStripDropDownButton hButton;
        private ImageList               iconList;
        private EventHandler            hEvent;
        /// <summary>
        /// False only while ChangeSelection raises its events; Store ignores calls made while it is
        /// false.
        /// </summary>
        private bool                    enable;

        public event NoArgEventHandler   SetAutoFocus;
        public event FileNodeEventHandler SelectTree;
        public event NoArgEventHandler   EnableMainControls;

        //------------------------------------------------------------
        // 初期化・解放

        public SelectHistory(ImageList inList)
        {
            hList       = new List<FileNode>();
            hButton     = ToolStripTool.NewToolStripDropDownButton(CommandType.SelectHistory);
            hButton.DropDownOpening += new EventHandler(OnDropDownOpening);
            iconList    = inList;
            hEvent      = new EventHandler(OnMenuClick);
            Reset();
        }

        public ToolStripDropDownButton HistoryButton
        {
            get {
                return hButton;
            }
        }

        public bool CanGoBack
        {
            get {
                return selected > 0;
            }
        }

        public bool CanGoForward
        {
            get {
                return selected < hList.Count - 1;
            }
        }

        public bool EnableHistoryMenu
        {
            get {
                return hList.Count > 1;
            }
        }

        public void Reset()
        {
            // Removing from index 0 clears the whole list.
            RemoveUpper(0);
            selected    = -1;
            enable      = true;
        }

        /// <summary>
        /// The menu is rebuilt only when there are at least two entries, newest first, with the
        /// current entry disabled so it cannot be re-chosen.
        /// </summary>
        private void OnDropDownOpening(object sender, EventArgs e)
        {
            if (hList.Count > 1)
            {
                hButton.DropDownItems.Clear();

                for (int i = hList.Count - 1; i >= 0; i--)
                {
                    FileNode         fn = hList[i];
                    int              idx = fn.ImageIndex;
                    Image            icon = idx >= 0 ? iconList.Images[idx] : null;
                    ToolStripMenuItem mi = ToolStripTool.NewContextMenuItem(GetTitle(fn.tree.FullPath),
                        icon, Keys.None, i, hEvent);
                    mi.ImageScaling = ToolStripItemImageScaling.None;
                    hButton.DropDownItems.Add(mi);
                    if (i == selected)
                        mi.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Drops leading path segments until the text fits file_history_length, marking the cut
        /// with a leading "..."; e.g. with a limit of 10, "C:\abc\defgh\x.txt" loses "C:\", "abc\"
        /// and "defgh\", leaving "...x.txt".
        /// </summary>
        public string GetTitle(string inText)
        {
            string          text;

            text = inText;
            while (text.Length > Preference.file_history_length)
            {
                int             tail;

                tail = text.IndexOf(@"\");
                // Stops when no backslash is left, or one is at index 0, where removing it would
                // not shorten the text usefully.
                if (tail <= 0) break;
                text = text.Substring(tail + 1);
            }
            // Text still too long after trimming segments is cut at the limit with a trailing
            // "..." instead.
            if (text.Length > Preference.file_history_length)
                text = text.Substring(0, Preference.file_history_length) + "...";
            else if (text != inText)
                text = "..." + text;
            return ToolStripTool.EscapeMenuString(text);
        }

        private void OnMenuClick(object sender, EventArgs e)
        {
            ToolStripMenuItem       mi = (ToolStripMenuItem)sender;

            if (mi.Tag != null)
            {
                // OnMenuClick reads each menu item's Tag as the hList index of its entry.
                ChangeSelection((int)mi.Tag);
                EnableMainControls();
            }
        }

        private void ChangeSelection(int index)
        {
            FileNode        fn;

            fn  = hList[index];
            selected = index;

            // SelectTree can cause a Store call; clearing enable keeps that call from truncating
            // the forward entries being navigated.
            enable = false;
            SetAutoFocus();
            SelectTree(fn);
            enable = true;
        }

        public void GoForward()
        {
            if (selected + 1 < hList.Count)
                ChangeSelection(selected + 1);
        }

        public void GoBack()
        {
            if (selected - 1 >= 0)
                ChangeSelection(selected - 1);
        }

        /// <summary>
        /// If the node is already at or before the current entry, it is moved to the end; e.g.
        /// [A,B,C] with B current and Store(A) gives [B,A] with A current, C being discarded as a
        /// forward entry.
        /// </summary>
        public void Store(FileNode inFile)
        {
            if (enable && inFile != null)
            {
                int             index;

                index = hList.IndexOf(inFile);
                if (index >= 0 && index <= selected)
                {
                    hList.RemoveAt(index);
                    selected--;
                }
                // Everything after the current entry is dropped, as in a browser after navigating
                // from a back position.
                RemoveUpper(selected + 1);
                hList.Add(inFile);
                selected++;
                RemoveLower();
            }
        }

        private void RemoveUpper(int index)
        {
            while (index < hList.Count)
                hList.RemoveAt(index);
        }

        /// <summary>
        /// Oldest entries go first; selected is shifted with each removal so it keeps pointing at
        /// the same node.
        /// </summary>
        private void RemoveLower()
        {
            while (hList.Count > Preference.file_history_max)
            {
                hList.RemoveAt(0);
                selected--;
            }
        }

        /// <summary>
        /// Entries whose nodes are no longer attached to a TreeView are removed; selected moves
        /// down for each removed entry at or before it, e.g. [A,B,C] with B current, A and B
        /// detached, leaves [C] with selected -1 and then clamped to 0.
        /// </summary>
        public void Remove()
        {
            for (int i = 0; i < hList.Count; )
            {
                if (hList[i].tree.TreeView == null)
                {
                    if (i <= selected)
                        selected--;
                    hList.RemoveAt(i);
                }
                else
                    i++;
            }
            // Falls back to the oldest remaining entry when the current one and all before it were
            // removed.
            if (selected < 0 && hList.Count > 0)
                selected = 0;

            EnableMainControls();
        }
    }
}
