/*
 * Holds every application setting as a public static field and persists the fields to an XML file
 * by reflection. Save writes each public static field that is neither const nor XmlIgnore as an
 * element named after the field. Setup reads back only elements whose names match such fields.
 * SetupPath must run first, because both Setup and Save use path_file_pref. Setup rebuilds roots
 * from root_paths, and Save converts roots and bookmarks back into path lists before writing. The
 * class also provides the color/text conversions used by MemoSet, skin state that
 * SetupSkinParameters prepares and UpdateSkin applies, and small helpers for bookmarks and browser
 * indices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Web.WebView2.Core;

namespace SYRIREL
{
	// 初期設定（設定ファイル SYRIREL.xml に保存される）
	public static class Preference
	{
		// 設定ファイルのバージョン（一致しない設定ファイルは読み込まない）
		private const string version = "1";

		#region パス

		/// <summary>
		/// IsSaved checks for XmlIgnore, so these computed paths never reach the file.
		/// </summary>
		[XmlIgnore] public static string path_dir_pref;
		[XmlIgnore] public static string path_file_pref;
		[XmlIgnore] public static string path_file_errlog;
		[XmlIgnore] public static string path_dir_webview2_cache;
		[XmlIgnore] public static string path_dir_webview2_extensions;

		#endregion

		#region ウィンドウ

		public static Point location = new Point( 50, 50 );
		public static Size size = new Size( 900, 640 );
		public static string tb_dock = "T";
		public static Point tb_location = new Point( 3, 0 );
		public static int panel1_w = 220;
		public static int panel2_w = 380;
		public static int panel1_tab = 0;
		public static bool panel1_open = true;
		public static bool vstyle = true;
		public static string title_text = " - SYRIREL";
		public static int skin_type = 0;			// 0:なし 1:画像 2:色
		public static string skin_path = "";
		public static Color skin_bg = SystemColors.Control;

		#endregion

		#region フォント・色

		public static string font_Name = "MS UI Gothic";
		public static float font_Size = 9;
		public static Color color_bg_tree = SystemColors.Window;
		public static Color color_bg_search = SystemColors.Window;
		public static Color color_bg_filer = SystemColors.Window;
		public static Color color_bg_guide = Color.RoyalBlue;
		public static Color color_fg_folder = Color.Black;
		public static Color color_fg_memo = Color.Black;
		public static Color color_fg_pict = Color.DarkGreen;
		public static Color color_fg_browse = Color.DarkBlue;
		public static Color color_fg_other = Color.DimGray;

		#endregion

		#region ファイル・フォルダ

		public static List<string> root_paths = new List<string>();
		/// <summary>
		/// Not stored. Setup builds it from root_paths, and Save writes it back into root_paths.
		/// </summary>
		[XmlIgnore] public static List<FileNode> roots = new List<FileNode>();
		public static List<string> bookmarks_path = new List<string>();
		/// <summary>
		/// Save derives bookmarks_path from this list. Setup as written leaves the list untouched.
		/// </summary>
		[XmlIgnore] public static List<FileNode> bookmarks_filenode = new List<FileNode>();
		public static List<string> file_expand = new List<string>();
		public static string file_select_path = "";
		/// <summary>
		/// Typed AuxBase, so XmlSerializer(typeof(AuxBase)) depends on the XmlInclude attributes to
		/// write and read the concrete AuxFolder or AuxFile.
		/// </summary>
		public static AuxBase file_select_aux = new AuxFile();
		public static int file_encode = 1;			// UTF-8 (BOM なし)
		public static int file_eolcode = 0;			// CR+LF
		public static string file_newmemo = "##[now:date].txt\r\nメモ[num:01].txt\r\n-\r\n<<Markdown\r\n[now:date].md\r\n>>";
		public static string file_newfolder = "##新しいフォルダ\r\n[now:date]";
		public static bool file_entry_invisible = false;
		public static bool file_entry_nodef = true;
		public static int file_history_length = 40;
		public static int file_history_max = 30;
		public static bool ghostimage = true;

		#endregion

		#region メモ

		public static List<MemoSet> memosets = new List<MemoSet>();
		[XmlIgnore] public static List<AppFile> memosets_browsers = new List<AppFile>();
		public static int memosets_browser = 0;		// 0:パネル 1:既定ブラウザ 2～:memosets_browsers
		public static bool memosets_logical_line = true;
		public static ImeMode memo_imemode = ImeMode.NoControl;
		public static List<Phrase> phrases = new List<Phrase>();
		public static List<AppFile> apps = new List<AppFile>();

		#endregion

		#region 検索・ファイラ

		public static double regex_timeout = 5;
		public static int search_keys_max = 20;
		public static int search_dropdown_width = 300;
		public static string search_options_implicit = "i";
		public static int search_options_default_elements = 0;	// 0:すべて 1:名前 2:内容
		public static List<string> search_keywords = new List<string>();
		public static List<string> search_replaces = new List<string>();
		public static int[] search_columns = { 200, 80, 120, 120 };
		public static int[] search_orders = { 0, 1, 2, 3 };
		public static int filer_keys_max = 20;
		public static bool filer_aboutsize = true;
		public static bool filer_foldersize = false;
		public static int filer_rename_type = 0;
		public static List<string> filer_patterns = new List<string>();
		public static List<string> filer_keywords = new List<string>();
		public static List<string> filer_replaces = new List<string>();
		public static int[] filer_columns = { 200, 80, 120, 120, 200 };
		public static int[] filer_orders = { 0, 1, 2, 3, 4 };

		#endregion

		#region ビューア・ブラウザ

		public static string viewer_exts = "bmp|png|jpe?g|gif|webp";
		public static int[] viewer_scales = { 10, 25, 50, 75, 100, 150, 200, 300, 400 };
		public static int viewer_initial_scale = 4;		// 100%
		public static int viewer_inherit_scale = 4;
		public static bool viewer_inherit = false;
		public static string browser_exts = "html?|url";
		public static string browser_websearch = "https://www.google.com/search?q=%s";
		public static bool browser_popup = false;
		public static CoreWebView2PreferredColorScheme browser_colorscheme = CoreWebView2PreferredColorScheme.Auto;
		public static bool browser_clear_cache = false;
		public static int browser_clear_span = 30;
		/// <summary>
		/// DateTime counts as simple in IsSimple, so it is stored as an invariant-culture string.
		/// </summary>
		public static DateTime browser_clear_last = DateTime.Now;

		#endregion

		#region 設定ファイル

		// 設定フォルダとその下のパスを決める
		public static void SetupPath( string[] args )
		{
			// A first command-line argument replaces the program folder as the settings folder. A
			// relative path is resolved against the current directory.
			path_dir_pref = Path.GetFullPath( ( args.Length > 0 ) ? args[0] : AppDomain.CurrentDomain.BaseDirectory );
			path_file_pref = Path.Combine( path_dir_pref, "SYRIREL.xml" );
			path_file_errlog = Path.Combine( path_dir_pref, "error.log" );
			path_dir_webview2_cache = Path.Combine( path_dir_pref, "WebView2" );
			path_dir_webview2_extensions = Path.Combine( path_dir_pref, "WebView2Extensions" );
			// CreateDirectory does nothing when the folder already exists.
			Directory.CreateDirectory( path_dir_webview2_cache );
			Directory.CreateDirectory( path_dir_webview2_extensions );
		}

		// 設定の読み込み（バージョンが違う時 false）
		public static bool Setup()
		{
			if ( File.Exists( path_file_pref ) )
			{
				XmlDocument doc = new XmlDocument();
				doc.Load( path_file_pref );
				// A version mismatch returns before any field is set. Defaults stay in place,
				// roots is not built and MemoSetTool.SetupDictionary is not called.
				if ( doc.DocumentElement.GetAttribute( "version" ) != version )
				{
					return false;
				}
				foreach ( XmlNode node in doc.DocumentElement.ChildNodes )
				{
					// Elements whose name is not a saved public static field are ignored, so
					// unknown entries in the file are tolerated.
					FieldInfo fi = typeof( Preference ).GetField( node.Name, BindingFlags.Public | BindingFlags.Static );
					if ( fi != null && IsSaved( fi ) )
					{
						fi.SetValue( null, FromXml( fi.FieldType, (XmlElement)node ) );
					}
				}
			}
			else
			{
				// Starter memo sets and a phrase are added only when no settings file exists at
				// all.
				memosets.Add( new MemoSet() { exts = "txt|log|ini|csv" } );
				memosets.Add( new MemoSet() { name = "Markdown", exts = "md", outline = "^#+ .*" } );
				phrases.Add( new Phrase( "日時", "{{now}}" ) );
			}

			foreach ( AppFile a in apps )
			{
				// Icon indices are reset after loading, so stored indices are not reused.
				a.iconIndex = -1;
			}
			roots = root_paths.ConvertAll( path => new FileNode( path ) );

			MemoSetTool.SetupDictionary();
			return true;
		}

		// 設定の保存
		public static void Save( FileNode inFile )
		{
			if ( inFile != null )
			{
				// The folder aux first goes through FileNodeTool.SerializeFilerSelection, because
				// its items and selects lists are XmlIgnore and would not be written themselves.
				if ( AuxBase.IsFolder( inFile.aux ) )
				{
					FileNodeTool.SerializeFilerSelection( (AuxFolder)inFile.aux );
				}
				file_select_path = inFile.FullPath;
				file_select_aux = inFile.aux;
			}
			// Refreshes the path lists from the live nodes so the file reflects the current tree
			// and bookmarks.
			root_paths = roots.ConvertAll( r => r.FullPath );
			bookmarks_path = bookmarks_filenode.ConvertAll( b => b.FullPath );

			// Entitize writes line breaks as character references. Values such as file_newmemo
			// with CR+LF then come back unchanged when XmlDocument loads them.
			XmlWriterSettings ws = new XmlWriterSettings() { Indent = true, NewLineHandling = NewLineHandling.Entitize };
			using ( XmlWriter w = XmlWriter.Create( path_file_pref, ws ) )
			{
				w.WriteStartElement( "SYRIREL" );
				w.WriteAttributeString( "version", version );
				// Only public static fields are visited. The private skin fields below are never
				// saved, and IsSaved excludes the const version.
				foreach ( FieldInfo fi in typeof( Preference ).GetFields( BindingFlags.Public | BindingFlags.Static ) )
				{
					object value = fi.GetValue( null );
					// Null fields are left out, so on load they keep their initial values.
					if ( IsSaved( fi ) && value != null )
					{
						w.WriteStartElement( fi.Name );
						ToXml( w, fi.FieldType, value );
						w.WriteEndElement();
					}
				}
				w.WriteEndElement();
			}
		}

		private static bool IsSaved( FieldInfo fi )
		{
			return !fi.IsLiteral && !fi.IsDefined( typeof( XmlIgnoreAttribute ), false );
		}

		// 値の書き出し：単純な値は文字列，その他は XmlSerializer
		private static void ToXml( XmlWriter w, Type type, object value )
		{
			if ( type == typeof( Color ) )
			{
				w.WriteString( ColorToText( (Color)value ) );
			}
			else if ( IsSimple( type ) )
			{
				// Invariant culture keeps numbers such as 10.5 independent of the locale. Enums
				// are written by name.
				w.WriteString( TypeDescriptor.GetConverter( type ).ConvertToInvariantString( value ) );
			}
			else
			{
				// XmlSerializer writes its own root element inside the field element, which is why
				// FromXml reads node.FirstChild.
				new XmlSerializer( type ).Serialize( w, value );
			}
		}

		private static object FromXml( Type type, XmlElement node )
		{
			if ( type == typeof( Color ) )
			{
				return TextToColor( node.InnerText );
			}
			if ( IsSimple( type ) )
			{
				return TypeDescriptor.GetConverter( type ).ConvertFromInvariantString( node.InnerText );
			}
			using ( XmlNodeReader r = new XmlNodeReader( node.FirstChild ) )
			{
				return new XmlSerializer( type ).Deserialize( r );
			}
		}

		private static bool IsSimple( Type type )
		{
			// Everything else, such as Point, Size, arrays and lists, goes through XmlSerializer.
			// Color is handled before this check.
			return type.IsPrimitive || type.IsEnum || type == typeof( string ) || type == typeof( DateTime );
		}

		#endregion

		#region 色の文字列化

		private static string ColorToText( Color c )
		{
			// Color.Empty becomes an empty string, and any other color becomes eight hex digits,
			// e.g. Color.Red gives "FFFF0000". Named and system colors are stored by their current
			// ARGB value and come back as plain colors.
			return c.IsEmpty ? "" : c.ToArgb().ToString( "X8" );
		}

		private static Color TextToColor( string s )
		{
			// The HexNumber parse fills all 32 bits, so "FFFF0000" becomes -65536, and FromArgb
			// turns that back into red.
			return ( s.Length == 0 ) ? Color.Empty : Color.FromArgb( int.Parse( s, NumberStyles.HexNumber ) );
		}

		public static string ColorsToText( Color[] colors )
		{
			// Example: [Red, Empty] gives "FFFF0000,".
			return string.Join( ",", Array.ConvertAll( colors, ColorToText ) );
		}

		public static Color[] TextToColors( string s )
		{
			// An empty string splits into one empty entry, giving [Empty]. The result therefore
			// always has at least one element.
			return Array.ConvertAll( s.Split( ',' ), TextToColor );
		}

		// メモセットの色フィールドを "名前=AARRGGBB" で並べる
		public static string ColorsToText( MemoSet set )
		{
			StringBuilder sb = new StringBuilder();
			// Produces text such as "bg_text=FFFFFFFF,fg_text=FF000000,", with a trailing comma
			// that the reader's RemoveEmptyEntries skips.
			foreach ( FieldInfo fi in typeof( MemoSet ).GetFields() )
			{
				if ( fi.FieldType == typeof( Color ) )
				{
					sb.AppendFormat( "{0}={1},", fi.Name, ColorToText( (Color)fi.GetValue( set ) ) );
				}
			}
			return sb.ToString();
		}

		public static void TextToColors( MemoSet set, string s )
		{
			foreach ( string pair in s.Split( new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries ) )
			{
				string[] kv = pair.Split( '=' );
				FieldInfo fi = typeof( MemoSet ).GetField( kv[0] );
				// Names that are unknown, or that name a field that is not a Color, are skipped.
				if ( fi != null && fi.FieldType == typeof( Color ) )
				{
					fi.SetValue( set, TextToColor( kv[1] ) );
				}
			}
		}

		#endregion

		#region フォルダ・ブックマーク・アプリケーション

		// 非常用のルートフォルダ
		public static string RootFolder()
		{
			// The folder is created on demand under the settings folder.
			string path = Path.Combine( path_dir_pref, "Root" );
			Directory.CreateDirectory( path );
			return path;
		}

		// ブックマークをツリーの並び順に
		public static void SortBookmark()
		{
			// Bookmarks are ordered by the natural-order comparison of each node's order ID.
			bookmarks_filenode.Sort( ( x, y ) => WinAPI.CompareString( FileNodeTool.CalcOrderID( x ), FileNodeTool.CalcOrderID( y ) ) );
		}

		// 削除するアプリケーションに合わせてメモのブラウザ選択を調整（0:パネル 1:既定ブラウザ 2～:アプリ）
		public static void AdjustMemosetsBrowserIndex( AppFile inApp )
		{
			// IndexOf returns -1 for an app not in the list, giving 1, which returns. Example:
			// with browsers [A,B,C], removing B gives index 3. A setting of 3 falls back to 0, the
			// panel, and 4 (C) becomes 3. This has to run while the app is still in the list.
			int index = memosets_browsers.IndexOf( inApp ) + 2;
			if ( index < 2 )
			{
				return;
			}
			if ( memosets_browser == index )
			{
				memosets_browser = 0;
			}
			else if ( memosets_browser > index )
			{
				memosets_browser--;
			}
		}

		#endregion

		#region スキン・ズーム・確認

		private static Image skin_image;
		private static int skin_now_type;
		private static Color skin_now_bg;

		// 表示するスキンの準備
		public static void SetupSkinParameters( int type, string path, Color color )
		{
			// The previous image is disposed before a new one is prepared.
			if ( skin_image != null )
			{
				skin_image.Dispose();
				skin_image = null;
			}
			if ( type == 1 && File.Exists( path ) )
			{
				try
				{
					// A file that fails to load is ignored, leaving type 1 with no image.
					skin_image = Image.FromFile( path );
				}
				catch
				{
				}
			}
			// UpdateSkin reads these prepared values, not skin_type or skin_bg, so a change takes
			// effect only after this method runs.
			skin_now_type = type;
			skin_now_bg = color;
		}

		// コントロールにスキンを適用
		public static void UpdateSkin( Control c )
		{
			// Every control receives the same Image instance.
			c.BackgroundImage = skin_image;
			c.BackgroundImageLayout = ImageLayout.Tile;
			if ( c is ToolStrip )
			{
				// Mono の ToolStrip は BackColor を Control とは別に持つ
				( (ToolStrip)c ).BackColor = ( skin_now_type == 2 ) ? skin_now_bg : SystemColors.Control;
			}
			else if ( skin_now_type == 2 )
			{
				c.BackColor = skin_now_bg;
			}
			else
			{
				// Drops the local color, so the control shows its default or inherited background
				// again.
				c.ResetBackColor();
			}
		}

		// ズームメニュー（最後はウィンドウに合わせる）
		public static void SetupZoomMenu( ComboBox inCombo )
		{
			inCombo.Items.Clear();
			foreach ( int s in viewer_scales )
			{
				inCombo.Items.Add( s + "%" );
			}
			// This item sits at index viewer_scales.Length, one past the last percentage.
			inCombo.Items.Add( "ウィンドウに合わせる" );
		}

		public static bool SayYesOrNo( Form owner, string msg )
		{
			// Returns true only when Yes is chosen.
			return MessageBox.Show( owner, msg, "SYRIREL", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes;
		}

		#endregion
	}
}
