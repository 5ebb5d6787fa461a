namespace SYRIREL
{
    partial class FilerPanelClass
    {
        private System.ComponentModel.IContainer components = null;

        public System.Windows.Forms.ToolStrip CmdBar;
        public ListViewEx ListArea;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.CmdBar = new System.Windows.Forms.ToolStrip();
            this.ListArea = new ListViewEx();
            this.SuspendLayout();
            // 
            // CmdBar
            // 
            this.CmdBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.CmdBar.Location = new System.Drawing.Point(0, 0);
            this.CmdBar.Name = "CmdBar";
            this.CmdBar.Padding = new System.Windows.Forms.Padding(5, 2, 5, 2);
            this.CmdBar.Size = new System.Drawing.Size(150, 25);
            this.CmdBar.Stretch = true;
            this.CmdBar.TabIndex = 0;
            // 
            // ListArea
            // 
            this.ListArea.AllowColumnReorder = true;
            this.ListArea.AllowDrop = true;
            this.ListArea.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ListArea.FullRowSelect = true;
            this.ListArea.GridLines = true;
            this.ListArea.HideSelection = false;
            this.ListArea.Location = new System.Drawing.Point(0, 25);
            this.ListArea.Name = "ListArea";
            this.ListArea.ShowItemToolTips = true;
            this.ListArea.Size = new System.Drawing.Size(150, 125);
            this.ListArea.TabIndex = 1;
            this.ListArea.UseCompatibleStateImageBehavior = false;
            this.ListArea.View = System.Windows.Forms.View.Details;
            // 
            // FilerPanelClass
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.ListArea);
            this.Controls.Add(this.CmdBar);
            this.Name = "FilerPanelClass";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
