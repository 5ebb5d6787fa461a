/*
 * Renders the selected ListView items or TreeView node into one ghost bitmap held in the shared
 * static DragImageList, and moves that image with the cursor through the comctl32 drag-image
 * functions. Each Create method clears the list first, so it holds at most one image. Each returns
 * the cursor's offset inside the bitmap, or (-1,-1) when nothing visible remains after clipping.
 * The three ImageDrag methods pass screen cursor positions against the desktop window and do
 * nothing unless Preference.ghostimage is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SYRIREL
{
	public class DragTool
	{
		/// <summary>
		/// The 256x256 clip box keeps the bitmap within the 256-pixel limit that
		/// ImageList.ImageSize accepts; the box's top sits HSIZY above the cursor.
		/// </summary>
		const int SIZEX = 256;
		const int SIZEY = 256;
		const int HSIZY = SIZEY / 2;
		const int INDENT = 18;
		const int OFFY = 2;
		const int SEPW = 1;
		public static ImageList DragImageList;

		[ DllImport( "comctl32.dll" ) ]
		public static extern Boolean InitCommonControls();

		[ DllImport( "comctl32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto ) ]
		public static extern Boolean ImageList_BeginDrag( IntPtr himlTrack, int iTrack, int dxHotspot, int dyHotspot );

		[ DllImport( "comctl32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto ) ]
		public static extern Boolean ImageList_DragMove( int x, int y );

		[ DllImport( "comctl32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto ) ]
		public static extern void ImageList_EndDrag();

		[ DllImport( "comctl32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto ) ]
		public static extern Boolean ImageList_DragEnter( IntPtr hwndLock, int x, int y );

		[ DllImport( "comctl32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto ) ]
		public static extern Boolean ImageList_DragLeave( IntPtr hwndLock );

		[ DllImport( "comctl32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto ) ]
		public static extern Boolean ImageList_DragShowNolock( Boolean fShow );

		[ DllImport( "user32.dll" ) ]
		public static extern IntPtr GetDesktopWindow();

		static DragTool()
		{
			// Common controls are initialised once, before any drag-image call can reach comctl32.
			DragTool.InitCommonControls();
			DragImageList = new ImageList();
		}

		public static Point CreateDragListImage( ListView lv )
		{
			DragImageList.Images.Clear();
			Point pt = lv.PointToClient( Control.MousePosition );
			Rectangle rcTotal = new Rectangle();
			foreach ( ListViewItem item in lv.SelectedItems )
			{
				int y = pt.Y - item.Bounds.Y;
				// An item is kept when its top lies anywhere from 128 pixels above the cursor to
				// 148 pixels below it.
				if ( y >= -148 && y <= HSIZY )
				{
					Rectangle rc = new Rectangle( pt.X, item.Bounds.Y, item.Bounds.Width, item.Bounds.Height );
					// The first rectangle replaces the empty total instead of being unioned with
					// it, which keeps the origin out of the union.
					rcTotal = rcTotal.IsEmpty ? rc : Rectangle.Union( rcTotal, rc );
				}
			}
			// With no selected item in range, the width becomes 18 but the height stays 0, so
			// (-1,-1) is returned. Example: cursor (40,200) and one 100x20 item at Y 190 give
			// (40,190,118,20), a 118x20 bitmap and hotspot (0,10).
			rcTotal.Width += INDENT;
			rcTotal.Intersect( new Rectangle( pt.X, pt.Y - HSIZY, SIZEX, SIZEY ) );
			if ( rcTotal.Width > 0 && rcTotal.Height > 0 )
			{
				Bitmap bm = new Bitmap( rcTotal.Width, rcTotal.Height );
				// ImageSize is set before Add because the list scales every added image to that
				// size.
				DragImageList.ImageSize = bm.Size;
				using ( Graphics g = Graphics.FromImage( bm ) )
				using ( SolidBrush brushH = new SolidBrush( Color.FromKnownColor( KnownColor.Highlight ) ) )
				using ( SolidBrush brushHT = new SolidBrush( Color.FromKnownColor( KnownColor.HighlightText ) ) )
				{
					foreach ( ListViewItem item in lv.SelectedItems )
					{
						int y = pt.Y - item.Bounds.Y;
						if ( y >= -148 && y <= HSIZY )
						{
							// Rows are drawn relative to the clipped top, so a row partly above it
							// is cut off. The highlight stops SEPW short of the row height, the
							// icon sits OFFY lower, and the text starts INDENT to the right.
							y = item.Bounds.Y - rcTotal.Y;
							g.FillRectangle( brushH, 0, y, rcTotal.Width, item.Bounds.Height - SEPW );
							Point ptItem = new Point( 0, y + OFFY );
							g.DrawImage( lv.SmallImageList.Images[ item.ImageIndex ], ptItem );
							ptItem.Offset( INDENT, -OFFY );
							g.DrawString( item.Text, item.Font, brushHT, ptItem );
						}
					}
					DragImageList.Images.Add( bm );
					g.Dispose();
				}
				return new Point( pt.X - rcTotal.X, pt.Y - rcTotal.Y );
			}
			return new Point( -1, -1 );
		}

		public static Point CreateDragTreeImage( TreeView tv )
		{
			DragImageList.Images.Clear();
			Point pt = tv.PointToClient( Control.MousePosition );
			TreeNode node = tv.SelectedNode;
			// The node's rectangle starts at the cursor's X, and its width adds tv.Indent to leave
			// room for the icon.
			Rectangle rcTotal = new Rectangle( pt.X, node.Bounds.Y, node.Bounds.Width + tv.Indent, node.Bounds.Height );
			rcTotal.Intersect( new Rectangle( pt.X, pt.Y - HSIZY, SIZEX, SIZEY ) );
			if ( rcTotal.Width > 0 && rcTotal.Height > 0 )
			{
				Bitmap bm = new Bitmap( rcTotal.Width, rcTotal.Height );
				DragImageList.ImageSize = bm.Size;
				using ( Graphics g = Graphics.FromImage( bm ) )
				using ( SolidBrush brushH = new SolidBrush( Color.FromKnownColor( KnownColor.Highlight ) ) )
				using ( SolidBrush brushHT = new SolidBrush( Color.FromKnownColor( KnownColor.HighlightText ) ) )
				{
					int y = node.Bounds.Y - rcTotal.Y;
					g.FillRectangle( brushH, 0, y, rcTotal.Width, node.Bounds.Height - SEPW );
					Point ptItem = new Point( 0, y + OFFY );
					g.DrawImage( tv.ImageList.Images[ node.ImageIndex ], ptItem );
					ptItem.Offset( tv.Indent, -OFFY );
					g.DrawString( node.Text, tv.Font, brushHT, ptItem );
					DragImageList.Images.Add( bm );
					g.Dispose();
				}
				return new Point( pt.X - rcTotal.X, pt.Y - rcTotal.Y );
			}
			return new Point( -1, -1 );
		}

		public static void ImageDragEnter()
		{
			if ( Preference.ghostimage )
			{
				DragTool.ImageList_DragEnter( GetDesktopWindow(), Cursor.Position.X, Cursor.Position.Y );
			}
		}
		public static void ImageDragMove()
		{
			if ( Preference.ghostimage )
			{
				DragTool.ImageList_DragMove( Cursor.Position.X, Cursor.Position.Y );
			}
		}
		public static void ImageDragLeave()
		{
			if ( Preference.ghostimage )
			{
				DragTool.ImageList_DragLeave( GetDesktopWindow() );
			}
		}
	}
}
