/*
 * Static helpers that keep FileNode trees, the disk and the main window's views in step when files
 * are deleted, moved, copied or renamed. Setup must run first: it caches the main window's file
 * tree, panel manager, search panel and history, which most methods use without checks. Each tree
 * node's Name holds its full path; PathToFileNode searches by it, and moves and PostRename rewrite
 * it. Each change flows from the disk operation to the FileNode and then to the tree, the search
 * list, the filer panel and the window title.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SYRIREL
{
	//////////////////////////////////////////////////
	#region FileNodeTool

	// ファイルノードに係る処理群
	public class FileNodeTool
	{
		#region static メンバ変数

		// 基礎要素群
		static MainWindow			mWin;			// メインウインドウ
		static TreeViewEx			FileTree;		// ファイルツリー（左上のエクスプローラ風の部分）
		static PanelManagerClass	PanelMgr;		// パネルマネージャ
		static SearchPanelClass		SearchPanel;	// 検索結果一覧パネル
		static SelectHistory		History;		// ファイル選択履歴


		// 静的アイコンリスト（その後、拡張子ごとに ImageIndex が入れ替えられる）
		public static ImageList IconList;


		// アプリ用アイコンリスト
		public static ImageList AppIconList;

		#endregion
		//////////////////////////////////////////////////
		#region 初期化

		// 基礎要素の設定
		public static void Setup(MainWindow inWin)
		{
			mWin = inWin;
			FileTree = mWin.FileTree;
			PanelMgr = mWin.PanelMgr;
			SearchPanel = mWin.SearchPanel;
			History = mWin.History;
		}

		#endregion
		//////////////////////////////////////////////////
		#region アイコン変更

		// アイコンの変更
		public static void ChangeFileIcon(FileNode inFile)
		{
			// アイコンリストのインデックスを取得
			int ix = IconList.Images.IndexOfKey(inFile.Ext);
			// Icons are cached per extension. The first file with a new extension extracts its
			// icon and adds it under that key, and because Add appends, its index is Count - 1.
			// When extraction returns null, -1 is stored on the node and its tree item.
			if (ix < 0)
			{
				// キャッシング
				Image img = WinAPI.ExtractAssociatedIcon(inFile.FullPath);
				if (img != null)
				{
					IconList.Images.Add(inFile.Ext, img);
					ix = IconList.Images.Count - 1;
				}
			}

			// インデックスを反映
			inFile.tree.SelectedImageIndex = inFile.tree.ImageIndex = inFile.ImageIndex = ix;
		}

		// アプリケーションアイコン
		public static void SetAppIconIndex(AppFile inApp)
		{
			// A negative iconIndex marks an app that has not been resolved yet. Icons are cached
			// by the app's path, and a failed extraction leaves -1, so the lookup runs again on
			// the next call.
			if (inApp.iconIndex < 0)
			{
				// 登録済か
				int ix = AppIconList.Images.IndexOfKey(inApp.path);
				if (ix < 0)
				{
					// 作成して
					Image img = WinAPI.ExtractAssociatedIcon(inApp.path);
					if (img != null)
					{
						AppIconList.Images.Add(inApp.path, img);
						ix = AppIconList.Images.Count - 1;
					}
				}
				inApp.iconIndex = ix;
			}
		}

		#endregion
		//////////////////////////////////////////////////
		#region 削除

		// ゴミ箱へ
		public static void RemoveFiles(FileNode[] inFiles)
		{
			if (inFiles == null)
			{
				return;
			}

			List<FileNode> files = new List<FileNode>();
			// With several entries, any node lying under a selected folder is nulled out in the
			// caller's own array, so each path reaches the shell once. The separator prevents
			// false matches: for folder D:\m, D:\m\a.txt is dropped but D:\mx is kept.
			if (inFiles.Length > 1)
			{
				// フォルダとそのフォルダ内のファイルや、フォルダ同士の重複を削除する
				for (int i = 0; i < inFiles.Length; i++)
				{
					FileNode f = inFiles[i];
					if ((inFiles[i] != null) && f.IsFolder)
					{
						string fp = f.FullPath + Path.DirectorySeparatorChar;
						for (int j = 0; j < inFiles.Length; j++)
						{
							FileNode fi = inFiles[j];
							if ((inFiles[j] != null) && (fi != f) && fi.FullPath.StartsWith(fp))
							{
								inFiles[j] = null;
							}
						}
					}
				}

				// null以外の項目を登録する
				foreach (FileNode f in inFiles)
				{
					if (f != null)
					{
						files.Add(f);
					}
				}
			}
			else
			{
				files.AddRange(inFiles);
			}

			StringBuilder paths = new StringBuilder();

			FileTree.BeginUpdate();
			foreach (FileNode f in files)
			{
				// Root nodes are never detached or trashed.
				if (f.type != FileType.Root)
				{
					// Remove-type nodes skip detaching from the tree and parent list, but they are
					// still trashed when their file exists.
					if (f.type != FileType.Remove)
					{
						// ファイル選択済みチェック
						if (f == PanelMgr.NowFile)
						{
							// Clears the panel when the file being shown is deleted.
							PanelMgr.Reset();
						}

						// リストから削除する
						f.tree.Remove();
						f.parent.Items.Remove(f);
					}

					// ゴミ箱へ
					if (f.Exists)
					{
						// Each path ends with a NUL, and the extra NUL added below turns the
						// buffer into the double-NUL-terminated list that SHFileOperation expects
						// in pFrom.
						paths.Append(f.FullPath);
						paths.Append("\0");
					}
				}
			}
			FileTree.EndUpdate();

			// Mono は選択中の最後の項目を消すと何も選ばない（Windows は隣を選ぶ）
			if (FileTree.SelectedNode == null)
			{
				FileTree.SelectTree(null);
			}

			// 検索結果一覧リストから削除する
			SearchPanel.RemoveList();

			// エクスプローラー・お気に入りのファイル一覧からも削除
			if (PanelMgr.NowPanel == PanelType.Filer)
			{
				PanelMgr.FilerPanel.RemoveList();
			}

			// 履歴リストから削除する
			History.Remove();

			if (paths.Length > 0)
			{
				paths.Append("\0");

				// 一気に削除する
				MoveFilesToTrash(paths.ToString());
			}

			// お気に入り削除
			Preference.bookmarks_filenode.RemoveAll(x =>
			{
				// Bookmarks are pruned after the trash step, keeping only those whose file still
				// exists.
				return !x.Exists;
			});

			// ツリーにフォーカスを戻す
			mWin.Focus();
		}
		public static void RemoveFiles(FileNode inFile)
		{
			RemoveFiles(new FileNode[] { inFile });
		}

		#endregion
		//////////////////////////////////////////////////
		#region 移動・コピー

		// 複数ファイル/フォルダのMoveCopy
		public static async Task<FileNode[]> MoveCopyFiles(FileNode dst, string[] srcs, DragDropEffects effect)
		{
			// まず重複チェック
			string dstPath = dst.FullPath;
			// First pass: each source gets a MoveCopyParameter whose mode says how to treat a name
			// clash. The list is also passed to AutoFileTitle, so names chosen earlier in the same
			// batch are avoided.
			List<MoveCopyParameter> mcs = new List<MoveCopyParameter>();
			foreach (string src in srcs)
			{
				MoveCopyParameter mc = new MoveCopyParameter(src);

				// Copying into the source's own folder never asks. The title gets " - コピー"
				// appended and is tried plain first, then with (2), (3) and so on while that name
				// is taken.
				if ((effect == DragDropEffects.Copy) && Equ(Path.GetDirectoryName(src), dstPath))
				{
					// コピーで元と先のフォルダが同じとき
					mc.newTitle = AutoFileTitle(dstPath, mcs, string.Format("{0} - コピー", mc.newTitle), 2, mc.newExt);
					mc.mode = MoveCopyMode.Rename;
				}
				else if (ExistsSamePath(dstPath, mc.newTitle, mc.newExt))
				{
					// 元と先のフォルダが違うとき
					GetDupFile(mc, dst);
					// A clash in another folder marks the entry Replace, with dupFile set by
					// GetDupFile.
					mc.mode = MoveCopyMode.Replace;
				}
				mcs.Add(mc);
			}

			// ダイアログの表示
			if (mcs.Exists(x => { return (x.mode == MoveCopyMode.Replace); }))
			{
				// The dialog lets each clashing entry be changed; any answer other than OK cancels
				// the whole batch and returns an empty array.
				mWin.OnDispError("重複項目が見つかりました");

				// 名称の確認
				DupFileWindow f = new DupFileWindow(dst, mcs, effect);
				f.Owner = mWin;
				DialogResult dlg = f.ShowDialog();
				f.Dispose();

				if (dlg != DialogResult.OK)
				{
					return new FileNode[0];
				}

				// まず置換するファイルノードを削除する
				List<FileNode> rfiles = new List<FileNode>();
				foreach (MoveCopyParameter mc in mcs)
				{
					// Nodes being replaced are trashed before the transfer, so their target paths
					// are free.
					if ((mc.mode == MoveCopyMode.Replace) || (mc.mode == MoveCopyMode.ReplaceRename))
					{
						if (mc.dupFile != null)
						{
							rfiles.Add(mc.dupFile);
						}
					}
				}
				if (rfiles.Count > 0)
				{
					RemoveFiles(rfiles.ToArray());
				}
			}

			// ステータスバー用文字列決定
			string sEffect = GetEffectText(effect);

			// 移動
			string newPath;
			List<FileNode> theFiles = new List<FileNode>();
			FileNode theFile;

			FileTree.BeginUpdate();
			int index = 0;
			foreach (MoveCopyParameter mc in mcs)
			{
				mWin.OnDispMessage(string.Format("{0}中 {1} / {2}", sEffect, ++index, mcs.Count));
				// Skipped and conflicting entries are still counted in the progress text.
				if ((mc.mode == MoveCopyMode.Skip) || (mc.mode == MoveCopyMode.Conflict))
				{
					continue;
				}

				try
				{
					// 先のパス
					newPath = Path.Combine(dstPath, GetFileName(mc.newTitle, mc.newExt));

					// 元と先の拡張子が違う
					bool extChanged = !Equ(mc.newExt, mc.oldExt);

					if (FileTool.Exists(newPath))
					{
						// A target that still exists counts as a failure: the throw reaches the
						// catch below, which reports this entry and continues with the next.
						throw new Exception();
					}

					// Only the disk operation runs on the thread pool; the node and tree updates
					// follow after the await.
					await Task.Run(() =>
					{
						// FileTool.Move/Copyでは拡張子チェックを行わない
						if (effect == DragDropEffects.Move)
						{
							FileTool.Move(mc.oldPath, newPath);
						}
						else
						{
							FileTool.Copy(mc.oldPath, newPath);
						}
					});

					// A source already in the tree keeps its node on a move or is cloned on a
					// copy; otherwise a new node is created in dst.
					if ((theFile = PathToFileNode(mc.oldPath)) != null)
					{
						if (effect == DragDropEffects.Move)
						{
							// 移動だった場合
							// 子ツリー管理を取り除いて
							theFile.parent.Items.Remove(theFile);
							theFile.tree.Remove();

							// 名称を書き換え(変更なければ処理する意味なし）
							if ((mc.mode == MoveCopyMode.Rename) || (mc.mode == MoveCopyMode.ReplaceRename))
							{
								theFile.title = mc.newTitle;
								theFile.ext = mc.newExt;
								PostRename(theFile, extChanged);
							}

							// 先のフォルダに
							dst.AddItem(theFile);
							// Name is rewritten to the new path so that PathToFileNode finds the
							// moved node there.
							theFile.tree.Name = newPath;
						}
						else
						{
							// コピーだった場合
							// 複製を作って、
							theFile = theFile.Clone();

							// 名称変更
							if ((mc.mode == MoveCopyMode.Rename) || (mc.mode == MoveCopyMode.ReplaceRename))
							{
								theFile.title = mc.newTitle;
								if (extChanged)
								{
									theFile.ext = mc.newExt;
									// On a copy the type is recomputed only when the extension
									// changed; on a move PostRename does this.
									theFile.type = MemoSetTool.GetFileType(theFile.FileName);
								}
							}

							// 先のフォルダに作成
							dst.AddItem(theFile);
							await FileTree.Load(dst.tree.Nodes, theFile);
						}
					}
					else
					{
						// ファイルが見つからない場合新規作成
						theFile = mc.isFolder ? dst.AddFolder(mc.newTitle) : dst.AddFile(mc.newTitle, mc.newExt, MemoSetTool.GetFileType(mc.oldPath));

						await FileTree.Load(dst.tree.Nodes, theFile);
					}
					theFiles.Add(theFile);
				}
				catch
				{
					mWin.OnDispError(Path.GetFileName(mc.oldPath) + "を" + sEffect + "できません");
				}
			}
			if (theFiles.Count > 0)
			{
				// ツリーコントロールに送信
				FileNodeTool.Sort(dst, null, false);
			}
			FileTree.EndUpdate();

			if ((theFiles.Count > 0) && (effect == DragDropEffects.Move))
			{
				// 移動の場合
				// 検索結果一覧リストにも適用
				SearchPanel.RenameList(null);

				// タイトルの表示を更新しておく
				mWin.DispTitle();
			}

			// Only the entries that succeeded are returned.
			return theFiles.ToArray();
		}
		public static void GetDupFile(MoveCopyParameter mc, FileNode dst)
		{
			// Matching is case-insensitive, so A.TXT in dst matches a.txt. When dst has no such
			// child, a new Remove-type node is created for that name.
			if ((mc.dupFile = dst.Items.Find(d => { return Equ(d.Title, d.Ext, mc.newTitle, mc.newExt); })) == null)
			{
				mc.dupFile = new FileNode(FileType.Remove, dst, mc.newTitle, mc.newExt);
			}
		}

		#endregion
		//////////////////////////////////////////////////
		#region リネーム

		// リネーム
		public static bool RenameFile(FileNode inFile, string title, string ext)
		{
			// Both parts go through SafeFileName before any comparison, so a name that is
			// unchanged after cleaning returns false without touching the disk or the views.
			string ntitle = FileTool.SafeFileName(title);
			string next = FileTool.SafeFileName(ext);
			bool extChanged = inFile.Ext != next;

			if ((inFile.Title != ntitle) || extChanged)
			{
				// ここでリネームファイル名の文字列を作成
				// これで名称変更を行う
				string msg;
				// On success the node already holds the new title and ext. PostRename updates the
				// tree item and panel, Sort reorders the siblings and keeps the shown file
				// selected, and the search and filer lists follow.
				if (RenameCommon(inFile, ntitle, next, out msg))
				{
					// リネーム後の処理
					PostRename(inFile, extChanged);

					// ツリー上に反映
					FileNodeTool.Sort(inFile.parent, PanelMgr.NowFile, true);

					// 検索結果一覧リストにも反映
					SearchPanel.RenameList(inFile);

					// エクスプローラー・お気に入りのファイル一覧にも反映
					if (PanelMgr.NowPanel == PanelType.Filer)
					{
						PanelMgr.FilerPanel.RenameList(inFile);
					}

					// タイトルの表示を更新しておく
					mWin.DispTitle();
					mWin.OnDispMessage($"{inFile.FileName} にリネームしました");

					return true;
				}
				else
				{
					// On failure, the displayed name is restored when this is the shown file, and
					// msg names the cause.
					if (inFile == PanelMgr.NowFile)
					{
						// 変更不許可なので表示を戻す
						PanelMgr.DispName();
					}
					mWin.OnDispError($"{msg}エラー:{inFile.FileName}");
				}
			}
			return false;
		}
		public static bool RenameFile(FileNode inFile, string name)
		{
			// Only files are split at the last dot; a folder name is used whole as the title.
			string[] titleAndExt = SplitFileName(name, inFile.IsFile);
			return RenameFile(inFile, titleAndExt[0], titleAndExt[1]);
		}
		public static bool RenameCommon(FileNode inFile, string title, string ext, out string msg)
		{
			// A rename that only changes letter case passes the first test, because Equ ignores
			// case, even though a path with that name exists.
			if (Equ(inFile.Title, inFile.Ext, title, ext) || !ExistsSamePath(inFile.parent.FullPath, title, ext))
			{
				try
				{
					// リネーム2
					FileTool.Rename(inFile.FullPath, GetFileName(title, ext));

					// 名称だけ記憶しておく
					inFile.title = title;
					// title and ext are stored only after the disk rename succeeded.
					inFile.ext = ext;

					msg = String.Empty;
					return true;
				}
				catch
				{
					// 誰かが使用中
					msg = "使用中";
				}
			}
			else
			{
				// 名称の重複
				msg = "重複";
			}

			return false;
		}

		// リネーム処理後
		public static void PostRename(FileNode inFile, bool ext_changed)
		{
			// The old type is kept to tell whether the new extension also changed the type.
			FileType oldType = inFile.type;

			// リネーム
			inFile.tree.Text = inFile.FileName;
			inFile.tree.Name = inFile.FullPath;	// PathToFileNode の検索キー（移動と同じく）

			// 新しい拡張子でタイプが変わる場合
			if (ext_changed)
			{
				// 変更後はファイルと限らない
				inFile.type = MemoSetTool.GetFileType(inFile.FileName);

				// アイコン変更
				ChangeFileIcon(inFile);
				// The type may change with the extension, so the icon and text colour are
				// refreshed.
				inFile.tree.ForeColor = inFile.ForeColor;
			}

			// 選択中のファイルをリネームした場合
			if (inFile == PanelMgr.NowFile)
			{
				if (ext_changed)
				{
					// A new type needs a different panel, so the current one is saved and
					// reloaded; the same type only redisplays the name.
					if (oldType != inFile.type)
					{
						// 前回パネルを保存する
						PanelMgr.Save();

						// 再読み込み
						PanelMgr.Reload();
					}
					else
					{
						// メモセットで上の段にタイトルを再び出す
						PanelMgr.DispName();

						// 拡張子がメモセットなら記憶しておく
						if ((oldType == FileType.Memo) && (PanelMgr.NowPanel == PanelType.MemoPad))
						{
							PanelMgr.MemoPanel.ChangeMemoSet(String.Empty);
						}
					}
				}
				else
				{
					PanelMgr.DispName();
				}

				// 選択したパスを記憶しておく
				Preference.file_select_path = inFile.FullPath;
			}
		}

		// リネームのリスト反映
		public static void PostRenameList(FileNode parent)
		{
			// Re-sorts the parent inside its own BeginUpdate and refreshes the whole search list.
			Sort(parent, null, true);
			SearchPanel.RenameList(null);
		}

		#endregion
		//////////////////////////////////////////////////
		#region ファイルのパス取得

		// ファイルのパス作成して返す
		public static string[] GetFilePaths(FileNode[] inFiles)
		{
			List<string> p = new List<string>();
			foreach (FileNode f in inFiles)
			{
				p.Add(f.FullPath);
			}
			return p.ToArray();
		}

		#endregion
		//////////////////////////////////////////////////
		#region ゴミ箱の処理

		// ゴミ箱に入れる
		private static void MoveFilesToTrash(string files)
		{
			ShellFile.SHFILEOPSTRUCT lpFileOp = default(ShellFile.SHFILEOPSTRUCT);

			lpFileOp.hwnd = mWin.Handle;

			lpFileOp.wFunc = ShellFile.FOFunc.FO_DELETE;
			lpFileOp.pFrom = files;
			lpFileOp.pTo = null;
			// FO_DELETE with FOF_ALLOWUNDO sends the items to the Recycle Bin instead of deleting
			// them outright, with the main window as owner of any shell dialogs.
			lpFileOp.fFlags = ShellFile.FOFlags.FOF_ALLOWUNDO;
			lpFileOp.fAnyOperationsAborted = false;
			lpFileOp.hNameMappings = IntPtr.Zero;
			lpFileOp.lpszProgressTitle = "ファイルをゴミ箱へ移動中";

			// A nonzero result or an aborted operation is reported as one error for the whole
			// batch.
			if (ShellFile.SHFileOperation(ref lpFileOp) != 0 || lpFileOp.fAnyOperationsAborted)
			{
				mWin.OnDispError("ゴミ箱へ移動できません");
			}
		}

		#endregion
		//////////////////////////////////////////////////
		#region ファイル単独ユーティリティ

		// ファイルノードを判定する
		public static FileNode PathToFileNode(string inPath)
		{
			// Searches the whole tree, children included, for nodes whose Name equals the path,
			// and returns the first match's FileNode.
			TreeNode[] t = FileTree.Nodes.Find(inPath, true);
			return t != null && t.Length > 0 ? t[0].Tag as FileNode : null;
		}

		// ドラッグ状態判定
		public static void EnableMoveCopy(string dst, string[] srcs, DragEventArgs e)
		{
			bool b = false;
			// A right-button drag means copy; any other drag means move.
			DragDropEffects effect = Control.MouseButtons == MouseButtons.Right ? DragDropEffects.Copy : DragDropEffects.Move;
			foreach (string src in srcs)
			{
				// The drop is allowed when at least one source is allowed.
				b |= EnableMoveCopy(dst, src, effect);
			}
			e.Effect = !b ? DragDropEffects.None : effect;
		}
		private static bool EnableMoveCopy(string dst, string src, DragDropEffects effect)
		{
			// Refused: a move within the source's own folder, or dropping a folder on itself or on
			// a folder under it. Example: dst D:\a\b with src D:\a gives D:\a\b\ starting with
			// D:\a\, so it is refused; src D:\ab is not refused.
			return !((Equ(Path.GetDirectoryName(src), dst) && (effect == DragDropEffects.Move)) || (dst + Path.DirectorySeparatorChar).StartsWith(src + Path.DirectorySeparatorChar));
		}

		// 新しい名称を作成（年月日など使って）
		public static string AutoFileTitle(FileNode parent, string title, string ext)
		{
			// Expands the case-insensitive tags [now], [now:date], [now:time], [now:<y m d h s
			// pattern>], [num] and [num:<digits>], and leaves other text as it is. An empty title
			// becomes [now:date].
			Regex rex = new Regex(@"\[((?<key>now)(:(?<val>date|time|[-_ymdhs年月日時分秒]+))?|(?<key>num)(:(?<val>\d+))?)\]", RegexOptions.IgnoreCase);
			if (title.Length == 0)
			{
				title = "[now:date]";
			}
			int start = 1;
			string tit = rex.Replace(title, m =>
			{
				Group g = m.Groups["key"];
				if (g.Success)
				{
					string key = g.Value.ToLower();
					g = m.Groups["val"];
					string val = g.Success ? g.Value : "";
					switch (key)
					{
						case "now":
							return TextTool.DateTimeString(val);
						case "num":
							// The num tag also sets the first index tried when the name is made
							// unique.
							return TextTool.NumString(val, out start);
					}
				}
				return m.Value;
			});
			
			return AutoFileTitle(parent.FullPath, tit, start, ext);
		}
		private static string AutoFileTitle(string parent, string format, int index, string ext)
		{
			return AutoFileTitle(parent, null, format, index, ext);
		}

		// 重複しない名前を作る
		public static string AutoFileTitle(string parent, List<MoveCopyParameter> mcs, string format, int index, string ext)
		{
			// Names already planned in mcs count as taken, except Skip entries; with mcs null,
			// only the disk is checked.
			string tit;
			do
			{
				// A format containing {0 takes the counter on every try. Without one, the plain
				// text is tried first and ({0}) is appended for later tries. Example: with memo
				// taken and index 1, the tries are memo, memo(1), memo(2).
				if (format.Contains("{0"))
				{
					tit = String.Format(format, index++);
				}
				else
				{
					tit = format;
					format += "({0})";
				}
			} while (ExistsSamePath(parent, tit, ext) || ExistsSamePath(mcs, null, tit, ext));
			return tit;
		}

		// ファイル名の作成
		public static string GetFileName(string title, string ext)
		{
			// Example: (memo, txt) gives memo.txt; an empty ext gives memo.
			return ext.Length > 0 ? String.Format("{0}.{1}", title, ext) : title;
		}

		// タイトルと拡張子に分ける
		public static string[] SplitFileName(string name, bool isFile)
		{
			if (isFile)
			{
				int ix;
				// Splits at the last dot only when that dot is not the first character: a.b.txt
				// gives a.b and txt, and .profile stays whole as the title.
				if ((ix = name.LastIndexOf(".")) > 0)
				{
					return new string[] { name.Substring(0, ix), name.Substring(ix + 1) };
				}
			}
			return new string[] { name, "" };
		}

		#endregion
		//////////////////////////////////////////////////
		#region ファイラーの補助

		public static void SerializeFilerSelection(AuxFolder inAux)
		{
			StringBuilder sb = new StringBuilder();

			if (inAux.selects.Count > 0)
			{
				// The format is ;name1;name2;, so every name is enclosed in semicolons; an empty
				// selection gives an empty string.
				sb.Append(";");
				foreach (FileNode f in inAux.selects)
				{
					sb.Append(f.FileName);
					sb.Append(";");
				}
			}

			// テンポラリパラメータに記憶
			inAux.temp = sb.ToString();
		}
		public static void DeserializeFilerSelection(FileNode parent, AuxFolder inAux)
		{
			inAux.selects.Clear();

			// A child is selected again when its file name, enclosed in semicolons, appears in
			// temp, so a name that is only part of another name does not match.
			List<FileNode> fs = parent.Items.FindAll(f => { return inAux.temp.Contains(string.Format(";{0};", f.FileName)); });
			if (fs != null && fs.Count > 0)
			{
				inAux.selects.AddRange(fs);
			}
		}

		#endregion
		//////////////////////////////////////////////////

		// ソート
		public static void Sort(FileNode parent, FileNode selected, bool suspend)
		{
			if (parent.IsFolder)
			{
				// Sorting is skipped for zero or one item, but the tree children are still rebuilt
				// from Items.
				if (parent.Items.Count > 1)
				{
					// アイテム群を比較する
					parent.Items.Sort(new FileNodeComparer());
				}

				if (suspend)
				{
					FileTree.BeginUpdate();
				}
				// The tree children are replaced by the nodes of Items in their sorted order.
				parent.tree.Nodes.Clear();
				foreach (FileNode node in parent.Items)
				{
					parent.tree.Nodes.Add(node.tree);
				}
				if (suspend)
				{
					FileTree.EndUpdate();
				}

				if (selected != null)
				{
					FileTree.SelectTree(selected);
				}
			}
		}
		public static void Sort(FileNode selected)
		{
			// Re-sorts the siblings of selected and then selects it.
			Sort(selected.parent, selected, true);
		}

		// 処理名の文字列
		public static string GetEffectText(DragDropEffects e)
		{
			return e == DragDropEffects.Move ? "移動" : "コピー";
		}

		// 並び順IDの算出
		public static string CalcOrderID(FileNode node)
		{
			string r = string.Empty;
			FileNode f = node;
			// Builds a path of indices from the root down. Example: a file at index 3 in a folder
			// at index 0, under the root at index 1 of Preference.roots, gives 1\0\3\.
			while (f.type != FileType.Root)
			{
				r = string.Format("{0}\\{1}", f.parent.Items.IndexOf(f), r);
				f = f.parent;
			}
			r = string.Format("{0}\\{1}", Preference.roots.IndexOf(f), r);
			return r;
		}
		public static bool Equ(string a, string b)
		{
			// Current-culture, case-insensitive comparison, used for the name matches in this
			// class.
			return string.Equals(a, b, StringComparison.CurrentCultureIgnoreCase);
		}
		public static bool Equ(string t1, string e1, string t2, string e2)
		{
			return Equ(t1, t2) && Equ(e1, e2);
		}
		public static bool ExistsSamePath(string parent, string title, string ext)
		{
			// Checks the disk, not the tree.
			return FileTool.Exists(Path.Combine(parent, GetFileName(title, ext)));
		}
		public static bool ExistsSamePath(List<MoveCopyParameter> mcs, MoveCopyParameter me, string title, string ext)
		{
			return (mcs != null) && mcs.Exists(mc =>
			{
				// The entry me and any Skip entries are ignored.
				return (mc != me) && (mc.mode != MoveCopyMode.Skip) && Equ(mc.newTitle, mc.newExt, title, ext);
			});
		}
	}

	#endregion
}
