// Stand-in for the Azuki editor control, written for SYRIREL: highlighter settings (kept, not painted).
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Sgry.Azuki.Highlighter
{
	/// <summary>A syntax highlighter; the stand-in keeps highlighters without painting them.</summary>
	public interface IHighlighter
	{
		string Name { get; }
	}

	public static class Highlighters
	{
		/// <summary>
		/// Each property returns a new KeywordHighlighter that holds only the language name, with
		/// no keyword sets, enclosures or patterns, and nothing is painted with it. In Azuki, these
		/// properties give highlighters already set up to colour that language.
		/// </summary>
		public static IHighlighter Xml => new KeywordHighlighter("XML");
		public static IHighlighter Ini => new KeywordHighlighter("INI");
		public static IHighlighter Cpp => new KeywordHighlighter("C/C++");
		public static IHighlighter CSharp => new KeywordHighlighter("C#");
		public static IHighlighter Java => new KeywordHighlighter("Java");
		public static IHighlighter JavaScript => new KeywordHighlighter("JavaScript");
		public static IHighlighter Ruby => new KeywordHighlighter("Ruby");
		public static IHighlighter Python => new KeywordHighlighter("Python");
	}

	/// <summary>Highlighter built from keyword sets, enclosures, line highlights and regular expressions.</summary>
	public class KeywordHighlighter : IHighlighter
	{
		public class Enclosure
		{
			public string Opener, Closer; public CharClass Klass; public bool MultiLine; public char Escape; public bool IgnoreCase;
		}

		public KeywordHighlighter() : this("Keyword") { }
		public KeywordHighlighter(string name) { Name = name; }

		public string Name { get; }
		public bool HighlightsNumericLiterals { get; set; } = true;

		public List<(string[] Words, CharClass Klass, bool IgnoreCase)> KeywordSets { get; } = new List<(string[], CharClass, bool)>();
		public List<Enclosure> Enclosures { get; } = new List<Enclosure>();
		public List<(string Opener, CharClass Klass, bool IgnoreCase)> LineHighlights { get; } = new List<(string, CharClass, bool)>();
		public List<(Regex Regex, bool GroupMatch, CharClass[] Klasses)> Regexes { get; } = new List<(Regex, bool, CharClass[])>();

		public void AddKeywordSet(string[] keywords, CharClass klass) => AddKeywordSet(keywords, klass, false);
		public void AddKeywordSet(string[] keywords, CharClass klass, bool ignoreCase) => KeywordSets.Add((keywords, klass, ignoreCase));

		public void AddEnclosure(string opener, string closer, CharClass klass) => AddEnclosure(opener, closer, klass, false, '\0', false);
		public void AddEnclosure(string opener, string closer, CharClass klass, bool multiLine) => AddEnclosure(opener, closer, klass, multiLine, '\0', false);
		public void AddEnclosure(string opener, string closer, CharClass klass, bool multiLine, char escapeChar) => AddEnclosure(opener, closer, klass, multiLine, escapeChar, false);
		public void AddEnclosure(string opener, string closer, CharClass klass, bool multiLine, char escapeChar, bool ignoreCase)
			=> Enclosures.Add(new Enclosure { Opener = opener, Closer = closer, Klass = klass, MultiLine = multiLine, Escape = escapeChar, IgnoreCase = ignoreCase });

		public void AddLineHighlight(string opener, CharClass klass) => AddLineHighlight(opener, klass, false);
		public void AddLineHighlight(string opener, CharClass klass, bool ignoreCase) => LineHighlights.Add((opener, klass, ignoreCase));

		/// <summary>Whole match in klass.</summary>
		public void AddRegex(Regex regex, CharClass klass) => Regexes.Add((regex, false, new[] { klass }));
		/// <summary>Group i+1 of each match in klasses[i].</summary>
		public void AddRegex(Regex regex, CharClass[] klasses) => Regexes.Add((regex, true, klasses));
	}
}
