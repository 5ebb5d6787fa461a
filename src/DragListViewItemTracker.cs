/*
 * Draws drop-target feedback on a ListViewEx during drag and drop, and auto-scrolls near its
 * edges. Callers hit-test with GetTargetListItem, call IsOtherListItem to arm scrolling and detect
 * a changed target, then call UpdateTracking to redraw. StopTracking erases the marker, forgets
 * the previous item and stops the timer. Folders get an open box outline and other items only an
 * underline. Both are painted straight onto the control while the drag image is hidden.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SYRIREL
{
	public class DragListViewItemTracker
	{
		private ListViewEx mListView;
		private ListViewItem prevItem;
		private SolidBrush brush;
		private System.Threading.Timer timer;
		private ListViewItem next;
		/// <summary>
		/// Lets a timer tick that arrives while another is still running return at once.
		/// </summary>
		private bool block;
		const int DELAY = 50;
		const int MARGIN = 25;
		const int LW = 2;

		public DragListViewItemTracker(ListViewEx inLV)
		{
			mListView = inLV;
			SetupBrush();
			InitPrevItem();

			// Created stopped. StartScrollTimer arms one tick DELAY ms later, which scrolls next
			// into view on the UI thread and holds the guard for another DELAY ms.
			timer = new System.Threading.Timer(s =>
			{
				if (block)
					return;
				block = true;

				mListView.Invoke(new MethodInvoker(() => { if (next != null) next.EnsureVisible(); }));
				System.Threading.Thread.Sleep(DELAY);

				block = false;
			});
		}
		public void SetupBrush() => brush = new SolidBrush(Preference.color_bg_guide);
		private void InitPrevItem() => prevItem = null;

		public ListViewItem GetTargetListItem(DragEventArgs e, out Point p)
		{
			p = mListView.PointToClient(new Point(e.X, e.Y));
			return mListView.GetItemAt(p.X, p.Y);
		}

		public bool IsOtherListItem(ListViewItem inItem, Point p)
		{
			if (inItem != null)
			{
				int next_index = -1;
				// Within MARGIN pixels of the top or bottom, the neighbor above or below is
				// scrolled into view. For example, with a height of 300, y=290 targets Index+1.
				// Out-of-range indexes are ignored.
				if (p.Y < MARGIN) next_index = inItem.Index - 1;
				else if (p.Y > mListView.ClientSize.Height - MARGIN) next_index = inItem.Index + 1;

				if (0 <= next_index && next_index < mListView.Items.Count)
					StartScrollTimer(mListView.Items[next_index]);
			}

			return inItem != prevItem;
		}

		public bool IsFolder(ListViewItem inItem) => (inItem != null && ((FileNode)inItem.Tag).IsFolder);

		public void UpdateTracking(ListViewItem inItem)
		{
			StopScrollTimer();

			if (inItem != null) DrawEnclosureLine(inItem);
			else DoResetTracking();

			prevItem = inItem;
		}

		private void StartScrollTimer(ListViewItem inItem)
		{
			next = inItem;
			timer.Change(DELAY, System.Threading.Timeout.Infinite);
		}

		private void StopScrollTimer() => timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);


		public void DoResetTracking()
		{
			if (prevItem != null)
			{
				// Hides the drag image while the old marker's bounds are repainted, then shows it
				// again.
				DragTool.ImageList_DragShowNolock(false);
				mListView.Invalidate(prevItem.Bounds);
				mListView.Update();
				DragTool.ImageList_DragShowNolock(true);
			}
		}

		public void StopTracking()
		{
			DoResetTracking();
			InitPrevItem();
			StopScrollTimer();
		}

		public void DrawEnclosureLine(ListViewItem inItem)
		{
			DoResetTracking();
			Graphics gr = mListView.CreateGraphics();

			// Width is clipped to the client area so the side line stays visible for wide items.
			int cw = Math.Min(mListView.ClientSize.Width, inItem.Bounds.Width);
			Rectangle rc = new Rectangle(inItem.Bounds.Left, inItem.Bounds.Top, cw, inItem.Bounds.Height);
			DragTool.ImageList_DragShowNolock(false);
			if (IsFolder(inItem))
			{
				gr.FillRectangle(brush, rc.Left, rc.Top, rc.Width, LW);
				gr.FillRectangle(brush, rc.Left, rc.Top, LW, rc.Height);
				gr.FillRectangle(brush, rc.Right - LW, rc.Top, LW, rc.Height);
			}
			gr.FillRectangle(brush, rc.Left, rc.Bottom - LW, rc.Width, LW);
			gr.Dispose();
			DragTool.ImageList_DragShowNolock(true);
		}
	}
}
