/*
 * Stores per-node view state for file nodes. AuxBase is the abstract root, AuxFolder holds a
 * filer's selection and top row, and AuxFile holds per-panel memo, viewer and browser positions.
 * The XmlInclude attributes let a field typed AuxBase serialize as either concrete class, as
 * Preference.file_select_aux does.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace SYRIREL
{
	// ファイルノードの添付情報
	[XmlInclude( typeof( AuxFolder ) ), XmlInclude( typeof( AuxFile ) )]
	public abstract class AuxBase
	{
		public abstract AuxBase Clone();

		public static bool IsFolder( AuxBase inAux )
		{
			return inAux is AuxFolder;
		}
	}

	// フォルダの添付情報（ファイラの選択状態）
	public class AuxFolder : AuxBase
	{
		/// <summary>
		/// Both lists are XmlIgnore, so only top and temp survive serialization. Clone drops both
		/// lists as well.
		/// </summary>
		[XmlIgnore] public List<FileNode> items = new List<FileNode>();
		[XmlIgnore] public List<FileNode> selects = new List<FileNode>();
		public int top = -1;
		public string temp = "";

		public override AuxBase Clone()
		{
			return new AuxFolder() { top = top, temp = temp };
		}

		public void AddSelect( FileNode inFile, int inTop )
		{
			AddSelects( new FileNode[] { inFile }, inTop );
		}

		public void AddSelects( IEnumerable<FileNode> inFiles, int inTop )
		{
			// Replaces the selection rather than appending to it.
			selects.Clear();
			selects.AddRange( inFiles );
			top = inTop;
		}

		public void Merge( AuxFolder inAux )
		{
			// Takes over selection, top and temp from the other state, but items stays unchanged.
			AddSelects( inAux.selects, inAux.top );
			temp = inAux.temp;
		}
	}

	// ファイルの添付情報（パネルごとの表示状態）
	public class AuxFile : AuxBase
	{
		public PanelType panel = PanelType.First;

		public string memo_name = "";
		public int memo_begin, memo_end;
		public int memo_top = -1;
		public int memo_wrap = -1;
		public int memo_outline_top = -1;
		public int[] memo_outline_selected;
		[XmlIgnore] public Regex memo_rex;

		public int viewer_scale = -1;
		public int viewer_x, viewer_y;

		public string browser_prev_url = "";
		public int browser_scroll_x, browser_scroll_y;

		public override AuxBase Clone()
		{
			// This is a shallow copy, so memo_outline_selected and memo_rex are shared with the
			// original.
			return (AuxFile)MemberwiseClone();
		}
	}
}
