/*
 * Provides static helpers that turn dates, counters, repeated characters and byte counts into
 * display text. Bad format input is reported as the text "<書式エラー>" instead of an exception.
 */
using System;
using System.Text;

namespace SYRIREL
{
    public class TextTool
    {
        /// <summary>
        /// An empty format gives "yyyy/MM/dd HH:mm". "date" and "time" match in any case and use
        /// the culture's short forms. Any other text is tried as a custom format, and a
        /// FormatException becomes the error text.
        /// </summary>
        public static string DateTimeString(DateTime dt, string format)
        {
            if (format.Length > 0)
            {
                switch (format.ToLower())
                {
                    case "date": return dt.ToShortDateString();
                    case "time": return dt.ToShortTimeString();
                    default:
                        try
                        {
                            return dt.ToString(format);
                        }
                        catch
                        {
                            return "<書式エラー>";
                        }
                }

            }
            else
            {
                return dt.ToString("yyyy/MM/dd HH:mm");
            }
        }

        /// <summary>
        /// Works like the overload above but always formats the current time, and its defaults are
        /// digits only: "yyyyMMdd", "HHmm", and "yyyyMMddHHmmss" when the argument is empty.
        /// </summary>
        public static string DateTimeString(string arg)
        {
            DateTime cNow;
            cNow = DateTime.Now;
            if (arg.Length > 0)
            {
                switch (arg.ToLower())
                {
                    case "date": return cNow.ToString("yyyyMMdd");
                    case "time": return cNow.ToString("HHmm");
                    default:
                        try
                        {
                            return cNow.ToString(arg);
                        }
                        catch
                        {
                            return "<書式エラー>";
                        }
                }
            }
            else
            {
                return cNow.ToString("yyyyMMddHHmmss");
            }
        }

        /// <summary>
        /// The argument's digits give both the start value and the zero-padding width. For example,
        /// "007" sets start to 7 and returns "{0:000}", so 7 prints as "007". Empty or non-numeric
        /// input sets start to 1 with no padding.
        /// </summary>
        public static string NumString(string arg, out int start)
        {
            var length = arg.Length;
            if (length > 0 && int.TryParse(arg, out start))
            {
                return "{0:" + new string('0', length) + "}";
            }
            else
            {
                start = 1;  //1から
                return "{0}";
            }
        }

        public static string CharString(string c, string s)
        {
            int cLen = 1;
            // An empty count means one copy, while negative or non-numeric counts give the error
            // text. For example, "ab" with "3" gives "ababab", and with "0" gives an empty string.
            if (s.Length > 0 && (!int.TryParse(s, out cLen) || cLen < 0))
            {
                return "<書式エラー>";
            }
            var sb = new StringBuilder();
            return sb.Insert(0, c, cLen).ToString();
        }

        public static string SizeString(long length, bool about)
        {
            if (length < 0)
            {
                return "-";
            }

            if (about)
            {
                if (length == 0)
                {
                    return "0 B";
                }
                string[] units = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
                // The unit is the floor of the base-1024 logarithm. For 1536 that is 1, so 1536 /
                // 1024 rounds to "1.5 KB". The seven units reach far enough for any long value.
                int unit = Convert.ToInt32(Math.Floor(Math.Log(length, 1024)));
                double size = Math.Round(length / Math.Pow(1024, unit), 1);
                return string.Format("{0} {1}", size, units[unit]);
            }
            else
            {
                // The trailing 0 in the pattern makes zero print as "0". For example, 1234567
                // prints as "1,234,567".
                return length.ToString("###,###,###,##0");
            }
        }

    }
}
