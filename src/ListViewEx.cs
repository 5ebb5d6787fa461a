/*
 * A ListView that shows FileNode items with sortable columns, a context menu, multi-file dragging
 * and in-place renaming, and reports to its host only through events. Setup must run first: it
 * builds the columns, creates the ListViewItemComparer used as ListViewItemSorter, and creates
 * AppMenu, which SetupAppMenu refills. SetSort changes the comparer's column and order, re-sorts,
 * and draws the header arrows with Win32 header messages. The Rename/Change/Update methods refresh
 * item text from each item's FileNode Tag. Most events are raised without a null check, so the
 * host must attach handlers; only SelectedIndexChangedEx and ReFind are checked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

namespace SYRIREL
{
	public class ListViewEx : ListView
	{
		[DllImport("User32.dll", EntryPoint = "SendMessage")]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
		[DllImport("User32.dll", EntryPoint = "SendMessage")]
		private static extern IntPtr SendMessageITEM(IntPtr Handle, int msg, IntPtr wParam, ref HDITEM lParam);

	    /// <summary>
	    /// Mirrors the Win32 header item layout, so field order and types must match for
	    /// marshaling; this class reads and writes only mask and fmt.
	    /// </summary>
	    public struct HDITEM
	    {
	        public int mask;
	        public int cxy;
	        [MarshalAs(UnmanagedType.LPTStr)]
	        public string pszText;
	        public IntPtr hbm;
	        public int cchTextMax;
	        public int fmt;
	        public int lParam;
		    public int iImage;
	        public int iOrder;
		};

		/// <summary>
		/// Mask bit telling the header that only fmt is valid in an HDITEM exchange.
		/// </summary>
		private const int HDI_FORMAT = 0x4;
		private const int HDF_LEFT = 0x0;
		private const int HDF_STRING = 0x4000;
		/// <summary>
		/// Format bits that draw the up or down sort arrow on a column header.
		/// </summary>
		private const int HDF_SORTUP = 0x400;
		private const int HDF_SORTDOWN = 0x200;
		private const int LVM_GETHEADER = LVM_FIRST + 31;
		private const int HDM_GETITEM = 4619;
		private const int HDM_SETITEM = 4620;
		private const int EM_SETSEL = 0xB1;

		public event FileDragEventHandler StartDragDrop;
		public event NoArgEventHandler SetAutoFocus;
		public event NoArgEventHandler ResetAutoFocus;
		public event RetBooleanEventHandler EnableFocus;
		public event FileNodeEventHandler SelectTree;
		public event NoArgEventHandler EnableMainControls;
		public event StringEventHandler DispError;
		public event EventHandler SelectedIndexChangedEx;
		public event NoArgEventHandler ReFind;

		/// <summary>
		/// Returns null, not an empty array, when nothing is selected; every item's Tag is cast to
		/// FileNode.
		/// </summary>
		public FileNode[] SelectedFiles
		{
			get
			{
				if (SelectedItems.Count > 0)
				{
					List<FileNode> files = new List<FileNode>();
					foreach (ListViewItem item in SelectedItems)
						files.Add((FileNode)item.Tag);

					return files.ToArray();
				}
				return null;
			}
		}

	    private ToolStripMenuItem AppMenu;
		public ListViewItemComparer sorter;
		public DragListViewItemTracker tracker;

		/// <summary>
		/// Click count saved by OnMouseDown so that OnMouseUp reacts only to a single click.
		/// </summary>
		private int clicks;
		/// <summary>
		/// True while a label edit started by StartLabelEdit is open, so the Enter that commits the
		/// edit does not also launch.
		/// </summary>
		private bool inline;
		/// <summary>
		/// Set when Return goes down in this control; OnKeyUp launches only if this is set.
		/// </summary>
		private bool enter;
		private IContainer components;

		public ListViewEx()
		{
			InitializeComponent();
			DoubleBuffered = true;
			tracker = new DragListViewItemTracker(this);
		}

		private const int LVM_FIRST = 0x1000;
		private const int LVM_GETEDITCONTROL = LVM_FIRST + 24;
		/// <summary>
		/// Int32 overload used for LVM_GETEDITCONTROL and EM_SETSEL in OnBeforeLabelEdit.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Ansi)]
		private static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, Int32 wParam, IntPtr lParam);

		/// <summary>
		/// Column i takes its title and alignment from Constants by index and its width from
		/// inColumns[i]. type 0 gets four comparer modes and type 1 five; Compare indexes modes by
		/// column, so there must be a mode for every column. xEvent handles the command items and
		/// yEvent the application entries.
		/// </summary>
		public void Setup(int type, int[] inColumns, int[] inOrders, EventHandler xEvent, EventHandler yEvent)
		{
			for (int i = 0; i < inColumns.Length; i++)
			{
				ColumnHeader c = new ColumnHeader();
				c.Text = Constants.ColumnName[i];
				c.TextAlign = Constants.ColumnAlign[i];
				c.Width = inColumns[i];
				Columns.Add(c);
			}

			for (int i = 0; i < inOrders.Length; i++)
				Columns[i].DisplayIndex = inOrders[i];

			// The new comparer starts with column -1 and order None, so items keep their insertion
			// order until SetSort runs.
			ListViewItemSorter = sorter = new ListViewItemComparer();

			// Mode index equals column index: column 0 sorts by name with folders grouped, column
			// 1 by the long stored in SubItems[1].Tag, the rest as strings.
			if (type == 0)
				sorter.Modes = new ListViewItemComparer.ComparerMode[] { 
				ListViewItemComparer.ComparerMode.FileName, ListViewItemComparer.ComparerMode.Size,
				ListViewItemComparer.ComparerMode.String, ListViewItemComparer.ComparerMode.String };
			else
				sorter.Modes = new ListViewItemComparer.ComparerMode[] { 
					ListViewItemComparer.ComparerMode.FileName, ListViewItemComparer.ComparerMode.Size,
					ListViewItemComparer.ComparerMode.String, ListViewItemComparer.ComparerMode.String,
					ListViewItemComparer.ComparerMode.String };

			ContextMenuStrip = ToolStripTool.NewContextMenuStrip();
			ToolStripItemCollection items = ContextMenuStrip.Items;

			if (type == 1)
			{
				items.Add(ToolStripTool.NewContextMenuItem(CommandType.NewMemo, true, xEvent));
				items.Add(ToolStripTool.NewContextMenuItem(CommandType.NewFolder, true, xEvent));
			}

			items.Add(ToolStripTool.NewContextMenuItem(CommandType.Trash, true, xEvent));

			items.Add(ToolStripTool.NewToolStripSeparator());
			// AppMenu's first two entries (Launch and a separator) are fixed; SetupAppMenu keeps
			// them and replaces only what follows.
			items.Add(AppMenu = ToolStripTool.NewContextMenuItem("アプリケーション", IconType24.Launch));
			AppMenu.DropDownItems.Add(ToolStripTool.NewContextMenuItem(CommandType.Launch, true, xEvent));
			AppMenu.DropDownItems.Add(ToolStripTool.NewToolStripSeparator());
			SetupAppMenu(yEvent);

			ToolStripMenuItem item;
			items.Add(item = ToolStripTool.NewContextMenuItem("コピー", IconType24.Copy));
			item.DropDownItems.Add(ToolStripTool.NewContextMenuItem(CommandType.CopyFileName, true, xEvent));
			item.DropDownItems.Add(ToolStripTool.NewContextMenuItem(CommandType.CopyFileTitle, true, xEvent));
			item.DropDownItems.Add(ToolStripTool.NewContextMenuItem(CommandType.CopyFullPath, true, xEvent));

			items.Add(ToolStripTool.NewToolStripSeparator());
			items.Add(ToolStripTool.NewContextMenuItem(CommandType.Rename, true, xEvent));
			items.Add(ToolStripTool.NewToolStripSeparator());
			items.Add(ToolStripTool.NewContextMenuItem(CommandType.SelectAll, true, xEvent));

			inline = false;
		}

		public void SetupAppMenu(EventHandler yEvent)
		{
			// Removing from index 2 until two remain lets this run again whenever Preference.apps
			// changes without duplicating entries.
			while (AppMenu.DropDownItems.Count > 2)
				AppMenu.DropDownItems.RemoveAt(2);

			foreach (AppFile file in Preference.apps)
			{
				System.Drawing.Image image = FileNodeTool.AppIconList.Images[file.iconIndex];
				ToolStripMenuItem item;
				AppMenu.DropDownItems.Add( item = ToolStripTool.NewContextMenuItem(file.name, image, Keys.None, file, yEvent));
				item.ImageScaling = ToolStripItemImageScaling.None;
			}
		}
		/// <summary>
		/// The font comes from Preference, and each item's colour is copied from its FileNode
		/// inside BeginUpdate/EndUpdate so the list repaints once.
		/// </summary>
		public void UpdateFontAndColor(System.Drawing.Color bg)
		{
			if (SmallImageList == null)
				SmallImageList = FileNodeTool.IconList;

			Font = new System.Drawing.Font(Preference.font_Name, Preference.font_Size);
			BackColor = bg;
			tracker.SetupBrush();

			if (Items.Count > 0)
			{
				BeginUpdate();
				FileNode node;
				foreach (ListViewItem item in Items)
				{
					node = (FileNode)item.Tag;
					item.ForeColor = node.ForeColor;
				}
				EndUpdate();
			}
		}

		/// <summary>
		/// Collects the selected nodes except FileType.Current and raises StartDragDrop with them;
		/// every exception is reported through DispError.
		/// </summary>
		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			try
			{
				if (SelectedItems.Count > 0)
				{
					List<ListViewItem> items = new List<ListViewItem>();
					List<FileNode> files = new List<FileNode>();
					FileNode file;
					foreach (ListViewItem item in SelectedItems)
					{
						file = (FileNode)item.Tag;
						if (file.type != FileType.Current)
						{
							items.Add(item);
							files.Add(file);
						}
					}
					// With several nodes, any node inside another selected folder is dropped:
					// selecting C:\a and C:\a\b.txt drags only C:\a. Adding the separator keeps
					// C:\ab from counting as inside C:\a.
					if (files.Count > 1)
					{
						FileNode fn, fi;
						string path;
						for (int i = 0; i < files.Count; i++)
						{
							fn = files[i];
							if (files[i] != null && fn.IsFolder)
							{
								path = fn.FullPath;
								for (int j = 0; j < files.Count; j++)
								{
									fi = files[j];
									if (files[j] != null && fi != fn && fi.FullPath.StartsWith(path + Path.DirectorySeparatorChar))
										files[j] = null;
								}
							}
						}
						// Entries were set to null during the nested loops so indexes stayed
						// fixed; they are compacted only now, and i advances only past kept
						// entries.
						for (int i = 0; i < files.Count;)
						{
							if (files[i] != null)
								i++;
							else
								files.RemoveAt(i);
						}
					}
					if (items.Count > 0)
					{
						if (Preference.ghostimage)
						{
							System.Drawing.Point p = DragTool.CreateDragListImage(this);
							// A negative p.X means no drag image was built; the drag then does not
							// start and an error is shown.
							if (p.X >= 0 && DragTool.ImageList_BeginDrag(DragTool.DragImageList.Handle, 0, p.X, p.Y))
							{
								StartDragDrop(files.ToArray(), e);
								DragTool.ImageList_EndDrag();
							}
							else
								DispError("ドラッグを開始できません");
						}
						else
							StartDragDrop(files.ToArray(), e);
					}
				}
			}
			catch (Exception)
			{
				DispError("おや？");
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			EnableMainControls();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// A double click launches at once; the count is kept for OnMouseUp.
			if ((clicks = e.Clicks) == 2)
				Launch();
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			// A single-click release ends any inline-edit state and refreshes the host's controls
			// and selection listeners.
			if (clicks == 1)
			{
				inline = false;
				UpdateStatus();
				SetAutoFocus();
			}
		}
		protected override void OnMouseHover(EventArgs e)
		{
			base.OnMouseHover(e);

			if (EnableFocus() && !this.Focused)
				this.Focus();
		}
		// Enter がこのリストで押された時だけ開く（一括リネームの欄の Enter は，離す前にフォーカスがここへ来る）
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return) enter = true;
			base.OnKeyDown(e);
		}
		protected override void OnKeyUp(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Return:
					// Return launches only if its KeyDown reached this list and no inline edit was
					// open; both flags are cleared on the way out.
					if (inline || !enter)
						inline = false;
					else
						Launch();
					enter = false;
					return;
				// These keys move the selection without the mouse, so the host is told just as
				// after a click.
				case Keys.PageDown:
				case Keys.PageUp:
				case Keys.End:
				case Keys.Home:
				case Keys.Up:
				case Keys.Down:
					UpdateStatus();
					break;
			}
		}
		private void UpdateStatus()
		{
			EnableMainControls();

			if (SelectedIndexChangedEx != null)
				SelectedIndexChangedEx(this, EventArgs.Empty);
		}
		/// <summary>
		/// Acts on the first selected item only, and selects its tree node only when that node is
		/// in a TreeView and not already selected; an existing memo also triggers ReFind.
		/// </summary>
		private void Launch()
		{
			if (SelectedItems.Count > 0)
			{
				FileNode file = (FileNode)SelectedItems[0].Tag;
				if (file.tree != null && file.tree.TreeView != null && file.tree != file.tree.TreeView.SelectedNode)
				{
					SelectTree(file);

					if (ReFind != null && file.type == FileType.Memo && file.Exists)
						ReFind();
				}
			}
		}

		/// <summary>
		/// Selects only the name before the extension: for "report.txt" pos is 6, so "report" is
		/// highlighted and ".txt" is not.
		/// </summary>
		protected override void OnBeforeLabelEdit(LabelEditEventArgs e)
		{
			IntPtr hEdit = SendMessage(Handle, LVM_GETEDITCONTROL, 0, IntPtr.Zero);
			int pos = Path.GetFileNameWithoutExtension(this.Items[e.Item].Text).Length;
			SendMessage(hEdit, EM_SETSEL, 0, (IntPtr)pos);
		}
		protected override void OnAfterLabelEdit(LabelEditEventArgs e)
		{
			// The list's own label change is always cancelled; the new name goes to
			// FileNodeTool.RenameFile for the first selected node instead. A null label means the
			// user cancelled.
			e.CancelEdit = true;
			LabelEdit = false;

			if (e.Label != null && e.Label.Length > 0)
				FileNodeTool.RenameFile((FileNode)SelectedItems[0].Tag, e.Label);

			SetAutoFocus();
		}
		/// <summary>
		/// Needs at least one selected item; automatic focus is switched off while editing and back
		/// on in OnAfterLabelEdit.
		/// </summary>
		public void StartLabelEdit()
		{
			ResetAutoFocus();
			LabelEdit = true;
			SelectedItems[0].BeginEdit();
			inline = true;
		}

		protected override void OnColumnClick(ColumnClickEventArgs e)
		{
			SetSort(e.Column, SortOrder.None);
		}
		/// <summary>
		/// Setting sorter.Column toggles the order on the same column and picks Descending on a new
		/// one; a non-None inOrder then overrides that. The old column is passed so its arrow can
		/// be cleared.
		/// </summary>
		public void SetSort(int inColumn, SortOrder inOrder)
		{
			int oldSelect = sorter.Column;
			sorter.Column = inColumn;
			if (inOrder != SortOrder.None)
				sorter.Order = inOrder;
			Sort();
			SetSortIcons(oldSelect, sorter.Column, sorter.Order);
		}
		public void ResetSort()
		{
			// Passing -1 as the new column only clears the current arrow before the comparer
			// resets.
			SetSortIcons(sorter.Column, -1, SortOrder.None);
			sorter.Reset();
		}

		/// <summary>
		/// Reads each header item's fmt, changes only the arrow bits and writes it back, so
		/// alignment and other format bits are kept.
		/// </summary>
		private void SetSortIcons(int inPrev, int inNew, SortOrder inOrder) 
		{
			IntPtr intPtrHeader = SendMessage(Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
			IntPtr intPtrIndex = new IntPtr(inNew);
			IntPtr intPtrPrev = new IntPtr(inPrev);
			HDITEM hdrItem;

			// The previous column is cleared only when it differs; the same column is rewritten by
			// the next block.
			if (inPrev != -1 && inPrev != inNew) 
			{
				hdrItem = new HDITEM();
				hdrItem.mask = HDI_FORMAT;

				SendMessageITEM(intPtrHeader, HDM_GETITEM, intPtrPrev, ref hdrItem);

				hdrItem.fmt &= ~(HDF_SORTDOWN | HDF_SORTUP);

				SendMessageITEM(intPtrHeader, HDM_SETITEM, intPtrPrev, ref hdrItem);
			}

			if (inNew != -1) 
			{
				hdrItem = new HDITEM();
				hdrItem.mask = HDI_FORMAT;

				SendMessageITEM(intPtrHeader, HDM_GETITEM, intPtrIndex, ref hdrItem);

				if (inOrder == SortOrder.Ascending) 
				{
					hdrItem.fmt &= ~HDF_SORTDOWN;
					hdrItem.fmt |= HDF_SORTUP;
				} else {
					hdrItem.fmt &= ~HDF_SORTUP;
					hdrItem.fmt |= HDF_SORTDOWN;
				}

				SendMessageITEM(intPtrHeader, HDM_SETITEM, intPtrIndex, ref hdrItem);
			}
		}

		/// <summary>
		/// Removes items whose FileNode's tree node is no longer in a TreeView; i advances only
		/// when an item is kept because RemoveAt shifts the rest down. Returns true if any were
		/// removed, and always raises SelectedIndexChangedEx.
		/// </summary>
		public bool RemoveList()
		{
			bool flag = false;

			BeginUpdate();
			int i = 0;
			while (i < Items.Count)
			{
				if ((((FileNode)Items[i].Tag).tree).TreeView == null)
				{
					Items.RemoveAt(i);
					flag = true;
				}
				else
					i++;
			}
			EndUpdate();

			if (SelectedIndexChangedEx != null)
				SelectedIndexChangedEx(this, EventArgs.Empty);

			return flag;
		}

		public void RenameList(FileNode inFile)
		{
			FileNode node;
			string name;
			// A null node or a folder refreshes every item, since a folder's name is part of the
			// paths below it; otherwise only the matching item is updated and the loop stops.
			bool all = (inFile == null || inFile.IsFolder), updated = false;

			BeginUpdate();
			foreach (ListViewItem item in Items)
			{
				node = (FileNode)item.Tag;

				if (all || node == inFile)
				{
					updated = true;

					if (item.ImageIndex != node.ImageIndex)
						item.ImageIndex = node.ImageIndex;
					if (item.ForeColor != node.ForeColor)
						item.ForeColor = node.ForeColor;
					if (item.SubItems[0].Text != (name = node.FileName))
						item.SubItems[0].Text = name;
					if (item.ToolTipText != (name = node.FullPath))
						item.ToolTipText = name;

					if (!all)
						break;
				}
			}

			// When the list is sorted by name it is re-sorted ascending so a changed name moves
			// into place.
			if (updated && sorter.Column == 0)
				SetSort(0, SortOrder.Ascending);

			EndUpdate();
		}
		/// <summary>
		/// inFile must not be null. Updates the size text, the long used by the Size comparer and
		/// the date, then re-sorts descending if the date column is the sort key.
		/// </summary>
		public void ChangeEditDate(FileNode inFile)
		{
			FileNode node;
			string path = inFile.FullPath;
			BeginUpdate();
			foreach (ListViewItem item in Items)
			{
				node = (FileNode)item.Tag;
				if (node == inFile)
				{
					item.SubItems[1].Text = FileTool.GetFileLength(node, Preference.filer_aboutsize, out long len);
					// Compare casts this Tag to long, so every size cell must carry one.
					item.SubItems[1].Tag = len;
					item.SubItems[2].Text = FileTool.GetModifiedDate(path);
					break;
				}
			}

			if (sorter.Column == 2)
				SetSort(2, SortOrder.Descending);

			EndUpdate();
		}

		/// <summary>
		/// Recomputes every size text and its long Tag using the current
		/// Preference.filer_aboutsize.
		/// </summary>
		public void UpdateAllSize()
		{
			BeginUpdate();
			long len; FileNode node;
			foreach (ListViewItem item in Items)
			{
				node = (FileNode)item.Tag;
				item.SubItems[1].Text = FileTool.GetFileLength(node, Preference.filer_aboutsize, out len);
				item.SubItems[1].Tag = len;
			}
			EndUpdate();
		}
		public void SelectAll()
		{
			BeginUpdate();

			foreach (ListViewItem item in Items)
				item.Selected = true;

			EndUpdate();

			// Raised once after all items are selected rather than per item.
			if (SelectedIndexChangedEx != null)
				SelectedIndexChangedEx(this, EventArgs.Empty);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
	}

	/// <summary>
	/// Sorts ListView items by one column in the order set through Column and Order, using Modes to
	/// choose how that column compares.
	/// </summary>
	public class ListViewItemComparer : System.Collections.IComparer
	{
		public enum ComparerMode { FileName, String, Size };

		private int column;
		private SortOrder order;
		private ComparerMode[] modes;

		public ListViewItemComparer()
		{
			Reset();
		}
		public void Reset()
		{
			column = -1;
			order = SortOrder.None;
		}

		public int Column
		{
			get { return column; }
			set
			{
				// Choosing the same column twice flips the order: clicking column 1 gives
				// Descending, again Ascending, again Descending. A new column always starts
				// Descending.
				if (column == value)
					order = (order == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
				else
					order = SortOrder.Descending;

				column = value;
			}
		}
		public SortOrder Order
		{
			get { return order; }
			set { order = value; }
		}
		public ComparerMode[] Modes
		{
			set { modes = value; }
		}

		int System.Collections.IComparer.Compare(object x, object y)
		{
			int ret = 0;

			// With no order or no column every pair compares equal, so Sort keeps the existing
			// order.
			if (order != SortOrder.None && column >= 0)
			{
				ListViewItem ix = (ListViewItem)x, iy = (ListViewItem)y;
				string xs = ix.SubItems[column].Text, ys = iy.SubItems[column].Text;

				switch (modes[column])
				{
					case ComparerMode.FileName:
						FileNode nx = (FileNode)ix.Tag, ny = (FileNode)iy.Tag;

						// Folders sort ahead of files before names are compared; the negation
						// below puts them last when descending.
						if (nx.IsFolder != ny.IsFolder)
							ret = nx.IsFolder ? -1 : 1;
						else
							ret = WinAPI.CompareString(xs, ys);
						break;

					case ComparerMode.String:
						ret = WinAPI.CompareString(xs, ys);
						break;
					case ComparerMode.Size:
						// Compares the byte counts stored in the Tags, so "2 KB" and "10 KB" order
						// by value, not as text.
						ret = ((long)ix.SubItems[column].Tag).CompareTo((long)iy.SubItems[column].Tag);
						break;
				}

				if (ret != 0 && order == SortOrder.Descending)
					ret = -ret;
			}
			return ret;
		}
	}
}
