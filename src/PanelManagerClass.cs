/*
 * A header row and a content area that shows the selected FileNode in one of four child panels
 * (memo pad, viewer, browser, filer), each created on first use and reused afterwards. Setup must
 * be called before anything is displayed. DisplayNode flushes the current file (rename, then
 * save), switches NowFile and calls Reload, which picks a panel and hands it to DispAll and
 * DispContent. While a display is in progress, the block flag makes focus-loss renames and
 * new-item or display requests do nothing. Most child panel events are passed on to this control's
 * public events.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;

namespace SYRIREL
{
	public class PanelManagerClass : UserControl
	{
		/// <summary>
		/// These stay null until the matching Create* method first runs, which is why many members
		/// check them for null.
		/// </summary>
		public MemoPanelClass		MemoPanel;
		public ViewerPanelClass		ViewerPanel;
		public BrowserPanelClass	BrowserPanel;
		public FilerPanelClass		FilerPanel;
		/// <summary>
		/// The node being shown. DispName, Reload and the New* methods use it without a null check,
		/// so it must be set before they run.
		/// </summary>
		public FileNode				NowFile;
		/// <summary>
		/// PanelType.First means no panel is attached; DispContent sets it while it swaps panels.
		/// </summary>
		public PanelType			NowPanel;
		private TreeViewEx			mTreeViewEx;
		/// <summary>
		/// Handed to the memo and filer panel constructors.
		/// </summary>
		private EventHandler		xEvent;
		/// <summary>
		/// True while DispAll is running.
		/// </summary>
		private bool				block;

		private System.ComponentModel.IContainer	components;
		private Panel		Header;
		/// <summary>
		/// E1 holds the node title and E2 its extension (see DispName); L1 shows the icon and is
		/// the drag source.
		/// </summary>
		private TextBox		E1;
		private Label		L1;
		private TextBox		E2;
		private Panel		Content;
		private Label		L2;

		/// <summary>
		/// Raising or binding to an event that has no handler throws, so the host must subscribe
		/// before Setup runs or any panel is created.
		/// </summary>
		public event InsertNewTreeEventHandler		InsertNewTree;
		public event StringEventHandler				DispMessage;
		public event StringEventHandler				DispError;
		public event StringEventHandler				DispNotFound;
		public event StringEventHandler				DispTitle;
		public event StringEventHandler				DispMemoSet;
		public event IntegerEventHandler			DispEncode;
		public event IntegerEventHandler			DispEolCode;
		public event Integer2EventHandler			DispCaretInfo;
		public event ImageEventHandler				DispImageInfo;
		public event Integer2EventHandler			DispFilerInfo;
		public event BooleanEventHandler			DispAttribute;
		public event PanelTypeEventHandler			LayoutStatusBar;
		public event NoArgEventHandler				EnableMainControls;
		public event BooleansEventHandler			EnableSearchControls;
		public event RetBooleanEventHandler			EnableFocus;
		public event NoArgEventHandler				SetAutoFocus;
		public event NoArgEventHandler				ResetAutoFocus;
		public event DispAttributeEventHandler		ChangePanelType;
		public event FileDragEventHandler			StartDragDrop;
		public event FileNodeEventHandler			SelectTree;
		public event MoveCopyFilesEventHandler		MoveCopyFiles;
		public event StringEventHandler				FindSelectedText;
		public event CommandTypeEventHandler		DoCommand;
		public event IntegerEventHandler			OpenPrefWindow;
		public event System.Windows.Forms.DragEventHandler
													DragDropFromBrowser;
		public event NoArgEventHandler				BrowserMouseDown;
		public event DispOutlineListEventHandler	DispOutlineList;
		public event NoArgEventHandler				ClearOutlineList;
		public event NoArgEventHandler				SetOutlineUpdateFlag;
		public event RetIntegerEventHandler			GetOutlineTopIndex;
		public event RetIntegerArrayEventHandler	GetOutlineSelectedIndex;
		public event IntegerEventHandler			SelectOutlineList;

		/// <summary>
		/// フォーカスが当たっています
		/// </summary>
		public bool IsFocused
		{
			// The header text boxes count as focus for the whole control; otherwise the current
			// panel decides, and First or None gives false.
			get
			{
				if (E1.Focused || E2.Focused)
				{	// 入力欄のひとつが直にフォーカスを持つ
					return true;
				}
				switch (NowPanel)
				{
				case PanelType.MemoPad:	return MemoPanel.IsFocused;
				case PanelType.Viewer:	return ViewerPanel.IsFocused;
				case PanelType.Browser:	return BrowserPanel.IsFocused;
				case PanelType.Filer:	return FilerPanel.IsFocused;
				}
				return false;
			}
		}



		/// <summary>
		/// コンストラクタ
		/// </summary>
		public PanelManagerClass()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 各パネルの終了処理
		/// </summary>
		public void DisposePanels()
		{
			// NowPanel is reset and Content emptied before the panels are disposed, so no disposed
			// panel stays attached to the visible tree.
			NowPanel	=PanelType.First;

			if (Content.Controls.Count > 0)
			{
				Content.Controls.Clear();
			}
			if (MemoPanel != null)
			{
				MemoPanel.DisposeMemoPad();
				MemoPanel.Dispose();
			}
			if (ViewerPanel != null)
			{
				ViewerPanel.DisposeCanvas();
				ViewerPanel.Dispose();
			}
			if (BrowserPanel != null)
			{
				BrowserPanel.DisposeBrowser();
				BrowserPanel.Dispose();
			}
			if (FilerPanel != null)
			{
				FilerPanel.Dispose();
			}
		}

		/// <summary>
		/// 初期設定を行う
		/// </summary>
		/// <param name="inTV"></param>
		/// <param name="inE">ブラウザ改行時に発生するFormのイベント</param>
		public void Setup(TreeViewEx inTV, EventHandler inE)
		{
			mTreeViewEx		=inTV;
			xEvent			=inE;

			// ドラッグ処理
			L1.MouseDown	+=delegate(object s, MouseEventArgs e)
			{	// ドラッグの動作を開始
				// A root node cannot be dragged. Dragging with the left button offers Move; any
				// other button offers Copy.
				if (NowFile.type == FileType.Root)
				{
					DispError("ルートフォルダはドラッグできません");
					return;
				}
				DataObject	o	=new DataObject();
				o.SetData(DataFormats.FileDrop, FileNodeTool.GetFilePaths(new FileNode[] {NowFile}));
				DragDropEffects	p	=e.Button == MouseButtons.Left
										? DragDropEffects.Move
										: DragDropEffects.Copy;
				L1.DoDragDrop(o, p);
			};

			L1.ImageList	=FileNodeTool.IconList;
			L1.BackColor	=E1.BackColor
							=E2.BackColor
							=L2.BackColor
							=System.Drawing.Color.White;
			E1.MaxLength	=250;

			// フォーカスイベント
			E1.LostFocus	+=OnLostFocus;
			E2.LostFocus	+=OnLostFocus;

			E1.MouseUp		+=delegate(object s, MouseEventArgs e)
			{
				ResetAutoFocus();
			};

			E2.MouseUp		+=delegate(object s, MouseEventArgs e)
			{
				ResetAutoFocus();
			};

			// マウスが来たら自動的にフォーカスを得る
			E1.MouseHover	+=OnMouseHover;
			E2.MouseHover	+=OnMouseHover;

			// キー入力
			E1.KeyPress		+=OnKeyPress;
			E2.KeyPress		+=OnKeyPress;

			NowPanel		=PanelType.First;
		}

		/// <summary>
		/// スキンをアップデートする
		/// </summary>
		/// <param name="changed">スキンが変更されたときのみtrue</param>
		public void UpdateSkin(bool changed)
		{
			Preference.UpdateSkin(Header);

			if (changed)
			{
				if (FilerPanel != null)
				{
					FilerPanel.UpdateSkin();
				}
				if (MemoPanel != null)
				{
					MemoPanel.UpdateSkin();
				}
				if (ViewerPanel != null)
				{
					ViewerPanel.UpdateSkin();
				}
				if (BrowserPanel != null)
				{
					BrowserPanel.UpdateSkin();
				}
			}
		}

		/// <summary>
		/// フォントと色をアップデートする
		/// </summary>
		/// <param name="changed">設定が変更されたときのみtrue</param>
		public void UpdateFontAndColor(bool changed)
		{
			E2.Font		= E1.Font	=new Font(Preference.font_Name, 10);

			if (changed && FilerPanel != null)
			{
				FilerPanel.UpdateFontAndColor();
			}
		}



		// フォーカスが来た
		private void OnGotFocus(object sender, EventArgs e)
		{
			EnableMainControls();
		}

		// フォーカスが去った
		private void OnLostFocus(object sender, EventArgs e)
		{
			// Does nothing while DispAll holds block.
			if (block) return;
			Rename();
		}

		// エンターが押されたら自動的にフォーカスを奪う
		private void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter commits the rename and hands focus back to automatic handling; setting Handled
			// keeps the TextBox from processing the carriage return.
			if (e.KeyChar == '\r')
			{
				e.Handled	=true;
				Rename();
				SetAutoFocus();
			}
			else
			{
				ResetAutoFocus();
			}
		}

		// マウスクリックを知らせる
		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			SetAutoFocus();
		}

		// マウスが来たら自動的にフォーカスを得る
		private void OnMouseHover(object sender, EventArgs e)
		{
			// Takes focus only when the host allows it through EnableFocus, the control is enabled
			// and it is not already focused.
			Control	c	=sender as Control;
			if (	EnableFocus() &&
					c.Enabled &&
					!c.Focused)
			{
				c.Focus();
			}
		}

		// 検索
		public FindResult Find(Regex inRex)
		{
			// Goes to the memo panel whenever it has been created, even if another panel is
			// showing; NullObject is returned if no memo panel exists yet.
			return MemoPanel==null ? FindResult.NullObject : MemoPanel.Find(inRex);
		}

		// 次の一致箇所を検索する
		public FindResult FindNext(Regex inRex)
		{
			return MemoPanel==null ? FindResult.NullObject : MemoPanel.FindNext(inRex);
		}

		// 前の一致箇所を検索する
		public FindResult FindPrev(Regex inRex)
		{
			return MemoPanel==null ? FindResult.NullObject : MemoPanel.FindPrev(inRex);
		}

		// 置換する
		public FindResult Replace(Regex inRex, string inReplace, CommandType inType)
		{
			return MemoPanel==null ? FindResult.NullObject : MemoPanel.Replace(inRex, inReplace, inType);
		}

		// 指定した範囲へ移動する
		public void GotoSelection(int begin, int end)
		{
			if (MemoPanel == null) return;
			MemoPanel.GotoSelection(begin, end);
		}

		public void UpdateOutlineParameters()
		{
			if (MemoPanel == null) return;
			MemoPanel.UpdateOutlineParameters(-1, null);
		}

		// 指定したURLを開く
		private async void OpenURL(string inURL)
		{
			// Saves the current file before switching, stores the URL in the node's AuxFile, then
			// uses Invoke to run the browser display on the UI thread. Unlike DispAll, this path
			// does not set block and does not refresh the header.
			Flush();
			await Task.Run(() =>
			{
				((AuxFile)(NowFile.aux)).browser_prev_url	=inURL;
				Invoke((MethodInvoker)delegate
				{
					// ブラウザで表示する
					DispContent(PanelType.Browser);
				});
			});
		}

		/// <summary>
		/// 初期化する
		/// </summary>
		public void Reset()
		{
			NowFile	=null;
		}

		/// <summary>
		/// 編集中のものを保存する
		/// </summary>
		public bool Flush()
		{
			// Rename and Save are stored in separate variables before the OR, so both always run;
			// the result is true if either one reports true.
			bool	b	=Rename();
			bool	s	=Save();
			return b || s;
		}

		/// <summary>
		/// 編集中のものをセーブする
		/// </summary>
		public bool Save()
		{
			// Only the memo pad returns its save result; the viewer, browser and filer paths
			// always return false here.
			if (NowFile != null)
			{
				switch (NowPanel)
				{
				case PanelType.MemoPad:	return MemoPanel.SaveFile();
				case PanelType.Viewer:	ViewerPanel.SaveFile();	break;
				case PanelType.Browser:	BrowserPanel.SaveFile();break;
				case PanelType.Filer:	FilerPanel.SaveFolder();break;
				}
			}
			return false;
		}

		/// <summary>
		/// リネームを行う
		/// </summary>
		private bool Rename()
		{
			// Nothing is renamed when no node is shown or the name box is read-only.
			if (NowFile == null || E1.ReadOnly)
			{
				return false;
			}
			return FileNodeTool.RenameFile(NowFile, E1.Text, E2.Text);
		}

		/// <summary>
		/// 新規フォルダを表示
		/// </summary>
		public void NewFolder(string title)
		{
			if (block)
			{
				return;
			}

			// Flushes first so that pending edits to the current file are written before the new
			// node is inserted beside it under NowFile.Mother.
			Flush();
			InsertNewTree(NowFile.Mother.NewFolder(title), true);
		}

		// 新規メモ登録
		public void NewMemo(string name)
		{
			if (block)
			{
				return;
			}

			Flush();
			InsertNewTree(NowFile.Mother.NewMemo(name), true);
		}

		// お気に入り登録
		public void NewFavorite(string inTitle, string inURL)
		{
			if (block)
			{
				return;
			}

			// Unlike NewFolder and NewMemo, this does not flush before inserting.
			InsertNewTree(NowFile.Mother.NewFavorite(inTitle, inURL), true);
		}

		/// <summary>
		/// 指定されたファイルを表示
		/// </summary>
		/// <param name="inFile"></param>
		public void DisplayNode(FileNode inFile)
		{
			// Selecting the node already shown does nothing. Otherwise the old file is flushed
			// before NowFile changes, so its edits go to the old file.
			if (block || inFile == NowFile)
			{
				return;
			}

			Flush();
			NowFile	=inFile;
			Reload();
		}

		/// <summary>
		/// 表示しなおす
		/// </summary>
		public void Reload()
		{
			// A file remembers the last panel it was shown in, in AuxFile.panel, which DispContent
			// writes; First means nothing is recorded yet, so the node type decides. Root and
			// Folder both open the filer, and any other type leads to None, which leaves Content
			// with no panel.
			if (NowFile.IsFile && ((AuxFile)(NowFile.aux)).panel!=PanelType.First)
			{	// 記録されたパネルで
				DispAll(((AuxFile)(NowFile.aux)).panel);
			}
			else
			{
				switch (NowFile.type)
				{
				case FileType.Memo:		DispAll(PanelType.MemoPad);	break;
				case FileType.Picture:	DispAll(PanelType.Viewer);	break;
				case FileType.Browser:	DispAll(PanelType.Browser);	break;
				case FileType.Root:		DispAll(PanelType.Filer);	break;
				case FileType.Folder:	DispAll(PanelType.Filer);	break;
				default:				DispAll(PanelType.None);	break;
				}
			}
		}

		// 指定パネルで表示する
		public async void DispAll(PanelType inPanel)
		{
			// block stays true for the whole awaited display, and the finally clears it even if
			// DispContent throws.
			block	=true;
			DispName();
			try
			{
				await DispContent(inPanel);
			}
			finally
			{
				block	=false;
			}
		}

		// 名称を表示する
		public void DispName()
		{
			// Selections are reset to the start so the new name does not appear selected.
			L1.ImageIndex		=NowFile.ImageIndex;
			E1.Text				=NowFile.Title;
			E1.SelectionStart	=E1.SelectionLength=0;
			E2.Text				=NowFile.Ext;
			E2.SelectionStart	=E2.SelectionLength=0;
		}

		/// <summary>
		/// メインコンテンツを表示する
		/// </summary>
		private async Task DispContent(PanelType inPanel)
		{
			// The content area is rebuilt only when the panel type changes; a different file in
			// the same panel just reloads below. Content is hidden during the swap except when
			// switching to the filer.
			if (inPanel != NowPanel)
			{	// パネルを変更する
				if (inPanel != PanelType.Filer)
				{
					Content.Visible	=false;
				}

				PanelType	last	=NowPanel;
				// During the awaited panel creation, First makes IsFocused and the panel-specific
				// switches see no panel.
				NowPanel			=PanelType.First;

				if (Content.Controls.Count > 0)
				{
					Content.Controls.Clear();
					// ページを解放する
					switch (last)
					{
					case PanelType.MemoPad:	MemoPanel.ClearContent();						break;
					case PanelType.Viewer:	ViewerPanel.ClearContent();						break;
					// Not awaited; it clears browser data only if the conditions in
					// ClearAllBrowserDataAsync hold.
					case PanelType.Browser:							ClearAllBrowserDataAsync();	break;
					}
				}

				switch (inPanel)
				{
				case PanelType.MemoPad:	Content.Controls.Add(CreateMemoPanel());				break;
				case PanelType.Viewer:	Content.Controls.Add(CreateViewerPanel());				break;
				// The browser panel must finish its WebView2 start-up before it is added.
				case PanelType.Browser:	Content.Controls.Add(await CreateBrowserPanel());		break;
				case PanelType.Filer:	Content.Controls.Add(CreateFilerPanel());				break;
				}

				if (inPanel != PanelType.MemoPad)
				{	// メモ以外では検索を無効にする
					// A new bool[2] holds two false values, so every search control is disabled.
					EnableSearchControls(new bool[2]);
				}

				NowPanel			=inPanel;
				if (!Content.Visible)
				{
					Content.Visible	=true;
				}

				ClearOutlineList();
			}

			if (NowFile.IsFile)
			{
				((AuxFile)(NowFile.aux)).panel	=NowPanel;
			}

			ChangePanelType(NowFile, NowPanel);

			// Runs on every call, so the chosen panel always loads NowFile, even when the panel
			// was not swapped.
			switch (inPanel)
			{
			case PanelType.MemoPad:MemoPanel.LoadFile(NowFile);		break;
			case PanelType.Viewer:	ViewerPanel.LoadFile(NowFile);	break;
			case PanelType.Browser:	BrowserPanel.Navigate(NowFile);	break;
			case PanelType.Filer:	FilerPanel.LoadFolder(NowFile);	break;
			}

			LayoutStatusBar(inPanel);
			EnableInputs();
			EnableMainControls();
		}

		// メモパッドの取得
		private MemoPanelClass CreateMemoPanel()
		{
			// Created once. Binding with .Invoke captures each event's handler list as it is at
			// this moment, so handlers added to this control's events later never reach the panel.
			if (MemoPanel == null)
			{
				MemoPanel	=new MemoPanelClass(xEvent);
				MemoPanel.Dock				=DockStyle.Fill;
				MemoPanel.DispMessage		+=DispMessage.Invoke;
				MemoPanel.DispError			+=DispError.Invoke;
				MemoPanel.DispNotFound		+=DispNotFound.Invoke;
				MemoPanel.OpenURL			+=OpenURL;
				MemoPanel.DispMemoSet		+=DispMemoSet.Invoke;
				MemoPanel.DispEncode		+=DispEncode.Invoke;
				MemoPanel.DispEolCode		+=DispEolCode.Invoke;
				MemoPanel.DispCaretInfo		+=DispCaretInfo.Invoke;
				MemoPanel.FindSelectedText	+=FindSelectedText.Invoke;
				MemoPanel.ResetAutoFocus	+=ResetAutoFocus.Invoke;
				MemoPanel.OpenPrefWindow	+=OpenPrefWindow.Invoke;
				MemoPanel.MemoPad.MouseHover+=OnMouseHover;
				MemoPanel.MemoPad.GotFocus	+=OnGotFocus;
				MemoPanel.EnableSearchControls	+=EnableSearchControls.Invoke;
				MemoPanel.DispOutlineList	+=DispOutlineList.Invoke;
				MemoPanel.SetOutlineUpdateFlag		+=SetOutlineUpdateFlag.Invoke;
				MemoPanel.GetOutlineTopIndex		+=GetOutlineTopIndex.Invoke;
				MemoPanel.GetOutlineSelectedIndex	+=GetOutlineSelectedIndex.Invoke;
				MemoPanel.SelectOutlineList			+=SelectOutlineList.Invoke;
			}
			return MemoPanel;
		}

		// ビューワの取得
		private ViewerPanelClass CreateViewerPanel()
		{
			if (ViewerPanel == null)
			{
				ViewerPanel					=new ViewerPanelClass();
				ViewerPanel.Dock			=DockStyle.Fill;
				ViewerPanel.DispMessage		+=DispMessage.Invoke;
				ViewerPanel.DispNotFound	+=DispNotFound.Invoke;
				ViewerPanel.DispImageInfo	+=DispImageInfo.Invoke;
				ViewerPanel.Mgr_MouseUp		+=OnMouseUp;
				ViewerPanel.Mgr_MouseHover	+=OnMouseHover;
				ViewerPanel.Mgr_GotFocus	+=OnGotFocus;
				ViewerPanel.SetupOtherEventHandler();
			}
			return ViewerPanel;
		}

		// ブラウザの取得
		private async Task<BrowserPanelClass> CreateBrowserPanel()
		{
			if (BrowserPanel == null)
			{
				BrowserPanel	=new BrowserPanelClass();
				BrowserPanel.Dock					=DockStyle.Fill;
				BrowserPanel.DispMessage			+=DispMessage.Invoke;
				BrowserPanel.DispError				+=DispError.Invoke;
				BrowserPanel.DispTitle				+=DispTitle.Invoke;
				BrowserPanel.SetAutoFocus			+=SetAutoFocus.Invoke;
				BrowserPanel.ResetAutoFocus			+=ResetAutoFocus.Invoke;
				BrowserPanel.EnableFocus			+=EnableFocus.Invoke;
				BrowserPanel.NewFavorite			+=NewFavorite;
				BrowserPanel.DocumentGotFocus		+=OnGotFocus;
				BrowserPanel.BrowserMouseDown		+=BrowserMouseDown.Invoke;
				// Awaited before the panel is returned, so it is never added to Content before
				// start-up has finished.
				await BrowserPanel.InitializeWebView2Async();
				DispMessage(string.Empty);
			}
			return BrowserPanel;
		}

		/// <summary>
		/// キャッシュをクリアする
		/// </summary>
		public async void ClearAllBrowserDataAsync()
		{
			// Clears only when the browser exists, clearing is enabled and more than
			// browser_clear_span days have passed since browser_clear_last. With a span of 7, a
			// clear 8 days ago triggers it and one 6 days ago does not. browser_clear_last is not
			// updated here.
			if (BrowserPanel != null &&
				Preference.browser_clear_cache &&
				DateTime.Now - Preference.browser_clear_last > TimeSpan.FromDays(Preference.browser_clear_span))
			{
				await BrowserPanel.ClearAllBrowserDataAsync();
			}
		}

		// ファイラの取得
		private FilerPanelClass CreateFilerPanel()
		{
			if (FilerPanel == null)
			{
				FilerPanel					=new FilerPanelClass(mTreeViewEx, xEvent);
				FilerPanel.Dock				=DockStyle.Fill;
				FilerPanel.DispMessage		+=DispMessage.Invoke;
				FilerPanel.DispError		+=DispError.Invoke;
				FilerPanel.DispNotFound		+=DispNotFound.Invoke;
				FilerPanel.DispFilerInfo	+=DispFilerInfo.Invoke;
				FilerPanel.StartDragDrop	+=StartDragDrop.Invoke;
				FilerPanel.SetAutoFocus		+=SetAutoFocus.Invoke;
				FilerPanel.ResetAutoFocus	+=ResetAutoFocus.Invoke;
				FilerPanel.EnableFocus		+=EnableFocus.Invoke;
				FilerPanel.EnableMainControls+=EnableMainControls.Invoke;
				FilerPanel.SelectTree		+=SelectTree.Invoke;
				FilerPanel.MoveCopyFiles	+=MoveCopyFiles.Invoke;
				FilerPanel.DoCommand		+=DoCommand.Invoke;
				FilerPanel.DragDropFromBrowser	+=DragDropFromBrowser.Invoke;
				FilerPanel.ListArea.MouseUp		+=OnMouseUp;
				FilerPanel.ListArea.MouseHover	+=OnMouseHover;
				// Called after all handlers are attached.
				FilerPanel.Setup();
			}
			return FilerPanel;
		}

		// 書き込み可能か
		private void EnableInputs()
		{
			bool	b;

			// Attribute acts as the writable flag: false makes the memo pad read-only.
			b	=NowFile.Attribute;

			// ファイルのときは拡張部分を表示する
			E2.Visible = L2.Visible = NowFile.IsFile;

			switch (NowPanel)
			{
			case PanelType.MemoPad:
				MemoPanel.MemoPad.IsReadOnly	= !b;
				MemoPanel.EnableControls(true);
				break;
			}

			DispAttribute(b);
		}

		// ファイルを変更する
		public void ChangeAttribute(bool new_attr)
		{
			// Does nothing unless the value actually changes. Before leaving the writable state,
			// the file is flushed so edits are saved.
			bool	org;

			if ((org = NowFile.Attribute) != new_attr)
			{
				if (org)
				{	// 保存する
					Flush();
				}
				// When a memo becomes read-only, its undo history is cleared and it is marked
				// clean. This uses MemoPanel without a null check, so it assumes a memo node is
				// always shown in a created memo panel.
				if (!new_attr && NowFile.type == FileType.Memo)
				{	// Undoクリアして変更無しにする
					MemoPanel.MemoPad.ClearHistory();
					MemoPanel.MemoPad.Document.IsDirty	=false;
				}

				NowFile.Attribute	=new_attr;
				EnableInputs();
				EnableMainControls();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Content is added before Header so that the Fill panel takes the space left below the
		/// top-docked Header.
		/// </summary>
		private void InitializeComponent()
		{
			Header	=new Panel();
			E1		=new TextBox();
			E2		=new TextBox();
			L1		=new Label();
			L2		=new Label();
			Content	=new Panel();
			Header.SuspendLayout();
			SuspendLayout();

			// Header
			Header.Controls.Add(E1);
			Header.Controls.Add(E2);
			Header.Controls.Add(L1);
			Header.Controls.Add(L2);
			Header.Dock			=DockStyle.Top;
			Header.Location		=new Point(0, 0);
			Header.Name			="Header";
			Header.Size			=new Size(233, 34);
			Header.TabIndex		=1;

			// E1
			E1.Anchor			=AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			E1.BorderStyle		=BorderStyle.None;
			E1.Location			=new Point(31, 9);
			E1.Name				="E1";
			E1.Size				=new Size(131, 12);
			E1.TabIndex			=1;

			// E2
			E2.Anchor			=AnchorStyles.Top | AnchorStyles.Right;
			E2.BorderStyle		=BorderStyle.None;
			E2.Location			=new Point(171, 9);
			E2.MaxLength		=250;
			E2.Name				="E2";
			E2.Size				=new Size(52, 12);
			E2.TabIndex			=2;

			// L1
			L1.Anchor			=AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			L1.BorderStyle		=BorderStyle.FixedSingle;
			L1.ImageAlign		=ContentAlignment.MiddleLeft;
			L1.Location			=new Point(5, 6);
			L1.Name				="L1";
			L1.Padding			=new Padding(3, 0, 0, 0);
			L1.Size				=new Size(160, 23);
			L1.TabIndex			=0;

			// L2
			L2.Anchor			=AnchorStyles.Top | AnchorStyles.Right;
			L2.BorderStyle		=BorderStyle.FixedSingle;
			L2.Location			=new Point(167, 6);
			L2.Name				="L2";
			L2.Size				=new Size(58, 23);
			L2.TabIndex			=3;

			// Content
			Content.Dock		=DockStyle.Fill;
			Content.Location	=new Point(0, 34);
			Content.Name		="Content";
			Content.Size		=new Size(233, 116);
			Content.TabIndex	=2;

			// PanelManagerClass
			AutoScaleMode		=AutoScaleMode.None;
			Controls.Add(Content);
			Controls.Add(Header);
			Name				="PanelManagerClass";
			Size				=new Size(233, 150);
			Header.ResumeLayout(false);
			Header.PerformLayout();
			ResumeLayout(false);
		}
	}
}
