/*
 * Builds a keyword highlighter from user-defined patterns, giving each its own foreground and
 * background colors in the supplied ColorScheme. A pattern may start with a #type tag that chooses
 * keyword, enclosure, line or regex handling. Colors are stored as character classes numbered
 * upward from 33, and SetColor reuses a class when the same color pair was already registered.
 */
using Sgry.Azuki;
using Sgry.Azuki.Highlighter;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Drawing;


namespace SYRIREL
{


    /// <summary>
    /// ユーザー定義のキーワード構文強調表示機能を実現します。
    /// </summary>
    public class UserHighlighter : KeywordHighlighter
    {


        /// <summary>
        /// Character classes above this value are handed out to user colors, so the first one
        /// registered is 33.
        /// </summary>
        private const byte base_klass = 32;


        /// <summary>
        /// Each non-empty pattern is split into a type and data; for example, "#keyword,foo" gives
        /// type keyword and data "foo". Keyword, enclosure and line data is further split on
        /// Constants.HLDL. index carries the last class used across the SetColor calls.
        /// </summary>
        public UserHighlighter(List<HighlightParameter> inPars, ColorScheme inCS) : base()
        {

            byte index = base_klass;

            // The tag may be followed by one comma, which is dropped with it. Matching ignores
            // case, and the type is lowered.
            var rex_type = new Regex(@"^#(keyword|enclosure|line|regex|number),?", RegexOptions.IgnoreCase);
            // An enclosure field made only of the letters m and i is read as an options field.
            var rex_options = new Regex(@"^[mi]+$", RegexOptions.IgnoreCase);

            List<CharClass> klasses = new List<CharClass>();
            foreach (var par in inPars)
            {
                if (par.pattern.Length == 0) continue;

                var match = rex_type.Match(par.pattern);
                string type;
                string data;
                if (match.Success)
                {
                    type = match.Groups[1].Value.ToLower();
                    data = par.pattern.Substring(match.Length);
                }
                else
                {
                    // Untagged patterns are taken as regex over the whole pattern.
                    type = "regex";
                    data = par.pattern;
                }

                switch (type)
                {
                    case "keyword":
                        {
                            if (data.Length > 0) // キーワード指定
                            {
                                var cond = data.Split(Constants.HLDL); // 0:予約語，1:コンパイル引数
                                // Only the first field is used, as a single keyword, and a second
                                // field of "i" makes matching ignore case.
                                var keywords = new string[] { cond[0] };
                                var klass = SetColor(inCS, ref index, par.ForeColor, par.BackColor);
                                var igcase = cond.Length > 1 ? cond[1].ToLower() == "i" : false;
                                AddKeywordSet(keywords, klass, igcase);
                            }
                        }
                        break;

                    case "enclosure":
                        {
                            var cond = data.Split(Constants.HLDL); //                【0】:開始文字列，【1】:終了文字列，【2】:マルチフラグ、エスケープ文字、大文字小文字確認

                            if (cond.Length >= 2)
                            {
                                var klass = SetColor(inCS, ref index, par.ForeColor, par.BackColor);
                                var escape = "";
                                var options = "";

                                // Fields after the first two are either options or an escape, and
                                // a later field of either kind replaces an earlier one. Only the
                                // first character of the escape is used, and '\0' means none.
                                if (cond.Length > 2)
                                {
                                    for (int i = 2; i < cond.Length; i++)
                                    {
                                        cond[i] = cond[i].Trim();
                                        if (rex_options.IsMatch(cond[i]))
                                            options = cond[i];
                                        else
                                            escape = cond[i];
                                    }
                                }

                                // An m sets multi-line and an i sets ignore-case.
                                var multi = options.ToLower().Contains("m");
                                var igcase = options.ToLower().Contains("i");
                                if (escape.Length > 0)
                                {
                                    AddEnclosure(cond[0], cond[1], klass, multi, escape[0], igcase);
                                }
                                else
                                {
                                    AddEnclosure(cond[0], cond[1], klass, multi, '\0', igcase);
                                }
                            }
                        }
                        break;
                    case "line":
                        {
                            if (data.Length > 0) // ライン検索
                            {
                                var cond = data.Split(Constants.HLDL); // 0:検索文字列，1:コンパイル引数
                                var pattern = cond[0];
                                var klass = SetColor(inCS, ref index, par.ForeColor, par.BackColor);
                                var igcase = cond.Length > 1 ? cond[1].ToLower() == "i" : false;
                                AddLineHighlight(pattern, klass, igcase);
                            }
                        }
                        break;

                    case "regex":
                        {
                            if (data.Length > 0) // 正規表現構文指定
                            {
                                // Compiled with RegexTool's "ri" options; a null result skips the
                                // pattern.
                                var regex = RegexTool.CreateRegex(data, "ri");
                                if (regex != null)
                                {
                                    // A color on the whole match registers the regex once. With
                                    // capture groups it is registered again with one class per
                                    // group, from 1 to GroupCount - 1. klasses is shared across
                                    // patterns, so it is cleared first.
                                    if (par.fgs[0] != Color.Empty || par.bgs[0] != Color.Empty)
                                        AddRegex(regex, SetColor(inCS, ref index, par.ForeColor, par.BackColor));
                                    if (par.GroupCount > 1)
                                    {
                                        klasses.Clear();
                                        for (int i = 1; i < par.GroupCount; i++) klasses.Add(SetColor(inCS, ref index, par.GroupForeColor(i), par.GroupBackColor(i)));
                                        AddRegex(regex, klasses.ToArray());
                                    }
                                }
                            }
                        }
                            break;
                }
            }

            HighlightsNumericLiterals = false;
        }

        /// <summary>
        /// Searches down from index to 33 for a class already holding these exact colors and
        /// returns it; otherwise it increments index and registers the colors there. For example,
        /// the first red pair registers 33, and a later identical pair returns 33 without using 34.
        /// </summary>
        private CharClass SetColor(ColorScheme inCS, ref byte index, Color inFG, Color inBG)
        {
            CharClass klass;

            // サーチ
            for (byte i = index; i > base_klass; i--)
            {
                klass = (CharClass)i;
                inCS.GetColor(klass, out var fg, out var bg);
                if (fg == inFG && bg == inBG) return klass;
            }

            // 登録
            klass = (CharClass)(++index);
            inCS.SetColor(klass, inFG, inBG);
            return klass;
        }
    }
}
