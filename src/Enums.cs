/*
 * Declares the enumerations shared across panels: commands, toolbar icon indices, node kinds,
 * panels, search outcomes, search fields and operators, duplicate-handling modes and memo
 * highlight kinds. Order matters in several of them. MemoSet.IsAzuki treats every MemoSetType from
 * Azuki_XML onward as an Azuki type, so those values must stay last. In MoveCopyMode, Skip is an
 * alias with the same value as Exclude, not a separate mode.
 */
namespace SYRIREL
{
	// コマンド
	public enum CommandType
	{
		// ファイル・フォルダ
		EditRoot, AddBookmarks, SubBookmarkRemove, Refresh, NewMemo, EditMemoTemplate, NewFolder, EditFolderTemplate,
		Trash, Rename, GoBack, GoForward, SelectHistory, History, GotoParent, Launch, SubAppEdit, SubAppRemove,
		CopyFileName, CopyFileTitle, CopyFullPath, ShowSidePanel, ShowSearchPanel, Option,
		ExpandAllTree, ExpandLowerTree, CollapseOtherTree, CollapseLowerTree,
		// メモ
		Save, Reload, Undo, Redo, Copy, Cut, Paste, SelectAll, SetWordWrap,
		TrimLeadingSpace, TrimTrailingSpace, ConvertTabsToSpaces, ConvertSpacesToTabs,
		SortTextAsc, SortTextDesc, SortTextRev, RemoveEolCode, RemoveEmptyLines,
		UrlEncode, UrlDecode, HtmlEncode, HtmlDecode, SearchWeb,
		CreatePhrase, SubPhraseEdit, SubPhraseRemove,
		// 検索
		Find, FindNext, FindPrev, ReplaceAll, ReplaceFind, ResetFind, ScanFile,
		RemoveSearchText, RemoveReplaceText, RemovePattern,
		InsertOption_r, InsertOption_n, InsertOption_w, InsertOption_q, InsertOption_i, InsertOption_s, InsertOption_m, InsertOption_b,
		// ファイラ
		RenameType, ExecRename, UndoRename,
		InsertPattern_name, InsertPattern_titl, InsertPattern_ext, InsertPattern_now, InsertPattern_date, InsertPattern_time, InsertPattern_num,
		// ビューア・ブラウザ
		Zoom, ZoomIn, ZoomOut, PrevPage, NextPage, HomePage, ReloadBrowser, NavigateBrowser, AddFavorite,
	}

	// IconList24 のインデックス
	public enum IconType24
	{
		/// <summary>
		/// NULL is -1, so Root is 0 and each following name is the next image index in declaration
		/// order.
		/// </summary>
		NULL = -1,
		Root, Bookmark, Refresh, NewFolder, NewMemo, Trash, GoBack, GoForward, GotoParent, TreeView,
		Launch, Show2, Hide2, Option, Save, Undo, Redo, Copy, Cut, Paste,
		Format, Phrase, WordWrap, ZoomIn, ZoomOut, Stop, Home, Favorite, Navigate, History,
		ScanFile, Find, FindNext, FindPrev, ReplaceAll, ReplaceFind, Show, Hide,
	}

	// ファイルノードの種類（SearchBarClass の種別名の並び）
	public enum FileType { Root, Folder, Memo, Picture, Browser, Other, Remove, Current }

	// 表示パネル
	public enum PanelType { None, MemoPad, Viewer, Browser, Filer, First }

	// 検索結果
	public enum FindResult { Success, NoMatch, NullObject, EmptyKeyword, MultiKeyword, SyntaxError, DateTimeError, LongIntError, RegexError, Timeout }

	// 全体検索の対象
	[System.Flags]
	public enum SearchElement : byte
	{
		/// <summary>
		/// These are single-bit flags that combine by OR. all is 127, the OR of all seven bits. For
		/// example, name|content is 1+8=9.
		/// </summary>
		none = 0, name = 1, title = 2, ext = 4, content = 8, size = 16, modified = 32, added = 64, all = 127
	}

	// 全体検索の比較
	public enum SearchOperator { REGEX, EQ, GT, LT, GE, LE }

	// 移動・コピーの重複処理（DupFileWindow.modeNames の並び）
	public enum MoveCopyMode { Exclude, Replace, Rename, ReplaceRename, Conflict, None, Skip = Exclude }

	// メモセットの強調表示
	public enum MemoSetType { None, User, Azuki_XML, Azuki_INI, Azuki_CPP, Azuki_CS, Azuki_JAVA, Azuki_JAVASCRIPT, Azuki_RUBY, Azuki_PYTHON }
}
