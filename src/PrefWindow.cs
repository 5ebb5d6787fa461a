/*
 * Runs the settings dialog. It edits copies of the memosets, phrases and applications, and writes
 * them back to the static Preference fields only when OK is pressed. Each list is bound to a
 * ListBox and an edit panel by a ListEditor, which moves data between items and controls through
 * load and store delegates. OnOK first flushes pending panel edits, then compares each copy with
 * Preference by its XML serialization or by value, and assigns only what differs. Each kind of
 * change ORs a flag into updates, which the caller reads through HasUpdateFlag. Skin changes are
 * previewed before OK through the temp_skin_* fields and the UpdateSkin event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Web.WebView2.Core;
using Sgry.Azuki;

namespace SYRIREL
{
	// 設定ウィンドウ（編集はコピーに対して行い，OK の時だけ Preference に書き戻す）
	public class PrefWindow : Form
	{
		////////////////////////////////
		#region 型・イベント・変数

		// 最初に開くタブ
		public enum FirstTab { Phrase, MemoOutline, NewMemo, NewFolder, Application, MemoSelection }

		// OK で変更された設定の種類
		[Flags]
		public enum Updates { Ext = 1, App = 2, Memo = 4, Phrase = 8, Size = 16, Browser = 32, Color = 64, Skin = 128 }

		// スキンのプレビュー（temp_skin_* を表示する）
		public event NoArgEventHandler UpdateSkin;

		// ブラウザの閲覧データをクリア
		public event NoArgEventHandler ClearAllBrowserDataAsync;

		/// <summary>
		/// These are public so that an UpdateSkin handler can read the preview values. The
		/// Preference.skin_* fields change only in OnOK.
		/// </summary>
		public int temp_skin_type;
		public string temp_skin_path;
		public Color temp_skin_bg;

		/// <summary>
		/// Flags accumulate for the life of the dialog. OnSkinChanged sets Skin during preview even
		/// if the dialog is later cancelled.
		/// </summary>
		private Updates updates;

		// 編集中のコピー
		private List<MemoSet> memos;
		private List<Phrase> phrases;
		private List<AppFile> apps;
		/// <summary>
		/// Maps each copied AppFile to the Preference.apps object it was copied from. OnOK uses it
		/// to find the memo browser selection again after the apps have been edited or reordered.
		/// Apps added in the dialog have no entry.
		/// </summary>
		private Dictionary<AppFile, AppFile> appOrigins = new Dictionary<AppFile, AppFile>();
		/// <summary>
		/// Apps with burl set, in list order. Combo item i + 2 corresponds to urlBrowsers[i].
		/// </summary>
		private List<AppFile> urlBrowsers;		// URL を開くブラウザの一覧に並べたアプリ

		private ListEditor<MemoSet> memoEd;
		private ListEditor<HighlightParameter> hlEd;
		private ListEditor<Phrase> phraseEd;
		private ListEditor<AppFile> appEd;

		/// <summary>
		/// The memoset and tree fonts are kept in fields rather than controls because they are
		/// chosen through a FontDialog. The button only shows the text.
		/// </summary>
		private string memoFontName, treeFontName;
		private float memoFontSize, treeFontSize;

		// メモセットの色（フィールド名，表示名）
		private static readonly string[] memoColorFields = {
			"bg_text", "背景", "fg_text", "文字", "bg_sel", "選択範囲の背景", "fg_sel", "選択範囲の文字",
			"bg_line", "行番号の背景", "fg_line", "行番号の文字", "bg_indct", "ルーラーの位置", "bg_bra", "対応括弧の背景",
			"fg_bra", "対応括弧の文字", "fg_eol", "改行マーク", "fg_eof", "EOF マーク", "fg_ul", "現在行の下線",
			"fg_dirt", "未保存の行", "fg_clean", "保存済みの行", "bg_search", "検索の強調" };

		// ツリー・リストの色（Preference のフィールド名，表示名）
		private static readonly string[] treeColorFields = {
			"color_bg_tree", "ツリーの背景", "color_bg_search", "検索リストの背景", "color_bg_filer", "ファイラの背景",
			"color_bg_guide", "ドラッグの挿入線", "color_fg_folder", "フォルダ", "color_fg_memo", "メモ",
			"color_fg_pict", "画像", "color_fg_browse", "ブラウズ", "color_fg_other", "その他のファイル" };

		/// <summary>
		/// Pairs of MemoSet bool field name and label. Each CheckBox is named after its field, so
		/// LoadMemo and StoreMemo can reach the field by reflection.
		/// </summary>
		private static readonly string[] memoChecks = {
			"wrap", "折り返す", "eol", "改行マーク", "eof", "EOF マーク", "tab", "タブ", "ul", "現在行に下線",
			"dirt", "変更行のバー", "bra", "対応括弧の強調", "ruler", "ルーラー", "lnum", "行番号", "url", "URL の強調",
			"indt", "C 言語風の自動インデント" };

		/// <summary>
		/// Pairs of MemoSet int field name and label. The boxes they create range from 0 to 100.
		/// </summary>
		private static readonly string[] memoNums = { "left", "左余白", "top", "上余白", "lpad", "行間", "tabw", "タブ幅" };

		#endregion
		////////////////////////////////
		#region コンストラクタ

		public PrefWindow( FirstTab firstTab, int apIndex, int memoset )
		{
			// The dialog works on copies so that Cancel can discard the edits. OK swaps these
			// lists into Preference.
			memos = Preference.memosets.ConvertAll( s => s.Copy() );
			phrases = Preference.phrases.ConvertAll( p => p.Copy() );
			apps = new List<AppFile>();
			foreach ( AppFile a in Preference.apps )
			{
				AppFile c = a.Copy();
				// Records where each copy came from, before any edit, for the browser remapping in
				// OnOK.
				appOrigins[ c ] = a;
				apps.Add( c );
			}
			// Preview starts from the saved skin, so cancelling leaves Preference.skin_*
			// unchanged.
			temp_skin_type = Preference.skin_type;
			temp_skin_path = Preference.skin_path;
			temp_skin_bg = Preference.skin_bg;

			// Must run after the apps copy is built, because InitializeComponent builds
			// urlBrowsers from apps.
			InitializeComponent();

			// 最初のタブと項目
			if ( firstTab == FirstTab.Phrase && apIndex < 0 )
			{
				// When the dialog opens on the phrase tab with a negative index, a blank phrase is
				// appended and selected. For example, with 3 phrases it is added at index 3.
				phrases.Add( new Phrase() );
				apIndex = phrases.Count - 1;
			}
			// An out-of-range memoset index falls back to item 0 inside Select.
			memoEd.SetItems( memos, memoset );
			phraseEd.SetItems( phrases, firstTab == FirstTab.Phrase ? apIndex : 0 );
			appEd.SetItems( apps, firstTab == FirstTab.Application ? apIndex : 0 );
			switch ( firstTab )
			{
				case FirstTab.Phrase: TC.SelectedTab = tpPhrase; break;
				case FirstTab.MemoOutline: TC.SelectedTab = tpMemo; memoTC.SelectedTab = tpOutline; break;
				case FirstTab.NewMemo: TC.SelectedTab = tpNewMemo; break;
				case FirstTab.NewFolder: TC.SelectedTab = tpNewFolder; break;
				case FirstTab.Application: TC.SelectedTab = tpApp; break;
				default: TC.SelectedTab = tpMemo; break;
			}
		}

		// URL を開くブラウザ（0:ブラウザパネル 1:デフォルトブラウザ 2～:URL を開くアプリ）の一覧を作り直す（選んでいたアプリは選んだまま）
		private void FillUrlBrowsers( int index )
		{
			// Remembers the app that was selected before the list is rebuilt. For example, index 3
			// gives urlBrowsers[1]. Indexes 0 and 1 are the two fixed entries, so they give null.
			AppFile a = ( index >= 2 && index - 2 < urlBrowsers.Count ) ? urlBrowsers[ index - 2 ] : null;
			urlBrowsers = apps.FindAll( b => b.burl );
			// Keeps the two fixed items and replaces only the app entries.
			while ( cmbUrlBrowser.Items.Count > 2 )
			{
				cmbUrlBrowser.Items.RemoveAt( 2 );
			}
			cmbUrlBrowser.Items.AddRange( urlBrowsers.ConvertAll( b => (object)b.name ).ToArray() );
			// If the remembered app still has burl set, it is reselected at its new position.
			// Otherwise the selection falls back to 1 if "default browser" was chosen, and to 0 in
			// every other case. For example, if the app at index 4 loses burl, the selection
			// becomes 0.
			cmbUrlBrowser.SelectedIndex = urlBrowsers.Contains( a ) ? urlBrowsers.IndexOf( a ) + 2 : ( index == 1 ) ? 1 : 0;
		}

		public bool HasUpdateFlag( Updates inFlag )
		{
			// True when any bit of inFlag is set, so a combined mask asks whether any of those
			// kinds changed.
			return ( updates & inFlag ) != 0;
		}

		#endregion
		////////////////////////////////
		#region OK

		private void OnOK( object sender, EventArgs e )
		{
			// Flushes the values still sitting in the edit panels into the current items. Without
			// this, the last edits would be missing from the comparisons below.
			memoEd.Store();
			phraseEd.Store();
			appEd.Store();

			// メモセット
			if ( Ser( memos ) != Ser( Preference.memosets ) )
			{
				updates |= Updates.Memo;
				// Ext is also raised when any memoset has non-empty exts but a null rex_ext, even
				// if the extension text is unchanged.
				if ( JoinExts( memos ) != JoinExts( Preference.memosets ) || memos.Exists( s => s.rex_ext == null && s.exts.Length > 0 ) )
				{
					updates |= Updates.Ext;
				}
				// Preference now holds the dialog's own list objects.
				Preference.memosets = memos;
			}
			// Flag 0 writes the value without raising any update flag.
			Set( ref Preference.memosets_logical_line, chkLogical.Checked, Updates.Memo );
			Set( ref Preference.file_newmemo, txtNewMemo.Text, 0 );
			Set( ref Preference.file_newfolder, txtNewFolder.Text, 0 );

			// 定型句
			if ( Ser( phrases ) != Ser( Preference.phrases ) )
			{
				updates |= Updates.Phrase;
				Preference.phrases = phrases;
			}

			// アプリケーション（メモのブラウザ選択は同じアプリを指すように直す）
			if ( Ser( apps ) != Ser( Preference.apps ) )
			{
				updates |= Updates.App;
				// Preference.memosets_browser counts into the old memosets_browsers list, offset
				// by 2. For example, 3 means old browsers[1].
				int index = Preference.memosets_browser - 2;
				AppFile browser = ( index >= 0 && index < Preference.memosets_browsers.Count ) ? Preference.memosets_browsers[ index ] : null;
				List<AppFile> browsers = apps.FindAll( a => a.burl );
				if ( browser != null )
				{
					// Finds the copy whose origin is the previously chosen browser. If the app was
					// deleted or lost burl, the index is -1 and the setting becomes 0, the browser
					// panel.
					index = browsers.FindIndex( a => appOrigins.ContainsKey( a ) && appOrigins[ a ] == browser );
					Preference.memosets_browser = ( index >= 0 ) ? index + 2 : 0;
				}
				foreach ( AppFile a in apps )
				{
					// Icon indexes are only refreshed when the icon list has been created.
					if ( FileNodeTool.AppIconList != null )
					{
						FileNodeTool.SetAppIconIndex( a );
					}
				}
				Preference.apps = apps;
				Preference.memosets_browsers = browsers;
			}

			// ビューア・ブラウザ
			Set( ref Preference.viewer_exts, txtViewerExts.Text, Updates.Ext );
			Set( ref Preference.viewer_initial_scale, cmbScale.SelectedIndex, 0 );
			Set( ref Preference.viewer_inherit, chkInherit.Checked, 0 );
			Set( ref Preference.browser_exts, txtBrowserExts.Text, Updates.Ext );
			Set( ref Preference.browser_colorscheme, (CoreWebView2PreferredColorScheme)cmbScheme.SelectedItem, Updates.Browser );
			Set( ref Preference.browser_popup, chkPopup.Checked, 0 );
			Set( ref Preference.browser_websearch, txtWebSearch.Text, 0 );
			Set( ref Preference.browser_clear_cache, chkClear.Checked, 0 );
			Set( ref Preference.browser_clear_span, (int)numClearSpan.Value, 0 );
			// Rebuilds the combo from the final apps, so the index stored next counts against the
			// same burl list as Preference.memosets_browsers.
			FillUrlBrowsers( cmbUrlBrowser.SelectedIndex );
			Set( ref Preference.memosets_browser, cmbUrlBrowser.SelectedIndex, 0 );

			// スキン・ウィンドウ
			Set( ref Preference.skin_type, temp_skin_type, Updates.Skin );
			Set( ref Preference.skin_path, temp_skin_path, Updates.Skin );
			Set( ref Preference.skin_bg, temp_skin_bg, Updates.Skin );
			Set( ref Preference.title_text, txtTitle.Text, 0 );
			Set( ref Preference.vstyle, chkVStyle.Checked, 0 );

			// フォント・色
			Set( ref Preference.font_Name, treeFontName, Updates.Color );
			Set( ref Preference.font_Size, treeFontSize, Updates.Color );
			// Each button is named after a Preference color field. The boxed Color in Tag is
			// compared by Equals and written back by reflection, and any change raises Color.
			foreach ( Button b in treeColorButtons )
			{
				FieldInfo fi = typeof( Preference ).GetField( b.Name );
				if ( !fi.GetValue( null ).Equals( b.Tag ) )
				{
					fi.SetValue( null, b.Tag );
					updates |= Updates.Color;
				}
			}

			// ファイル・検索
			Set( ref Preference.file_encode, cmbEncode.SelectedIndex, 0 );
			Set( ref Preference.file_eolcode, cmbEol.SelectedIndex, 0 );
			Set( ref Preference.file_entry_invisible, chkInvisible.Checked, 0 );
			Set( ref Preference.file_entry_nodef, chkNodef.Checked, 0 );
			Set( ref Preference.ghostimage, chkGhost.Checked, 0 );
			// The NumericUpDown values are decimals, so they are narrowed with casts to match the
			// field types.
			Set( ref Preference.file_history_length, (int)numHistLen.Value, 0 );
			Set( ref Preference.file_history_max, (int)numHistMax.Value, 0 );
			Set( ref Preference.filer_aboutsize, chkAboutSize.Checked, Updates.Size );
			Set( ref Preference.filer_foldersize, chkFolderSize.Checked, Updates.Size );
			Set( ref Preference.regex_timeout, (double)numTimeout.Value, 0 );
			Set( ref Preference.search_keys_max, (int)numSearchKeys.Value, 0 );
			Set( ref Preference.filer_keys_max, (int)numFilerKeys.Value, 0 );
			Set( ref Preference.search_dropdown_width, (int)numDropWidth.Value, 0 );
			Set( ref Preference.search_options_implicit, txtImplicit.Text, 0 );
			Set( ref Preference.search_options_default_elements, cmbElements.SelectedIndex, 0 );
		}

		/// <summary>
		/// Assigns only when the value differs by the type's default equality. For example,
		/// unchanged text leaves both the field and the flags alone.
		/// </summary>
		private void Set<T>( ref T field, T value, Updates flag )
		{
			if ( !EqualityComparer<T>.Default.Equals( field, value ) )
			{
				field = value;
				updates |= flag;
			}
		}

		/// <summary>
		/// Serializes the value to an XML string, so two lists compare as equal when all their
		/// serialized public data matches, whatever the object identity. A new XmlSerializer is
		/// built on every call.
		/// </summary>
		private static string Ser<T>( T value )
		{
			using ( StringWriter w = new StringWriter() )
			{
				new XmlSerializer( typeof( T ) ).Serialize( w, value );
				return w.ToString();
			}
		}

		/// <summary>
		/// Joins every memoset's exts with newlines. Editing any extension text, or adding,
		/// removing or reordering memosets, changes the result.
		/// </summary>
		private static string JoinExts( List<MemoSet> sets )
		{
			return string.Join( "\n", sets.ConvertAll( s => s.exts ) );
		}

		#endregion
		////////////////////////////////
		#region 項目の読み書き

		private void LoadMemo( MemoSet s )
		{
			txtMemoName.Text = s.name;
			txtMemoExts.Text = s.exts;
			cmbMemoType.SelectedIndex = (int)s.type;
			// The assignments inside the call load the font fields and show them on the button in
			// a single step.
			SetFont( btnMemoFont, memoFontName = s.f_name, memoFontSize = s.f_size );
			foreach ( CheckBox c in memoCheckBoxes )
			{
				// The CheckBox name must match a bool field of MemoSet, otherwise the lookup or
				// the cast fails.
				c.Checked = (bool)typeof( MemoSet ).GetField( c.Name ).GetValue( s );
			}
			foreach ( NumericUpDown n in memoNumBoxes )
			{
				// Clamps the stored value into the box's 0 to 100 range, because setting Value
				// outside that range throws.
				n.Value = Clamp( n, (int)typeof( MemoSet ).GetField( n.Name ).GetValue( s ) );
			}
			foreach ( Button b in memoColorButtons )
			{
				SetColor( b, (Color)typeof( MemoSet ).GetField( b.Name ).GetValue( s ) );
			}
			txtOutline.Text = s.outline;
			// The highlight ListEditor then edits s.highlights in place.
			hlEd.SetItems( s.highlights, 0 );
		}

		private void StoreMemo( MemoSet s )
		{
			// Flushes the highlight panel into this memoset's list before the memoset itself is
			// stored and another one is loaded.
			hlEd.Store();
			s.name = txtMemoName.Text;
			s.exts = txtMemoExts.Text;
			s.type = (MemoSetType)cmbMemoType.SelectedIndex;
			s.f_name = memoFontName;
			s.f_size = memoFontSize;
			foreach ( CheckBox c in memoCheckBoxes )
			{
				typeof( MemoSet ).GetField( c.Name ).SetValue( s, c.Checked );
			}
			foreach ( NumericUpDown n in memoNumBoxes )
			{
				typeof( MemoSet ).GetField( n.Name ).SetValue( s, (int)n.Value );
			}
			foreach ( Button b in memoColorButtons )
			{
				typeof( MemoSet ).GetField( b.Name ).SetValue( s, b.Tag );
			}
			s.outline = txtOutline.Text;
		}

		private void LoadHighlight( HighlightParameter h )
		{
			txtHlPattern.Text = h.pattern;
			cmbHlClass.SelectedItem = h.klass;
			numHlGroup.Value = 0;
			// Shows the group 0 colors of the newly loaded pattern.
			ShowHighlightColors( null, null );
		}

		// 強調表示の色（0：一致全体，1～：正規表現のグループ）
		private void ShowHighlightColors( object sender, EventArgs e )
		{
			HighlightParameter h = hlEd.Current;
			if ( h != null )
			{
				// Group 0 is the whole match. 1 and above are the regex groups.
				SetColor( btnHlFore, h.GroupForeColor( (int)numHlGroup.Value ) );
				SetColor( btnHlBack, h.GroupBackColor( (int)numHlGroup.Value ) );
			}
		}

		private void OnHighlightColorChanged( object sender, EventArgs e )
		{
			HighlightParameter h = hlEd.Current;
			int g = (int)numHlGroup.Value;
			if ( h != null )
			{
				// Grows the arrays so the chosen group fits. For example, with fgs of length 1 and
				// group 3, fgs becomes length 4, and the new slots stay at default(Color).
				if ( g >= h.fgs.Length )
				{
					Array.Resize( ref h.fgs, g + 1 );
				}
				if ( g >= h.bgs.Length )
				{
					Array.Resize( ref h.bgs, g + 1 );
				}
				// Both colors are written from both buttons each time, whichever one was changed.
				h.fgs[ g ] = (Color)btnHlFore.Tag;
				h.bgs[ g ] = (Color)btnHlBack.Tag;
			}
		}

		private void StoreHighlight( HighlightParameter h )
		{
			h.pattern = txtHlPattern.Text;
			h.klass = (CharClass)cmbHlClass.SelectedItem;
		}

		private void LoadApp( AppFile a )
		{
			txtAppName.Text = a.name;
			txtAppPath.Text = a.path;
			txtAppExts.Text = a.exts;
			txtAppOptions.Text = a.options;
			chkAppFolder.Checked = a.bfolder;
			chkAppUrl.Checked = a.burl;
			chkAppMulti.Checked = a.bmulti;
		}

		private void StoreApp( AppFile a )
		{
			// A changed path resets the icon index to -1, so the stale icon is not kept.
			if ( a.path != txtAppPath.Text )
			{
				a.iconIndex = -1;
			}
			a.name = txtAppName.Text;
			a.path = txtAppPath.Text;
			a.exts = txtAppExts.Text;
			a.options = txtAppOptions.Text;
			a.bfolder = chkAppFolder.Checked;
			a.burl = chkAppUrl.Checked;
			a.bmulti = chkAppMulti.Checked;
		}

		// スキンのプレビュー
		private void OnSkinChanged( object sender, EventArgs e )
		{
			// Copies the controls into the preview fields and asks the owner to redraw, without
			// touching Preference.
			temp_skin_type = cmbSkinType.SelectedIndex;
			temp_skin_path = txtSkinPath.Text;
			temp_skin_bg = (Color)btnSkinColor.Tag;
			updates |= Updates.Skin;
			if ( UpdateSkin != null )
			{
				UpdateSkin();
			}
		}

		#endregion
		////////////////////////////////
		#region 部品の作成

		private static T Put<T>( Control parent, T c, int x, int y, int w, int h ) where T : Control
		{
			c.SetBounds( x, y, w, h );
			parent.Controls.Add( c );
			return c;
		}

		private static Label Lbl( Control parent, string text, int x, int y )
		{
			// The label is placed 3 pixels lower than the given y, relative to controls placed at
			// the same y.
			Label l = new Label() { Text = text, AutoSize = true, Location = new Point( x, y + 3 ) };
			parent.Controls.Add( l );
			return l;
		}

		private static TextBox Txt( Control parent, int x, int y, int w, string text )
		{
			return Put( parent, new TextBox() { Text = text }, x, y, w, 20 );
		}

		private static TextBox Memo( Control parent, int x, int y, int w, int h, string text )
		{
			return Put( parent, new TextBox() { Multiline = true, AcceptsReturn = true, AcceptsTab = true, WordWrap = false,
				ScrollBars = ScrollBars.Both, Text = text }, x, y, w, h );
		}

		private static CheckBox Chk( Control parent, string text, int x, int y, bool value )
		{
			return Put( parent, new CheckBox() { Text = text, Checked = value }, x, y, 250, 22 );
		}

		private static NumericUpDown Num( Control parent, int x, int y, int max, decimal value )
		{
			// The minimum is always 0. The initial value is clamped because the constructor's
			// Maximum applies before Value is set.
			NumericUpDown n = Put( parent, new NumericUpDown() { Minimum = 0, Maximum = max }, x, y, 70, 20 );
			n.Value = Clamp( n, value );
			return n;
		}

		private static decimal Clamp( NumericUpDown n, decimal value )
		{
			// For example, with a maximum of 100, a value of 250 becomes 100 and -5 becomes 0.
			return Math.Max( n.Minimum, Math.Min( n.Maximum, value ) );
		}

		private static ComboBox Cmb( Control parent, int x, int y, int w, object[] items, int index )
		{
			ComboBox c = Put( parent, new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList }, x, y, w, 20 );
			c.Items.AddRange( items );
			// A stored index outside the items selects the first item instead of throwing.
			c.SelectedIndex = ( index >= 0 && index < items.Length ) ? index : 0;
			return c;
		}

		private static Button Btn( Control parent, string text, int x, int y, int w, EventHandler click )
		{
			Button b = Put( parent, new Button() { Text = text, UseVisualStyleBackColor = true }, x, y, w, 23 );
			// A null click handler, as for the cancel button, adds nothing.
			b.Click += click;
			return b;
		}

		// 色ボタン（右クリックで「なし」にできるものもある）
		private Button ColorBtn( Control parent, string name, string text, int x, int y, Color c, bool canEmpty, EventHandler changed )
		{
			// The Name is the field name used for reflection. AccessibleName keeps the label so
			// SetColor can rebuild the text.
			Button b = Put( parent, new Button() { Name = name, AccessibleName = text, UseVisualStyleBackColor = false }, x, y, 140, 23 );
			SetColor( b, c );
			b.Click += delegate
			{
				using ( ColorDialog d = new ColorDialog() { Color = (Color)b.Tag, FullOpen = true } )
				{
					// If the dialog is cancelled, the color and the changed callback are left
					// alone.
					if ( d.ShowDialog( this ) == DialogResult.OK )
					{
						SetColor( b, d.Color );
						changed?.Invoke( b, EventArgs.Empty );
					}
				}
			};
			if ( canEmpty )
			{
				// Only buttons created with canEmpty clear to Color.Empty on a right-click.
				b.MouseUp += delegate( object sender, MouseEventArgs e )
				{
					if ( e.Button == MouseButtons.Right )
					{
						SetColor( b, Color.Empty );
						changed?.Invoke( b, EventArgs.Empty );
					}
				};
			}
			return b;
		}

		private static void SetColor( Button b, Color c )
		{
			// Tag is the authoritative value, and the rest only displays it. An empty color shows
			// as "label：なし" on the control background.
			b.Tag = c;
			b.Text = c.IsEmpty ? b.AccessibleName + "：なし" : b.AccessibleName;
			// Alpha is forced to 255 for display only. Tag keeps the original color.
			b.BackColor = c.IsEmpty ? SystemColors.Control : Color.FromArgb( 255, c );
			// Text is black on light colors, those with brightness above 0.5, and white on dark
			// ones.
			b.ForeColor = ( c.IsEmpty || c.GetBrightness() > 0.5f ) ? Color.Black : Color.White;
		}

		private static void SetFont( Button b, string name, float size )
		{
			b.Text = string.Format( "{0}  {1}pt", name, size );
		}

		// フォントの選択（選ばれたら true）
		private bool ChooseFont( ref string name, ref float size )
		{
			// A temporary font is created only to preset the dialog. It is disposed when the
			// method exits.
			using ( Font f = new Font( name, size ) )
			using ( FontDialog d = new FontDialog() { Font = f } )
			{
				if ( d.ShowDialog( this ) != DialogResult.OK )
				{
					return false;
				}
				name = d.Font.Name;
				size = d.Font.SizeInPoints;
				return true;
			}
		}

		private string ChooseFile( string path, string filter )
		{
			using ( OpenFileDialog d = new OpenFileDialog() { FileName = path, Filter = filter } )
			{
				// Cancelling returns the original path, so the text box is unchanged.
				return ( d.ShowDialog( this ) == DialogResult.OK ) ? d.FileName : path;
			}
		}

		#endregion
		////////////////////////////////
		#region リストの編集

		// ListBox と編集欄をつなぐ（追加・削除・上へ・下へ）
		private class ListEditor<T>
		{
			/// <summary>
			/// This is the owner's list, edited in place. Adds, removes and moves act on it
			/// directly.
			/// </summary>
			private List<T> items;
			/// <summary>
			/// Index of the item whose values are in the panel, or -1 if there is none.
			/// </summary>
			private int current = -1;
			private readonly ListBox lb;
			private readonly Button bDel, bUp, bDown;
			private readonly Control panel;
			private readonly Func<T, string> text;
			private readonly Func<T> create;
			private readonly Action<T> load, store;
			/// <summary>
			/// Delete is disabled once the list has this many items or fewer. The memoset editor
			/// uses 1, so at least one memoset always remains.
			/// </summary>
			private readonly int min;
			/// <summary>
			/// Set while the editor changes the ListBox itself, so SelectedIndexChanged does not
			/// call Select again.
			/// </summary>
			private bool block;

			public ListEditor( Control parent, int x, int y, int w, int h, Control inPanel, int inMin,
				Func<T, string> inText, Func<T> inCreate, Action<T> inLoad, Action<T> inStore )
			{
				panel = inPanel;
				min = inMin;
				text = inText;
				create = inCreate;
				load = inLoad;
				store = inStore;
				// The ListBox is 52 pixels shorter than the area, leaving two rows of buttons at h
				// - 48 and h - 23.
				lb = Put( parent, new ListBox() { IntegralHeight = false }, x, y, w, h - 52 );
				int bw = ( w - 4 ) / 2;
				Btn( parent, "追加", x, y + h - 48, bw, delegate { Add(); } );
				bDel = Btn( parent, "削除", x + bw + 4, y + h - 48, bw, delegate { Remove(); } );
				bUp = Btn( parent, "▲", x, y + h - 23, bw, delegate { Move( -1 ); } );
				bDown = Btn( parent, "▼", x + bw + 4, y + h - 23, bw, delegate { Move( 1 ); } );
				lb.SelectedIndexChanged += delegate
				{
					if ( !block )
					{
						Select( lb.SelectedIndex );
					}
				};
			}

			public T Current
			{
				// Returns default(T) when nothing is selected. For the class types used here, that
				// is null.
				get { return ( current >= 0 && current < items.Count ) ? items[ current ] : default( T ); }
			}

			public void SetItems( List<T> inItems, int index )
			{
				items = inItems;
				// Resetting current first stops the Store inside Select from writing the panel
				// into the new list.
				current = -1;
				Fill();
				Select( index );
			}

			/// <summary>
			/// Every switch stores the old item before loading the new one.
			/// </summary>
			public void Select( int index )
			{
				Store();
				if ( index < 0 || index >= items.Count )
				{
					// An out-of-range index selects 0, or -1 when the list is empty. For example,
					// with 5 items, index 7 becomes 0.
					index = ( items.Count > 0 ) ? 0 : -1;
				}
				current = index;
				block = true;
				lb.SelectedIndex = current;
				block = false;
				panel.Enabled = current >= 0;
				if ( current >= 0 )
				{
					load( items[ current ] );
				}
				else
				{
					// With nothing selected, the panel is disabled and its direct TextBox children
					// are emptied.
					foreach ( Control c in panel.Controls )
					{
						if ( c is TextBox )
						{
							c.Text = "";
						}
					}
				}
				// Delete needs a selection and more than min items. Up and down need a neighbor in
				// that direction.
				bDel.Enabled = current >= 0 && items.Count > min;
				bUp.Enabled = current > 0;
				bDown.Enabled = current >= 0 && current < items.Count - 1;
			}

			// 編集欄を項目に書き込む
			public void Store()
			{
				if ( current >= 0 && current < items.Count )
				{
					store( items[ current ] );
					block = true;
					// Refreshes the display text, for example after a rename, then reasserts the
					// selection under block so the refresh does not trigger Select.
					lb.Items[ current ] = text( items[ current ] );
					lb.SelectedIndex = current;
					block = false;
				}
			}

			private void Fill()
			{
				// Block stays set during the rebuild, so clearing and refilling the list fires no
				// selection handling.
				block = true;
				lb.BeginUpdate();
				lb.Items.Clear();
				foreach ( T t in items )
				{
					lb.Items.Add( text( t ) );
				}
				lb.EndUpdate();
				block = false;
			}

			private void Add()
			{
				Store();
				// The new item goes right after the current one, or at the end when nothing is
				// selected.
				int index = ( current >= 0 ) ? current + 1 : items.Count;
				items.Insert( index, create() );
				// Set to -1 so the Select that follows does not store the panel into the wrong
				// item.
				current = -1;
				Fill();
				Select( index );
			}

			private void Remove()
			{
				// There is no Store here, because the item is discarded. The selection stays at
				// the same index, or moves to the new last item. For example, removing index 2 of
				// 3 selects index 1.
				int index = current;
				items.RemoveAt( index );
				current = -1;
				Fill();
				Select( Math.Min( index, items.Count - 1 ) );
			}

			private void Move( int direction )
			{
				Store();
				int i = current, j = current + direction;
				// Moving past either end is ignored, after the store.
				if ( i < 0 || j < 0 || j >= items.Count )
				{
					return;
				}
				T t = items[ i ];
				items[ i ] = items[ j ];
				items[ j ] = t;
				current = -1;
				Fill();
				Select( j );
			}
		}

		#endregion
		////////////////////////////////
		#region 部品の配置

		private TabControl TC, memoTC;
		/// <summary>
		/// The tab pages that the constructor can open first.
		/// </summary>
		private TabPage tpMemo, tpOutline, tpPhrase, tpNewMemo, tpNewFolder, tpApp;
		private TextBox txtMemoName, txtMemoExts, txtOutline, txtHlPattern, txtPhraseName, txtPhraseContent, txtNewMemo, txtNewFolder,
			txtAppName, txtAppPath, txtAppExts, txtAppOptions, txtViewerExts, txtBrowserExts, txtWebSearch, txtSkinPath, txtTitle, txtImplicit;
		private ComboBox cmbMemoType, cmbHlClass, cmbScale, cmbScheme, cmbSkinType, cmbEncode, cmbEol, cmbElements, cmbUrlBrowser;
		private CheckBox chkLogical, chkAppFolder, chkAppUrl, chkAppMulti, chkInherit, chkPopup, chkClear, chkVStyle,
			chkInvisible, chkNodef, chkGhost, chkAboutSize, chkFolderSize;
		private NumericUpDown numHlGroup, numClearSpan, numHistLen, numHistMax, numTimeout, numSearchKeys, numFilerKeys, numDropWidth;
		private Button btnMemoFont, btnHlFore, btnHlBack, btnSkinColor, GO1, GO2;
		/// <summary>
		/// These lists let LoadMemo, StoreMemo and OnOK loop over the field-named controls by
		/// reflection.
		/// </summary>
		private List<CheckBox> memoCheckBoxes = new List<CheckBox>();
		private List<NumericUpDown> memoNumBoxes = new List<NumericUpDown>();
		private List<Button> memoColorButtons = new List<Button>();
		private List<Button> treeColorButtons = new List<Button>();

		private TabPage Page( TabControl tc, string text )
		{
			TabPage p = new TabPage( text ) { UseVisualStyleBackColor = true };
			tc.TabPages.Add( p );
			return p;
		}

		/// <summary>
		/// Builds every tab in code. Scalar settings are loaded straight from Preference here. The
		/// list-bound panels stay empty until the constructor calls SetItems. Memo controls are
		/// named after MemoSet fields, and the tree colors after Preference fields. When the
		/// browser tab is shown, pending app edits are stored and the URL browser combo is rebuilt.
		/// OK runs OnOK, while Cancel closes without writing anything.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			TC = Put( this, new TabControl() { Multiline = true }, 6, 6, 708, 452 );

			// メモセット（左にリスト，右に 基本・色・強調表示・アウトライン）
			tpMemo = Page( TC, "メモセット" );
			Panel pMemo = Put( tpMemo, new Panel(), 140, 0, 556, 410 );
			memoEd = new ListEditor<MemoSet>( tpMemo, 6, 6, 128, 390, pMemo, 1,
				s => s.name, () => new MemoSet(), LoadMemo, StoreMemo );
			memoTC = Put( pMemo, new TabControl(), 0, 4, 552, 400 );

			TabPage p = Page( memoTC, "基本" );
			Lbl( p, "名前", 8, 10 );
			txtMemoName = Txt( p, 100, 10, 200, "" );
			Lbl( p, "拡張子", 8, 38 );
			txtMemoExts = Txt( p, 100, 38, 300, "" );
			Lbl( p, "（txt|log の形）", 405, 38 );
			Lbl( p, "強調表示", 8, 66 );
			cmbMemoType = Cmb( p, 100, 66, 200, new object[] { "なし", "ユーザー定義", "XML", "INI", "C/C++", "C#", "Java", "JavaScript", "Ruby", "Python" }, 0 );
			Lbl( p, "フォント", 8, 94 );
			btnMemoFont = Btn( p, "", 100, 93, 200, delegate
			{
				if ( ChooseFont( ref memoFontName, ref memoFontSize ) )
				{
					SetFont( btnMemoFont, memoFontName, memoFontSize );
				}
			} );
			for ( int i = 0; i < memoChecks.Length; i += 2 )
			{
				CheckBox c = Chk( p, memoChecks[ i + 1 ], 8 + ( i / 2 % 3 ) * 176, 128 + ( i / 6 ) * 24, false );
				c.Name = memoChecks[ i ];
				c.Width = 174;
				memoCheckBoxes.Add( c );
			}
			for ( int i = 0; i < memoNums.Length; i += 2 )
			{
				Lbl( p, memoNums[ i + 1 ], 8 + ( i / 2 % 2 ) * 176, 236 + ( i / 4 ) * 28 );
				NumericUpDown n = Num( p, 80 + ( i / 2 % 2 ) * 176, 236 + ( i / 4 ) * 28, 100, 0 );
				n.Name = memoNums[ i ];
				memoNumBoxes.Add( n );
			}
			chkLogical = Chk( p, "折り返し時も行・桁を論理行で表示（全メモセット共通）", 8, 310, Preference.memosets_logical_line );
			chkLogical.Width = 400;

			p = Page( memoTC, "色" );
			for ( int i = 0; i < memoColorFields.Length; i += 2 )
			{
				memoColorButtons.Add( ColorBtn( p, memoColorFields[ i ], memoColorFields[ i + 1 ], 8 + ( i / 2 % 3 ) * 150, 10 + ( i / 6 ) * 30, Color.Empty, false, null ) );
			}

			p = Page( memoTC, "強調表示" );
			Panel pHl = Put( p, new Panel(), 180, 0, 364, 370 );
			hlEd = new ListEditor<HighlightParameter>( p, 6, 6, 168, 360, pHl, 0,
				h => h.pattern.Length > 0 ? h.pattern : h.klass.ToString(), () => new HighlightParameter(), LoadHighlight, StoreHighlight );
			Lbl( pHl, "パターン", 0, 8 );
			txtHlPattern = Txt( pHl, 60, 8, 296, "" );
			Lbl( pHl, "文字種", 0, 36 );
			cmbHlClass = Cmb( pHl, 60, 36, 160, Array.ConvertAll( (CharClass[])Enum.GetValues( typeof( CharClass ) ), c => (object)c ), 0 );
			Lbl( pHl, "グループ", 0, 64 );
			numHlGroup = Num( pHl, 60, 64, 9, 0 );
			numHlGroup.ValueChanged += ShowHighlightColors;
			Lbl( pHl, "（0：一致全体　1～：正規表現の ( ) の色）", 136, 64 );
			btnHlFore = ColorBtn( pHl, "fg", "文字色", 60, 92, Color.Empty, true, OnHighlightColorChanged );
			btnHlBack = ColorBtn( pHl, "bg", "背景色", 206, 92, Color.Empty, true, OnHighlightColorChanged );
			Lbl( pHl, "ユーザー定義のパターン（1 項目に 1 つ）：\r\n  #keyword,語[,i]\r\n  #enclosure,開始,終了[,エスケープ文字][,m|i]\r\n  #line,開始[,i]\r\n  #regex,正規表現（#regex, を省いても同じ）\r\nAzuki の強調表示では文字種ごとの色を決めます。\r\n色ボタンの右クリックで「なし」。", 0, 130 );

			tpOutline = p = Page( memoTC, "アウトライン" );
			Lbl( p, "見出しの正規表現（1 行に 1 つ。replace:正規表現/置換，exclude:正規表現 も書けます）", 6, 4 );
			txtOutline = Memo( p, 6, 28, 532, 340, "" );

			// 定型句
			tpPhrase = Page( TC, "定型句" );
			Panel pPhrase = Put( tpPhrase, new Panel(), 180, 0, 516, 410 );
			phraseEd = new ListEditor<Phrase>( tpPhrase, 6, 6, 168, 396, pPhrase, 0,
				t => t.name, () => new Phrase(), t => { txtPhraseName.Text = t.name; txtPhraseContent.Text = t.content; },
				t => { t.name = txtPhraseName.Text; t.content = txtPhraseContent.Text; } );
			Lbl( pPhrase, "名前", 0, 8 );
			txtPhraseName = Txt( pPhrase, 50, 8, 300, "" );
			Lbl( pPhrase, "内容", 0, 36 );
			txtPhraseContent = Memo( pPhrase, 50, 36, 456, 366, "" );

			// 新規メモ・新規フォルダ
			string help = "1 行に 1 項目。##：既定の項目　<<名前 … >>：サブメニュー　-：区切り線\r\n[now:date] 日付　[now:time] 時刻　[num:01] 連番";
			tpNewMemo = Page( TC, "新規メモ" );
			Lbl( tpNewMemo, help, 6, 4 );
			txtNewMemo = Memo( tpNewMemo, 6, 40, 688, 362, Preference.file_newmemo );
			tpNewFolder = Page( TC, "新規フォルダ" );
			Lbl( tpNewFolder, help, 6, 4 );
			txtNewFolder = Memo( tpNewFolder, 6, 40, 688, 362, Preference.file_newfolder );

			// アプリケーション
			tpApp = Page( TC, "アプリケーション" );
			Panel pApp = Put( tpApp, new Panel(), 180, 0, 516, 410 );
			appEd = new ListEditor<AppFile>( tpApp, 6, 6, 168, 396, pApp, 0,
				a => a.name, () => new AppFile( "新しいアプリケーション", "" ), LoadApp, StoreApp );
			Lbl( pApp, "名前", 0, 8 );
			txtAppName = Txt( pApp, 80, 8, 300, "" );
			Lbl( pApp, "パス", 0, 36 );
			txtAppPath = Txt( pApp, 80, 36, 340, "" );
			Btn( pApp, "参照...", 426, 35, 70, delegate { txtAppPath.Text = ChooseFile( txtAppPath.Text, "すべてのファイル|*" ); } );
			Lbl( pApp, "拡張子", 0, 64 );
			txtAppExts = Txt( pApp, 80, 64, 340, "" );
			Lbl( pApp, "空：すべて　txt|log の形　[memo] [viewer] [browser] で各種の拡張子", 80, 86 );
			Lbl( pApp, "オプション", 0, 112 );
			txtAppOptions = Txt( pApp, 80, 112, 340, "" );
			chkAppFolder = Chk( pApp, "フォルダはそのまま渡す（中のファイルを渡さない）", 80, 140, false );
			chkAppUrl = Chk( pApp, "URL を開くブラウザとして使う", 80, 164, false );
			chkAppMulti = Chk( pApp, "複数のファイルを一度に渡す", 80, 188, false );
			chkAppFolder.Width = 400;

			// ビューア
			p = Page( TC, "ビューア" );
			Lbl( p, "画像の拡張子", 8, 10 );
			txtViewerExts = Txt( p, 140, 10, 400, Preference.viewer_exts );
			Lbl( p, "最初の倍率", 8, 38 );
			cmbScale = Cmb( p, 140, 38, 100, Array.ConvertAll( Preference.viewer_scales, s => (object)( s + "%" ) ), Preference.viewer_initial_scale );
			chkInherit = Chk( p, "前の画像の倍率を引き継ぐ", 140, 64, Preference.viewer_inherit );

			// ブラウザ
			p = Page( TC, "ブラウザ" );
			Lbl( p, "ブラウズする拡張子", 8, 10 );
			txtBrowserExts = Txt( p, 140, 10, 400, Preference.browser_exts );
			Lbl( p, "配色", 8, 38 );
			cmbScheme = Cmb( p, 140, 38, 120, Array.ConvertAll( (CoreWebView2PreferredColorScheme[])Enum.GetValues( typeof( CoreWebView2PreferredColorScheme ) ), c => (object)c ), 0 );
			cmbScheme.SelectedItem = Preference.browser_colorscheme;
			Lbl( p, "（Auto：システムに従う　Light：ライト　Dark：ダーク）", 266, 38 );
			chkPopup = Chk( p, "ポップアップを許可する", 140, 64, Preference.browser_popup );
			Lbl( p, "Web 検索の URL", 8, 94 );
			txtWebSearch = Txt( p, 140, 94, 400, Preference.browser_websearch );
			Lbl( p, "（%s が選択テキスト）", 546, 94 );
			chkClear = Chk( p, "閲覧データを定期的にクリアする　間隔（日）", 140, 122, Preference.browser_clear_cache );
			chkClear.Width = 280;
			numClearSpan = Num( p, 424, 122, 3650, Preference.browser_clear_span );
			Btn( p, "閲覧データを今すぐクリア", 140, 154, 200, delegate
			{
				if ( ClearAllBrowserDataAsync != null )
				{
					ClearAllBrowserDataAsync();
				}
			} );
			Lbl( p, "URL を開くブラウザ", 8, 192 );
			cmbUrlBrowser = Cmb( p, 140, 192, 200, new object[] { "ブラウザパネル", "デフォルトブラウザ" }, 0 );
			urlBrowsers = apps.FindAll( a => a.burl );
			FillUrlBrowsers( Preference.memosets_browser );
			TC.SelectedIndexChanged += delegate
			{
				if ( TC.SelectedTab == cmbUrlBrowser.Parent )	// アプリのページで変えたものも並べる
				{
					appEd.Store();
					FillUrlBrowsers( cmbUrlBrowser.SelectedIndex );
				}
			};

			// スキン・ウィンドウ
			p = Page( TC, "スキン" );
			Lbl( p, "スキン", 8, 10 );
			cmbSkinType = Cmb( p, 140, 10, 120, new object[] { "なし", "画像", "色" }, Preference.skin_type );
			Lbl( p, "画像", 8, 38 );
			txtSkinPath = Txt( p, 140, 38, 400, Preference.skin_path );
			Btn( p, "参照...", 546, 37, 70, delegate { txtSkinPath.Text = ChooseFile( txtSkinPath.Text, "画像|*.bmp;*.png;*.jpg;*.jpeg;*.gif|すべてのファイル|*" ); } );
			Lbl( p, "色", 8, 66 );
			btnSkinColor = ColorBtn( p, "skin_bg", "背景色", 140, 66, Preference.skin_bg, false, OnSkinChanged );
			cmbSkinType.SelectedIndexChanged += OnSkinChanged;
			txtSkinPath.TextChanged += OnSkinChanged;
			Lbl( p, "タイトルバーの文字", 8, 110 );
			txtTitle = Txt( p, 140, 110, 300, Preference.title_text );
			chkVStyle = Chk( p, "ツールバーにビジュアルスタイルを使う（次回の起動から）", 140, 138, Preference.vstyle );
			chkVStyle.Width = 400;

			// フォント・色
			p = Page( TC, "フォント・色" );
			treeFontName = Preference.font_Name;
			treeFontSize = Preference.font_Size;
			Lbl( p, "ツリー・リストのフォント", 8, 10 );
			Button btnTreeFont = null;
			btnTreeFont = Btn( p, "", 160, 9, 220, delegate
			{
				if ( ChooseFont( ref treeFontName, ref treeFontSize ) )
				{
					SetFont( btnTreeFont, treeFontName, treeFontSize );
				}
			} );
			SetFont( btnTreeFont, treeFontName, treeFontSize );
			for ( int i = 0; i < treeColorFields.Length; i += 2 )
			{
				Color c = (Color)typeof( Preference ).GetField( treeColorFields[ i ] ).GetValue( null );
				treeColorButtons.Add( ColorBtn( p, treeColorFields[ i ], treeColorFields[ i + 1 ], 8 + ( i / 2 % 3 ) * 150, 48 + ( i / 6 ) * 30, c, false, null ) );
			}

			// ファイル
			p = Page( TC, "ファイル" );
			Lbl( p, "既定の文字コード", 8, 10 );
			cmbEncode = Cmb( p, 160, 10, 140, Constants.EncodeNames, Preference.file_encode );
			Lbl( p, "新規メモの改行コード", 8, 38 );
			cmbEol = Cmb( p, 160, 38, 140, Constants.EolNames, Preference.file_eolcode );
			chkInvisible = Chk( p, "隠しファイル・フォルダを表示する", 8, 68, Preference.file_entry_invisible );
			chkNodef = Chk( p, "メモ・画像・ブラウズ以外のファイルも表示する", 8, 92, Preference.file_entry_nodef );
			chkGhost = Chk( p, "ドラッグ中にゴーストイメージを表示する", 8, 116, Preference.ghostimage );
			chkAboutSize = Chk( p, "ファイルのサイズを KB・MB で表示する", 8, 140, Preference.filer_aboutsize );
			chkFolderSize = Chk( p, "ファイラでフォルダのサイズを計算する", 8, 164, Preference.filer_foldersize );
			chkNodef.Width = chkGhost.Width = 400;
			Lbl( p, "履歴の表示文字数", 8, 198 );
			numHistLen = Num( p, 160, 198, 1000, Preference.file_history_length );
			Lbl( p, "履歴の最大数", 8, 226 );
			numHistMax = Num( p, 160, 226, 1000, Preference.file_history_max );

			// 検索
			p = Page( TC, "検索" );
			Lbl( p, "正規表現のタイムアウト（秒）", 8, 10 );
			numTimeout = Num( p, 200, 10, 3600, 0 );
			numTimeout.DecimalPlaces = 1;
			numTimeout.Increment = 0.5m;
			numTimeout.Value = Clamp( numTimeout, (decimal)Preference.regex_timeout );
			Lbl( p, "検索テキストの履歴の数", 8, 38 );
			numSearchKeys = Num( p, 200, 38, 1000, Preference.search_keys_max );
			Lbl( p, "ファイラの履歴の数", 8, 66 );
			numFilerKeys = Num( p, 200, 66, 1000, Preference.filer_keys_max );
			Lbl( p, "履歴のドロップダウンの幅", 8, 94 );
			numDropWidth = Num( p, 200, 94, 2000, Preference.search_dropdown_width );
			Lbl( p, "既定の検索オプション", 8, 122 );
			txtImplicit = Txt( p, 200, 122, 80, Preference.search_options_implicit );
			Lbl( p, "（r n w q i s m b の組み合わせ）", 286, 122 );
			Lbl( p, "全体検索の既定の対象", 8, 150 );
			cmbElements = Cmb( p, 200, 150, 120, new object[] { "すべて", "名前", "内容" }, Preference.search_options_default_elements );

			// OK・中止
			GO1 = Btn( this, "OK", 558, 466, 75, OnOK );
			GO1.DialogResult = DialogResult.OK;
			GO2 = Btn( this, "中止", 639, 466, 75, null );
			GO2.DialogResult = DialogResult.Cancel;

			this.AcceptButton = GO1;
			this.CancelButton = GO2;
			this.ClientSize = new Size( 720, 496 );
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PrefWindow";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "設定";
			this.ResumeLayout( false );
		}

		#endregion
	}
}
