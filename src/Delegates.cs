/*
 * Declares the delegate types that panels use as event types, either to notify each other or to
 * ask their host for a value. They carry signatures only and no behavior. Names follow the
 * argument shape: a "2" variant takes two arguments, and a "Ret" variant returns its value to the
 * raiser.
 */
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SYRIREL
{
	// パネル間の通知に使うデリゲート
	public delegate void NoArgEventHandler();
	public delegate void StringEventHandler( string s );
	public delegate void String2EventHandler( string s1, string s2 );
	public delegate void BooleanEventHandler( bool b );
	public delegate void BooleansEventHandler( bool[] b );
	public delegate void IntegerEventHandler( int i );
	public delegate void Integer2EventHandler( int i1, int i2 );
	/// <summary>
	/// OutlinePanelClass uses this type for EnableFocus. Hover focusing happens only when a handler
	/// exists and returns true.
	/// </summary>
	public delegate bool RetBooleanEventHandler();
	public delegate int RetIntegerEventHandler();
	public delegate int[] RetIntegerArrayEventHandler();
	public delegate void FileNodeEventHandler( FileNode inFile );
	public delegate void FileDragEventHandler( FileNode[] inFiles, ItemDragEventArgs e );
	public delegate void CommandTypeEventHandler( CommandType inType );
	/// <summary>
	/// The outcome comes back as a FindResult, so the caller can tell no match, a bad pattern and a
	/// timeout apart.
	/// </summary>
	public delegate FindResult MemoFindEventHandler( Regex inRex );
	public delegate FindResult MemoReplaceEventHandler( Regex inRex, string inReplace, CommandType inType );
	/// <summary>
	/// Returns a Task so the move or copy can be awaited. The nodes it yields are whatever the
	/// handler produces.
	/// </summary>
	public delegate Task<FileNode[]> MoveCopyFilesEventHandler( FileNode dst, string[] srcs, DragDropEffects effect );
	public delegate void ImageEventHandler( Image inImage );
	/// <summary>
	/// Matches OutlinePanelClass.DispOutlineList. If topIndex is negative and selectedIndex is
	/// null, that panel restores the position it saved before asking for an update.
	/// </summary>
	public delegate void DispOutlineListEventHandler( OutlineParameter[] list, int topIndex, int[] selectedIndex );
	public delegate void PanelTypeEventHandler( PanelType inPanel );
	public delegate void InsertNewTreeEventHandler( FileNode inFile, bool select );
	public delegate void DispListViewEventHandler( ListViewItem[] inList, string title, int sortColumn );
	public delegate void DispAttributeEventHandler( FileNode inFile, PanelType inPanel );
}
