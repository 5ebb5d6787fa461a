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

		private int offset;		// 先頭の対象外の項目数
		private ToolStripItem pressed;	// 右ボタンを押した項目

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
				// Mono は右ボタンを離した時にドロップダウンを先に閉じるので，押した時の項目を使う
				if ( m.Msg == WM_RBUTTONDOWN ) pressed = item;
				else if ( m.Msg == WM_RBUTTONUP && item == null ) item = pressed;
				if ( item != null && dropdown.Items.IndexOf( item ) >= offset && !( item is ToolStripSeparator ) )
				{
					if ( m.Msg == WM_RBUTTONUP )
					{
						SourceItem = item;
						SendSourceItem?.Invoke( item );
						ShowContextMenuEventArgs e = new ShowContextMenuEventArgs() { SourceItem = item };
						ShowContextMenu?.Invoke( e );
						e.ContextMenuToShow?.Show( Cursor.Position );
					}
					return;
				}
			}
			base.WndProc( ref m );
		}
	}
}
