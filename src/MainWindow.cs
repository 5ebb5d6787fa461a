/*
 * Builds the main window's command toolbar at run time and wires the file tree, panel manager,
 * outline panel, search panel and search bar to each other and to this form through their events.
 * Clicks on command items all go to one handler, which dispatches on the type of the clicked
 * item's Tag; CommandType tags then go through DoCommand. Status-bar labels and drop-downs are
 * driven by events from the panel manager, and an idle handler polls the IME and lock keys.
 * Settings shared through the static Preference are read in the constructor and OnLoad and written
 * back in OnClosing. The tree loads asynchronously in OnShown, and the root menu is built only
 * after that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Sgry.Azuki;

namespace SYRIREL
{
	/// <summary>
	/// Summary description for MainWindow.
	/// </summary>
	public partial class MainWindow: Form
	{
		#region Controls

		/// <summary>
		/// Created in the constructor rather than the designer; OnLoad adds it to one of the four
		/// TSContainer panels chosen by Preference.tb_dock.
		/// </summary>
		private ToolStrip CmdBar;
		/// <summary>
		/// Single click handler (OnCommandClick) shared by every command item, so each item's
		/// meaning comes only from its Tag.
		/// </summary>
		private EventHandler xEvent;

		/// <summary>
		/// Back/forward history; its HistoryButton is inserted into CmdBar, and it is reset
		/// whenever the trees are refreshed.
		/// </summary>
		public SelectHistory History;
		private ToolStripDropDownButton RootButton;
		private ToolStripDropDownButton BookmarkButton;
		/// <summary>
		/// Context submenu on bookmark entries; its SourceItem tells DoCommand which bookmark
		/// SubBookmarkRemove acts on.
		/// </summary>
		private NativeContextMenuStrip SubBookmarkMenu;
		private ToolStripDropDownButton ExpandTreeButton;
		private ToolStripButton RefreshButton;
		/// <summary>
		/// Holds reusable display-mode items; the constructor fills indices 0 to 3 with None,
		/// MemoPad, Viewer and Browser, each tagged with its PanelType.
		/// </summary>
		private ToolStripMenuItem[] PanelMenus;
		/// <summary>
		/// Drop-down of the new-memo split button; its items are rebuilt from the memo template on
		/// every Opening.
		/// </summary>
		private ContextMenuStrip MemoMenu;
		/// <summary>
		/// Drop-down of the new-folder split button, rebuilt from the folder template on every
		/// Opening.
		/// </summary>
		private ContextMenuStrip FolderMenu;
		/// <summary>
		/// Its first two drop-down items (Launch and a separator) are fixed; SetupAppMenu removes
		/// and re-adds only the items after them.
		/// </summary>
		private ToolStripDropDownButton AppButton;
		/// <summary>
		/// Context submenu on application entries; its SourceItem names the AppFile for SubAppEdit
		/// and SubAppRemove.
		/// </summary>
		private NativeContextMenuStrip SubAppMenu;
		/// <summary>
		/// Its image index shows the side panel's state and is set by SwitchSidePanel.
		/// </summary>
		private ToolStripButton ShowSidePanelButton;
		private ToolStripDropDownButton CopyButton;
		/// <summary>
		/// Returned by SearchBar.Setup; SwitchSearchPanel swaps its image to match the search
		/// panel's state.
		/// </summary>
		private ToolStripButton ShowSearchPanelButton;

		#endregion

		#region Fields

		/// <summary>
		/// A freshly constructed AppFile that the Launch command runs on the selected files.
		/// </summary>
		private AppFile default_app;
		/// <summary>
		/// Read by OnEnableFocus and switched by SetAutoFocus/ResetAutoFocus, which the child
		/// controls raise as events.
		/// </summary>
		private bool autoFocus = false;
		/// <summary>
		/// Once true, SwitchSearchPanel stops reapplying the saved splitter distance on later
		/// openings.
		/// </summary>
		private bool searchPanelShown = false;	// 起動してから検索リストを開いたか

		// キーボード関係
		ImeMode prev_ime;
		/// <summary>
		/// These prev_ fields keep the last shown keyboard states so OnDispKeyboardStat rewrites a
		/// label only when its state changes.
		/// </summary>
		bool prev_ins;
		bool prev_caps;
		bool prev_num;

		#endregion

		#region Private Properties

		/// <summary>
		/// ファイルツリーまたは検索リストで選択されたアイテムを返す
		/// </summary>
		private FileNode[] SelectedFiles
		{
			// Checked in priority order: the filer list when the filer panel is shown and focused,
			// then the search list when focused and its pane is not collapsed, then the current
			// file alone.
			get
			{
				FileNode[] ret = null;
				if ( (PanelMgr.NowPanel == PanelType.Filer) && PanelMgr.IsFocused )
				{
					ret = PanelMgr.FilerPanel.ListArea.SelectedFiles;
				}
				else if ( SearchPanel.ListArea.Focused && !Splitter2.Panel2Collapsed )
				{
					ret = SearchPanel.ListArea.SelectedFiles;
				}
				else if ( PanelMgr.NowFile != null )
				{
					// Wraps the current file in a one-element array so callers can treat it like a
					// multi-selection.
					ret = new FileNode[] { PanelMgr.NowFile };
				}
				// Null when no list is focused and no file is current; callers such as CopyText
				// and the bookmark menu check for this.
				return ret;
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// InitializeComponent must run first, since all later steps use the designer's controls;
		/// the static icon lists are set before SelectHistory is built from FileNodeTool.IconList.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();

			// スタティックプロパティに値をセット
			FileNodeTool.IconList = IconList16;
			// Static references let FileNodeTool and ToolStripTool pick icons without holding a
			// reference to this form.
			FileNodeTool.AppIconList = AppIconList16;
			ToolStripTool.IconList = IconList24;

			// ツールバーはバービジュアルスタイル
			ToolStripManager.VisualStylesEnabled = Preference.vstyle;

			// Created before any toolbar or menu item, because each factory call below receives
			// it.
			xEvent = new EventHandler( OnCommandClick );
			// The history gets the 16-pixel list so its drop-down entries can show file icons.
			History = new SelectHistory( FileNodeTool.IconList );
			History.SetAutoFocus += new NoArgEventHandler( SetAutoFocus );
			History.EnableMainControls += new NoArgEventHandler( OnEnableMainControls );
			// Choosing a history entry selects that node in the file tree, which in turn displays
			// it.
			History.SelectTree += new FileNodeEventHandler( FileTree.SelectTree );

			#region ツールバー

			// Built in code so OnLoad can dock it on any side from the saved setting.
			CmdBar = new ToolStrip();
			CmdBar.Padding = new Padding( 2, 2, 2, 4 );
			CmdBar.Stretch = true;

			//------------------
			ToolStripItemCollection items = CmdBar.Items;

			// The scaling size equals the 24-pixel image size, so toolbar icons are drawn at their
			// native size.
			CmdBar.ImageScalingSize = ToolStripTool.IconList.ImageSize;
			CmdBar.ImageList = ToolStripTool.IconList;

			// Starts with the Hide2 image, matching an open side panel; SwitchSidePanel updates it
			// later.
			items.Add( ShowSidePanelButton = ToolStripTool.NewToolStripButton( CommandType.ShowSidePanel, IconType24.Hide2, xEvent ) );
			items.Add( ToolStripTool.NewToolStripSeparator() );

			items.Add( ToolStripTool.NewToolStripSeparator() );

			// フォルダツリーを開閉
			items.Add( ExpandTreeButton = ToolStripTool.NewToolStripDropDownButton( "フォルダツリーを開閉", IconType24.TreeView ) );
			// ExpandLowerTree and CollapseLowerTree are enabled only when the current item is a
			// folder (b[6] in OnEnableMainControls).
			ExpandTreeButton.DropDownItems.Add( ToolStripTool.NewContextMenuItem( CommandType.ExpandAllTree, false, xEvent ) );
			ExpandTreeButton.DropDownItems.Add( ToolStripTool.NewContextMenuItem( CommandType.ExpandLowerTree, false, xEvent ) );
			ExpandTreeButton.DropDownItems.Add( ToolStripTool.NewContextMenuItem( CommandType.CollapseOtherTree, false, xEvent ) );
			ExpandTreeButton.DropDownItems.Add( ToolStripTool.NewContextMenuItem( CommandType.CollapseLowerTree, false, xEvent ) );

			// Left empty here; SetupRootMenu fills it after the tree has loaded and again when
			// roots are edited or refreshed.
			items.Add( RootButton = ToolStripTool.NewToolStripDropDownButton( "ルート", IconType24.Root ) );

			items.Add( BookmarkButton = ToolStripTool.NewToolStripDropDownButton( "ブックマーク", IconType24.Bookmark ) );
			// The bookmark list is rebuilt on every opening, so it always reflects
			// Preference.bookmarks_filenode.
			BookmarkButton.DropDownOpening += new EventHandler( BookmarkButtonDropDownOpening );
			SubBookmarkMenu = ToolStripTool.CreateSubMenu( BookmarkButton.DropDown,
				new CommandType[] { CommandType.SubBookmarkRemove }, xEvent, 2 );

			items.Add( ToolStripTool.NewToolStripSeparator() );

			items.Add( RefreshButton = ToolStripTool.NewToolStripButton( CommandType.Refresh, IconType24.Refresh, xEvent ) );

			items.Add( ToolStripTool.NewToolStripSeparator() );

			items.Add( ToolStripTool.NewToolStripButton( CommandType.GoBack, IconType24.GoBack, xEvent ) );
			items.Add( ToolStripTool.NewToolStripButton( CommandType.GoForward, IconType24.GoForward, xEvent ) );
			// The history's own drop-down button sits between the back/forward and go-to-parent
			// buttons.
			items.Add( History.HistoryButton );
			items.Add( ToolStripTool.NewToolStripButton( CommandType.GotoParent, IconType24.GotoParent, xEvent ) );

			items.Add( ToolStripTool.NewToolStripSeparator() );

			MemoMenu = new ContextMenuStrip();
			// Clicking the main part raises NewMemo through xEvent; the arrow opens MemoMenu with
			// template choices.
			items.Add( ToolStripTool.NewToolStripSplitButton( CommandType.NewMemo, IconType24.NewMemo, xEvent, MemoMenu ) );
			// Initial item that SetupNewMenu clears and replaces on the first Opening.
			MemoMenu.Items.Add( new ToolStripMenuItem() );
			// Re-parsing on every Opening makes template edits in the preferences show up without
			// restarting.
			MemoMenu.Opening += delegate( object s, System.ComponentModel.CancelEventArgs e )
			{
				SetupNewMenu( MemoMenu, Preference.file_newmemo, FileType.Memo );
			};

			FolderMenu = new ContextMenuStrip();
			items.Add( ToolStripTool.NewToolStripSplitButton( CommandType.NewFolder, IconType24.NewFolder, xEvent, FolderMenu ) );
			FolderMenu.Items.Add( new ToolStripMenuItem() );
			FolderMenu.Opening += delegate( object s, System.ComponentModel.CancelEventArgs e )
			{
				// The same builder is used with the folder template and FileType.Folder.
				SetupNewMenu( FolderMenu, Preference.file_newfolder, FileType.Folder );
			};

			items.Add( ToolStripTool.NewToolStripButton( CommandType.Trash, IconType24.Trash, xEvent ) );
			
			items.Add( ToolStripTool.NewToolStripSeparator() );
			
			items.Add( AppButton = ToolStripTool.NewToolStripDropDownButton( "アプリケーション", IconType24.Launch ) );
			AppButton.DropDownItems.Add( ToolStripTool.NewContextMenuItem( CommandType.Launch, false, xEvent ) );
			AppButton.DropDownItems.Add( ToolStripTool.NewToolStripSeparator() );
			// Each app's icon index is assigned here, before SetupAppMenu reads a.iconIndex to
			// pick its image.
			foreach ( AppFile app in Preference.apps )
			{
				FileNodeTool.SetAppIconIndex( app );
			}
			// Edit and remove commands appear on a right-click submenu over each application
			// entry.
			SubAppMenu = ToolStripTool.CreateSubMenu( AppButton.DropDown,
				new CommandType[] { CommandType.SubAppEdit, CommandType.SubAppRemove }, xEvent, 2 );

			items.Add( CopyButton = ToolStripTool.NewToolStripDropDownButton( "コピー", IconType24.Copy ) );
			// The three copy commands put file names, titles or full paths of the selection on the
			// clipboard through CopyText.
			CopyButton.DropDownItems.Add( ToolStripTool.NewContextMenuItem( CommandType.CopyFileName, false, xEvent ) );
			CopyButton.DropDownItems.Add( ToolStripTool.NewContextMenuItem( CommandType.CopyFileTitle, false, xEvent ) );
			CopyButton.DropDownItems.Add( ToolStripTool.NewContextMenuItem( CommandType.CopyFullPath, false, xEvent ) );
			items.Add( ToolStripTool.NewToolStripSeparator() );

			items.Add( ToolStripTool.NewToolStripButton( CommandType.Option, IconType24.Option, xEvent ) );

			#endregion

			#region SubControl 初期化

			// From here on the panel manager reports status changes through events; each handler
			// below updates one status-bar element or forwards to another control.
			PanelMgr.Setup( FileTree, xEvent );
			PanelMgr.InsertNewTree += new InsertNewTreeEventHandler( FileTree.InsertNewTree );
			PanelMgr.DispMessage += new StringEventHandler( OnDispMessage );
			PanelMgr.DispError += new StringEventHandler( OnDispError );
			PanelMgr.DispNotFound += new StringEventHandler( OnDispNotFound );
			PanelMgr.DispTitle += new StringEventHandler( OnDispTitle );
			PanelMgr.DispMemoSet += new StringEventHandler( OnDispMemoSet );
			PanelMgr.DispEncode += new IntegerEventHandler( OnDispEncode );
			PanelMgr.DispEolCode += new IntegerEventHandler( OnDispEolCode );
			PanelMgr.DispCaretInfo += new Integer2EventHandler( OnDispCaretInfo );
			PanelMgr.DispImageInfo += new ImageEventHandler( OnDispImageInfo );
			PanelMgr.DispFilerInfo += new Integer2EventHandler( OnDispFilerInfo );
			PanelMgr.DispAttribute += new BooleanEventHandler( OnDispAttribute );
			PanelMgr.LayoutStatusBar += new PanelTypeEventHandler( OnLayoutStatusBar );
			PanelMgr.EnableMainControls += new NoArgEventHandler( OnEnableMainControls );
			PanelMgr.EnableSearchControls += new BooleansEventHandler( OnEnableSearchControls );
			PanelMgr.EnableFocus += new RetBooleanEventHandler( OnEnableFocus );
			PanelMgr.SetAutoFocus += new NoArgEventHandler( SetAutoFocus );
			PanelMgr.ResetAutoFocus += new NoArgEventHandler( ResetAutoFocus );
			// Raised when the displayed panel changes; rebuilds the display-mode drop-down for the
			// file's type.
			PanelMgr.ChangePanelType += new DispAttributeEventHandler( OnChangePanelType );
			PanelMgr.StartDragDrop += new FileDragEventHandler( FileTree.StartDragDrop );
			PanelMgr.SelectTree += new FileNodeEventHandler( FileTree.SelectTree );
			PanelMgr.MoveCopyFiles += new MoveCopyFilesEventHandler( FileTree.MoveCopyFiles );
			// Text selected in a panel is passed to the search bar's Find.
			PanelMgr.FindSelectedText += new StringEventHandler( SearchBar.Find );
			PanelMgr.DoCommand += new CommandTypeEventHandler( DoCommand );
			PanelMgr.DragDropFromBrowser += delegate( object s, DragEventArgs e )
			{
				FileTree.DragDropFromBrowser( e );
			};
			// Opens preferences on the phrase tab, pre-selecting the given index.
			PanelMgr.OpenPrefWindow += delegate( int index )
			{
				OpenPrefWindow( PrefWindow.FirstTab.Phrase, index );
			};
			PanelMgr.BrowserMouseDown += new NoArgEventHandler( OnBrowserMouseDown );
			// The outline tab is filled, cleared and queried only through these events, so the
			// panel manager holds no direct reference to it.
			PanelMgr.DispOutlineList += new DispOutlineListEventHandler( OutlinePanel.DispOutlineList );
			PanelMgr.ClearOutlineList += new NoArgEventHandler( OutlinePanel.ClearOutlineList );
			PanelMgr.SetOutlineUpdateFlag += new NoArgEventHandler( OutlinePanel.SetUpdateFlag );
			PanelMgr.GetOutlineTopIndex += new RetIntegerEventHandler( OutlinePanel.GetTopIndex );
			PanelMgr.GetOutlineSelectedIndex += new RetIntegerArrayEventHandler( OutlinePanel.GetSelectedIndex );
			PanelMgr.SelectOutlineList += new IntegerEventHandler( OutlinePanel.SelectList );

			// FileTree raises the same message, focus and command events as the other controls,
			// routed to the same handlers.
			FileTree.Setup( xEvent );
			// Selecting a tree node makes the panel manager display it.
			FileTree.DispFile += new FileNodeEventHandler( PanelMgr.DisplayNode );
			// Each displayed node is pushed onto the back/forward history.
			FileTree.PushHistory += delegate( FileNode inFile )
			{
				History.Store( inFile );
			};
			FileTree.DispMessage += new StringEventHandler( OnDispMessage );
			FileTree.DispError += new StringEventHandler( OnDispError );
			FileTree.DispNotFound += new StringEventHandler( OnDispNotFound );
			FileTree.DispTitle += new StringEventHandler( OnDispTitle );
			FileTree.EnableMainControls += new NoArgEventHandler( OnEnableMainControls );
			FileTree.EnableFocus += new RetBooleanEventHandler( OnEnableFocus );
			FileTree.SetAutoFocus += new NoArgEventHandler( SetAutoFocus );
			FileTree.ResetAutoFocus += new NoArgEventHandler( ResetAutoFocus );
			FileTree.ClearSearch += new NoArgEventHandler( SearchPanel.Clear );
			// The tree asks the panel manager to flush the current file; the returned bool goes
			// back to the tree.
			FileTree.FlushFile += new RetBooleanEventHandler( PanelMgr.Flush );
			FileTree.DoCommand += new CommandTypeEventHandler( DoCommand );
			// Reloads the filer only when the filer is the current panel; otherwise the request is
			// ignored.
			FileTree.ReloadFiler += delegate( FileNode f )
			{
				if ( PanelMgr.NowPanel == PanelType.Filer ) PanelMgr.FilerPanel.LoadFolder( f );
			};

			OutlinePanel.Setup();
			OutlinePanel.EnableMainControls += new NoArgEventHandler( OnEnableMainControls );
			OutlinePanel.EnableFocus += new RetBooleanEventHandler( OnEnableFocus );
			OutlinePanel.SetAutoFocus += new NoArgEventHandler( SetAutoFocus );
			OutlinePanel.ResetAutoFocus += new NoArgEventHandler( ResetAutoFocus );
			// Choosing an outline entry moves the selection in the memo via the panel manager.
			OutlinePanel.GotoSelection += new Integer2EventHandler( PanelMgr.GotoSelection );
			OutlinePanel.UpdateOutlineParameters += new NoArgEventHandler( PanelMgr.UpdateOutlineParameters );
			// The outline's settings link opens preferences on the memo outline tab.
			OutlinePanel.OpenPrefWindow += delegate { OpenPrefWindow( PrefWindow.FirstTab.MemoOutline ); };

			SearchPanel.DispMessage += new StringEventHandler( OnDispMessage );
			SearchPanel.DispError += new StringEventHandler( OnDispError );
			SearchPanel.StartDragDrop += new FileDragEventHandler( FileTree.StartDragDrop );
			SearchPanel.SetAutoFocus += new NoArgEventHandler( SetAutoFocus );
			SearchPanel.ResetAutoFocus += new NoArgEventHandler( ResetAutoFocus );
			SearchPanel.EnableFocus += new RetBooleanEventHandler( OnEnableFocus );
			SearchPanel.EnableMainControls += new NoArgEventHandler( OnEnableMainControls );
			SearchPanel.SelectTree += new FileNodeEventHandler( FileTree.SelectTree );
			SearchPanel.DoCommand += new CommandTypeEventHandler( DoCommand );
			// Repeating a search from the list goes back through the search bar.
			SearchPanel.ReFind += new NoArgEventHandler(SearchBar.ReFind);
			// SearchPanel.Setup runs after its events are hooked, with the shared click handler.
			SearchPanel.Setup( xEvent );

			SearchBar.DispMessage += new StringEventHandler( OnDispMessage );
			SearchBar.DispError += new StringEventHandler( OnDispError );
			SearchBar.DispList += new DispListViewEventHandler( SearchPanel.DispList );
			SearchBar.SetAutoFocus += new NoArgEventHandler( SetAutoFocus );
			SearchBar.ResetAutoFocus += new NoArgEventHandler( ResetAutoFocus );
			// ShowPanel sets the search pane to a given state, while SwitchPanel toggles it.
			SearchBar.ShowPanel += new BooleanEventHandler( SwitchSearchPanel );
			SearchBar.SwitchPanel += new NoArgEventHandler( SwitchSearchPanel );
			// Find, next, previous and replace from the search bar act on the memo through the
			// panel manager.
			SearchBar.MemoFind += new MemoFindEventHandler( PanelMgr.Find );
			SearchBar.MemoFindNext += new MemoFindEventHandler( PanelMgr.FindNext );
			SearchBar.MemoFindPrev += new MemoFindEventHandler( PanelMgr.FindPrev );
			SearchBar.MemoReplace += new MemoReplaceEventHandler( PanelMgr.Replace );
			// Lets the search bar ask whether a memo is currently shown.
			SearchBar.IsMemo += delegate
			{
				return PanelMgr.NowPanel == PanelType.MemoPad;
			};
			// True only when the memo pad is shown and it already holds a search regex from an
			// earlier find.
			SearchBar.AlreadyFind += delegate
			{
				return (PanelMgr.NowPanel == PanelType.MemoPad) && (PanelMgr.MemoPanel.SearchRegex != null);
			};
			// Setup creates the search bar's items and returns the button that shows or hides the
			// search pane.
			ShowSearchPanelButton = SearchBar.Setup();

			#endregion

			#region 表示モード

			// Five slots; OnChangePanelType adds subsets of these same instances to MenuDispMode
			// for each file type.
			PanelMenus = new ToolStripMenuItem[5];
			EventHandler handler = new EventHandler( OnSelectPanelType );
			// Each item's Tag is its PanelType, which OnSelectPanelType and CheckPanelType cast
			// back.
			PanelMenus[0] = ToolStripTool.NewContextMenuItem( Constants.GetPanelName( PanelType.None ), Keys.None, PanelType.None, handler );
			PanelMenus[1] = ToolStripTool.NewContextMenuItem( Constants.GetPanelName( PanelType.MemoPad ), Keys.None, PanelType.MemoPad, handler );
			PanelMenus[2] = ToolStripTool.NewContextMenuItem( Constants.GetPanelName( PanelType.Viewer ), Keys.None, PanelType.Viewer, handler );
			PanelMenus[3] = ToolStripTool.NewContextMenuItem( Constants.GetPanelName( PanelType.Browser ), Keys.None, PanelType.Browser, handler );

			// The two attribute items are tagged true (editable) and false (not editable);
			// OnDispAttribute matches on these Tags.
			handler = new EventHandler( OnSelectAttribute );
			MenuAttribute.DropDownItems.Add( ToolStripTool.NewContextMenuItem( "編集可", true, handler ) );
			MenuAttribute.DropDownItems.Add( ToolStripTool.NewContextMenuItem( "編集不可", false, handler ) );

			// メモセット
			MenuMemoSet.DropDownOpening += new EventHandler( OnMenuMemoSetOpening );

			// 改行コード
			handler = new EventHandler( OnSelectEolCode );
			// Each end-of-line item is tagged with its index into Constants.EolNames, so
			// OnDispEolCode can find it from the index the panel reports.
			items = MenuEolCode.DropDownItems;
			for ( int i=0; i<Constants.EolNames.Length; i++ )
			{
				items.Add( ToolStripTool.NewContextMenuItem( Constants.EolNames[i], i, handler ) );
			}

			// 文字コード
			handler = new EventHandler( OnSelectEncode );
			// Encoding items are tagged the same way, with their index into Constants.EncodeNames.
			items = MenuEncode.DropDownItems;
			for ( int i=0; i<Constants.EncodeNames.Length; i++ )
			{
				items.Add( ToolStripTool.NewContextMenuItem( Constants.EncodeNames[i], i, handler ) );
			}

			#endregion

			// OnIdle のハンドラ登録
			Application.Idle += new EventHandler( OnApplicationIdle );

			// スキン
			UpdateSkin( false, Preference.skin_type, Preference.skin_path, Preference.skin_bg );

			// フォントカラー
			UpdateFontAndColor( false );

			// スタティックメソッドに参照をセット
			FileNodeTool.Setup( this );

			// アプリケーション
			SetupAppMenu();

			// The window starts with auto-focus allowed, and this also writes the first focus
			// label.
			SetAutoFocus();
			// Used by the Launch command, which passes it to ExecuteApp.
			default_app = new AppFile();

			// 検索強調の表示領域を登録
			Sgry.Azuki.Marking.Register( new MarkingInfo( MemoSetTool.search_result_marking, "検索強調" ) );
		}

		#endregion

		#region Update

		/// <summary>
		/// Stores the skin parameters in Preference first, then restyles each skinned area; changed
		/// is passed through only to the panel manager.
		/// </summary>
		public void UpdateSkin( bool changed, int type, string path, Color color )
		{
			Preference.SetupSkinParameters( type, path, color );

			// スキンの更新
			Preference.UpdateSkin( CmdBar );
			Preference.UpdateSkin( StatBar );
			Preference.UpdateSkin( SearchBar );
			Preference.UpdateSkin( Splitter1.Panel1 );
			PanelMgr.UpdateSkin( changed );
			OutlinePanel.UpdateSkin();
			SearchPanel.UpdateSkin();
		}

		/// <summary>
		/// Pushes font and color settings to the panel manager and to each side control; changed is
		/// passed only to the panel manager.
		/// </summary>
		public void UpdateFontAndColor( bool changed )
		{
			PanelMgr.UpdateFontAndColor( changed );
			FileTree.UpdateFontAndColor();
			OutlinePanel.UpdateFontAndColor();
			SearchPanel.UpdateFontAndColor();
		}

		#endregion

		#region Message Handler

		// ファンクションキー
		protected override bool ProcessCmdKey( ref Message msg, Keys keyData )
		{
			// Only key-down messages (WM_KEYDOWN) are intercepted; everything else falls through
			// to the base class.
			if ( msg.Msg == 0x0100 )
			{
				// Keyboard
				switch ( keyData )
				{
					// Returning true marks F11, F1 and F12 as handled, so the focused control
					// never receives them.
					case Keys.F11:
						SwitchSearchPanel();
						return true;
					case Keys.F1:
						DoCommand( CommandType.Option );
						return true;
					case Keys.F12:
						DoCommand( CommandType.ShowSidePanel );
						return true;
				}
			}
			// Keys not listed above get the normal form processing.
			return base.ProcessCmdKey(ref msg, keyData);
		}

		#endregion

		#region Event Handler

		// フォームのロード時初期化
		void OnLoad( object sender, EventArgs e )
		{
			// 自プロセスの存在を記録
			WinAPI.SetProp( Handle, Preference.path_file_pref, (int)Handle );

			//------------
			Location = Preference.location;
			// Window bounds are restored from the values OnClosing saved while the window was in
			// normal state.
			Size = Preference.size;

			// ツールバー
			switch ( Preference.tb_dock )
			{
				// The cases match the Tags the designer gives the four TSContainer panels; any
				// other value adds CmdBar to no panel. Adding it raises ControlAdded, which makes
				// OnToolBarAdded write the same Tag back.
				case "T":
					TSContainer.TopToolStripPanel.Controls.Add( CmdBar );
					break;
				case "B":
					TSContainer.BottomToolStripPanel.Controls.Add( CmdBar );
					break;
				case "L":
					TSContainer.LeftToolStripPanel.Controls.Add( CmdBar );
					break;
				case "R":
					TSContainer.RightToolStripPanel.Controls.Add( CmdBar );
					break;
			}
			// Set after docking so the saved position applies inside the chosen panel.
			CmdBar.Location = Preference.tb_location;

			//------------
			Splitter1.SplitterDistance = Preference.panel1_w;
			// Set while the search pane is still collapsed; SwitchSearchPanel applies the saved
			// value again on the first opening.
			Splitter2.SplitterDistance = Preference.panel2_w;
			// Collapses or shows the side panel and sets the toggle button's image to match.
			SwitchSidePanel( Preference.panel1_open );
			// Restores which side tab (file tree or outline) was selected.
			SideTab.SelectedIndex = Preference.panel1_tab;

		}

		// フォームの初回表示
		async void OnShown( object sender, EventArgs e )
		{
			// ツリーの読み込み
			OnDispMessage( "ツリーを読み込んでいます" );
			// Awaited so the status message stays until loading is done; the UI thread stays free
			// meanwhile.
			await FileTree.Load();
			OnDispMessage( string.Empty );
			// The root menu is built only after the tree has loaded.
			SetupRootMenu();
		}

		// 終了直前の処理
		void OnClosing( object sender, FormClosingEventArgs e )
		{
			// Flushes the current file before any settings are saved.
			PanelMgr.Flush();
			// Records the expanded folders into Preference.file_expand so Save below stores them.
			ReconstructExpandTreeList();

			// Saves the search bar's combo box contents.
			SearchBar.SaveComboBox();

			// WindowState が通常時の座標をレジストリに保存
			if ( WindowState == FormWindowState.Normal )
			{
				// Only normal-state bounds are kept, so a maximized or minimized window does not
				// overwrite the last normal size.
				Preference.location = Location;
				Preference.size = Size;
			}

			// サイドパネルの状態を記録
			Preference.panel1_open = !Splitter1.Panel1Collapsed;
			// The selected tab is kept only when the memo pad is shown; otherwise the file tree
			// tab (0) is saved.
			Preference.panel1_tab = (PanelMgr.NowPanel == PanelType.MemoPad) ? SideTab.SelectedIndex : 0;
			// Both splitter distances are saved; panel2_w is the one reapplied on the first
			// opening of the search pane.
			Preference.panel1_w = Splitter1.SplitterDistance;
			Preference.panel2_w = Splitter2.SplitterDistance;

			//-----
			for ( int i=0; i < SearchPanel.ListArea.Columns.Count; i++ )
			{
				// Width and display order are saved per column index, so search_columns and
				// search_orders need at least as many entries as the list has columns.
				Preference.search_columns[i] = SearchPanel.ListArea.Columns[i].Width;
				Preference.search_orders[i] = SearchPanel.ListArea.Columns[i].DisplayIndex;
			}

			// Stored with tb_dock, which OnToolBarAdded keeps up to date whenever the toolbar is
			// moved.
			Preference.tb_location = CmdBar.Location;

			//-----
			Preference.Save( PanelMgr.NowFile );
			// Removes the window property that OnLoad set to mark this process.
			WinAPI.RemoveProp( Handle, Preference.path_file_pref );

			// Panels are disposed last, after Save has used PanelMgr.NowFile.
			PanelMgr.DisposePanels();
		}

		// アイドル発生時の処理
		private void OnApplicationIdle( object sender, EventArgs e )
		{
			// Runs on every idle; passing false makes it update only the keyboard labels whose
			// state changed.
			OnDispKeyboardStat( false );
		}

		//
		private void OnBrowserMouseDown()
		{
			// Each toolbar and status-bar drop-down that is open is closed when the browser is
			// clicked.
			if ( RootButton.DropDown.Visible )
				RootButton.DropDown.Close();

			if ( BookmarkButton.DropDown.Visible )
				BookmarkButton.DropDown.Close();

			if ( ExpandTreeButton.DropDown.Visible )
				ExpandTreeButton.DropDown.Close();

			if ( History.HistoryButton.DropDown.Visible )
				History.HistoryButton.DropDown.Close();

			if ( MemoMenu.Visible )
				MemoMenu.Close();

			if ( FolderMenu.Visible )
				FolderMenu.Close();

			if ( AppButton.DropDown.Visible )
				AppButton.DropDown.Close();

			if ( CopyButton.DropDown.Visible )
				CopyButton.DropDown.Close();

			if ( MenuDispMode.DropDown.Visible )
				MenuDispMode.DropDown.Close();

			if ( MenuAttribute.DropDown.Visible )
				MenuAttribute.DropDown.Close();
		}

		//
		private void OnToolBarAdded( object sender, ControlEventArgs e )
		{
			// ツールバーが移動した時に呼ばれる
			ToolStripPanel ctrl = (ToolStripPanel) sender;
			// Only the four tagged panels of TSContainer record a dock side.
			if ( ctrl.Tag != null )
			{
				// The tag is one of the dock letters that OnLoad uses to re-dock the toolbar at
				// startup.
				Preference.tb_dock = (string) ctrl.Tag;
			}
		}

		// メインコントロール
		private void OnEnableMainControls()
		{
			// Flags by index: 0 any selection, 1 selection without a root, 2 can go back, 3 can go
			// forward, 4 history menu usable, 5 current item is not a root, 6 current item is a
			// folder.
			bool[] b = new bool[15];

			// 選択
			FileNode[] files = SelectedFiles;
			// A null or empty selection turns off everything that needs a selection.
			b[0] = ( files != null ) && ( files.Length > 0 );
			// Roots can't be trashed, so one root anywhere in the selection clears flag 1; for
			// example a root plus two memos gives b[0] true and b[1] false.
			b[1] = b[0] && !Array.Exists( files, delegate( FileNode inFile ) {
				return ( inFile.type == FileType.Root );
			} );

			// 戻る
			b[2] = History.CanGoBack;

			// 進む
			b[3] = History.CanGoForward;

			// 履歴リスト
			b[4] = History.EnableHistoryMenu;

			// 現在フォーカスしているアイテム
			FileNode nowfile = PanelMgr.NowFile;

			// 一つでも選択されている時有効になるもの
			b[5] = ( nowfile != null ) && ( nowfile.type != FileType.Root );

			// アイテムがフォルダの時有効になるもの
			b[6] = ( nowfile != null ) && nowfile.IsFolder;

			// コマンドバー
			EnableControls( CmdBar.Items, b );

			// フォルダツリーメニュー
			EnableControls( FileTree.ContextMenuStrip.Items, b );

			// 検  索 リストメニュー
			EnableControls( SearchPanel.ListArea.ContextMenuStrip.Items, b );

			// フ ァ イ ラ
			if ( PanelMgr.NowPanel == PanelType.Filer )
			{
				// The filer's context menu exists only while the filer is the current panel, so it
				// is updated only then.
				EnableControls( PanelMgr.FilerPanel.ListArea.ContextMenuStrip.Items, b );
			}
		}

		/// <summary>
		/// Walks the items recursively; drop-down buttons and menu items with children are not
		/// enabled or disabled themselves, only their descendants. Leaf items with a Tag get a flag
		/// from the array b.
		/// </summary>
		private void EnableControls( ToolStripItemCollection inItems, bool[] b )
		{
			foreach (ToolStripItem item in inItems)
			{
				if (item is ToolStripDropDownButton)
				{
					// Recursion reaches nested menus such as the copy and tree-expand drop-downs.
					EnableControls( ((ToolStripDropDownButton)item).DropDownItems, b );
				}
				else if (item is ToolStripMenuItem && ((ToolStripMenuItem)item).HasDropDownItems)
				{
					// Submenus, such as those built from templates, are searched the same way.
					EnableControls(((ToolStripMenuItem)item).DropDownItems, b);
				}
				else if ( item.Tag != null )
				{
					// Any tag not matched below stays enabled, including template strings,
					// FileNode entries and commands not in the switch.
					bool flag = true;
					if ( item.Tag is CommandType )
					{
						switch ( (CommandType) item.Tag )
						{
							case CommandType.Rename:
							case CommandType.CopyFileName:
							case CommandType.CopyFileTitle:
							case CommandType.CopyFullPath:
							case CommandType.Launch:
								flag = b[0];
								break;
							case CommandType.GoBack:
								flag = b[2];
								break;
							case CommandType.GoForward:
								flag = b[3];
								break;
							case CommandType.SelectHistory:
								flag = b[4];
								break;
							case CommandType.Trash:
								flag = b[1];
								break;
							case CommandType.GotoParent:
								flag = b[5];
								break;
							case CommandType.ExpandLowerTree:
							case CommandType.CollapseLowerTree:
								flag = b[6];
								break;
						}
					}
					else if ( item.Tag.GetType() == typeof( AppFile ) )
					{
						// Application entries need a selection to open.
						flag = b[0];
					}
					item.Enabled = flag;
					// Split buttons are enabled by their own tag and then also have their
					// drop-down items processed.
					if ( item is ToolStripSplitButton )
					{
						EnableControls( ( (ToolStripSplitButton)item ).DropDown.Items, b );
					}
				}
			}
		}

		// 検索コントロール
		private void OnEnableSearchControls( bool[] b )
		{
			// b[0] gates the find commands and b[1] the replace commands; the cast expects every
			// tagged item in SearchBar to carry a CommandType.
			foreach ( ToolStripItem item in SearchBar.Items )
			{
				if ( item.Tag != null )
				{
					bool flag;
					switch ( (CommandType) item.Tag )
					{
						case CommandType.Find:
						case CommandType.FindNext:
						case CommandType.FindPrev:
							flag = b[0];
							break;
						case CommandType.ReplaceAll:
						case CommandType.ReplaceFind:
							flag = b[1];
							break;
						default:
							flag = true;
							break;
					}
					item.Enabled = flag;
				}
			}

		}

		// コマンドボタンのクリック
		private void OnCommandClick( object sender, EventArgs e )
		{
			ToolStripItem item = (ToolStripItem) sender;

			if ( item.Tag != null )
			{
				// Tag types are compared exactly: a CommandType runs DoCommand; a string is a
				// template, created with the FileType stored on the item's owning drop-down; a
				// FileNode (root or bookmark) is selected in the tree; an AppFile is executed.
				// Untagged items do nothing.
				Type t = item.Tag.GetType();

				if ( t == typeof( CommandType ) )
				{
					// コマンドボタンから
					DoCommand( ( (CommandType) item.Tag ) );
				}
				else if ( t == typeof( String ) )
				{
					// テンプレートから
					CreateNewItem( (FileType) item.Owner.Tag, (string) item.Tag );
				}
				else if ( t == typeof( FileNode ) )
				{
					FileTree.SelectTree( (FileNode) item.Tag );
				}
				else if ( t == typeof( AppFile ) )
				{
					ExecuteApp( (AppFile) item.Tag );
				}
			}
		}

		#endregion

		#region Command

		// コマンド処理
		private void DoCommand( CommandType inType )
		{
			// 共通処理
			string title = Constants.GetTitle( inType );
			// Every command first shows its title in the status bar; later messages from the
			// handling code replace it.
			OnDispMessage( title );

			switch ( inType )
			{
				// ルートメニュー
				case CommandType.EditRoot:
					OpenEditRootWindow();
					break;

				// ブックマーク -------
				case CommandType.AddBookmarks:
					// Counts selected items already bookmarked, compared with ==; only the others
					// are added.
					int dups = 0;
					foreach ( FileNode node in SelectedFiles )
					{
						if ( Preference.bookmarks_filenode.Exists( delegate( FileNode x )
						{
							return ( x == node );
						} ) )
						{
							dups++;
						}
						else
						{
							Preference.bookmarks_filenode.Add( node );
						}
					}
					// For example, selecting three items of which one is bookmarked adds two and
					// reports one duplicate.
					if ( dups > 0 )
					{
						OnDispError( string.Format( "{0} 件の選択項目がブックマークに登録済みです", dups ) );
					}
					break;

				case CommandType.SubBookmarkRemove:
					// Removes both the stored bookmark and its menu entry, found through the
					// submenu's SourceItem.
					Preference.bookmarks_filenode.Remove( ( (FileNode) SubBookmarkMenu.SourceItem.Tag ) );
					BookmarkButton.DropDownItems.Remove( SubBookmarkMenu.SourceItem );
					break;

				// 更新
				case CommandType.Refresh:
					// Runs asynchronously; the refresh button stays disabled until it finishes.
					RefreshTrees();
					break;

				// 新規項目
				case CommandType.NewMemo:
					CreateNewItem( FileType.Memo );
					break;
				case CommandType.EditMemoTemplate:
					OpenPrefWindow( PrefWindow.FirstTab.NewMemo );
					break;
				case CommandType.NewFolder:
					CreateNewItem( FileType.Folder );
					break;
				case CommandType.EditFolderTemplate:
					OpenPrefWindow( PrefWindow.FirstTab.NewFolder );
					break;

				// 削除
				case CommandType.Trash:
					// Removes whatever SelectedFiles returns at the moment of the command.
					FileNodeTool.RemoveFiles( SelectedFiles );
					break;

				// 戻る/進む/
				case CommandType.GoBack:
					History.GoBack();
					break;
				case CommandType.GoForward:
					History.GoForward();
					break;
				case CommandType.GotoParent:
				{
					// Roots have no parent, so the command does nothing on a root.
					FileNode f = PanelMgr.NowFile;
					if ( f.type != FileType.Root )
					{
						( (AuxFolder) f.parent.aux ).AddSelect( f, -1 );
						// The current item is first added to the parent folder's selection data
						// with -1, then the parent is selected in the tree.
						FileTree.SelectTree( f.parent );
					}
					break;
				}

				// アプリケーション
				case CommandType.Launch:
					// Runs the default application on the current selection.
					ExecuteApp( default_app );
					break;
				case CommandType.SubAppEdit:
				{
					// Finds the position of the clicked app so the preference window opens with it
					// selected.
					int ap_index = Preference.apps.IndexOf( ( (AppFile) SubAppMenu.SourceItem.Tag ) );
					OpenPrefWindow( PrefWindow.FirstTab.Application, ap_index );
					break;
				}
				case CommandType.SubAppRemove:
				{
					AppFile app = (AppFile) SubAppMenu.SourceItem.Tag;
					// Called while the app is still in Preference.apps, before it is removed from
					// the list.
					Preference.AdjustMemosetsBrowserIndex( app );
					int index = Preference.apps.IndexOf( app );
					Preference.apps.RemoveAt( index );
					// Rebuilds every application menu and the list of URL-capable apps.
					SetupAppMenu();
					break;
				}

				// コピー
				case CommandType.CopyFileName:
				case CommandType.CopyFileTitle:
				case CommandType.CopyFullPath:
					// All three copy variants share CopyText, which switches on the command.
					CopyText( inType, SelectedFiles );
					break;

				// パネル
				case CommandType.ShowSidePanel:
					// Passing the current collapsed state toggles the panel: collapsed becomes
					// shown and shown becomes collapsed.
					SwitchSidePanel( Splitter1.Panel1Collapsed );
					break;
				case CommandType.Option:
					// F1 and the options button both open preferences on the memo selection tab.
					OpenPrefWindow( PrefWindow.FirstTab.MemoSelection );
					break;
				// フォルダツリー
				case CommandType.ExpandAllTree:
					FileTree.ExpandAllTree();
					break;
				case CommandType.ExpandLowerTree:
					FileTree.OperateLowerTree( true );
					break;
				case CommandType.CollapseOtherTree:
					FileTree.CollapseOtherTree();
					break;
				case CommandType.CollapseLowerTree:
					FileTree.OperateLowerTree( false );
					break;

				// 編集・検索
				case CommandType.FindNext:
				case CommandType.FindPrev:
				case CommandType.ReplaceFind:
					// These three are forwarded to the search bar so keyboard shortcuts and
					// buttons act the same way.
					SearchBar.DoCommand2( inType );
					break;
			}
		}

		#endregion

		#region Disp Infomation

		// ステータスバーにメッセージ表示
		public void OnDispMessage( string msg )
		{
			// Writes to the stretching label at the left of the status bar.
			Message.Text = msg;
		}

		// アラートサウンドとともにメッセージを表示
		public void OnDispError( string msg )
		{
			OnDispMessage( msg );
			// Same as OnDispMessage but also plays the error sound.
			WinAPI.SoundError();
		}

		// ファイルは見つかりません
		private void OnDispNotFound( string name )
		{
			OnDispError( string.Format( "{0} が見つかりません", name ) );
		}

		// フォーカス設定可能
		private bool OnEnableFocus()
		{
			// Returns false while auto-focus is off or while another form, such as a dialog, is
			// the active form.
			return autoFocus && ( this == Form.ActiveForm );
		}

		// オートフォーカス許可
		private void SetAutoFocus()
		{
			// Child controls raise this through their SetAutoFocus events.
			autoFocus = true;
			ChangeFocusInfo();
		}

		// オートフォーカス禁止
		private void ResetAutoFocus()
		{
			autoFocus = false;
			ChangeFocusInfo();
		}

		// オートフォーカス状態更新
		private void ChangeFocusInfo()
		{
			// The label reads "AF" plus a suffix; blue means allowed and red means forbidden.
			FocusInfo.Text = @"AF";
			if ( autoFocus )
			{
				FocusInfo.Text += @"許可";
				FocusInfo.ForeColor = Color.Blue;
			}
			else
			{
				FocusInfo.Text += @"禁止";
				FocusInfo.ForeColor = Color.Red;
			}
		}

		#endregion

		#region Refresh Tree

		// タイトルバーにメッセージ表示
		private void OnDispTitle( string inTitle )
		{
			// An empty title leaves the window text as it was.
			if ( inTitle.Length > 0 )
			{
				Text = inTitle + Preference.title_text;
			}
		}

		public void DispTitle()
		{
			// The tree node's full path becomes the title unless the browser panel is shown.
			if ( ( PanelMgr.NowPanel != PanelType.Browser ) && ( FileTree.SelectedNode != null ) )
			{
				OnDispTitle( FileTree.SelectedNode.FullPath );
			}
		}
		
		// ルートフォルダを編集します
		private async void OpenEditRootWindow()
		{
			using EditRootWindow theWin = new EditRootWindow();

			// Changes apply only when the dialog returns OK; its b_add, b_del and b_move flags
			// tell which kinds of changes were made.
			if ( theWin.ShowDialog() == DialogResult.OK )
			{
				FileNode selected = PanelMgr.NowFile;
				// The root of the shown item is kept to check whether that root survived the edit.
				FileNode nowRoot = selected.Root;

				// 閲覧中のアイテムのルートが外された場合クリア
				if ( !Preference.roots.Exists( delegate( FileNode x )
				{
					return ( x == nowRoot );
				} ) )
				{
					// If the shown item's root was removed, the current file is flushed and the
					// panels reset.
					PanelMgr.Flush();
					PanelMgr.Reset();
				}

				if ( theWin.b_add )
				{
					// マウントしたルートフォルダを選択
					foreach ( FileNode root in Preference.roots )
					{
						// Newly mounted roots have no tree node yet; each is loaded, expanded and
						// becomes the selection, so the last new root ends up selected.
						if ( root.tree == null )
						{
							await FileTree.Load( root, false );
							root.tree.Expand();
							selected = root;
						}
					}
				}

				// Any add, delete or reorder rebuilds the whole tree.
				if ( theWin.b_add || theWin.b_del || theWin.b_move )
				{
					// 検索パネルを非表示に
					SwitchSearchPanel( false );

					// 空だったらフォルダを生成
					if ( Preference.roots.Count == 0 )
					{
						// If every root was removed, a fallback root from Preference.RootFolder()
						// is mounted so the tree is never empty.
						Preference.roots.Add( selected = new FileNode( Preference.RootFolder() ) );
						await FileTree.Load( selected, false );
						selected.tree.Expand();
						OnDispError( "配列が空になったので，非常用のルートフォルダをマウントしました" );
					}

					// ルートメニュー再作成
					SetupRootMenu();

					// ツリー全とっかえ
					FileTree.BeginUpdate();
					// Nodes are re-added in Preference.roots order, so a reorder from the dialog
					// shows up in the tree.
					FileTree.Nodes.Clear();
					foreach ( FileNode root in Preference.roots )
					{
						FileTree.Nodes.Add( root.tree );
					}
					// Selecting inside BeginUpdate/EndUpdate avoids redrawing the tree for each
					// step.
					FileTree.SelectTree( selected );
					FileTree.EndUpdate();
				}

				if ( theWin.b_del )
				{
					// ヒストリ・検索結果から削除したアイテムを除く
					History.Remove();
					// History and search results also drop items whose roots were removed.
					SearchPanel.RemoveList();

					// ブックマークから削除したアイテムを除く
					Preference.bookmarks_filenode.RemoveAll( delegate( FileNode b ) {
						// A bookmark whose node no longer belongs to a TreeView came from a
						// removed root and is dropped.
						return ( b.tree.TreeView == null );
					} );
				}
			}
		}

		// ルートメニューのセットアップ
		private void SetupRootMenu()
		{
			// Rebuilt from scratch: the edit-roots command, a separator, then one entry per root
			// tagged with its FileNode, so a click selects that root through OnCommandClick.
			RootButton.DropDownItems.Clear();
			RootButton.DropDownItems.Add( ToolStripTool.NewContextMenuItem( CommandType.EditRoot, false, xEvent ) );

			RootButton.DropDownItems.Add( ToolStripTool.NewToolStripSeparator() );

			ToolStripMenuItem item;
			// Image 0 of the 16-pixel list is the root icon for every entry.
			Image icon_root = FileNodeTool.IconList.Images[0];	// [0] = ルート

			foreach ( FileNode root in Preference.roots )
			{
				RootButton.DropDownItems.Add( item = ToolStripTool.NewContextMenuItem( root.Title, icon_root, Keys.None, root, xEvent ) );
				// No scaling keeps the 16-pixel icon from being stretched.
				item.ImageScaling = ToolStripItemImageScaling.None;
			}
		}

		// ブックマークのセットアップ
		private void BookmarkButtonDropDownOpening( object sender, EventArgs e )
		{
			// Rebuilt on every opening: the add command, a separator, then the sorted bookmarks.
			BookmarkButton.DropDownItems.Clear();
			BookmarkButton.DropDownItems.Add( ToolStripTool.NewContextMenuItem( CommandType.AddBookmarks, false, xEvent ) );
			// Adding is possible only when SelectedFiles returns a non-null array.
			BookmarkButton.DropDownItems[0].Enabled = ( SelectedFiles != null );

			BookmarkButton.DropDownItems.Add( ToolStripTool.NewToolStripSeparator() );

			if ( Preference.bookmarks_filenode.Count > 0 )
			{
				Preference.SortBookmark();
				foreach ( FileNode f in Preference.bookmarks_filenode )
				{
					// A negative image index means the entry gets no icon.
					int img_index = f.ImageIndex;
					Image icon = ( img_index < 0 ) ? null : FileNodeTool.IconList.Images[ img_index ];
					ToolStripMenuItem item;
					// Each entry's text comes from History.GetTitle on the node's tree path, and
					// the Tag holds the FileNode for selecting.
					BookmarkButton.DropDownItems.Add( item = ToolStripTool.NewContextMenuItem( History.GetTitle( f.tree.FullPath ), icon, Keys.None, f, xEvent ) );
					item.ImageScaling = ToolStripItemImageScaling.None;
				}
			}
		}

		// ブックマークの点検（登録したアイテムが移動されていないか）
		private void CheckBookmarks()
		{
		}

		// 更新
		private async void RefreshTrees()
		{
			// 時間のかかる操作なので，連続クリック防止
			RefreshButton.Enabled = false;
			// Lets the disabled button repaint before the long work starts.
			Application.DoEvents();

			// 現在表示しているアイテムを閉じる
			PanelMgr.Flush();

			// フィルタ更新に備え，ファイラの選択状態を保存．
			if ( PanelMgr.NowFile != null )
			{
				// For a folder, its filer selection is saved before the reset drops it.
				if ( AuxBase.IsFolder( PanelMgr.NowFile.aux ) )
				{
					FileNodeTool.SerializeFilerSelection( (AuxFolder) PanelMgr.NowFile.aux );
				}
				// The current item's aux data is stored in Preference.file_select_aux before the
				// panels are reset.
				Preference.file_select_aux = PanelMgr.NowFile.aux;
			}
			// The reset comes after the selection is saved; expanded folders are recorded next,
			// before the reload.
			PanelMgr.Reset();

			//
			ReconstructExpandTreeList();

			// 戻る・進む の履歴をすべてクリア（更新前のフォルダツリーを参照しているオブジェクトは開放）
			History.Reset();

			// ツリーの読み込み
			await FileTree.Load();

			// ルートメニュー再作成
			SetupRootMenu();

			// 解除
			RefreshButton.Enabled = true;
		}

		#endregion

		#region New Button

		// 新規項目ボタンメニューの設定
		private void SetupNewMenu( ToolStripDropDown dropdown, string temp, FileType type )
		{
			// The drop-down's Tag carries the FileType; OnCommandClick reads it from
			// item.Owner.Tag for template items.
			dropdown.Tag = type;
			// Holds the enclosing item collections while "<<" submenus are open.
			Stack<ToolStripItemCollection> stack = new Stack<ToolStripItemCollection>();

			// 項目の初期化
			ToolStripItemCollection items = dropdown.Items;
			items.Clear();
			// The first entry always opens the template editor for the matching type.
			items.Add( ToolStripTool.NewContextMenuItem( ( type == FileType.Memo ) ? CommandType.EditMemoTemplate : CommandType.EditFolderTemplate, false, xEvent ) );
			items.Add( ToolStripTool.NewToolStripSeparator() );

			// テンプレートをパースしてメニューに加える
			ToolStripMenuItem item;
			string s;
			bool first = true;
			using ( StringReader sr = new StringReader( temp ) )
			{
				while ( ( s = sr.ReadLine() ) != null )
				{
					// 空行を無視
					s = s.Trim();
					if ( s.Length == 0 )
					{
						continue;
					}

					// Template syntax per trimmed line: "-" is a separator, "<<name" opens a
					// submenu, ">>" closes it, "##" marks a default, anything else is an entry.
					// For example, "##memo.txt", "<<Work", "a.md", ">>" gives a red memo entry
					// plus a Work submenu holding a.md.
					if ( s == "-" )
					{
						// メニューのセパレータ
						items.Add( new ToolStripSeparator() );
					}
					else if ( s.StartsWith( "<<" ) )
					{
						// 現在の階層をスタック
						stack.Push( items );

						// "<<"で始まる行はサブメニュー
						items.Add( item = new ToolStripMenuItem( s.Substring( 2 ).Trim() ) );
						// Nested items are owned by this drop-down, so it needs the FileType Tag
						// as well.
						item.DropDown.Tag = type;	// 項目クリック時の参照用
						items = item.DropDownItems;
					}
					else if ( s == ">>" )
					{
						// An unmatched ">>" ends parsing, and the lines after it are not added.
						if ( stack.Count <= 0 )
						{
							return;
						}
						items = stack.Pop();
					}
					else
					{
						// "##"で始まる項目は既定の項目
						bool enabled;
						// A leading "##" is removed before the name is built.
						if ( enabled = s.StartsWith( "##" ) )
						{
							s = s.Substring( 2 );
						}

						// The text is the generated name, but the Tag keeps the template line, so
						// a click makes a fresh name through CreateNewItem.
						items.Add( item = ToolStripTool.NewContextMenuItem( CreateNewName( s, type ), s, xEvent ) );

						// 最初の既定の項目を強調
						if ( first && enabled )
						{
							// Only the first default entry is shown in red.
							item.ForeColor = Color.Red;
							first = false;
						}

						if ( type == FileType.Folder )
						{
							// Image 2 of the 16-pixel list is the closed-folder icon.
							item.Image = IconList16.Images[2];	// [2] = 閉じたフォルダ
						}
						else if ( type == FileType.Memo )
						{
							// アイコンを拡張子から探す
							string ext = Path.GetExtension(s);
							// The extension without its dot is looked up as an image key: "a.txt"
							// gives ".txt", then "txt"; a line with no extension gives an empty
							// key.
							if (ext.StartsWith("."))
							{
								ext = ext.Substring(1);
							}
							int index = IconList16.Images.IndexOfKey(ext);
							// IndexOfKey returns -1 when no image has that key, so the entry stays
							// without an icon.
							if (index >= 0)
							{
								item.Image = IconList16.Images[index];
							}
						}
					}
				}
			}
		}

		// ファイル名／フォルダ名テンプレートのパース
		private string CreateNewName( string temp, FileType type )
		{
			// Only the name part of a memo template goes through AutoFileTitle, in the folder
			// given by PanelMgr.NowFile.Mother; the extension is appended unchanged. For
			// "[now:date].txt", parts[0] "[now:date]" becomes the generated title and ".txt"
			// follows.
			if ( type == FileType.Memo )
			{
				string[] parts = FileNodeTool.SplitFileName( temp, true );
				parts[0] = FileNodeTool.AutoFileTitle( PanelMgr.NowFile.Mother, parts[0], parts[1] );
				return parts[0] + "." + parts[1];
			}
			else
			{
				// Folder templates are passed whole, with an empty extension.
				return FileNodeTool.AutoFileTitle( PanelMgr.NowFile.Mother, temp, "" );
			}
		}

		// 新規メモ・新規フォルダ（直接選択）
		private void CreateNewItem( FileType type, string template )
		{
			// The name is generated at creation time, not when the menu was built.
			string name = CreateNewName( template, type );
			if ( type == FileType.Memo )
			{
				PanelMgr.NewMemo( name );
				OnDispMessage( Constants.GetTitle( CommandType.NewMemo ) );
			}
			else
			{
				PanelMgr.NewFolder( name );
				OnDispMessage( Constants.GetTitle( CommandType.NewFolder ) );
			}
		}

		// 新規メモ・新規フォルダ（規定の型名）
		private void CreateNewItem( FileType type )
		{
			// Multiline makes ^ and $ match at each line, so the first line whose text starts with
			// "##" (after any spaces) supplies the default.
			Regex reg = new Regex(@"^\s*##(.+?)$", RegexOptions.Multiline);
			Match m = reg.Match( ( type == FileType.Memo ) ? Preference.file_newmemo : Preference.file_newfolder );
			if ( m.Success )
			{
				// Trim also removes a trailing carriage return, because $ in Multiline mode
				// matches before "\n" only; for "a.txt\r\n##b.md\r\n" the result is "b.md".
				CreateNewItem( type, m.Groups[ 1 ].Value.Trim() );
			}
			else
			{
				// With no "##" line, a built-in default is used for each type.
				CreateNewItem( type, ( type == FileType.Memo ) ? "[now:date].txt" : "フォルダ" );
			}
		}

		#endregion

		#region Application

		// 外部アプリケーションメニューのセットアップ
		private void SetupAppMenu()
		{
			// アプリケーションメニューのセットアップ
			while ( AppButton.DropDownItems.Count > 2 )
			{
				// Clears everything after the fixed Launch item and separator.
				AppButton.DropDownItems.RemoveAt( 2 );
			}

			// A new list each time, holding only the apps with burl set.
			Preference.memosets_browsers = new List<AppFile>();
			ToolStripMenuItem item;

			foreach ( AppFile a in Preference.apps )
			{
				// Uses the index that FileNodeTool.SetAppIconIndex gave the app.
				Image icon = FileNodeTool.AppIconList.Images[ a.iconIndex ];
				AppButton.DropDownItems.Add( item = ToolStripTool.NewContextMenuItem( a.name, icon, Keys.None, a, xEvent ) );
				item.ImageScaling = ToolStripItemImageScaling.None;

				if ( a.burl )
				{
					Preference.memosets_browsers.Add( a );
				}
			}

			// フォルダツリーの更新
			FileTree.SetupAppMenu( xEvent );

			// 検索リストの更新
			SearchPanel.ListArea.SetupAppMenu( xEvent );

			// ファイラビュワーの更新
			if ( PanelMgr.FilerPanel != null )
			{
				// The filer may not exist yet, so its menu is updated only once it has been
				// created.
				PanelMgr.FilerPanel.ListArea.SetupAppMenu( xEvent );
			}
		}

		// 外部アプリケーションの実行
		private void ExecuteApp( AppFile inApp )
		{
			// The target files are read once, before choosing how to launch.
			FileNode[] targetFiles = SelectedFiles;
			int ret;

			// 表示中のブラウザビュワーの URL を渡す特別な場合
			if ( inApp.burl && ( PanelMgr.NowPanel == PanelType.Browser )
				&& ( targetFiles.Length == 1 ) && ( targetFiles[ 0 ] == PanelMgr.NowFile ) )
			{
				// An app with burl gets the browser's current URL instead of files when the
				// browser shows the single selected file.
				ret = inApp.Execute( PanelMgr.BrowserPanel.CurrentUrl );
			}
			else
			{
				ret = inApp.Execute( targetFiles );
			}

			// Positive means that many items were opened, 0 means the app can't open them,
			// negative means it failed; for example 3 reports that three items were opened with
			// the app's name.
			if ( ret > 0 )
			{
				OnDispMessage( string.Format( "{0}項目を{1}で開きました", ret, inApp.name ) );
			}
			else if ( ret == 0 )
			{
				OnDispError( string.Format( "{0}で開くことはできません", inApp.name ) );
			}
			else
			{
				OnDispError( string.Format( "{0}を実行中にエラーが発生しました", inApp.name ) );
			}
		}

		// クリップボードにコピー
		private void CopyText( CommandType inType, FileNode[] inFiles )
		{
			// A null selection copies nothing and leaves the clipboard unchanged.
			if ( inFiles != null )
			{
				StringBuilder sb = new StringBuilder();

				foreach ( FileNode f in inFiles )
				{
					// A line break goes between entries only, so two files give "a.txt", a
					// newline, then "b.txt".
					if ( sb.Length > 0 ) sb.AppendLine();
					switch (inType)
					{
						case CommandType.CopyFileName:
							sb.Append( f.FileName );
							break;
						case CommandType.CopyFileTitle:
							sb.Append( f.Title );
							break;
						case CommandType.CopyFullPath:
							sb.Append( f.FullPath );
							break;
					}
				}

				// The text is placed on the clipboard as a single string.
				Clipboard.SetDataObject( sb.ToString() );
			}
		}

		#endregion

		#region Display Mode Menu

		// ステータスバーの表示レイアウト
		private void OnLayoutStatusBar( PanelType inPanel )
		{
			// 統計情報の凡例
			switch (inPanel)
			{
				// The Info label's tooltip describes what it shows for each panel type.
				case PanelType.MemoPad:
					Info.ToolTipText = @"キャレット位置　行,カラム";
					break;
				case PanelType.Viewer:
					Info.ToolTipText = @"画像情報";
					break;
				case PanelType.Filer:
					Info.ToolTipText = @"ファイラ　総数/選択";
					break;
			}
			// Info is hidden for the None and Browser panels.
			Info.Visible = ( inPanel != PanelType.None ) && ( inPanel != PanelType.Browser );

			// メモパッドのみ
			bool b = ( inPanel == PanelType.MemoPad );
			// IME, insert, memo set, end-of-line and encoding items are shown only for the memo
			// pad.
			StatIme.Visible = StatIns.Visible = b;
			// Caps and Num labels appear only while their lock is on; OnDispKeyboardStat keeps
			// them in step afterwards.
			StatCaps.Visible = b && Control.IsKeyLocked( Keys.CapsLock );
			StatNum.Visible = b && Control.IsKeyLocked( Keys.NumLock );
			MenuMemoSet.Visible = MenuEolCode.Visible = MenuEncode.Visible = b;
		}

		// 表示－＜パネル＞メニューの制御
		private void OnChangePanelType( FileNode inFile, PanelType inPanel )
		{
			// 現在の表示パネルのみ表示
			MenuDispMode.Text = Constants.GetPanelName( inPanel );
			// The drop-down is cleared for every type, so a folder leaves it empty.
			MenuDispMode.DropDownItems.Clear();

			// なにも表示していない時は不要
			if ( inFile.type != FileType.Folder )
			{
				ToolStripItemCollection items = MenuDispMode.DropDownItems;

				switch ( inFile.type )
				{
					case FileType.Memo:
						// The file type's own panel is listed first, then the other panels it can
						// be shown in.
						items.Add( PanelMenus[ 1 ] );	// [1] = メモ
						items.Add( PanelMenus[ 3 ] );	// [3] = ブラウザ
						// init = true forces every keyboard label to be rewritten even if the
						// stored prev_ values are unchanged.
						OnDispKeyboardStat( true );
						break;

					case FileType.Picture:
						items.Add( PanelMenus[ 2 ] );	// [2] = ビューア
						items.Add( PanelMenus[ 3 ] );
						break;

					case FileType.Browser:
						items.Add( PanelMenus[ 3 ] );
						items.Add( PanelMenus[ 1 ] );
						break;

					case FileType.Other:
						items.Add( PanelMenus[ 0 ] );	// [0] = なし
						items.Add( PanelMenus[ 1 ] );
						items.Add( PanelMenus[ 2 ] );
						items.Add( PanelMenus[ 3 ] );
						break;
				}

				// Checks the entry of the panel actually in use.
				CheckPanelType( inPanel );
			}
		}

		// パネル表示切り替えメニューの処理
		private void OnSelectPanelType( object sender, EventArgs e )
		{
			// The Tag was set to the item's PanelType in the constructor.
			PanelType type = (PanelType)( (ToolStripMenuItem)sender ).Tag;
			// Picking the panel already shown does nothing; otherwise the current file is flushed
			// before it is shown again in the new panel.
			if ( type != PanelMgr.NowPanel )
			{
				// フラッシュ
				PanelMgr.Flush();

				// 再表示
				PanelMgr.DispAll( type );

				MenuDispMode.Text = Constants.GetPanelName( type );
				CheckPanelType( type );
			}
		}

		// 表示モードメニュー：レ点チェック制御
		private void CheckPanelType( PanelType inPanel )
		{
			// The drop-down holds only PanelMenus items, so every entry has a PanelType Tag.
			foreach ( ToolStripMenuItem i in MenuDispMode.DropDownItems )
			{
				i.Checked = ( (PanelType)i.Tag ) == inPanel;
			}
		}

		#endregion

		#region Memo Menu

		// 編集可否属性変更のハンドラ
		private void OnDispAttribute( bool inAttr )
		{
			// The item whose bool Tag equals the attribute is checked and its text shown on the
			// button.
			foreach ( ToolStripMenuItem item in MenuAttribute.DropDownItems )
			{
				if ( ( (bool)item.Tag ) == inAttr )
				{
					MenuAttribute.Text = item.Text;
					// Blue means editable and red means not editable.
					MenuAttribute.ForeColor = inAttr ? Color.Blue : Color.Red;
					item.Checked = true;
				}
				else
				{
					item.Checked = false;
				}
			}
			// Memo set, end-of-line and encoding menus are usable only when the file is editable.
			MenuMemoSet.Enabled = MenuEolCode.Enabled = MenuEncode.Enabled = inAttr;
		}

		// 編集可否属性変更
		private void OnSelectAttribute( object sender, EventArgs e )
		{
			ToolStripMenuItem item = (ToolStripMenuItem) sender;
			// The chosen attribute goes to the panel manager, which reports back through
			// DispAttribute.
			PanelMgr.ChangeAttribute( (bool) item.Tag );
			OnDispMessage( string.Format( "コンテキストは{0}です", item.Text ) );
		}

		// メモセットメニューの表示イベント
		private void OnDispMemoSet( string name )
		{
			// The panel manager reports the memo set's name, which becomes the button text.
			MenuMemoSet.Text = name;
		}

		// メモセットメニューの表示
		private void OnMenuMemoSetOpening( object sender, EventArgs e )
		{
			// Rebuilt on every opening; each item's Tag is the set name, and the set used by the
			// current memo is checked.
			EventHandler handler = new EventHandler( OnSelectMemoSet );
			MenuMemoSet.DropDownItems.Clear();
			ToolStripMenuItem item;
			foreach (MemoSet set in Preference.memosets)
			{
				MenuMemoSet.DropDownItems.Add(
					item = ToolStripTool.NewContextMenuItem( set.name, set.name, handler ) );
				item.Checked = ( set.name == PanelMgr.MemoPanel.mAux.memo_name );
			}
		}

		// メモセット選択時のハンドラ
		private void OnSelectMemoSet( object sender, EventArgs e )
		{
			ToolStripMenuItem item = (ToolStripMenuItem) sender;
			// The message reads the button text instead of the clicked item's text.
			PanelMgr.MemoPanel.ChangeMemoSet( (string) item.Tag );
			OnDispMessage( string.Format( "メモセットは{0}です", MenuMemoSet.Text ) );
		}

		// 改行コードの変更イベント
		private void OnDispEolCode( int index )
		{
			// Only the item whose index Tag equals the reported index is checked.
			foreach ( ToolStripMenuItem i in MenuEolCode.DropDownItems )
			{
				if ( ( (int)i.Tag ) == index )
				{
					MenuEolCode.Text = i.Text;
					i.Checked = true;
				}
				else
				{
					i.Checked = false;
				}
			}
		}

		// 改行コードの選択イベント
		private void OnSelectEolCode( object sender, EventArgs e )
		{
			ToolStripMenuItem item = (ToolStripMenuItem) sender;
			// The index chosen is passed to the memo panel.
			PanelMgr.MemoPanel.ChangeEolCode( (int) item.Tag );
			OnDispMessage( string.Format( "改行コードは{0}です", item.Text ) );
		}

		// 文字コードの変更イベント
		private void OnDispEncode( int index )
		{
			foreach ( ToolStripMenuItem i in MenuEncode.DropDownItems )
			{
				// Same matching as for end-of-line codes, against the encoding index.
				if ( ( (int)i.Tag ) == index )
				{
					MenuEncode.Text = i.Text;
					i.Checked = true;
				}
				else
				{
					i.Checked = false;
				}
			}
		}

		// 文字コードの選択イベント
		private void OnSelectEncode( object sender, EventArgs e )
		{
			ToolStripMenuItem item = (ToolStripMenuItem) sender;
			// The encoding index chosen is passed to the memo panel.
			PanelMgr.MemoPanel.ChangeEncode( (int) item.Tag );
			OnDispMessage( string.Format( "文字コードは{0}です", item.Text ) );
		}

		// キーボードのステータス
		private void OnDispKeyboardStat( bool init )
		{
			// Does nothing unless the memo pad is shown.
			if ( PanelMgr.NowPanel == PanelType.MemoPad )
			{
				// IME
				if ( init || ( prev_ime != PanelMgr.MemoPanel.MemoPad.ImeMode ) )
				{
					// The IME mode is also stored in Preference.memo_imemode; modes not in the
					// switch leave the label unchanged.
					Preference.memo_imemode = prev_ime = PanelMgr.MemoPanel.MemoPad.ImeMode;
					switch ( prev_ime )
					{
						case ImeMode.Hiragana:
							StatIme.Text = "あ";
							break;
						case ImeMode.Katakana:
							StatIme.Text = "ア";
							break;
						case ImeMode.AlphaFull:
							StatIme.Text = "Ａ";
							break;
						case ImeMode.KatakanaHalf:
							StatIme.Text = "_ｱ";
							break;
						case ImeMode.Alpha:
							StatIme.Text = "_A";
							break;
						case ImeMode.Off:
							StatIme.Text = "A";
							break;
					}
				}

				// Ins
				if ( init || ( prev_ins != WinAPI.IsKeyLocked( Keys.Insert ) ) )
				{
					// Overwrite mode is read as the Insert key's toggle state; true shows the
					// overwrite label.
					prev_ins = WinAPI.IsKeyLocked( Keys.Insert );
					StatIns.Text = prev_ins ? "上書" : "挿入";
				}

				// Caps
				if ( init || ( prev_caps != Control.IsKeyLocked( Keys.CapsLock ) ) )
				{
					prev_caps = Control.IsKeyLocked( Keys.CapsLock );
					// The Caps label is shown only while Caps Lock is on.
					StatCaps.Visible = prev_caps;
				}

				// Num
				if ( init || ( prev_num != Control.IsKeyLocked( Keys.NumLock ) ) )
				{
					prev_num = Control.IsKeyLocked( Keys.NumLock );
					// The Num label is shown only while Num Lock is on.
					StatNum.Visible = prev_num;
				}
			}
		}

		// キャレット位置
		private void OnDispCaretInfo( int x, int y )
		{
			// Shows the two caret values in the order the memo panel passes them, separated by a
			// comma.
			Info.Text = string.Format( "{0}, {1}", x, y );
		}
		#endregion

		#region Image Viewer

		// イメージ情報メッセージボックスの表示制御
		private void OnDispImageInfo( Image inImage )
		{
			if ( inImage != null )
			{
				// Only the horizontal resolution is shown, rounded to a whole number; an 800 by
				// 600 image at 96 dpi with 24-bit pixels reads as 800 X 600 px, 96 dpi, 24 bit.
				Info.Text = string.Format( "{0} X {1} px，{2:##0} dpi，{3} bit",
					inImage.Size.Width, inImage.Size.Height, inImage.HorizontalResolution,
					Image.GetPixelFormatSize( inImage.PixelFormat ) );
			}
			else
			{
				// A null image is shown as the text NULL.
				Info.Text = @"NULL";
			}
		}

		#endregion

		#region Filer Viewer

		// ファイラ統計情報の受信
		private void OnDispFilerInfo( int total, int selected )
		{
			// Total count first, then the selected count, for example "120 / 3".
			Info.Text = string.Format( @"{0} / {1}", total, selected );
		}

		#endregion

		#region ShowSideArea, ShowSearchArea

		// サイドパネルの表示/非表示
		private void SwitchSidePanel( bool show )
		{
			// show == ボタンを押す前の状態
			Splitter1.Panel1Collapsed = !show;

			// ボタンを押す前の非表示時にボタンの表示を＜になるように．
			ShowSidePanelButton.ImageIndex = (int)( show ? IconType24.Hide2 : IconType24.Show2 );
		}

		// 検索リスト・ツリーの表示/非表示
		private void SwitchSearchPanel( bool show )
		{
			// show は切り替え前の状態
			Splitter2.Panel2Collapsed = !show;

			// Mono は折りたたみ中に設定した高さを使わないので，起動して初めて開く時に設定の高さにする
			if ( show && !searchPanelShown )
			{
				// On the first opening since startup the saved height is applied; later openings
				// keep whatever distance the splitter has.
				searchPanelShown = true;
				Splitter2.SplitterDistance = Preference.panel2_w;
			}

			// ボタンを押す前の非表示時にボタンの表示を＞になるように．
			ShowSearchPanelButton.ImageIndex = (int)( show ? IconType24.Hide : IconType24.Show );
		}

		// 検索リスト・ツリーの表示/非表示
		private void SwitchSearchPanel()
		{
			// Passing the collapsed state toggles the search pane.
			SwitchSearchPanel( Splitter2.Panel2Collapsed );
		}

		#endregion

		#region Reconstruct Expand Tree List

		// 展開済みのフォルダから構築された 設定ファイルの リストを再作成
		private void ReconstructExpandTreeList()
		{
			// The list is rebuilt from scratch by walking every root.
			Preference.file_expand.Clear();
			foreach ( FileNode root in Preference.roots )
			{
				ReconstructExpandTreeList( root );
			}
		}

		//
		private void ReconstructExpandTreeList( FileNode inFile )
		{
			if ( inFile.IsFolder )
			{
				if ( inFile.tree.IsExpanded )
				{
					// Folders are recorded by full path.
					Preference.file_expand.Add( inFile.FullPath );
				}
				// Recursion continues into collapsed folders, so an expanded folder under a
				// collapsed one is still recorded.
				foreach ( FileNode sub in inFile.Items )
				{
					ReconstructExpandTreeList( sub );
				}
			}
		}

		#endregion

		#region PrefWindow

		// プレファレンスウィンドウを開く
		private void OpenPrefWindow( PrefWindow.FirstTab firstTab, int apIndex )
		{
			// メモパッド表示中は現在のメモセットを初期選択にする
			int memoset = ( PanelMgr.NowPanel == PanelType.MemoPad ) ?
				Preference.memosets.FindIndex( delegate( MemoSet s ){
					// The current memo set is pre-selected while the memo pad is shown; FindIndex
					// gives -1 when no set has that name, and 0 is used otherwise.
					return s.name == PanelMgr.MemoPanel.mAux.memo_name;
				} ) : 0;

			PrefWindow theWin = new PrefWindow( firstTab, apIndex, memoset );

			// Skin changes in the dialog are applied right away from its temp values as a preview.
			theWin.UpdateSkin +=delegate{
				UpdateSkin( true, theWin.temp_skin_type, theWin.temp_skin_path, theWin.temp_skin_bg );
			};

			theWin.ClearAllBrowserDataAsync += async delegate
			{
				// Browser data can only be cleared once the browser panel has been created.
				if ( PanelMgr.BrowserPanel != null )
				{
					await PanelMgr.BrowserPanel.ClearAllBrowserDataAsync();
				}
				else
				{
					OnDispError( "ブラウザパネルをまだ起動していないのでクリアできません" );
				}
			};

			// On OK, each update flag the dialog set triggers only the refresh it needs.
			if ( theWin.ShowDialog() == DialogResult.OK )
			{
				// After an extension change the memo set dictionary is rebuilt.
				if ( theWin.HasUpdateFlag( PrefWindow.Updates.Ext ) )
				{
					// 拡張子を修正した時，辞書をやり直し
					MemoSetTool.SetupDictionary();
				}

				// 外部アプリケーションを編集
				if ( theWin.HasUpdateFlag( PrefWindow.Updates.App ) )
				{
					SetupAppMenu();
				}

				// メモセット，定型句
				if ( PanelMgr.NowPanel == PanelType.MemoPad )
				{
					// Memo set and phrase changes are applied only if the memo pad is shown.
					if ( theWin.HasUpdateFlag( PrefWindow.Updates.Memo ) )
					{
						PanelMgr.MemoPanel.ChangeMemoSet();
					}
					if ( theWin.HasUpdateFlag( PrefWindow.Updates.Phrase ) )
					{
						PanelMgr.MemoPanel.SetupPhraseMenu();
					}
				}

				// ファイラの行の高さ，ツールチップのフォントサイズ
				if ( theWin.HasUpdateFlag( PrefWindow.Updates.Size ) )
				{
					if ( PanelMgr.NowPanel == PanelType.Filer )
					{
						// The filer is resized only when shown, but the search list always is.
						PanelMgr.FilerPanel.UpdateAllSize();
					}
					SearchPanel.UpdateAllSize();
				}

				// ブラウザ
				if ( theWin.HasUpdateFlag( PrefWindow.Updates.Browser ) )
				{
					if ( PanelMgr.NowPanel == PanelType.Browser )
					{
						// Browser changes take effect only when the browser is the current panel.
						PanelMgr.BrowserPanel.ChangePreferredColorScheme();
						PanelMgr.BrowserPanel.Browser2.Invalidate(); // Re-render
					}
				}

				// フォントとパネルの背景色
				if ( theWin.HasUpdateFlag( PrefWindow.Updates.Color ) )
				{
					// Font and color changes pass changed = true to the panel manager.
					UpdateFontAndColor( true );
				}
			}
			else
			{
				if ( theWin.HasUpdateFlag( PrefWindow.Updates.Skin ) )
				{
					// On cancel a previewed skin is rolled back to the saved Preference values.
					UpdateSkin( true, Preference.skin_type, Preference.skin_path, Preference.skin_bg );
				}
			}
			// The dialog is disposed here after all of its results have been read.
			theWin.Dispose();
		}

		// プレファレンスウィンドウを開く(オーバーロード）
		private void OpenPrefWindow( PrefWindow.FirstTab firstTab )
		{
			// Opens the preference window with application index 0.
			OpenPrefWindow( firstTab, 0 );
		}
		
		#endregion
	}
}
