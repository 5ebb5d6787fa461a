using System.Windows.Forms;

namespace SYRIREL
{
	// 定数群
	public static class Constants
	{
		// 改行コード
		public static readonly string[] EolNames = { "CR+LF", "CR", "LF" };
		public static readonly string[] EolCode = { "\r\n", "\r", "\n" };

		// 文字コード（FileTool.DetectEncode の返すインデックス順，0 は BOM なし UTF-8）
		public static readonly string[] EncodeNames = { "UTF-8 (BOM)", "UTF-8", "UTF-16LE", "UTF-16BE", "UTF-32LE", "UTF-32BE", "Shift_JIS", "JIS", "EUC-JP" };
		public static readonly int[] EncodePages = { 65001, 0, 1200, 1201, 12000, 12001, 932, 50220, 51932 };

		// ユーザー強調表示の区切り
		public static readonly char[] HLDL = { ',' };

		// リストの列
		public static readonly string[] ColumnName = { "名前", "サイズ", "更新日時", "作成日時", "結果" };
		public static readonly HorizontalAlignment[] ColumnAlign = { HorizontalAlignment.Left, HorizontalAlignment.Right, HorizontalAlignment.Left, HorizontalAlignment.Left, HorizontalAlignment.Left };

		// パネル名
		public static string GetPanelName( PanelType inType )
		{
			switch ( inType )
			{
				case PanelType.MemoPad: return "メモ";
				case PanelType.Viewer: return "ビューア";
				case PanelType.Browser: return "ブラウザ";
				case PanelType.Filer: return "ファイラ";
				default: return "なし";
			}
		}

		// コマンドの表示名
		public static string GetTitle( CommandType inType )
		{
			switch ( inType )
			{
				case CommandType.EditRoot: return "ルートを編集";
				case CommandType.AddBookmarks: return "ブックマークに追加";
				case CommandType.SubBookmarkRemove: return "ブックマークから削除";
				case CommandType.Refresh: return "最新の情報に更新";
				case CommandType.NewMemo: return "新規メモ";
				case CommandType.EditMemoTemplate: return "新規メモのテンプレートを編集";
				case CommandType.NewFolder: return "新規フォルダ";
				case CommandType.EditFolderTemplate: return "新規フォルダのテンプレートを編集";
				case CommandType.Trash: return "ゴミ箱へ";
				case CommandType.Rename: return "名前の変更";
				case CommandType.GoBack: return "戻る";
				case CommandType.GoForward: return "進む";
				case CommandType.SelectHistory: return "履歴";
				case CommandType.History: return "更新履歴";
				case CommandType.GotoParent: return "親フォルダへ";
				case CommandType.Launch: return "既定アプリで開く";
				case CommandType.SubAppEdit: return "アプリケーションを編集";
				case CommandType.SubAppRemove: return "アプリケーションを削除";
				case CommandType.CopyFileName: return "ファイル名をコピー";
				case CommandType.CopyFileTitle: return "タイトルをコピー";
				case CommandType.CopyFullPath: return "フルパスをコピー";
				case CommandType.ShowSidePanel: return "サイドパネルの表示/非表示";
				case CommandType.ShowSearchPanel: return "検索パネルの表示/非表示";
				case CommandType.Option: return "オプション";
				case CommandType.ExpandAllTree: return "すべて展開";
				case CommandType.ExpandLowerTree: return "下の階層を展開";
				case CommandType.CollapseOtherTree: return "他の階層を閉じる";
				case CommandType.CollapseLowerTree: return "下の階層を閉じる";
				case CommandType.Save: return "保存";
				case CommandType.Reload: return "再読み込み";
				case CommandType.Undo: return "元に戻す";
				case CommandType.Redo: return "やり直し";
				case CommandType.Copy: return "コピー";
				case CommandType.Cut: return "切り取り";
				case CommandType.Paste: return "貼り付け";
				case CommandType.SelectAll: return "すべて選択";
				case CommandType.SetWordWrap: return "折り返し";
				case CommandType.TrimLeadingSpace: return "行頭の空白を削除";
				case CommandType.TrimTrailingSpace: return "行末の空白を削除";
				case CommandType.ConvertTabsToSpaces: return "タブを空白に変換";
				case CommandType.ConvertSpacesToTabs: return "空白をタブに変換";
				case CommandType.SortTextAsc: return "昇順に並べ替え";
				case CommandType.SortTextDesc: return "降順に並べ替え";
				case CommandType.SortTextRev: return "逆順に並べ替え";
				case CommandType.RemoveEolCode: return "改行を削除";
				case CommandType.RemoveEmptyLines: return "空行を削除";
				case CommandType.UrlEncode: return "URL エンコード";
				case CommandType.UrlDecode: return "URL デコード";
				case CommandType.HtmlEncode: return "HTML エンコード";
				case CommandType.HtmlDecode: return "HTML デコード";
				case CommandType.SearchWeb: return "Web で検索";
				case CommandType.CreatePhrase: return "定型句を作成";
				case CommandType.SubPhraseEdit: return "定型句を編集";
				case CommandType.SubPhraseRemove: return "定型句を削除";
				case CommandType.Find: return "検索";
				case CommandType.FindNext: return "次を検索";
				case CommandType.FindPrev: return "前を検索";
				case CommandType.ReplaceAll: return "すべて置換";
				case CommandType.ReplaceFind: return "置換して次を検索";
				case CommandType.ResetFind: return "検索強調を解除";
				case CommandType.ScanFile: return "全体検索";
				case CommandType.RemoveSearchText: return "検索テキストを履歴から削除";
				case CommandType.RemoveReplaceText: return "置換テキストを履歴から削除";
				case CommandType.RemovePattern: return "パターンを履歴から削除";
				case CommandType.InsertOption_r: return "@r 正規表現";
				case CommandType.InsertOption_n: return "@n 正規表現なし";
				case CommandType.InsertOption_w: return "@w ワイルドカード（*）";
				case CommandType.InsertOption_q: return "@q 引用符（\"）を単語の区切りに";
				case CommandType.InsertOption_i: return "@i 大文字小文字を無視";
				case CommandType.InsertOption_s: return "@s 単一行";
				case CommandType.InsertOption_m: return "@m 複数行";
				case CommandType.InsertOption_b: return "@b 後ろから検索";
				case CommandType.RenameType: return "名前変更の方式";
				case CommandType.ExecRename: return "名前を一括変更";
				case CommandType.UndoRename: return "名前の変更を元に戻す";
				case CommandType.InsertPattern_name: return "[name] ファイル名";
				case CommandType.InsertPattern_titl: return "[title] タイトル";
				case CommandType.InsertPattern_ext: return "[ext] 拡張子";
				case CommandType.InsertPattern_now: return "[now] 日時";
				case CommandType.InsertPattern_date: return "[now:date] 日付";
				case CommandType.InsertPattern_time: return "[now:time] 時刻";
				case CommandType.InsertPattern_num: return "[num:01] 連番";
				case CommandType.Zoom: return "倍率";
				case CommandType.ZoomIn: return "拡大";
				case CommandType.ZoomOut: return "縮小";
				case CommandType.PrevPage: return "前のページ";
				case CommandType.NextPage: return "次のページ";
				case CommandType.HomePage: return "ホーム";
				case CommandType.ReloadBrowser: return "再読み込み/中止";
				case CommandType.NavigateBrowser: return "移動";
				case CommandType.AddFavorite: return "お気に入りに追加";
			}
			return inType.ToString();
		}
	}
}
