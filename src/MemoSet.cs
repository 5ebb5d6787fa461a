/*
 * Holds per-extension memo pad display settings. A MemoSet matches names through rex_ext and
 * carries font, flags, margins, colors, highlight rules and an outline pattern. Colors are
 * XmlIgnore and are persisted only as text through the colors properties, which call Preference's
 * conversion helpers. HighlightParameter keeps parallel foreground and background arrays, and
 * OutlineParameter is one heading with its text range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Sgry.Azuki;

namespace SYRIREL
{
	// メモセット：拡張子ごとのメモパッドの表示設定
	public class MemoSet
	{
		public string name = "標準";
		public string exts = "txt";
		public MemoSetType type = MemoSetType.None;
		public string f_name = "MS Gothic";
		public float f_size = 10;
		public bool wrap = false;
		public bool eol = true, eof = true, tab = true, ul = false, dirt = true, bra = true, ruler = false, lnum = true, url = true, indt = false;
		public int left = 2, top = 2, lpad = 0, tabw = 4;
		/// <summary>
		/// These Color fields are not serialized directly. The colors property below writes and
		/// reads them as text.
		/// </summary>
		[XmlIgnore] public Color bg_text = Color.White, fg_text = Color.Black, bg_sel = SystemColors.Highlight, fg_sel = SystemColors.HighlightText,
			bg_line = Color.WhiteSmoke, fg_line = Color.Gray, bg_indct = Color.Gray, bg_bra = Color.LightBlue, fg_bra = Color.Black,
			fg_eol = Color.Teal, fg_eof = Color.Teal, fg_ul = Color.Navy, fg_dirt = Color.Orange, fg_clean = Color.LightGreen, bg_search = Color.Yellow;
		public List<HighlightParameter> highlights = new List<HighlightParameter>();
		public string outline = "";
		[XmlIgnore] public Regex rex_ext;

		// 色を "AARRGGBB,..." の並びで保存する
		public string colors
		{
			// The getter finds every public Color field by reflection and writes "name=AARRGGBB,"
			// for each one. The setter assigns only names that match a Color field.
			get { return Preference.ColorsToText( this ); }
			set { Preference.TextToColors( this, value ); }
		}

		public bool IsAzuki
		{
			// Relies on enum order: every Azuki_* value comes after User.
			get { return type >= MemoSetType.Azuki_XML; }
		}

		public bool ExtIsMatch( string inName )
		{
			// rex_ext is XmlIgnore and is not built in this class, so this returns false until
			// something assigns it.
			return ( rex_ext != null ) && rex_ext.IsMatch( inName );
		}

		public MemoSet Copy()
		{
			// MemberwiseClone shares rex_ext and the arrays with the original. highlights is
			// replaced with element copies, so editing the copy's rules leaves the original
			// untouched.
			MemoSet s = (MemoSet)MemberwiseClone();
			s.highlights = highlights.ConvertAll( h => h.Copy() );
			return s;
		}
	}

	// 強調表示パラメータ（[0] が全体，[1..] が正規表現のグループ）
	public class HighlightParameter
	{
		public string pattern = "";
		public CharClass klass;
		/// <summary>
		/// Index 0 colors the whole match, and index n colors regex group n.
		/// </summary>
		[XmlIgnore] public Color[] fgs = { Color.Empty };
		[XmlIgnore] public Color[] bgs = { Color.Empty };

		public string colors
		{
			get { return Preference.ColorsToText( fgs ) + ";" + Preference.ColorsToText( bgs ); }
			set
			{
				// Example: "FF000000,;" gives fgs = [black, Empty] and bgs = [Empty]. An empty
				// side still yields one Empty entry, so index 0 always exists.
				string[] s = value.Split( ';' );
				fgs = Preference.TextToColors( s[0] );
				bgs = Preference.TextToColors( s.Length > 1 ? s[1] : "" );
			}
		}

		public Color ForeColor { get { return fgs[0]; } }
		public Color BackColor { get { return bgs[0]; } }
		/// <summary>
		/// This is the longer of the two arrays. With 3 foregrounds and 1 background it is 3, and
		/// GroupBackColor(2) returns Color.Empty.
		/// </summary>
		public int GroupCount { get { return Math.Max( fgs.Length, bgs.Length ); } }
		public Color GroupForeColor( int i ) { return i < fgs.Length ? fgs[i] : Color.Empty; }
		public Color GroupBackColor( int i ) { return i < bgs.Length ? bgs[i] : Color.Empty; }

		public HighlightParameter Copy()
		{
			return new HighlightParameter() { pattern = pattern, klass = klass, fgs = (Color[])fgs.Clone(), bgs = (Color[])bgs.Clone() };
		}
	}

	// アウトラインの見出し
	public class OutlineParameter
	{
		public string text;
		public int Begin, End;

		public OutlineParameter( string inText, int inBegin, int inEnd )
		{
			text = inText;
			Begin = inBegin;
			End = inEnd;
		}

		public override string ToString()
		{
			return text;
		}
	}
}
