using System;
using System.Text.RegularExpressions;
using System.Web;

namespace SYRIREL
{
    public class RegexTool
    {
        public static Regex rex_sopt = new Regex(
            @"@([rnwqismb]+)", RegexOptions.IgnoreCase
        );
        public static string prev_options;

        public static Regex CreateRegex(
            string inText, string inOpt
        ) {
            return CreateRegex(AppendOptions(inText, inOpt));
        }

        public static Regex CreateRegex(string inText)
        {
            string arg = inText;
            prev_options = "";
            bool rex = false;
            bool splitMask = false;
            bool isQuoted = false;
            RegexOptions m_options = RegexOptions.None;

            var m = rex_sopt.Match(arg);
            if (m.Success) {
                prev_options = m.Groups[1].Value.ToLower();
                if (!rex && prev_options.Contains("r")
                    && !prev_options.Contains("n"))
                        rex = true;

                foreach (var c in prev_options) switch (c) {
                    case 'i': m_options |= RegexOptions.IgnoreCase; break;
                    case 's': if (rex) { m_options |= RegexOptions.Singleline; } break;
                    case 'm': if (rex) { m_options |= RegexOptions.Multiline; } break;
                    case 'b': m_options |= RegexOptions.RightToLeft; break;
                    case 'w': splitMask = true; break;
                    case 'q': isQuoted = true; break;
                    default: continue;
                }
                arg = rex_sopt.Replace(arg, "");
            }

            arg = arg.Trim();
            if (!rex) {
                if (splitMask) {
                    arg = Regex.Replace(arg, @"(?<=[^*\n])\*+", "\0");
                }
                arg = Regex.Escape(arg);
                if (splitMask) {
                    arg = arg.Replace("\0", ".+?");
                }
                if (isQuoted) {
                    arg = arg.Replace("\"", "\\b");
                }
            }

            try {
                return new Regex(
                    arg, m_options,
                    TimeSpan.FromSeconds(Preference.regex_timeout)
                );
            } catch {}
            return null;
        }

        private static string AppendOptions(string inText, string inOpt)
        {
            if (inOpt.Length > 0 && !rex_sopt.IsMatch(inText)) {
                return string.Format("@{0} {1}", inOpt, inText);
            }
            return inText;
        }
    }
}
