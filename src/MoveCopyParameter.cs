/*
 * Describes one source path for a move or copy. The constructor checks whether the path is a
 * folder, splits its name into title and extension through FileNodeTool, and starts the new name
 * equal to the old name, with no duplicate handling chosen.
 */
using System.IO;

namespace SYRIREL
{
	// 移動・コピーする項目の名称と重複処理
	public class MoveCopyParameter
	{
		public string oldPath, oldTitle, oldExt, newTitle, newExt;
		public bool isFolder;
		public MoveCopyMode mode = MoveCopyMode.None;
		public FileNode dupFile;

		public MoveCopyParameter( string src )
		{
			oldPath = src;
			isFolder = Directory.Exists( src );
			string[] parts = FileNodeTool.SplitFileName( Path.GetFileName( src ), !isFolder );
			newTitle = oldTitle = parts[0];
			newExt = oldExt = parts[1];
		}
	}
}
