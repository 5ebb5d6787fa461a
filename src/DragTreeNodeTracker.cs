/*
 * Draws drag-and-drop target feedback on a TreeViewEx: the node under the pointer gets an outline,
 * holding the pointer near the top or bottom edge scrolls to the neighbouring visible node, and
 * resting on a collapsed folder with children expands it after a delay. IsOtherTree reports
 * whether the hovered node differs from the last one given to UpdateTracking. UpdateTracking
 * erases the old outline, draws the new one and records the node in prevTree. StopTracking erases
 * the outline and halts both timers. The two one-shot timers run on thread-pool threads and hand
 * their work to the UI thread through Invoke.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using Timer = System.Threading.Timer;

namespace SYRIREL
{
    internal class DragTreeNodeTracker
    {
        private TreeViewEx      mTreeView;
        /// <summary>
        /// Last node outlined, or null; DoResetTracking repaints its area to erase the outline.
        /// </summary>
        private TreeNode         prevTree;
        private SolidBrush     brush;
        private Timer           scrollTimer, expandTimer;
        private TreeNode         scrollNode, expandNode;
        /// <summary>
        /// Set while a scroll callback is running or sleeping, so a callback that fires in that
        /// window returns at once instead of scrolling again.
        /// </summary>
        private bool            block;

        private const int       SCROLL_DELAY = 50;
        private const int       EXPAND_DELAY = 1000;
        /// <summary>
        /// Outline rectangles are widened this far to the left of the node's Bounds so that the
        /// node icon is enclosed too.
        /// </summary>
        private const int       ICONW   = 24;
        /// <summary>
        /// Pixel band at the top and bottom of the client area in which hovering scrolls the tree.
        /// </summary>
        private const int       MARGIN  = 25;
        private const int       LW      = 2;


        public DragTreeNodeTracker(TreeViewEx inTreeView)
        {
            mTreeView = inTreeView;
            SetupBrush();
            InitPrevTree();

            // Each Change call fires this once after SCROLL_DELAY ms; the scroll itself must run
            // on the UI thread, so it goes through Invoke.
            scrollTimer = new Timer((object s) => {
                if (block) return;
                block = true;
                mTreeView.Invoke((MethodInvoker)delegate
                {
                    if (scrollNode != null)
                        mTreeView.EnsureVisibleWithoutRightScrolling(scrollNode);
                });
                // Holding block for another SCROLL_DELAY ms limits scrolling to at most one node
                // step per interval.
                Thread.Sleep(SCROLL_DELAY);
                block = false;
            });

            // Fires once EXPAND_DELAY ms after the last StartExpandTimer; the conditions are
            // checked again on the UI thread because the node may have changed state meanwhile.
            expandTimer = new Timer((object s) => {
                mTreeView.Invoke((MethodInvoker)delegate
                {
                    if (expandNode != null && IsFolder(expandNode)
                        && !expandNode.IsExpanded && expandNode.Nodes.Count > 0)
                    {
                        expandNode.Expand();
                        DrawEnclosureLine(expandNode);
                    }
                });
            });
        }

        //------------------------------------------------------------

        public void SetupBrush()
        {
            brush = new SolidBrush(Preference.color_bg_guide);
        }

        //------------------------------------------------------------

        private void InitPrevTree()
        {
            prevTree = null;
        }

        //------------------------------------------------------------

        public TreeNode GetTargetTree(DragEventArgs e, out Point p)
        {
            p = mTreeView.PointToClient(new Point(e.X, e.Y));
            return mTreeView.GetNodeAt(p);
        }

        public TreeNode GetTargetTree(DragEventArgs e)
        {
            return GetTargetTree(e, out var _);
        }

        /// <summary>
        /// Returns whether the hovered node changed, and as a side effect starts scrolling when the
        /// point is within MARGIN of an edge; e.g. with a 300-pixel client height, Y=290 exceeds
        /// 275 and targets the next visible node.
        /// </summary>
        public bool IsOtherTree(TreeNode inTree, Point p)
        {
            if (inTree != null)
            {
                TreeNode            next = null;

                if (p.Y < MARGIN)
                    next = inTree.PrevVisibleNode;
                else if (p.Y > mTreeView.ClientSize.Height - MARGIN)
                    next = inTree.NextVisibleNode;
                if (next != null)
                    StartScrollTimer(next);
            }
            return (inTree != prevTree);
        }

        /// <summary>
        /// Relies on every node's Tag holding a FileNode; any other Tag makes the cast throw.
        /// </summary>
        private bool IsFolder(TreeNode inTree)
        {
            return inTree != null && ((FileNode)inTree.Tag).IsFolder;
        }

        //------------------------------------------------------------

        public void UpdateTracking(TreeNode inTree)
        {
            // Both timers are stopped first, so a pending expand or scroll never acts on a node
            // the pointer has already left.
            StopExpandTimer();
            StopScrollTimer();

            if (inTree != null)
            {
                DrawEnclosureLine(inTree);
                if (IsFolder(inTree))
                    StartExpandTimer(inTree);
            }
            else
                DoResetTracking();

            // Recorded after drawing so that DrawEnclosureLine's reset still erases the previous
            // node, not the new one.
            prevTree = inTree;
        }

        //------------------------------------------------------------

        private void StartScrollTimer(TreeNode inTree)
        {
            scrollNode = inTree;
            scrollTimer.Change(SCROLL_DELAY, Timeout.Infinite);
        }

        private void StopScrollTimer()
        {
            scrollTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private void StartExpandTimer(TreeNode inTree)
        {
            expandNode = inTree;
            expandTimer.Change(EXPAND_DELAY, Timeout.Infinite);
        }

        private void StopExpandTimer()
        {
            expandTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        //------------------------------------------------------------

        public void DoResetTracking()
        {
            if (prevTree != null)
            {
                // Same widened rectangle DrawEnclosureLine paints into, so invalidating it removes
                // the whole outline.
                Rectangle r = new Rectangle(prevTree.Bounds.Left - ICONW, prevTree.Bounds.Top,
                    prevTree.Bounds.Width + ICONW, prevTree.Bounds.Height);
                DragTool.ImageList_DragShowNolock(false);
                mTreeView.Invalidate(r);
                // Update paints the invalidated area at once; without it the erase could land
                // after the new outline is drawn and wipe it.
                mTreeView.Update();
                DragTool.ImageList_DragShowNolock(true);
            }
        }

        public void StopTracking()
        {
            DoResetTracking();
            InitPrevTree();
            StopExpandTimer();
            StopScrollTimer();
        }

        //------------------------------------------------------------

        public void DrawEnclosureLine(TreeNode inTree)
        {
            Graphics        g;
            Rectangle       r;

            DoResetTracking();
            DragTool.ImageList_DragShowNolock(false);

            // Draws straight onto the control outside of Paint, so the outline lasts only until
            // that area is next repainted.
            g = mTreeView.CreateGraphics();
            r = new Rectangle(inTree.Bounds.Left - ICONW, inTree.Bounds.Top,
                inTree.Bounds.Width + ICONW, inTree.Bounds.Height);
            // Folders get top, left and right edges on top of the common bottom edge, giving a
            // closed box; other nodes get only the bottom line. E.g. Bounds (40,100,80,18) gives r
            // = (16,100,104,18) and a bottom bar at y=116, LW=2 pixels high.
            if (IsFolder(inTree))
            {
                g.FillRectangle(brush, r.Left, r.Top, r.Width, LW);
                g.FillRectangle(brush, r.Left, r.Top, LW, r.Height);
                g.FillRectangle(brush, r.Right - LW, r.Top, LW, r.Height);
            }
            g.FillRectangle(brush, r.Left, r.Bottom - LW, r.Width, LW);

            g.Dispose();

            DragTool.ImageList_DragShowNolock(true);
        }
    }
}
