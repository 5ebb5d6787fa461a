/*
 * Reads and writes text files with automatic character-encoding detection, and wraps common file,
 * folder and dialog operations for the rest of the program. Load reads all bytes and asks
 * DetectEncode for an index into Constants.EncodePages. GetEncode turns that index into an
 * Encoding, so the index Load returns can be passed back to Save. Detection checks a byte-order
 * mark first, then 7-bit escape sequences, then pure 7-bit data, and finally scores the bytes with
 * the IsUTF8, IsShiftJis and IsEUC scanners. The size, attribute and move/copy helpers share
 * Exists and IsFolder, and defaults come from Preference.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;

namespace SYRIREL
{
	public class FileTool
	{
		#region File

		/// <summary>
		/// Returns the decoded text and the detected encoding index. Any failure, such as a missing
		/// file or an index outside the table, yields an empty string and index 0.
		/// </summary>
		public static string Load(string inPath, out int index)
		{
			try {
				using (var fs = new FileStream(inPath, FileMode.Open, FileAccess.Read))
				{
					var bytes = new byte[fs.Length];
					fs.Read(bytes, 0, bytes.Length);

					bool existsBOM;
					index = DetectEncode(bytes, out existsBOM);

					var encoding = GetEncode(index);
					// When a BOM was found, its bytes are skipped using the chosen encoding's
					// preamble length, so the mark does not appear as a leading character in the
					// text.
					if (existsBOM) {
						int pre = encoding.GetPreamble().Length;
						return encoding.GetString(bytes, pre, bytes.Length - pre);
					} else {
						return encoding.GetString(bytes);
					}
				}
			} catch { index = 0; return ""; }
		}
		public static string Load(string inPath)
		{
			return Load(inPath, out _);
		}
		/// <summary>
		/// Overwrites the whole file using the encoding at index. The writer emits that encoding's
		/// preamble if it has one, while a non-positive code page gives UTF-8 without one. Returns
		/// false instead of throwing on any error.
		/// </summary>
		public static bool Save(string inPath, string inText, int index)
		{
			try {
				using (var sw = new StreamWriter(inPath, false, GetEncode(index)))
				{
					sw.Write(inText);
				}
				return true;
			} catch { return false; }
		}

		#endregion

		#region Encode

		public static Encoding GetEncode(int index)
		{
			// An index outside Constants.EncodePages throws here. Load catches that, but other
			// callers must pass a valid index.
			int code = Constants.EncodePages[index];
			return (code <= 0) ? new UTF8Encoding(false) : Encoding.GetEncoding(code);
		}

		/// <summary>
		/// Returns an index into Constants.EncodePages and reports whether a BOM must be stripped.
		/// Empty input and unresolved cases fall back to Preference.file_encode.
		/// </summary>
		private static int DetectEncode(byte[] bytes, out bool existsBOM)
		{
			existsBOM = false;

			if (bytes.Length == 0)
				return Preference.file_encode;

			int index;

			if ((index = DetectEncodeFromBOM(bytes)) != -1) {
				// BOM 判定
				existsBOM = true;
				return index;
			}
			// The JIS check runs before the ASCII check because escape-coded text is also all
			// 7-bit. The plain 7-bit check claims the data only when no escape sequence is found.
			if (IsJis(bytes)) {
				// JIS 判定
				return 7;
			}
			if (IsAscii(bytes)) {
				// ASCII 判定
				return 6;
			}

			int hitSJIS, hitEUC, hitUTF8;
			bool utf8 = IsUTF8(bytes, out hitUTF8, out existsBOM);
			bool shiftJis = IsShiftJis(bytes, out hitSJIS);
			bool isEUC = IsEUC(bytes, out hitEUC);

			// The three hit counts are compared even for a scanner that returned false, using
			// whatever it counted before stopping. A winner must be strictly greater than both
			// others, and ties fall through to the preference. Example: bytes C3 A9 give hitUTF8 =
			// 2 and hitEUC = 2, since both bytes lie in A1..FE. They give hitSJIS = 0, since both
			// lie in A1..DF and are skipped. The tie returns Preference.file_encode.
			if (utf8 || shiftJis || isEUC) {
				if (hitEUC > hitSJIS && hitEUC > hitUTF8) {
					return 8;
				} else if (hitSJIS > hitEUC && hitSJIS > hitUTF8) {
					return 6;
				} else if (hitUTF8 > hitEUC && hitUTF8 > hitSJIS) {
					return (existsBOM) ? 0 : 1;
				}
			}

			return Preference.file_encode;
		}

		/// <summary>
		/// Tests each mark only after confirming enough bytes exist for it, and returns -1 when no
		/// mark matches.
		/// </summary>
		private static int DetectEncodeFromBOM(byte[] bytes)
		{
			if (bytes.Length < 2)
				return -1;

			if (bytes[0] == 0xfe && bytes[1] == 0xff) {
				// UTF-16BE
				return 3;
			}
			if (bytes[0] == 0xff && bytes[1] == 0xfe) {
				// UTF-16LE or UTF-32LE (if UTF-32LE, 4 <= bytes.Length)
				return (4 <= bytes.Length && bytes[2] == 0 && bytes[3] == 0) ? 4 : 2;
			}

			if (bytes.Length < 3)
				return -1;

			if (bytes[0] == 0xef && bytes[1] == 0xbb && bytes[2] == 0xbf) {
				// UTF-8
				return 0;
			}

			if (bytes.Length < 4)
				return -1;

			if (bytes[0] == 0x00 && bytes[1] == 0x00 && bytes[2] == 0xfe && bytes[3] == 0xff) {
				// UTF-32BE
				return 5;
			}

			return -1;
		}

		private static bool IsJis(byte[] bytes)
		{

			// Any byte above 0x7F rules the data out at once. Otherwise the first 0x1B escape
			// sequence from the listed set returns true. The i < j - n guards keep each multi-byte
			// lookahead inside the array.
			for (int i = 0, j = bytes.Length; i < j; i++)
			{
				byte c0 = bytes[i];
				if (c0 > 0x7F)
					return false;

				if (i < j - 2)
				{
					byte c1 = bytes[i + 1];
					byte c2 = bytes[i + 2];

					if (c0 == 0x1B && c1 == 0x28 && c2 == 0x42) return true;
					if (c0 == 0x1B && c1 == 0x28 && c2 == 0x4A) return true;
					if (c0 == 0x1B && c1 == 0x28 && c2 == 0x49) return true;
					if (c0 == 0x1B && c1 == 0x24 && c2 == 0x40) return true;
					if (c0 == 0x1B && c1 == 0x24 && c2 == 0x42) return true;
				}
				if (i < j - 3)
				{
					byte c1 = bytes[i + 1];
					byte c2 = bytes[i + 2];
					byte c3 = bytes[i + 3];

					if (c0 == 0x1B && c1 == 0x24 && c2 == 0x28 && c3 == 0x44) return true;
				}
				if (i < j - 5)
				{
					byte c1 = bytes[i + 1];
					byte c2 = bytes[i + 2];
					byte c3 = bytes[i + 3];
					byte c4 = bytes[i + 4];
					byte c5 = bytes[i + 5];

					if (c0 == 0x1B && c1 == 0x26 && c2 == 0x40 && c3 == 0x1B && c4 == 0x24 && c5 == 0x42) return true;
				}
			}
			return false;
		}

		private static bool IsAscii(byte[] bytes)
		{
			for (int i = 0, j = bytes.Length; i < j; i++)
			{
				if (bytes[i] > 0x7F)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Bytes A1..DF count as single bytes and add no hits. Any other high byte must be a lead
		/// in 81..9F or E0..FC followed by a trail in 40..7E or 80..FC; such a pair adds 2 hits and
		/// skips the trail. A high lead byte in the last position is not checked.
		/// </summary>
		private static bool IsShiftJis(byte[] bytes, out int hitSJIS)
		{
			int length = bytes.Length;
			hitSJIS = 0;

			for (int i = 0; i < length; i++)
			{
				byte c1 = bytes[i];
				if (c1 > 0x7F) {
					if (c1 < 0xA1 || 0xDF < c1) {
						if (i < length - 1) {
							byte c2 = bytes[i + 1];

							if ((0x81 <= c1 && c1 <= 0x9F) || (0xE0 <= c1 && c1 <= 0xFC)) {
								if ((0x40 <= c2 && c2 <= 0x7E) || (0x80 <= c2 && c2 <= 0xFC)) {
									i++; hitSJIS = hitSJIS + 2;
									continue;
								}
							}
							// Reached for a high byte outside both lead ranges (such as 80, A0 or
							// FD..FF), or for a bad trail byte.
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// A high byte in the last position is ignored. Two-byte pairs add 2 hits and 8F triples
		/// add 3, while any other high-byte pattern returns false.
		/// </summary>
		private static bool IsEUC(byte[] bytes, out int hitEUC)
		{
			int length = bytes.Length;
			hitEUC = 0;

			for (int i = 0; i < length; i++)
			{
				byte c1 = bytes[i];
				if (c1 > 0x7F && i < length - 1) {
					byte c2 = bytes[i + 1];

					if (0xA1 <= c1 && c1 <= 0xFE && 0xA1 <= c2 && c2 <= 0xFE) {
						// 2bytes
						i++; hitEUC = hitEUC + 2;

					} else if (c1 == 0x8E && 0xA1 <= c2 && c2 <= 0xDF) {
						// 2bytes (~JIS X 0201)
						i++; hitEUC = hitEUC + 2;

					} else if (i <  length - 2) {
						byte c3 = bytes[i + 2];

						if (c1 == 0x8F && 0xA1 <= c2 && c2 <= 0xFE && 0xA1 <= c3 && c3 <= 0xFE) {
							// 3bytes (~JIS X 0212)
							i = i + 2; hitEUC = hitEUC + 3;
						} else {
							return false;
						}
					} else {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Counts the bytes belonging to well-formed 2-, 3- and 4-byte sequences. The EF BB BF
		/// check comes before the 3-byte rule because that mark also fits the rule. It still adds 3
		/// hits, and it sets existsBOM only at offset 0.
		/// </summary>
		private static bool IsUTF8(byte[] bytes, out int hitUTF8, out bool existsBOM)
		{
			int length = bytes.Length;
			hitUTF8 = 0;
			existsBOM = false;

			for (int i = 0; i < length; i++)
			{
				byte c1 = bytes[i];
				if (c1 > 0x7F && i < length - 1) {
					byte c2 = bytes[i + 1];

					if (0xC0 <= c1 && c1 <= 0xDF && 0x80 <= c2 && c2 <= 0xBF) {
						// 2bytes
						i++; hitUTF8 = hitUTF8 + 2;

					} else if (i < length - 2) {
						byte c3 = bytes[i + 2];

						if (c1 == 0xEF && c2 == 0xBB && c3 == 0xBF) {
							// BOM check
							existsBOM = (i == 0);

							i = i + 2; hitUTF8 = hitUTF8 + 3;

						} else if (0xE0 <= c1 && c1 <= 0xEF && 0x80 <= c2 && c2 <= 0xBF && 0x80 <= c3 && c3 <= 0xBF) {
							// 3bytes
							i = i + 2; hitUTF8 = hitUTF8 + 3;

						} else if (i < length - 3) {
							byte c4 = bytes[i + 3];

							if (0xF0 <= c1 && c1 <= 0xF7 && 0x80 <= c2 && c2 <= 0xBF && 0x80 <= c3 && c3 <= 0xBF && 0x80 <= c4 && c4 <= 0xBF) {
								// 4bytes
								i = i + 3; hitUTF8 = hitUTF8 + 4;
							}
						} else {
							// Reached when the high byte starts the last three bytes and fits
							// neither the 2-byte nor the 3-byte pattern.
							return false;
						}
					}
				}
			}
			return true;
		}

		#endregion

		#region FilePath

		/// <summary>
		/// Returns "-" for a missing path. Otherwise format is passed to TextTool.DateTimeString
		/// unchanged.
		/// </summary>
		public static string GetModifiedDate(string inPath, string format)
		{
			if (!Exists(inPath))
				return "-";

			return TextTool.DateTimeString(File.GetLastWriteTime(inPath), format);
		}
		public static string GetModifiedDate(string inPath)
		{
			return GetModifiedDate(inPath, "");
		}

		public static string GetAddedDate(string inPath, string format)
		{
			if (!Exists(inPath))
				return "-";

			return TextTool.DateTimeString(File.GetCreationTime(inPath), format);
		}
		public static string GetAddedDate(string inPath)
		{
			return GetAddedDate(inPath, "");
		}

		public static string GetFileLength(string inPath, bool about)
		{
			// IsFolder throws for a path that does not exist, because File.GetAttributes does.
			return TextTool.SizeString((IsFolder(inPath)) ? GetFolderLengthL(inPath) : GetFileLengthL(inPath), about);
		}
		/// <summary>
		/// For a folder node, the size is summed from its loaded Items only when
		/// Preference.filer_foldersize is set; otherwise it is -1. The same value is returned
		/// through length.
		/// </summary>
		public static string GetFileLength(FileNode inFile, bool about, out long length)
		{
			return TextTool.SizeString(
				length = (inFile.IsFolder) ? Preference.filer_foldersize ? GetFolderLengthL(inFile) : -1 : GetFileLengthL(inFile.FullPath),
				about);
		}
		public static string GetFileLength(FileNode inFile, bool about)
		{
			return GetFileLength(inFile, about, out _);
		}
		public static long GetFileLengthL(string inPath)
		{
			return FileSystem.GetFileInfo(inPath).Length;
		}

		public static long GetFolderLengthL(string inPath)
		{
			long total = 0;
			GetFolderLength(inPath, ref total);
			return total;
		}
		/// <summary>
		/// Recurses into every subfolder first, then adds the file sizes. Paths of 260 characters
		/// or more are skipped. Hidden files are left out, but hidden folders are still walked.
		/// </summary>
		private static void GetFolderLength(string inPath, ref long total)
		{
			foreach (var path in Directory.GetDirectories(inPath))
			{
				if (path.Length < 260)
					GetFolderLength(path, ref total);
			}

			foreach (var path in Directory.GetFiles(inPath))
			{
				if (path.Length < 260 && !IsInvisible(path))
					total += GetFileLengthL(path);
			}
		}

		private static long GetFolderLengthL(FileNode inFile)
		{
			long total = 0;
			GetFolderLength(inFile, ref total);
			return total;
		}
		/// <summary>
		/// Walks the node tree rather than the disk, with no hidden-file or path-length filter, so
		/// its total can differ from the string overload.
		/// </summary>
		private static void GetFolderLength(FileNode inFile, ref long total)
		{
			foreach (var f in inFile.Items)
			{
				if (f.IsFolder) {
					GetFolderLength(f, ref total);
				} else {
					total += GetFileLengthL(f.FullPath);
				}
			}
		}

		/// <summary>
		/// Returns true when the path exists and is not read-only, that is, writable. A missing
		/// path gives false.
		/// </summary>
		public static bool GetAttribute(string inPath)
		{
			return Exists(inPath) && ((File.GetAttributes(inPath) & FileAttributes.ReadOnly) == 0);
		}
		/// <summary>
		/// enable = true clears ReadOnly and false sets it, matching GetAttribute's sense. A
		/// missing path is ignored.
		/// </summary>
		public static void SetAttribute(string inPath, bool enable)
		{
			if (Exists(inPath))
			{
				FileAttributes attr = File.GetAttributes(inPath);
				if (enable) {
					attr &= ~FileAttributes.ReadOnly;
				} else {
					attr |= FileAttributes.ReadOnly;
				}
				File.SetAttributes(inPath, attr);
			}
		}

		public static bool IsInvisible(string inPath)
		{
			return Exists(inPath) && ((File.GetAttributes(inPath) & FileAttributes.Hidden) != 0);
		}
		public static bool IsFolder(string inPath)
		{
			return (File.GetAttributes(inPath) & FileAttributes.Directory) != 0;
		}
		public static bool Exists(string inPath)
		{
			return File.Exists(inPath) || Directory.Exists(inPath);
		}

		/// <summary>
		/// newName must be a bare name, because the FileSystem rename methods reject names that
		/// contain a path. A missing source is ignored.
		/// </summary>
		public static void Rename(string oldPath, string newName)
		{
			if (Exists(oldPath))
			{
				if (IsFolder(oldPath)) {
					FileSystem.RenameDirectory(oldPath, newName);
				} else {
					FileSystem.RenameFile(oldPath, newName);
				}
			}
		}
		public static void Move(string oldPath, string newPath)
		{
			if (Exists(oldPath))
			{
				if (IsFolder(oldPath)) {
					// Shows dialogs only on error, and a user cancel does nothing instead of
					// throwing.
					FileSystem.MoveDirectory(oldPath, newPath, UIOption.OnlyErrorDialogs, UICancelOption.DoNothing);
				} else {
					FileSystem.MoveFile(oldPath, newPath, UIOption.OnlyErrorDialogs, UICancelOption.DoNothing);
				}
			}
		}
		public static void Copy(string oldPath, string newPath)
		{
			if (Exists(oldPath))
			{
				if (IsFolder(oldPath)) {
					// AllDialogs shows progress and overwrite prompts. A cancel is ignored without
					// throwing.
					FileSystem.CopyDirectory(oldPath, newPath, UIOption.AllDialogs, UICancelOption.DoNothing);
				} else {
					FileSystem.CopyFile(oldPath, newPath, UIOption.AllDialogs, UICancelOption.DoNothing);
				}
			}
		}

		/// <summary>
		/// Returns true only when the folder was newly created.
		/// </summary>
		public static bool CreateFolder(string inPath)
		{
			if (!Directory.Exists(inPath)) {
				Directory.CreateDirectory(inPath);
				return true;
			}
			return false;
		}
		public static string SafeFileName(string inName)
		{
			// Replaces each of \ : , ; * ? " < > | / with an underscore, then trims outer
			// whitespace. For example, " a:b?.txt " becomes "a_b_.txt".
			return Regex.Replace(inName, "[\\:,;*?\"<>|/\\\\]", "_").Trim();
		}

		public static string MySelectFolder(string folder)
		{
			using var dialog = new FolderBrowserDialog();
			dialog.SelectedPath = folder;
			// Returns null when the user cancels.
			return (dialog.ShowDialog() == DialogResult.OK) ? dialog.SelectedPath : null;
		}

		/// <summary>
		/// index is the dialog's 1-based filter position. It is updated only when the user confirms
		/// and is left as passed on cancel.
		/// </summary>
		public static string MyOpenFileDialog(string path, string filter, ref int index)
		{
			using var dialog = new OpenFileDialog();
			dialog.InitialDirectory = path;
			dialog.Filter = filter;
			dialog.FilterIndex = index;

			if (dialog.ShowDialog() == DialogResult.OK) {
				index = dialog.FilterIndex;
				return dialog.FileName;
			} else {
				return null;
			}
		}

		public static string MyOpenFileDialog(string path, string filter)
		{
			// Starts on the first filter and appends a catch-all *.* entry after the caller's
			// filters.
			int index = 1;
			return MyOpenFileDialog(path, filter + "|全てのファイル|*.*", ref index);
		}

		public static string MySaveFileDialog(string name, string filter, ref int index)
		{
			using var dialog = new SaveFileDialog();
			dialog.Filter = filter;
			dialog.FileName = name;
			dialog.FilterIndex = index;

			if (dialog.ShowDialog() == DialogResult.OK) {
				index = dialog.FilterIndex;
				return dialog.FileName;
			} else {
				// Unlike the open dialog, a cancel here resets index to 0.
				index = 0;
				return null;
			}
		}

		#endregion

		/// <summary>
		/// Appends a timestamped entry to the error log in UTF-8 without a BOM, then plays the
		/// error sound. If the append throws, the sound is not played and the exception reaches the
		/// caller.
		/// </summary>
		public static void RecordError(string msg)
		{
			File.AppendAllText(Preference.path_file_errlog,
							   string.Format("■ {0}\r\n{1}\r\n\n", DateTime.Now, msg),
							   new UTF8Encoding(false));
			WinAPI.SoundError();
		}
	}
}
