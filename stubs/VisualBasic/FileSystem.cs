// Stands in for Microsoft.VisualBasic.FileIO.FileSystem, written for SYRIREL.
//
// Debian's Mono has no Microsoft.VisualBasic.dll, so the calls that src/FileTool.cs
// makes (GetFileInfo, RenameFile, RenameDirectory, MoveFile, MoveDirectory, CopyFile,
// CopyDirectory and the UIOption / UICancelOption arguments) land here instead and are
// done with System.IO. Only what FileTool.cs uses is provided; it is written from those
// callers, not from Microsoft's code.
//
// Behaviour, as FileTool's callers expect it:
//   * There is no user interface: UIOption and UICancelOption are accepted and ignored,
//     so a user can never cancel and nothing is ever shown. Errors are exceptions.
//   * Nothing is ever overwritten. The callers (FileNodeTool) check beforehand that the
//     destination does not exist and give up otherwise; if it exists anyway, an
//     IOException is thrown and nothing is changed.
//   * A missing parent folder of the destination is created.
//   * A directory copy copies the whole tree; if it fails half way, the partial copy is
//     removed again (the destination did not exist before). A symbolic link to a folder inside it is
//     followed (its contents are copied), with a limit on nested links against loops.
//   * A move to another device (file system) is done as copy + delete of the source.
//   * A folder can't be moved or copied into itself (InvalidOperationException).

using System;
using System.IO;

namespace Microsoft.VisualBasic.FileIO
{
	/// <summary>Which dialogs the Windows original would show. Ignored here: there is no UI.</summary>
	public enum UIOption
	{
		OnlyErrorDialogs = 2,
		AllDialogs = 3,
	}

	/// <summary>What the Windows original does when the user cancels. Nobody can cancel here.</summary>
	public enum UICancelOption
	{
		DoNothing = 2,
	}

	public static class FileSystem
	{
		// Nested symbolic links to folders followed while copying one tree (against loops).
		const int MaxFollowedLinks = 16;

		// ---------------------------------------------------------------- information

		public static FileInfo GetFileInfo(string file)
		{
			return new FileInfo(FullPath(file, nameof(file)));
		}

		// ---------------------------------------------------------------- rename

		public static void RenameFile(string file, string newName)
		{
			string source = FullPath(file, nameof(file));
			if (!File.Exists(source))
				throw new FileNotFoundException("Could not find file '" + source + "'.", source);
			string target = RenameTarget(source, newName);
			if (target == null)
				return;
			File.Move(source, target);
		}

		public static void RenameDirectory(string directory, string newName)
		{
			string source = FullPath(directory, nameof(directory));
			if (!Directory.Exists(source))
				throw new DirectoryNotFoundException("Could not find directory '" + source + "'.");
			if (IsRoot(source))
				throw new ArgumentException("A root directory can't be renamed.", nameof(directory));
			string target = RenameTarget(source, newName);
			if (target == null)
				return;
			Directory.Move(source, target);
		}

		// Path of "newName" beside "source"; null when nothing is to be done (same name).
		static string RenameTarget(string source, string newName)
		{
			if (string.IsNullOrEmpty(newName))
				throw new ArgumentNullException(nameof(newName));
			if (newName == "." || newName == ".."
				|| newName.IndexOf(Path.DirectorySeparatorChar) >= 0
				|| newName.IndexOf(Path.AltDirectorySeparatorChar) >= 0
				|| newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				throw new ArgumentException("The new name must be a plain file name, without a path: '" + newName + "'.", nameof(newName));

			string target = Path.Combine(Path.GetDirectoryName(source), newName);
			if (string.Equals(source, target, StringComparison.Ordinal))
				return null;
			// A change of case only is allowed even where the file system ignores case
			// (where "exists" would otherwise be reported for the file itself).
			bool caseOnly = string.Equals(source, target, StringComparison.OrdinalIgnoreCase);
			if (!caseOnly && Exists(target))
				throw new IOException("Could not rename: '" + target + "' already exists.");
			return target;
		}

		// ---------------------------------------------------------------- move

		public static void MoveFile(string sourceFileName, string destinationFileName, UIOption showUI, UICancelOption onUserCancel)
		{
			string source = FullPath(sourceFileName, nameof(sourceFileName));
			string target = FullPath(destinationFileName, nameof(destinationFileName));
			if (!File.Exists(source))
				throw new FileNotFoundException("Could not find file '" + source + "'.", source);
			CheckTargetFree(source, target);
			CreateParent(target);

			try
			{
				File.Move(source, target);
			}
			catch (IOException e) when (IsCrossDevice(e) && File.Exists(source) && !Exists(target))
			{
				File.Copy(source, target, false);
				try
				{
					File.Delete(source);
				}
				catch
				{
					// Leave things as they were: the source stays, the copy goes.
					TryDeleteFile(target);
					throw;
				}
			}
		}

		public static void MoveDirectory(string sourceDirectoryName, string destinationDirectoryName, UIOption showUI, UICancelOption onUserCancel)
		{
			string source = FullPath(sourceDirectoryName, nameof(sourceDirectoryName));
			string target = FullPath(destinationDirectoryName, nameof(destinationDirectoryName));
			if (!Directory.Exists(source))
				throw new DirectoryNotFoundException("Could not find directory '" + source + "'.");
			if (IsRoot(source))
				throw new IOException("A root directory can't be moved: '" + source + "'.");
			CheckNotInside(source, target);
			CheckTargetFree(source, target);
			CreateParent(target);

			try
			{
				Directory.Move(source, target);
			}
			catch (IOException e) when (IsCrossDevice(e) && Directory.Exists(source) && !Exists(target))
			{
				try
				{
					CopyTree(source, target, 0);
				}
				catch
				{
					// A partial copy is removed; the source is untouched.
					TryDeleteDirectory(target);
					throw;
				}
				// Only now that the whole tree is at its new place is the source removed.
				// (Directory.Delete removes symbolic links themselves, not what they point to.)
				Directory.Delete(source, true);
			}
		}

		// ---------------------------------------------------------------- copy

		public static void CopyFile(string sourceFileName, string destinationFileName, UIOption showUI, UICancelOption onUserCancel)
		{
			string source = FullPath(sourceFileName, nameof(sourceFileName));
			string target = FullPath(destinationFileName, nameof(destinationFileName));
			if (!File.Exists(source))
				throw new FileNotFoundException("Could not find file '" + source + "'.", source);
			CheckTargetFree(source, target);
			CreateParent(target);
			File.Copy(source, target, false);
		}

		public static void CopyDirectory(string sourceDirectoryName, string destinationDirectoryName, UIOption showUI, UICancelOption onUserCancel)
		{
			string source = FullPath(sourceDirectoryName, nameof(sourceDirectoryName));
			string target = FullPath(destinationDirectoryName, nameof(destinationDirectoryName));
			if (!Directory.Exists(source))
				throw new DirectoryNotFoundException("Could not find directory '" + source + "'.");
			CheckNotInside(source, target);
			CheckTargetFree(source, target);
			CreateParent(target);
			try
			{
				CopyTree(source, target, 0);
			}
			catch
			{
				// The destination did not exist before: a partial copy is removed again.
				TryDeleteDirectory(target);
				throw;
			}
		}

		// Copies the folder "source" with everything in it to "target" (which must not exist).
		static void CopyTree(string source, string target, int followedLinks)
		{
			var info = new DirectoryInfo(source);
			Directory.CreateDirectory(target);

			foreach (FileInfo file in info.GetFiles())
			{
				file.CopyTo(Path.Combine(target, file.Name), false);
			}
			foreach (DirectoryInfo dir in info.GetDirectories())
			{
				int links = followedLinks;
				if ((dir.Attributes & FileAttributes.ReparsePoint) != 0 && ++links > MaxFollowedLinks)
					throw new IOException("Too many levels of symbolic links below '" + source + "'.");
				CopyTree(dir.FullName, Path.Combine(target, dir.Name), links);
			}

			// The folder keeps its modification time, as the copied files do.
			new DirectoryInfo(target).LastWriteTimeUtc = info.LastWriteTimeUtc;
		}

		// ---------------------------------------------------------------- helpers

		static string FullPath(string path, string paramName)
		{
			if (string.IsNullOrEmpty(path))
				throw new ArgumentNullException(paramName);
			string full = Path.GetFullPath(path);
			// Drop trailing separators ("/a/b/" -> "/a/b"), but keep a root as it is.
			string root = Path.GetPathRoot(full) ?? "";
			while (full.Length > root.Length
				&& (full[full.Length - 1] == Path.DirectorySeparatorChar || full[full.Length - 1] == Path.AltDirectorySeparatorChar))
				full = full.Substring(0, full.Length - 1);
			return full;
		}

		static bool Exists(string path)
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		static bool IsRoot(string fullPath)
		{
			return string.Equals(fullPath, Path.GetPathRoot(fullPath), StringComparison.Ordinal);
		}

		// The callers never ask to overwrite: an existing destination is an error.
		static void CheckTargetFree(string source, string target)
		{
			if (string.Equals(source, target, StringComparison.Ordinal))
				throw new IOException("Source and destination are the same: '" + source + "'.");
			if (Exists(target))
				throw new IOException("The destination already exists: '" + target + "'.");
		}

		static void CheckNotInside(string source, string target)
		{
			string prefix = source.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
				? source : source + Path.DirectorySeparatorChar;
			if (target.StartsWith(prefix, StringComparison.Ordinal))
				throw new InvalidOperationException("A folder can't be moved or copied into itself: '" + source + "' -> '" + target + "'.");
		}

		static void CreateParent(string target)
		{
			string parent = Path.GetDirectoryName(target);
			if (!string.IsNullOrEmpty(parent) && !Directory.Exists(parent))
				Directory.CreateDirectory(parent);
		}

		// Mono on Linux puts the errno into HResult (EXDEV = 18); .NET on Windows puts
		// ERROR_NOT_SAME_DEVICE (0x11) into an HRESULT.
		static bool IsCrossDevice(IOException e)
		{
			const int EXDEV = 18;
			const int HRESULT_ERROR_NOT_SAME_DEVICE = unchecked((int)0x80070011);
			return e.HResult == EXDEV || e.HResult == HRESULT_ERROR_NOT_SAME_DEVICE;
		}

		static void TryDeleteFile(string path)
		{
			try { File.Delete(path); } catch { }
		}

		static void TryDeleteDirectory(string path)
		{
			try { if (Directory.Exists(path)) Directory.Delete(path, true); } catch { }
		}
	}
}
