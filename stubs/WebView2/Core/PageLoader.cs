// Stand-in for WebView2, written for SYRIREL: no browser engine behind it.
// PageLoader reads what a URI names when it can be read on this machine (a local
// file or folder, about:blank, a string given to NavigateToString) and turns it
// into plain text. Sites on the network are never contacted: an http(s) URI ends
// in a failed navigation (CannotConnect).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Web.WebView2.Core
{
	internal sealed class Page
	{
		public string Title = string.Empty;
		public string Text = string.Empty;
		public bool IsSuccess = true;
		public CoreWebView2WebErrorStatus ErrorStatus = CoreWebView2WebErrorStatus.Unknown;
	}

	internal static class PageLoader
	{
		private const RegexOptions RX = RegexOptions.IgnoreCase | RegexOptions.Singleline;

		/// <summary>An absolute URI, or a rooted local path made into a file URI; null when neither.</summary>
		public static Uri ParseUri(string text)
		{
			if (string.IsNullOrWhiteSpace(text)) return null;
			text = text.Trim();
			try
			{
				if (Path.IsPathRooted(text) && !text.Contains("://"))
					return new Uri(Path.GetFullPath(text));
			}
			catch (ArgumentException) { }
			catch (NotSupportedException) { }
			catch (PathTooLongException) { }
			return Uri.TryCreate(text, UriKind.Absolute, out Uri uri) ? uri : null;
		}

		public static Page Load(string uriText)
		{
			Uri uri = new Uri(uriText);
			switch (uri.Scheme.ToLowerInvariant())
			{
				case "about":
					if (uri.AbsoluteUri == "about:blank") return new Page { Title = "about:blank" };
					return Failed(uriText, CoreWebView2WebErrorStatus.Unknown, "This page is not known here.");
				case "file":
					return LoadFile(uri);
				// Unlike WebView2, which fetches http and https pages over the network, this
				// always ends such a navigation as failed, with CannotConnect and an explanatory
				// text as the page.
				case "http":
				case "https":
					return Failed(uriText, CoreWebView2WebErrorStatus.CannotConnect,
						"This site can't be reached: there is no network connection for this browser stand-in.");
				default:
					return Failed(uriText, CoreWebView2WebErrorStatus.Unknown, "This kind of address (" + uri.Scheme + ":) cannot be opened here.");
			}
		}

		public static Page FromHtml(string html, string uri)
		{
			string text = HtmlToText(html, out string title);
			return new Page { Title = title.Length > 0 ? title : uri, Text = text };
		}

		private static Page LoadFile(Uri uri)
		{
			string path = uri.LocalPath;
			try
			{
				if (Directory.Exists(path))
				{
					var sb = new StringBuilder("Index of " + path + "\n\n");
					foreach (string d in Directory.GetDirectories(path).OrderBy(s => s, StringComparer.OrdinalIgnoreCase))
						sb.Append(Path.GetFileName(d)).Append("/\n");
					foreach (string f in Directory.GetFiles(path).OrderBy(s => s, StringComparer.OrdinalIgnoreCase))
						sb.Append(Path.GetFileName(f)).Append('\n');
					return new Page { Title = "Index of " + path, Text = sb.ToString() };
				}
				if (!File.Exists(path))
					return Failed(uri.AbsoluteUri, CoreWebView2WebErrorStatus.Unknown, "The file was not found: " + path);

				byte[] bytes = File.ReadAllBytes(path);
				string ext = Path.GetExtension(path).ToLowerInvariant();
				bool html = ext == ".htm" || ext == ".html" || ext == ".xhtml" || ext == ".hta" || LooksLikeHtml(bytes);

				if (!HasBom(bytes) && IsBinary(bytes))
					return new Page { Title = uri.AbsoluteUri, Text = "(" + Path.GetFileName(path) + ": " + bytes.Length + " bytes, not text)" };

				string content = Decode(bytes, html);
				if (!html) return new Page { Title = uri.AbsoluteUri, Text = content };
				return FromHtml(content, uri.AbsoluteUri);
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				return Failed(uri.AbsoluteUri, CoreWebView2WebErrorStatus.Unknown, "The file could not be read: " + ex.Message);
			}
		}

		private static Page Failed(string uri, CoreWebView2WebErrorStatus status, string why)
			=> new Page { Title = uri, Text = why + "\n\n" + uri, IsSuccess = false, ErrorStatus = status };

		// ---- text -------------------------------------------------------------

		private static readonly Regex TitleRx = new Regex(@"<title[^>]*>(.*?)</title\s*>", RX);
		private static readonly Regex DropRx = new Regex(@"<!--.*?-->|<(script|style|head|noscript|template)\b[^>]*>.*?</\1\s*>", RX);
		private static readonly Regex BreakRx = new Regex(@"<br\b[^>]*>|</?(p|div|li|tr|h[1-6]|table|ul|ol|dl|dt|dd|pre|blockquote|hr|section|article|header|footer|nav|main|aside|form|fieldset|figure|figcaption|address|caption|body)\b[^>]*>", RX);
		private static readonly Regex CellRx = new Regex(@"</t[dh]\s*>", RX);
		private static readonly Regex TagRx = new Regex(@"<[^>]*>", RX);
		private static readonly Regex SpaceRx = new Regex(@"[ \t\r\n\f]+");

		/// <summary>
		/// WebView2 renders markup and runs its scripts, but this flattens it to plain text.
		/// Comments and script, style, head, noscript and template blocks are dropped, with the
		/// title read out first. Block tags become line breaks, closing cell tags become tabs, and
		/// other tags vanish. Entities are decoded and runs of blank lines collapse to one.
		/// </summary>
		public static string HtmlToText(string html, out string title)
		{
			Match t = TitleRx.Match(html);
			title = t.Success ? SpaceRx.Replace(WebUtility.HtmlDecode(t.Groups[1].Value), " ").Trim() : string.Empty;

			string s = DropRx.Replace(html, " ");
			s = SpaceRx.Replace(s, " ");
			s = BreakRx.Replace(s, "\n");
			s = CellRx.Replace(s, "\t");
			s = TagRx.Replace(s, string.Empty);
			s = WebUtility.HtmlDecode(s).Replace('\u00A0', ' ');

			var sb = new StringBuilder();
			int blank = 0;
			foreach (string raw in s.Split('\n'))
			{
				string line = raw.Trim();
				if (line.Length == 0) { if (sb.Length > 0) blank++; continue; }
				if (sb.Length > 0) sb.Append(blank > 0 ? "\n\n" : "\n");
				sb.Append(line);
				blank = 0;
			}
			return sb.ToString();
		}

		private static bool HasBom(byte[] b)
			=> (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
			|| (b.Length >= 2 && ((b[0] == 0xFF && b[1] == 0xFE) || (b[0] == 0xFE && b[1] == 0xFF)));

		private static bool IsBinary(byte[] b)
		{
			int n = Math.Min(b.Length, 8192);
			for (int i = 0; i < n; i++) if (b[i] == 0) return true;
			return false;
		}

		private static bool LooksLikeHtml(byte[] b)
		{
			string head = Encoding.ASCII.GetString(b, 0, Math.Min(b.Length, 512)).TrimStart('\uFEFF', ' ', '\t', '\r', '\n', '?').ToLowerInvariant();
			return head.StartsWith("<!doctype html") || head.StartsWith("<html");
		}

		private static readonly Regex CharsetRx = new Regex(@"<meta[^>]+charset\s*=\s*[""']?([A-Za-z0-9_\-:.]+)", RegexOptions.IgnoreCase);

		private static string Decode(byte[] b, bool html)
		{
			if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF) return Encoding.UTF8.GetString(b, 3, b.Length - 3);
			if (b.Length >= 2 && b[0] == 0xFF && b[1] == 0xFE) return Encoding.Unicode.GetString(b, 2, b.Length - 2);
			if (b.Length >= 2 && b[0] == 0xFE && b[1] == 0xFF) return Encoding.BigEndianUnicode.GetString(b, 2, b.Length - 2);

			if (html)
			{
				// Latin-1 keeps every byte, so an ASCII meta tag can be found before the real encoding is known.
				Match m = CharsetRx.Match(Encoding.GetEncoding(28591).GetString(b, 0, Math.Min(b.Length, 4096)));
				if (m.Success)
				{
					try { return Encoding.GetEncoding(m.Groups[1].Value).GetString(b); }
					catch (ArgumentException) { }
					catch (NotSupportedException) { }
				}
			}

			try { return new UTF8Encoding(false, true).GetString(b); }
			catch (DecoderFallbackException) { }
			try { return Encoding.GetEncoding(932).GetString(b); }   // Shift_JIS, common for Japanese pages
			catch (ArgumentException) { }
			catch (NotSupportedException) { }
			return Encoding.GetEncoding(28591).GetString(b);
		}
	}
}
