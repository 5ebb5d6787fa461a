/*
 * Computes a new file name, either by filling placeholders in a template or by a regex replacement
 * on the old name, and passes the result through FileTool.SafeFileName.
 */
using System.Text.RegularExpressions;

namespace SYRIREL
{
    public class RenamerClass
    {
        public int type;
        public string pattern;
        public string replace;
        public int pattern_num_start;
        public string pattern_num_format;
        /// <summary>
        /// Must be set before Execute, because the constructor leaves it null.
        /// </summary>
        public Regex rex;

        public RenamerClass()
        {
            type = 0;
            pattern = string.Empty;
            rex = null;
        }

        public string Execute(string old_name, FileNode inFile)
        {
            string n;
            // Here rex finds the placeholders in pattern and group 1 names them, and unknown names
            // are kept as matched.
            if (type == 0) {
                n = rex.Replace(
                    pattern,
                    m => {
                        var g = m.Groups[1].Value;
                        switch (g) {
                        case "name": return old_name;
                        case "title": return inFile.Title;
                        case "ext": return inFile.Ext;
                        // The counter persists across calls, so with start 1 and "{0:000}" the
                        // results are 001, then 002.
                        case "num": return string.Format(
                            pattern_num_format,
                            pattern_num_start++
                        );
                        default: return m.Value;
                        }
                    }
                );
            } else {
                n = rex.Replace(old_name, replace);
            }
            return FileTool.SafeFileName(n);
        }
    }
}
