/*
 * Dialog listing the move or copy entries whose mode is Replace; the user can exclude entries by
 * unchecking them, rename them with F2, or auto-rename all of them. Each row's Tag carries its
 * MoveCopyParameter, whose title, extension and mode the handlers rewrite. After each edit or
 * check change, every row's mode is recomputed against the destination folder and the other
 * entries, and OK stays disabled while any row is in Conflict. Handlers are attached only in
 * OnWindowLoad, so filling the list in the constructor triggers no recomputation.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace SYRIREL
{
	public class DupFileWindow : Form
	{
		FileNode dst;
		string dstPath;
		List<MoveCopyParameter> mcs;
		string[] modeNames;
		bool block;

		private IContainer components;
		private Panel PNL;
		private ListView LV;
		private ColumnHeader C1;
		private ColumnHeader C2;
		private Button GB1;
		private Button GB2;
		private CheckBox CHK;
		private Button BTN;

		public DupFileWindow( FileNode d, List<MoveCopyParameter> m, DragDropEffects e )
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			LV.SmallImageList = FileNodeTool.IconList;
			// Indexed by the MoveCopyMode value cast to int, so the order of these names has to
			// follow the enum's.
			this.modeNames = new string[]{ "除外", "置換", "リネーム", "置換＆リネーム", "競合" };
			this.dst = d;
			this.dstPath = d.FullPath;
			this.mcs = m;
			this.Text = string.Format( "{0}先に同名項目が存在します", FileNodeTool.GetEffectText( e ) );
			this.ChangeButtonText( true );
			LV.BeginUpdate();
			foreach ( MoveCopyParameter mc in this.mcs )
			{
				if ( mc.mode == MoveCopyMode.Replace )
					LV.Items.Add( this.NewListItem( mc ) );
			}
			LV.EndUpdate();
			// The master box is ticked before Load attaches OnAllCheckChanged, so this does not
			// re-tick the rows.
			this.block = false;
			this.CHK.Checked = true;
		}

		private void OnWindowLoad( object sender, EventArgs e )
		{
			WinAPI.SetForegroundWindow( this.Handle );
			LV.KeyUp += new KeyEventHandler( OnListKeyUp );
			LV.AfterLabelEdit += new LabelEditEventHandler( OnListAfterLabelEdit );
			LV.ItemChecked += new ItemCheckedEventHandler( OnListItemChecked );
			this.CHK.CheckedChanged += new EventHandler( OnAllCheckChanged );
		}

		private ListViewItem NewListItem( MoveCopyParameter mc )
		{
			return new ListViewItem(
				new string[]{
					FileNodeTool.GetFileName( mc.newTitle, mc.newExt ),
					this.modeNames[ (int)(mc.mode) ]
				},
				this.GetImageIndex( mc )
			){
				Tag = mc,
				Checked = true
			};
		}
		private int GetImageIndex( MoveCopyParameter mc )
		{
			// Folders use icon 2; files use the icon keyed by their new extension, or -1 when the
			// list has no such key.
			return mc.isFolder
				? 2
				: LV.SmallImageList.Images.IndexOfKey( mc.newExt )
				;
		}

		private void OnListKeyUp( object sender, KeyEventArgs e )
		{
			if ( e.KeyCode == Keys.F2 && LV.SelectedItems.Count > 0 )
			{
				// Label editing is switched on only for an F2 edit and switched off again in
				// OnListAfterLabelEdit.
				LV.LabelEdit = true;
				LV.SelectedItems[ 0 ].BeginEdit();
			}
		}
		private void OnListAfterLabelEdit( object sender, LabelEditEventArgs e )
		{
			LV.LabelEdit = false;
			// Label is null when the edit is cancelled, and an empty name is ignored; otherwise
			// the name is split into title and extension, and every row is re-evaluated.
			if ( e.Label != null && e.Label.Length > 0 )
			{
				ListViewItem li = LV.Items[ e.Item ];
				MoveCopyParameter mc = (MoveCopyParameter)(li.Tag);
				string[] t = FileNodeTool.SplitFileName( e.Label, !mc.isFolder );
				Boolean extChanged = !FileNodeTool.Equ( mc.newExt, t[ 1 ] );
				mc.newTitle = t[ 0 ];
				mc.newExt = t[ 1 ];
				if ( extChanged ) li.ImageIndex = this.GetImageIndex( mc );
				this.EnableControls();
			}
		}
		private void EnableControls()
		{
			bool b = true;
			LV.BeginUpdate();
			foreach ( ListViewItem li in LV.Items )
				if ( this.UpdateMode( li ) == MoveCopyMode.Conflict )
					 b = false;
			LV.EndUpdate();
			this.GB1.Enabled = b;
		}
		private MoveCopyMode UpdateMode( ListViewItem inItem )
		{
			MoveCopyParameter mc = (MoveCopyParameter)(inItem.Tag);
			// Excluded rows keep their mode but are still repainted. Example: a row renamed to
			// b.txt becomes Conflict if another entry targets b.txt, ReplaceRename if only the
			// destination holds b.txt, and Rename if neither does.
			if ( mc.mode != MoveCopyMode.Exclude )
			{
				if ( FileNodeTool.ExistsSamePath( this.mcs, mc, mc.newTitle, mc.newExt ) )
				{
					mc.mode = MoveCopyMode.Conflict;
					WinAPI.SoundError();
				}
				else
				{
					if ( FileNodeTool.ExistsSamePath( this.dstPath, mc.newTitle, mc.newExt ) )
					{
						FileNodeTool.GetDupFile( mc, this.dst );
						mc.mode = FileNodeTool.Equ(
							mc.oldTitle, mc.oldExt,
							mc.newTitle, mc.newExt
						)
						? MoveCopyMode.Replace
						: MoveCopyMode.ReplaceRename;
					}
					else
						mc.mode = MoveCopyMode.Rename;
				}
			}
			this.DispMode( inItem, mc.mode );
			return mc.mode;
		}
		void DispMode( ListViewItem inItem, MoveCopyMode mode )
		{
			switch ( mode )
			{
			case MoveCopyMode.Exclude:
					inItem.ForeColor = Color.Gray;
				break;
			case MoveCopyMode.Conflict:
					inItem.ForeColor = Color.Red;
				break;
			case MoveCopyMode.Rename:
					inItem.ForeColor = Color.Blue;
				break;
			case MoveCopyMode.ReplaceRename:
					inItem.ForeColor = Color.BlueViolet;
				break;
			default:
					inItem.ForeColor = Control.DefaultForeColor;
				break;
			}
			inItem.SubItems[ 1 ].Text = this.modeNames[ (int)mode ];
		}
		/// <summary>
		/// Checking a row sets Conflict only as a non-Exclude value that UpdateMode then replaces;
		/// unchecking excludes the row. While block is set, recalculation is skipped.
		/// </summary>
		private void OnListItemChecked( object sender, ItemCheckedEventArgs e )
		{
			((MoveCopyParameter)(e.Item.Tag)).mode = e.Item.Checked ? MoveCopyMode.Conflict : MoveCopyMode.Exclude;
			if ( !this.block )
				this.EnableControls();
		}
		private void OnAllCheckChanged( object sender, EventArgs e )
		{
			bool b = CHK.Checked;
			LV.BeginUpdate();
			// block suppresses one recomputation per row while all boxes change; a single
			// EnableControls call follows.
			this.block = true;
			foreach ( ListViewItem li in LV.Items )
				li.Checked = b;
			this.block = false;
			LV.EndUpdate();
			this.EnableControls();
		}

		private void OnAutoRename( object sender, EventArgs e )
		{
			// The button's own text holds the toggle state: the label from ChangeButtonText(true)
			// contains the searched word, and the label from false does not.
			bool bRename = BTN.Text.Contains( "リネーム" );
			LV.BeginUpdate();
			foreach ( ListViewItem li in LV.Items )
			{
				MoveCopyParameter mc = (MoveCopyParameter)(li.Tag);
				if ( mc.mode != MoveCopyMode.Exclude )
				{
					if ( bRename )
					{
						// Auto-rename keeps the old extension and asks AutoFileTitle for a free
						// title, built from the old title plus a suffix and numbered from 2,
						// checked against the destination and the other entries.
						mc.newTitle = FileNodeTool.AutoFileTitle(
							this.dstPath,
							this.mcs,
							mc.oldTitle + " - コピー",
							2,
							mc.oldExt
						);
						mc.newExt = mc.oldExt;
						mc.mode = MoveCopyMode.Rename;
					}
					else
					{
						// Undo restores the original name and returns the row to Replace.
						mc.newTitle = mc.oldTitle;
						mc.newExt = mc.oldExt;
						FileNodeTool.GetDupFile( mc, this.dst );
						mc.mode = MoveCopyMode.Replace;
					}
					li.SubItems[ 0 ].Text = FileNodeTool.GetFileName( mc.newTitle, mc.newExt );
					this.DispMode( li, mc.mode );
				}
			}
			LV.EndUpdate();
			this.ChangeButtonText( !bRename );
		}
		void ChangeButtonText( bool b )
		{
			BTN.Text = "全項目を" + ( b ? "自動リネーム" : "元に戻す" );
		}

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.PNL = new System.Windows.Forms.Panel();
			this.BTN = new System.Windows.Forms.Button();
			this.CHK = new System.Windows.Forms.CheckBox();
			this.GB2 = new System.Windows.Forms.Button();
			this.GB1 = new System.Windows.Forms.Button();
			this.LV = new System.Windows.Forms.ListView();
			this.C1 = new System.Windows.Forms.ColumnHeader();
			this.C2 = new System.Windows.Forms.ColumnHeader();
			this.PNL.SuspendLayout();
			this.SuspendLayout();
			// 
			// PNL
			// 
			this.PNL.Controls.Add(this.BTN);
			this.PNL.Controls.Add(this.CHK);
			this.PNL.Controls.Add(this.GB2);
			this.PNL.Controls.Add(this.GB1);
			this.PNL.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.PNL.Location = new System.Drawing.Point( 0, 232 );
			this.PNL.Name = "PNL";
			this.PNL.Size = new System.Drawing.Size( 434, 30 );
			this.PNL.TabIndex = 1;
			// 
			// BTN
			// 
			this.BTN.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
			this.BTN.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.BTN.Location = new System.Drawing.Point( 55, 4 );
			this.BTN.Name = "BTN";
			this.BTN.Size = new System.Drawing.Size( 125, 22 );
			this.BTN.TabIndex = 1;
			this.BTN.UseVisualStyleBackColor = false;
			this.BTN.Click += new System.EventHandler(this.OnAutoRename);
			// 
			// CHK
			// 
			this.CHK.AutoSize = true;
			this.CHK.Location = new System.Drawing.Point( 8, 7 );
			this.CHK.Name = "CHK";
			this.CHK.Size = new System.Drawing.Size( 36, 16 );
			this.CHK.TabIndex = 0;
			this.CHK.Text = "↑";
			this.CHK.UseVisualStyleBackColor = true;
			// 
			// GB2
			// 
			this.GB2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.GB2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.GB2.Location = new System.Drawing.Point(353, 4);
			this.GB2.Name = "GB2";
			this.GB2.Size = new System.Drawing.Size(75, 23);
			this.GB2.TabIndex = 3;
			this.GB2.Text = "中止";
			this.GB2.UseVisualStyleBackColor = true;
			// 
			// GB1
			// 
			this.GB1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.GB1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.GB1.Location = new System.Drawing.Point(276, 4);
			this.GB1.Name = "GB1";
			this.GB1.Size = new System.Drawing.Size(75, 23);
			this.GB1.TabIndex = 2;
			this.GB1.Text = "実行";
			this.GB1.UseVisualStyleBackColor = true;
			// 
			// LV
			// 
			this.LV.CheckBoxes = true;
			this.LV.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
									this.C1,
									this.C2 } );
			this.LV.Dock = System.Windows.Forms.DockStyle.Fill;
			this.LV.Font = new System.Drawing.Font( "ＭＳ ゴシック", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)) );
			this.LV.FullRowSelect = true;
			this.LV.GridLines = true;
			this.LV.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.LV.HideSelection = false;
			this.LV.Location = new System.Drawing.Point( 0, 0 );
			this.LV.MultiSelect = false;
			this.LV.Name = "LV";
			this.LV.ShowGroups = false;
			this.LV.Size = new System.Drawing.Size( 434, 232 );
			this.LV.TabIndex = 0;
			this.LV.UseCompatibleStateImageBehavior = false;
			this.LV.View = System.Windows.Forms.View.Details;
			// 
			// C1
			// 
			this.C1.Text = "名前（F2キー：編集）";
			this.C1.Width = 300;
			// 
			// C2
			// 
			this.C2.Text = "動作モード";
			this.C2.Width = 130;
			// 
			// DupFileWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.GB2;
			this.ClientSize = new System.Drawing.Size( 434, 262 );
			this.Controls.Add( this.LV );
			this.Controls.Add( this.PNL );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DupFileWindow";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.OnWindowLoad);
			this.PNL.ResumeLayout( false );
			this.PNL.PerformLayout();
			this.ResumeLayout( false );

		}
		#endregion
	}
}
