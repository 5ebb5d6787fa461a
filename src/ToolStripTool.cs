using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SYRIREL
{
    class ToolStripTool
    {
        public static ImageList IconList = null;

        public static ContextMenuStrip NewContextMenuStrip()
        {
            ContextMenuStrip rc = new ContextMenuStrip();

            rc.ImageScalingSize = new Size(16, 16);
            rc.ImageList = IconList;

            return rc;
        }

        public static ToolStripSeparator NewToolStripSeparator()
        {
            return new ToolStripSeparator();
        }

        public static ToolStripButton NewToolStripButton(CommandType inType, IconType24 inIcon, EventHandler inEvent)
        {
            ToolStripButton rc = new ToolStripButton();

            rc.AutoToolTip = false;
            rc.DisplayStyle = ToolStripItemDisplayStyle.Image;
            rc.Tag = inType;

            rc.ImageIndex = (int)inIcon;
            rc.ToolTipText = Constants.GetTitle(inType);

            rc.Click += inEvent;

            return rc;
        }

        public static ToolStripComboBoxEx NewToolStripComboBox(CommandType inType, int inWidth, int inMax, string inTip, string[] inList)
        {
            ToolStripComboBoxEx rc = new ToolStripComboBoxEx();

            rc.ComboBox.Font = new Font(Preference.font_Name, 9.0f);
            if (inWidth != 0)
            {
                rc.AutoSize = false;
                rc.Width = inWidth;
                rc.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            }
            else
            {
                rc.AutoSize = true;
                rc.ComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                rc.ComboBox.DropDownWidth = Preference.search_dropdown_width;
            }
            rc.ComboBox.MaxDropDownItems = inMax;

            rc.Tag = inType;
            rc.ToolTipText = inTip;

            if (inList != null)
            {
                rc.Items.AddRange(inList);
                if (rc.ComboBox.DropDownStyle == ComboBoxStyle.DropDown)
                {
                    if (inList.Length > 0)
                    {
                        rc.SelectedIndex = 0;
                    }
                }
            }
            return rc;
        }

        public static ToolStripComboBoxEx NewToolStripComboBox(CommandType inType, int inMax, string inTip, string[] inList)
        {
            return ToolStripTool.NewToolStripComboBox(inType, 0, inMax, inTip, inList);
        }

        public static ToolStripDropDownButton NewToolStripDropDownButton(string inTip, IconType24 inIcon)
        {
            ToolStripDropDownButton rc = new ToolStripDropDownButton();

            rc.AutoToolTip = false;
            rc.DisplayStyle = ToolStripItemDisplayStyle.Image;

            rc.ToolTipText = inTip;
            rc.ImageIndex = (int)inIcon;

            return rc;
        }

        public static ToolStripDropDownButton NewToolStripDropDownButton(CommandType inType)
        {
            ToolStripDropDownButton rc = new ToolStripDropDownButton();

            rc.AutoToolTip = false;
            rc.DisplayStyle = ToolStripItemDisplayStyle.None;

            rc.Tag = inType;
            rc.ToolTipText = Constants.GetTitle(inType);

            return rc;
        }

        public static ToolStripSplitButton NewToolStripSplitButton(
            CommandType inType, IconType24 inIcon, EventHandler inEvent, ContextMenuStrip inMenu)
        {
            ToolStripSplitButton rc = new ToolStripSplitButton();

            rc.AutoToolTip = false;
            rc.DisplayStyle = ToolStripItemDisplayStyle.Image;

            rc.Tag = inType;
            rc.ToolTipText = Constants.GetTitle(inType);
            rc.ImageIndex = (int)inIcon;
            
            rc.ButtonClick += inEvent;
            rc.DropDown = inMenu;

            return rc;
        }

        public static ToolStripTextBoxEx NewToolStripTextBox()
        {
            ToolStripTextBoxEx rc = new ToolStripTextBoxEx();

            rc.Font = new Font(Preference.font_Name, 9.0f);
            rc.BorderStyle = BorderStyle.FixedSingle;

            return rc;
        }

        public static ToolStripMenuItem NewContextMenuItem(CommandType inType, bool shortcut, EventHandler inEvent)
        {
            ToolStripMenuItem rc = new ShortcutMenuItem();

            rc.Tag = inType;
            rc.Text = Constants.GetTitle(inType);
            rc.Click += inEvent;

            IconType24 index = IconType24.NULL;
            Keys keys = Keys.None;
            string text = "";

            switch (inType)
            {
                case CommandType.Rename:
                    keys = Keys.F2;
                    break;
                case CommandType.Refresh:
                    index = IconType24.Refresh;
                    keys = Keys.F6;
                    break;
                case CommandType.NewMemo:
                    index = IconType24.NewMemo;
                    keys = Keys.Control | Keys.N;
                    break;
                case CommandType.NewFolder:
                    index = IconType24.NewFolder;
                    keys = Keys.Control | Keys.Shift | Keys.N;
                    break;
                case CommandType.Trash:
                    index = IconType24.Trash;
                    keys = Keys.Delete;
                    break;
                case CommandType.GoBack:
                    index = IconType24.GoBack;
                    keys = Keys.Control | Keys.Oemcomma;
                    text = "Ctrl+<";
                    break;
                case CommandType.GoForward:
                    index = IconType24.GoForward;
                    keys = Keys.Control | Keys.OemPeriod;
                    text = "Ctrl+>";
                    break;
                case CommandType.GotoParent:
                    index = IconType24.GotoParent;
                    text = "Backslash";
                    break;
                case CommandType.ExpandAllTree:
                    index = IconType24.TreeView;
                    keys = Keys.Control | Keys.O;
                    break;
                case CommandType.ExpandLowerTree:
                    keys = Keys.Control | Keys.Shift | Keys.O;
                    break;
                case CommandType.CollapseOtherTree:
                    keys = Keys.Control | Keys.W;
                    break;
                case CommandType.CollapseLowerTree:
                    keys = Keys.Control | Keys.Shift | Keys.W;
                    break;
                case CommandType.Launch:
                    index = IconType24.Launch;
                    keys = Keys.Control | Keys.E;
                    break;
                case CommandType.CopyFileName:
                    index = IconType24.Copy;
                    keys = Keys.Control | Keys.Shift | Keys.C;
                    break;
                case CommandType.CopyFileTitle:
                    keys = Keys.Control | Keys.Alt | Keys.C;
                    break;
                case CommandType.CopyFullPath:
                    keys = Keys.Control | Keys.Shift | Keys.Alt | Keys.C;
                    break;
                case CommandType.Reload:
                    index = IconType24.Refresh;
                    keys = Keys.F5;
                    break;
                case CommandType.Save:
                    index = IconType24.Save;
                    keys = Keys.Control | Keys.S;
                    break;
                case CommandType.Undo:
                    index = IconType24.Undo;
                    keys = Keys.Control | Keys.Z;
                    break;
                case CommandType.Redo:
                    index = IconType24.Redo;
                    keys = Keys.Control | Keys.Y;
                    break;
                case CommandType.Copy:
                    index = IconType24.Copy;
                    keys = Keys.Control | Keys.C;
                    break;
                case CommandType.Cut:
                    index = IconType24.Cut;
                    keys = Keys.Control | Keys.X;
                    break;
                case CommandType.Paste:
                    index = IconType24.Paste;
                    keys = Keys.Control | Keys.V;
                    break;
                case CommandType.TrimLeadingSpace:
                    keys = Keys.Control | Keys.Shift | Keys.L;
                    break;
                case CommandType.TrimTrailingSpace:
                    keys = Keys.Control | Keys.Shift | Keys.R;
                    break;
                case CommandType.ConvertTabsToSpaces:
                    keys = Keys.Control | Keys.Shift | Keys.P;
                    break;
                case CommandType.ConvertSpacesToTabs:
                    keys = Keys.Control | Keys.Shift | Keys.T;
                    break;
                case CommandType.SortTextAsc:
                    keys = Keys.Control | Keys.Alt | Keys.A;
                    break;
                case CommandType.SortTextDesc:
                    keys = Keys.Control | Keys.Alt | Keys.D;
                    break;
                case CommandType.SortTextRev:
                    keys = Keys.Control | Keys.Alt | Keys.R;
                    break;
                case CommandType.RemoveEolCode:
                    keys = Keys.Control | Keys.Shift | Keys.J;
                    break;
                case CommandType.RemoveEmptyLines:
                    keys = Keys.Control | Keys.Shift | Keys.K;
                    break;
                case CommandType.UrlEncode:
                    keys = Keys.Control | Keys.Alt | Keys.U;
                    break;
                case CommandType.UrlDecode:
                    keys = Keys.Control | Keys.Shift | Keys.U;
                    break;
                case CommandType.HtmlEncode:
                    keys = Keys.Control | Keys.Alt | Keys.H;
                    break;
                case CommandType.HtmlDecode:
                    keys = Keys.Control | Keys.Shift | Keys.H;
                    break;
                case CommandType.SelectAll:
                    keys = Keys.Control | Keys.A;
                    break;
                case CommandType.CreatePhrase:
                    keys = Keys.Control | Keys.T;
                    break;
                case CommandType.SetWordWrap:
                    index = IconType24.WordWrap;
                    keys = Keys.Control | Keys.K;
                    break;
                case CommandType.Find:
                    index = IconType24.Find;
                    keys = Keys.Control | Keys.F;
                    break;
                case CommandType.FindNext:
                    index = IconType24.FindNext;
                    keys = Keys.F3;
                    break;
                case CommandType.FindPrev:
                    index = IconType24.FindPrev;
                    keys = Keys.Shift | Keys.F3;
                    break;
                case CommandType.ResetFind:
                    keys = Keys.Control | Keys.F3;
                    break;
                case CommandType.ReplaceFind:
                    index = IconType24.ReplaceFind;
                    keys = Keys.F4;
                    break;
                case CommandType.SearchWeb:
                    keys = Keys.Alt | Keys.F;
                    break;
                case CommandType.ZoomIn:
                    index = IconType24.ZoomIn;
                    keys = Keys.Control | Keys.Add;
                    text = "Ctrl+Num +";
                    break;
                case CommandType.ZoomOut:
                    index = IconType24.ZoomOut;
                    keys = Keys.Control | Keys.Subtract;
                    text = "Ctrl+Num -";
                    break;
                case CommandType.InsertOption_r:
                    keys = Keys.Alt | Keys.R;
                    break;
                case CommandType.InsertOption_n:
                    keys = Keys.Alt | Keys.N;
                    break;
                case CommandType.InsertOption_w:
                    keys = Keys.Alt | Keys.W;
                    break;
                case CommandType.InsertOption_q:
                    keys = Keys.Alt | Keys.Q;
                    break;
                case CommandType.InsertOption_i:
                    keys = Keys.Alt | Keys.I;
                    break;
                case CommandType.InsertOption_s:
                    keys = Keys.Alt | Keys.S;
                    break;
                case CommandType.InsertOption_m:
                    keys = Keys.Alt | Keys.M;
                    break;
                case CommandType.InsertOption_b:
                    keys = Keys.Alt | Keys.B;
                    break;
            }

            if (index != IconType24.NULL)
            {
                rc.ImageIndex = (int)index;
            }
            if (shortcut)
            {
                if (keys != Keys.None)
                {
                    rc.ShortcutKeys = keys;
                }
                if (text.Length > 0)
                {
                    rc.ShortcutKeyDisplayString = text;
                }
            }
            return rc;
        }

        public static ToolStripMenuItem NewContextMenuItem(string inName, Image inIcon, Keys inKeys, Object inPar, EventHandler inEvent)
        {
            ToolStripMenuItem rc = new ToolStripMenuItem();

            rc.Text = inName;
            rc.Tag = inPar;
            rc.Image = inIcon;
            rc.ShortcutKeys = inKeys;
            rc.Click += inEvent;

            return rc;
        }

        public static ToolStripMenuItem NewContextMenuItem(string inName, int index, Keys inKeys, Object inPar, EventHandler inEvent)
        {
            ToolStripMenuItem rc = new ToolStripMenuItem();

            rc.Text = inName;
            rc.Tag = inPar;
            rc.ImageIndex = index;
            rc.ShortcutKeys = inKeys;
            rc.Click += inEvent;

            return rc;
        }

        public static ToolStripMenuItem NewContextMenuItem(string inName, Keys inKeys, Object inPar, EventHandler inEvent)
        {
            return ToolStripTool.NewContextMenuItem(inName, null, inKeys, inPar, inEvent);
        }

        public static ToolStripMenuItem NewContextMenuItem(string inName, Object inPar, EventHandler inEvent)
        {
            return ToolStripTool.NewContextMenuItem(inName, Keys.None, inPar, inEvent);
        }

        public static ToolStripMenuItem NewContextMenuItem(string inName, IconType24 inIcon)
        {
            ToolStripMenuItem rc = new ToolStripMenuItem();

            if (inIcon != IconType24.NULL)
            {
                rc.ImageIndex = (int)inIcon;
            }
            rc.Text = inName;

            return rc;
        }

        public static ToolStripMenuItem NewContextMenuItem(string inName)
        {
            return ToolStripTool.NewContextMenuItem(inName, IconType24.NULL);
        }

        public static string EscapeMenuString(string inText)
        {
            return inText.Trim().Replace("&", "&&");
        }

        public static NativeContextMenuStrip CreateSubMenu(
              ToolStripDropDown parent, CommandType[] types, EventHandler inEvent
            , int offset
            )
        {
            ContextMenuStrip subMenu = new ContextMenuStrip();

            foreach (var type in types)
            {
                subMenu.Items.Add(NewContextMenuItem(type, false, inEvent));
            }
            subMenu.Items.Add(NewToolStripSeparator());
            subMenu.Items.Add(NewContextMenuItem("中止"));

            NativeContextMenuStrip nativeMenu = new NativeContextMenuStrip(offset);

            EventHandler assign = (s, e) =>
            {
                nativeMenu.AssignHandle(parent.Handle);
                nativeMenu.ShowContextMenu += (ev) =>
                {
                    ev.ContextMenuToShow = subMenu;
                };
            };
            parent.HandleCreated += assign;
            if (parent.IsHandleCreated) assign(parent, EventArgs.Empty);

            return nativeMenu;
        }
    }

    // Mono はコンテキストメニューのショートカットをフォーカスに関係なく最初に作られた項目へ送るので，
    // Windows と同じく，そのメニューを持つコントロール（またはその中）にフォーカスがある時だけ処理する
    class ShortcutMenuItem : ToolStripMenuItem
    {
        protected override bool ProcessCmdKey(ref Message m, Keys keyData)
        {
            ToolStripItem top = this;
            while (top.OwnerItem != null) top = top.OwnerItem;
            ContextMenuStrip menu = top.Owner as ContextMenuStrip;
            Control c = Control.FromChildHandle(m.HWnd);
            while (menu != null && c != null && c.ContextMenuStrip != menu) c = c.Parent;
            return (menu == null || c != null) && base.ProcessCmdKey(ref m, keyData);
        }
    }
}
