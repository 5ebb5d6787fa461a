/*
 * Hooks a drop-down's window messages so that right-clicking an item at or beyond position offset
 * shows a context menu in place of the default handling. SendSourceItem reports the item first. A
 * ShowContextMenu handler can then fill ContextMenuToShow, which is shown at the cursor. The shown
 * flag limits each right-click to one menu, whichever of the two later messages arrives first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SYRIREL
{
	// 右クリックされたドロップダウン項目に表示するサブメニュー
	public class ShowContextMenuEventArgs : EventArgs
	{
		public ToolStripItem SourceItem;
		public ContextMenuStrip ContextMenuToShow;
	}

	public delegate void ShowContextMenuEventHandler( ShowContextMenuEventArgs e );
	public delegate void ToolStripItemEventHandler( ToolStripItem item );

	// ドロップダウンのウィンドウメッセージを横取りして，項目の右クリックでサブメニューを出す
	public class NativeContextMenuStrip : NativeWindow
	{
		private const int WM_RBUTTONDOWN = 0x204;
		private const int WM_RBUTTONUP = 0x205;
		private const int WM_CONTEXTMENU = 0x7B;

		/// <summary>
		/// Items with an index below this value, and separators, pass through to the default
		/// handling.
		/// </summary>
		private int offset;		// 先頭の対象外の項目数
		private bool shown;		// この右クリックでサブメニューを出したか

		public ToolStripItem SourceItem { get; private set; }
		public event ShowContextMenuEventHandler ShowContextMenu;
		public event ToolStripItemEventHandler SendSourceItem;

		public NativeContextMenuStrip( int inOffset )
		{
			offset = inOffset;
		}

		protected override void WndProc( ref Message m )
		{
			if ( m.Msg == WM_RBUTTONDOWN || m.Msg == WM_RBUTTONUP || m.Msg == WM_CONTEXTMENU )
			{
				ToolStripDropDown dropdown = Control.FromHandle( Handle ) as ToolStripDropDown;
				ToolStripItem item = ( dropdown == null ) ? null : dropdown.GetItemAt( dropdown.PointToClient( Cursor.Position ) );
				if ( item != null && dropdown.Items.IndexOf( item ) >= offset && !( item is ToolStripSeparator ) )
				{
					// Mono では WM_CONTEXTMENU が WM_RBUTTONUP より先に届き，その後ドロップダウンが閉じるので，先に届いた方で出す
					if ( m.Msg == WM_RBUTTONDOWN )
					{
						// A new press clears the flag, so the next button-up or context-menu
						// message may open a menu.
						shown = false;
					}
					else if ( !shown )
					{
						shown = true;
						SourceItem = item;
						SendSourceItem?.Invoke( item );
						ShowContextMenuEventArgs e = new ShowContextMenuEventArgs() { SourceItem = item };
						ShowContextMenu?.Invoke( e );
						// If no handler supplies a menu, nothing is shown, but the message is
						// still consumed.
						e.ContextMenuToShow?.Show( Cursor.Position );
					}
					// Returning here without calling base keeps the drop-down from acting on the
					// right-click.
					return;
				}
			}
			base.WndProc( ref m );
		}
	}
}
