/*
 * Dialog for editing the root folders held in Preference.roots. The constructor copies each root
 * into the list view and keeps the FileNode in each item's Tag. The buttons add a folder, remove
 * the selected items or move them up and down, and only GO1 writes the list back, in its shown
 * order, before closing; GO2 closes without writing. Every selection change goes through
 * SelectListItem, which enables removal and the move buttons only while an item is selected. The
 * public b_add, b_del and b_move flags record which kinds of edit were made.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SYRIREL
{
	public class EditRootWindow : Form
	{
		////////////////////////////////
		#region 変数

		public bool b_add, b_del, b_move;
		/// <summary>
		/// While true, OnButtonClick ignores every click; SelectListItem sets it around its change
		/// of the buttons' Enabled state.
		/// </summary>
		private bool block;
		/// <summary>
		/// Click count of the last mouse-down on the list, so that mouse-up refreshes the buttons
		/// only for a single click.
		/// </summary>
		private int clicks;

		#endregion
		////////////////////////////////
		#region コンストラクタ

		public EditRootWindow()
		{
			// コンポーネントの初期化
			InitializeComponent();

			// ルートの読み込み
			LV.BeginUpdate();
			foreach (FileNode f in Preference.roots)
			{
				this.AddListItem(f);
			}
			LV.EndUpdate();

			// Flags start cleared, so loading the existing roots does not count as an edit.
			b_add = b_del = b_move = false;
		}

		#endregion
		////////////////////////////////
		#region オーバーライド

		protected override void OnShown(EventArgs e)
		{
			// リストの初期化
			if (LV.Items.Count > 0)
			{
				// Preselects the first root so the buttons start enabled; with an empty list
				// nothing is selected and SelectListItem disables them.
				LV.Items[0].Selected = true;
			}
			this.SelectListItem();
		}

		#endregion
		////////////////////////////////
		#region イベントハンドラ

		private void OnButtonClick(object sender, EventArgs e)
		{
			if (this.block)
			{
				return;
			}

			switch (((Control)sender).Name)
			{
				// 登録
				case "B01":
					// The folder picker starts at the first selected root's path, or at an empty
					// path when nothing is selected; a null result adds nothing.
					string s = this.LV.SelectedItems.Count > 0 ? ((FileNode)this.LV.SelectedItems[0].Tag).FullPath : string.Empty;
					if ((s = FileTool.MySelectFolder(s)) != null)
					{
						// 親子判定
						string stemp = s + System.IO.Path.DirectorySeparatorChar;
						foreach (ListViewItem item in LV.Items)
						{
							string s2 = ((FileNode)item.Tag).FullPath + System.IO.Path.DirectorySeparatorChar;
							// Both paths end with a separator before the prefix test, so a folder
							// inside, above or equal to a registered root is refused, while a
							// sibling sharing a prefix passes: C:\a\ is not a prefix of C:\ab\.
							if (s2.StartsWith(stemp) || (stemp.StartsWith(s2)))
							{
								MessageBox.Show("登録済みルートと重なりがあるので新規登録できません", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								return;
							}
						}
						// The new root goes right after the first selected item, or at the end
						// (see SelectedListIndex).
						this.InsertListItem(new FileNode(s));
						this.b_add = true;
					}
					break;

				// 解除
				case "B02":
					this.RemoveItems();
					this.b_del = true;
					break;

				// 上へ
				case "B03":
					this.MoveListItem(-1);
					this.b_move = true;
					break;

				// 下へ
				case "B04":
					this.MoveListItem(1);
					this.b_move = true;
					break;

				// 設定
				case "GO1":
					// Only here are the edits written back: the roots are replaced by the list's
					// items in their displayed order.
					Preference.roots.Clear();
					foreach (ListViewItem item in LV.Items)
					{
						Preference.roots.Add((FileNode)item.Tag);
					}
					this.Close();
					break;

				// 中止
				case "GO2":
					this.Close();
					break;
			}
		}

		private void OnListMouseDown(object sender, MouseEventArgs e)
		{
			this.clicks = e.Clicks;
		}
		private void OnListMouseUp(object sender, MouseEventArgs e)
		{
			if (this.clicks == 1)
			{
				this.SelectListItem();
			}
		}
		private void OnListKeyUp(object sender, KeyEventArgs e)
		{
			// Keys that move the selection refresh the button state; other keys do not.
			switch (e.KeyCode)
			{
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.End:
				case Keys.Home:
				case Keys.Up:
				case Keys.Down:
					this.SelectListItem();
					break;
			}
		}

		#endregion
		////////////////////////////////
		#region メソッド

		// インデックスにアイテムを挿入
		private void AddListItem(FileNode node)
		{
			this.LV.Items.Add(this.NewListItem(node));
		}
		private void InsertListItem(FileNode node)
		{
			// リストに挿入、選択する
			ListViewItem item = this.LV.Items.Insert(this.SelectedListIndex, this.NewListItem(node));

			// 複数選択に戻す
			this.LV.MultiSelect = false;
			// With MultiSelect off, selecting the new item leaves it as the only selected one;
			// multi-select is then turned back on.
			this.SelectListItem(item.Index);
			this.LV.MultiSelect = true;
		}
		private int SelectedListIndex
		{
			get
			{
				// Example: with item 2 selected the insert position is 3; with nothing selected
				// and 4 items it is 4, the end.
				return this.LV.SelectedItems.Count > 0 ? this.LV.SelectedItems[0].Index + 1 : this.LV.Items.Count;
			}
		}

		// リストのサブアイテム作成
		private ListViewItem NewListItem(FileNode node)
		{
			return new ListViewItem(new String[] { node.Title, node.FullPath }) { Tag = node, };
		}

		// 選択してるものをボタンに教える
		private void SelectListItem()
		{
			this.SelectListItem(this.LV.SelectedItems.Count > 0 ? this.LV.SelectedItems[0] : null);
		}
		private void SelectListItem(int index)
		{
			// リストの選択を変更して
			if (index >= 0 && index < this.LV.Items.Count)
			{
				ListViewItem f = this.LV.Items[index];
				f.Selected = true;
				f.EnsureVisible();

				this.SelectListItem(f);
			}
			else
			{
				// An out-of-range index, such as -1 after the last item is removed, disables the
				// buttons.
				this.SelectListItem(null);
			}
		}
		/// <summary>
		/// All three overloads end here: removal and both move buttons are enabled exactly when an
		/// item is given.
		/// </summary>
		private void SelectListItem(ListViewItem item)
		{
			this.block = true;
			this.B02.Enabled = this.B03.Enabled = this.B04.Enabled = item != null;
			this.block = false;
		}

		// アイテムの削除
		private void RemoveItems()
		{
			// The first selected index is kept so the selection stays near the same place.
			// Example: removing the last of 5 items, at index 4, leaves 4 items and Math.Min(4, 3)
			// selects index 3; an emptied list gives -1.
			int idx = LV.SelectedItems[0].Index;

			this.LV.BeginUpdate();
			foreach (ListViewItem item in this.LV.SelectedItems)
			{
				item.Remove();
			}
			this.LV.EndUpdate();

			// 選択済み項目の操作
			this.SelectListItem(Math.Min(idx, this.LV.Items.Count - 1));
			this.LV.Focus();
		}

		// 上または下に移動
		private ListViewItem MoveListItem(int direction)
		{
			// 選択したアイテムのインデックス
			int[] indices = new int[this.LV.SelectedIndices.Count];
			this.LV.SelectedIndices.CopyTo(indices, 0);
			if (direction > 0)
			{
				// A downward move runs from the bottom up, so each stored index still names its
				// item when its turn comes; going top down would move the same item twice.
				Array.Reverse(indices);
			}

			int ix;
			int first = indices[0];
			ListViewItem item;

			// 移動する選択アイテムごとに
			int max = this.LV.Items.Count - 1;
			this.LV.BeginUpdate();
			foreach (int idx in indices)
			{
				// 適切な移動か？
				ix = idx + direction;
				// The loop stops at the first item that would leave the list, so if the leading
				// item is already at the edge nothing moves.
				if (ix < 0 || ix > max)
				{
					break;
				}

				// 項目を選択、移動（Mono は Items[] への代入ではサブ項目を描き直さないので，抜いて入れ直す）
				item = this.LV.Items[idx];
				this.LV.Items.RemoveAt(idx);
				this.LV.Items.Insert(ix, item);

				this.LV.Items[ix].Selected = true;
				// Only the item that led the selection is scrolled into view.
				if (idx == first)
				{
					this.LV.Items[ix].EnsureVisible();
				}
			}
			this.LV.EndUpdate();

			// 選択中の項目を返す
			return this.LV.SelectedItems.Count > 0 ? this.LV.SelectedItems[0] : null;
		}

		#endregion
		////////////////////////////////
		#region デザイナ 部品の宣言/配置

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components;

		private void InitializeComponent()
		{
			this.LV = new System.Windows.Forms.ListView();
			this.col1 = new System.Windows.Forms.ColumnHeader();
			this.col2 = new System.Windows.Forms.ColumnHeader();
			this.B01 = new System.Windows.Forms.Button();
			this.B04 = new System.Windows.Forms.Button();
			this.B03 = new System.Windows.Forms.Button();
			this.B02 = new System.Windows.Forms.Button();
			this.GO2 = new System.Windows.Forms.Button();
			this.GO1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LV
			// 
			this.LV.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.col1,
            this.col2});
			this.LV.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.LV.FullRowSelect = true;
			this.LV.GridLines = true;
			this.LV.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.LV.HideSelection = false;
			this.LV.Location = new System.Drawing.Point(11, 12);
			this.LV.Name = "LV";
			this.LV.ShowItemToolTips = true;
			this.LV.Size = new System.Drawing.Size(200, 162);
			this.LV.TabIndex = 0;
			this.LV.UseCompatibleStateImageBehavior = false;
			this.LV.View = System.Windows.Forms.View.Details;
			this.LV.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnListKeyUp);
			this.LV.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnListMouseDown);
			this.LV.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnListMouseUp);
			// 
			// col1
			// 
			this.col1.Text = "タイトル";
			this.col1.Width = 100;
			// 
			// col2
			// 
			this.col2.Text = "フォルダパス";
			this.col2.Width = 300;
			// 
			// B01
			// 
			this.B01.Location = new System.Drawing.Point(217, 12);
			this.B01.Name = "B01";
			this.B01.Size = new System.Drawing.Size(60, 20);
			this.B01.TabIndex = 1;
			this.B01.Text = "登録";
			this.B01.UseVisualStyleBackColor = true;
			this.B01.Click += new System.EventHandler(this.OnButtonClick);
			// 
			// B04
			// 
			this.B04.Location = new System.Drawing.Point(248, 54);
			this.B04.Name = "B04";
			this.B04.Size = new System.Drawing.Size(29, 20);
			this.B04.TabIndex = 4;
			this.B04.Text = "▼";
			this.B04.UseVisualStyleBackColor = true;
			this.B04.Click += new System.EventHandler(this.OnButtonClick);
			// 
			// B03
			// 
			this.B03.Location = new System.Drawing.Point(217, 54);
			this.B03.Name = "B03";
			this.B03.Size = new System.Drawing.Size(29, 20);
			this.B03.TabIndex = 3;
			this.B03.Text = "▲";
			this.B03.UseVisualStyleBackColor = true;
			this.B03.Click += new System.EventHandler(this.OnButtonClick);
			// 
			// B02
			// 
			this.B02.Location = new System.Drawing.Point(217, 33);
			this.B02.Name = "B02";
			this.B02.Size = new System.Drawing.Size(60, 20);
			this.B02.TabIndex = 2;
			this.B02.Text = "解除";
			this.B02.UseVisualStyleBackColor = true;
			this.B02.Click += new System.EventHandler(this.OnButtonClick);
			// 
			// GO2
			// 
			this.GO2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.GO2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.GO2.Location = new System.Drawing.Point(202, 180);
			this.GO2.Name = "GO2";
			this.GO2.Size = new System.Drawing.Size(75, 23);
			this.GO2.TabIndex = 6;
			this.GO2.Text = "中止";
			this.GO2.UseVisualStyleBackColor = true;
			this.GO2.Click += new System.EventHandler(this.OnButtonClick);
			// 
			// GO1
			// 
			this.GO1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.GO1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.GO1.Location = new System.Drawing.Point(124, 180);
			this.GO1.Name = "GO1";
			this.GO1.Size = new System.Drawing.Size(75, 23);
			this.GO1.TabIndex = 5;
			this.GO1.Text = "設定";
			this.GO1.UseVisualStyleBackColor = true;
			this.GO1.Click += new System.EventHandler(this.OnButtonClick);
			// 
			// EditRootWindow
			// 
			this.AcceptButton = this.GO1;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.GO2;
			this.ClientSize = new System.Drawing.Size(284, 211);
			this.Controls.Add(this.GO2);
			this.Controls.Add(this.GO1);
			this.Controls.Add(this.B04);
			this.Controls.Add(this.B03);
			this.Controls.Add(this.B02);
			this.Controls.Add(this.B01);
			this.Controls.Add(this.LV);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditRootWindow";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ルートの編集";
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.ListView LV;
		/// <summary>
		/// OnButtonClick dispatches on these controls' Name strings, so renaming one means changing
		/// its case label too.
		/// </summary>
		private System.Windows.Forms.Button B01;
		private System.Windows.Forms.Button B04;
		private System.Windows.Forms.Button B03;
		private System.Windows.Forms.Button B02;
		private System.Windows.Forms.Button GO2;
		private System.Windows.Forms.Button GO1;
		private System.Windows.Forms.ColumnHeader col1;
		private System.Windows.Forms.ColumnHeader col2;

		#endregion
	}
}
