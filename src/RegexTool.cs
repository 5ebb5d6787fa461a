/*
 * Builds a Regex from search text that may carry an inline "@letters" option token, treating the
 * text as a literal, wildcard or word-bounded search unless the r option asks for a raw pattern.
 */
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
        /// <summary>
        /// Lowercased option letters from the latest CreateRegex call, or empty when the text had
        /// none.
        /// </summary>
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
            bool isRegex = false;
            bool splitMask = false;
            bool isQuoted = false;
            RegexOptions options = RegexOptions.None;

            var m = rex_sopt.Match(arg);
            if (m.Success) {
                prev_options = m.Groups[1].Value.ToLower();
                // n overrides r, so "@rn" still searches literally.
                if (!isRegex && prev_options.Contains("r")
                    && !prev_options.Contains("n"))
                        isRegex = true;

                foreach (var c in prev_options) switch (c) {
                    case 'i': options |= RegexOptions.IgnoreCase; break;
                    case 's': if (isRegex) { options |= RegexOptions.Singleline; } break;
                    case 'm': if (isRegex) { options |= RegexOptions.Multiline; } break;
                    case 'b': options |= RegexOptions.RightToLeft; break;
                    case 'w': splitMask = true; break;
                    case 'q': isQuoted = true; break;
                    default: continue;
                }
                // Every option token is removed, though only the letters of the first were read.
                arg = rex_sopt.Replace(arg, "");
            }

            arg = arg.Trim();
            if (!isRegex) {
                if (splitMask) {
                    // A run of asterisks after any character other than * or newline becomes a
                    // placeholder and then .+? after escaping, so "foo*bar" needs at least one
                    // character between the parts, while a leading * stays literal.
                    arg = Regex.Replace(arg, @"(?<=[^*\n])\*+", "\0");
                }
                arg = Regex.Escape(arg);
                if (splitMask) {
                    arg = arg.Replace("\0", ".+?");
                }
                if (isQuoted) {
                    // A double quote marks a word boundary, so "cat" in quotes becomes \bcat\b.
                    arg = arg.Replace("\"", "\\b");
                }
            }

            // An invalid pattern returns null instead of throwing.
            try {
                return new Regex(
                    arg, options,
                    TimeSpan.FromSeconds(Preference.regex_timeout)
                );
            } catch {}
            return null;
        }

        private static string AppendOptions(string inText, string inOpt)
        {
            // Caller options are prepended only when the text has no token of its own, so the
            // text's token wins.
            if (inOpt.Length > 0 && !rex_sopt.IsMatch(inText)) {
                return string.Format("@{0} {1}", inOpt, inText);
            }
            return inText;
        }
    }
}
