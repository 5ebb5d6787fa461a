/*
 * Orders FileNodes when a folder is sorted: folders come before files, and nodes of the same kind
 * compare by file name through WinAPI.CompareString.
 */
using System.Collections;
using System.Collections.Generic;

namespace SYRIREL
{
	////////////////////////////////
	#region FileNodeComparer

	public class FileNodeComparer : IComparer<FileNode>
	{
		public FileNodeComparer()
		{
		}

		// 比較
		int IComparer<FileNode>.Compare(FileNode inX, FileNode inY)
		{
			if (inX.IsFolder == inY.IsFolder)
			{
				// ファイル名だけ比較
				return WinAPI.CompareString(inX.FileName, inY.FileName);
			}
			else
			{
				// Mixed kinds: X sorts after Y when X is the file.
				return !inX.IsFolder ? 1 : -1;
			}
		}
	}

	#endregion
}
