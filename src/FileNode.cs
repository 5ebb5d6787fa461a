/*
 * Models one entry in a tree of folders and files as a node that holds its title, extension,
 * parent link and an auxiliary record: AuxFolder for folder and root nodes, AuxFile for all
 * others. No path is stored; FullPath rebuilds one on each call by walking the parent links.
 * Folder nodes keep their children in the AuxFolder item list. NewFolder, NewMemo and NewFavorite
 * build the child node first, create its file or folder at the node's FullPath and then add it.
 * AddFolder, AddFile and AddItem only attach nodes in memory and touch no files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Drawing;
using System.Windows.Forms;

namespace SYRIREL
{
    public class FileNode
    {
        //現在のファイルノードの指す内容
        public FileType type;       //ノード内容
        public string title;        //タイトル（拡張子抜きファイル名）
        public string ext;          //拡張子

        //アイコンは実際のファイルタイプと異なることがある
        public int image;           //アイコンイメージ
        public FileNode parent;     //親ノード
        public TreeNode tree;       //TreeListNode
        public AuxBase aux;         //添付情報
        public string OrderID;

        /// <summary>
        /// Folder and root nodes get an AuxFolder and every other type gets an AuxFile, which
        /// decides whether Items can be used on the node later.
        /// </summary>
        public FileNode(FileType inType, FileNode inParent, string inTitle, string inExt)
        {
            //ノードを指定して新規作成
            type = inType;      //ノードタイプ
            parent = inParent;  //親ノードのアドレス
            title = inTitle;    //タイトル
            ext = inExt;        //拡張子
            image = -1;
            // Only file nodes drop a leading dot, so a file given ".txt" stores "txt" while a
            // folder keeps its extension as given.
            if (IsFile && ext.StartsWith(".")) ext = ext.Substring(1);
            tree = null;

            if (IsFolder) aux = new AuxFolder();
            else aux = new AuxFile();
        }

        /// <summary>
        /// Builds a detached Root node from a path. For "C:\" the title becomes "C:". For
        /// "C:\work\a.txt" the title is "a.txt" with an empty extension, and the parent is a
        /// separate Other node whose title is "C:\work".
        /// </summary>
        public FileNode(string inPath) : this(FileType.Root, null, "", "")
        {
            //パスを指定して新規作成
            FileNode argp = new FileNode(FileType.Other, null, "", "");
            if (inPath.EndsWith(":"))
            {
                //ドライブパス
                title = inPath;
            }
            else if (inPath.EndsWith(":\\"))
            {
                //ドライブルートパス
                title = inPath.Substring(0, inPath.Length - 1);
            }
            else
            {
                //それ以外のパス
                argp.title = Path.GetDirectoryName(inPath);
                title = Path.GetFileName(inPath);
            }
            // Because this node is itself of type Root, Root returns it at once, while FullPath
            // still climbs into the Other node to prepend the directory.
            parent = argp;
        }

        //クローン
        public FileNode Clone()
        {
            // The copy has no parent, no tree node and an image of -1. Only type, title, extension
            // and the cloned aux record carry over.
            return new FileNode(type, null, title, ext) { aux = aux.Clone() };
        }

        //タイトル
        public string Title
        {
            get { return title; }
        }

        //拡張子
        public string Ext
        {
            get { return ext; }
        }

        //ルートノード
        public FileNode Root
        {
            //ルートノードを取得する
            get
            {
                // Some ancestor must be of type Root, because the loop does not stop at a null
                // parent.
                FileNode argp = this;
                while (argp.type != FileType.Root) argp = argp.parent;
                return argp;
            }
        }

        //フルパス
        public String FullPath
        {
            //パスを含めたファイル名を取得する
            get
            {
                FileNode argp;
                // Each ancestor with a non-empty file name is put in front, with its trailing
                // separators trimmed and exactly one separator added. A root named "C:\" therefore
                // gives "C:\a.txt" and not a doubled separator.
                string argstr = this.FileName;
                argp = this;
                while ((argp = argp.parent) != null)
                {
                    if (argp.FileName.Length > 0)
                    {
                        argstr = String.Format("{0}{1}{2}", argp.FileName.TrimEnd(Path.DirectorySeparatorChar), Path.DirectorySeparatorChar, argstr);
                    }
                }
                return argstr;
            }
        }

        //ファイル名
        public string FileName
        {
            //ファイル名（拡張子つき）を返す
            get { return FileNodeTool.GetFileName(Title, Ext); }
        }

        //存在
        public bool Exists
        {
            get { return FileTool.Exists(FullPath); }
        }

        //フォルダかどうか
        public bool IsFolder
        {
            // Root counts as a folder, so it gets an AuxFolder and can hold Items.
            get { return (type == FileType.Folder || type == FileType.Root); }
        }

        //ファイルかどうか
        public bool IsFile
        {
            get { return !IsFolder; }
        }

        //編集禁止ファイルかどうか
        public bool Attribute
        {
            get { return FileTool.GetAttribute(FullPath); }
            set { FileTool.SetAttribute(FullPath, value); }
        }

        //マザーフォルダ
        public FileNode Mother
        {
            // Gives the folder that contains a file, or the node itself when it is a folder.
            get { return (IsFile ? parent : this); }
        }

        //アイコン
        public int ImageIndex
        {
            // Root and Folder always get fixed icons 0 and 2. Any other type uses the stored
            // image, which stays -1 until ImageIndex is set.
            get
            {
                int cIndex = -1;
                switch (type)
                {
                    case FileType.Root:
                        cIndex = 0;
                        break;
                    case FileType.Folder:
                        cIndex = 2;
                        break;
                    default:
                        cIndex = image;
                        break;
                }
                return cIndex;
            }
            set { image = value; }
        }

        //前景色
        public Color ForeColor
        {
            get
            {
                Color cColor;
                switch (this.type)
                {
                    case FileType.Memo:
                        cColor = Preference.color_fg_memo;
                        break;
                    case FileType.Picture:
                        cColor = Preference.color_fg_pict;
                        break;
                    case FileType.Browser:
                        cColor = Preference.color_fg_browse;
                        break;
                    case FileType.Other:
                        cColor = Preference.color_fg_other;
                        break;
                    // Root, Folder and any type not listed here all get the folder color.
                    default:
                        cColor = Preference.color_fg_folder;
                        break;
                }
                return cColor;
            }
        }

        //子アイテム
        public List<FileNode> Items
        {
            // Works only on nodes whose aux is an AuxFolder. On a file node the cast throws
            // InvalidCastException.
            get { return ((AuxFolder)aux).items; }
            set { ((AuxFolder)aux).items = value; }
        }

        //子アイテムを全て削除する
        public void Clear()
        {
            // The IsFolder check keeps Clear from reaching the Items cast on file nodes.
            if (IsFolder) Items.Clear();
        }

        //フォルダ新規作成
        public FileNode NewFolder(string inTitle)
        {
            // The node is built before the folder is created so that its FullPath already includes
            // this folder's path.
            FileNode argp = new FileNode(FileType.Folder, this, inTitle, "");
            FileTool.CreateFolder(argp.FullPath);
            Items.Add(argp);
            return argp;
        }

        //メモ新規作成
        public FileNode NewMemo(string inName)
        {
            string[] cName;
            FileNode argp;
            cName = FileNodeTool.SplitFileName(inName, true);
            argp = new FileNode(FileType.Memo, this, cName[0], cName[1]);
            // Writes an empty file with the configured encoding before the node is added.
            FileTool.Save(argp.FullPath, "", Preference.file_encode);
            Items.Add(argp);
            return argp;
        }

        //お気に入り新規作成
        public FileNode NewFavorite(string inTitle, string inURL)
        {

            // The file type is looked up from a dummy ".url" name, so favorites get whatever type
            // that extension maps to.
            FileNode argp = new FileNode(MemoSetTool.GetFileType("x.url"), this, FileNodeTool.AutoFileTitle(this, inTitle, "url"), "url");
            // Writes an Internet shortcut in INI form and closes the file before the node is
            // added. An existing file at that path is overwritten.
            using (StreamWriter sw = new StreamWriter(argp.FullPath))
            {
                //ファイル作成
                sw.WriteLine("[InternetShortcut]");
                sw.WriteLine("URL=" + inURL);
            }
            Items.Add(argp);
            return argp;
        }

        //リストファイルから利用されるフォルダ作成
        public FileNode AddFolder(string inPath)
        {
            // Only the last path segment is kept as the title, and nothing is created on disk.
            FileNode argp = new FileNode(FileType.Folder, this, Path.GetFileName(inPath), "");
            Items.Add(argp);
            return argp;
        }

        //リストファイルから利用される新規作成（内容なしファイル）
        public FileNode AddFile(string inPath, FileType inType)
        {
            string cTitle, cExt;
            // GetExtension keeps the dot, which the constructor strips for file types. For
            // example, "a.txt" gives title "a" and extension "txt".
            cTitle = Path.GetFileNameWithoutExtension(inPath);
            cExt = Path.GetExtension(inPath);
            return AddFile(cTitle, cExt, inType);
        }

        public FileNode AddFile(string inTitle, string inExt, FileType inType)
        {
            //ツリーリストから利用される新規作成（内容なしファイル）
            FileNode argp = new FileNode(inType, this, inTitle, inExt);
            Items.Add(argp);
            return argp;
        }

        //アイテムを付け加える（リストファイル用）
        public FileNode AddItem(FileNode inFile)
        {
            // Reparents the node but does not remove it from its previous parent's Items.
            inFile.parent = this;
            this.Items.Add(inFile);
            return inFile;
        }
    }
}
