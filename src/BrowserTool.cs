/*
 * Reads the text/x-moz-url drag format as UTF-16 text and splits it into its non-empty lines on
 * CR, LF and NUL.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace SYRIREL
{
	public class BrowserTool
	{
		public const string x_moz_url = "text/x-moz-url";

		public static string[] GetDragDropData(DragEventArgs e)
		{
			using (MemoryStream ms = (MemoryStream)e.Data.GetData(x_moz_url))
			{
				byte[] buf = new byte[ms.Length];
				ms.Read(buf, 0, buf.Length);
				return Encoding.Unicode.GetString(buf).Split(new[] { '\n', '\r', '\0' }, StringSplitOptions.RemoveEmptyEntries);
			}
		}
	}
}
