/*
 * A scrollable user control that holds one PictureBox, loads image files into it, sizes it to
 * preset zoom steps or to the visible area, and lets the user pan by dragging with the left
 * button. The mouse handlers share the drag fields: MouseDown records the start point and the
 * scroll origin, MouseMove turns the distance moved into a new scroll position through SetScroll,
 * and MouseUp or MouseLeave ends the drag. DisplayImage resets the scroll and releases the
 * previous image before loading the next.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SYRIREL
{
    public class PictureBoxEx : UserControl
    {
        /// <summary>
        /// Drag state: mStart is the press point in screen coordinates, and mOrigin holds the
        /// scroll values at that moment.
        /// </summary>
        private bool mDrag;
        private Point mStart, mOrigin;

        private System.ComponentModel.IContainer components = null;
        public PictureBox Canvas;

        public HScrollProperties Scroll_X { get { return HorizontalScroll; } }
        public VScrollProperties Scroll_Y { get { return VerticalScroll; } }

        public PictureBoxEx()
        {
            this.InitializeComponent();
            this.mDrag = false;
        }

        /// <summary>
        /// Once this runs, Canvas is null, and ClearImage, DisplayImage, the resize methods and the
        /// mouse-down and mouse-move handlers use it without a check.
        /// </summary>
        public void DisposeCanvas()
        {
            if (Canvas != null)
            {
                if (Canvas.Image != null)
                {
                    Canvas.Image.Dispose();
                    Canvas.Image = null;
                }
                Canvas.Dispose();
                Canvas = null;
            }
        }

        /// <summary>
        /// Returning the current position keeps the view still when a child control takes focus,
        /// instead of scrolling to bring it into view.
        /// </summary>
        protected override Point ScrollToControl(Control activeControl)
        {
            return AutoScrollPosition;
        }

        private void Canvas_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && !mDrag) {
                mDrag = true;
                // Screen coordinates are used because scrolling moves the canvas, so a point
                // relative to it would shift during the drag.
                mStart = Canvas.PointToScreen(e.Location);
                mOrigin = new Point(Scroll_X.Value, Scroll_Y.Value);
                Cursor = Cursors.SizeAll;
            }
        }

        private void Canvas_MouseUp(object sender, MouseEventArgs e)
        {
            mDrag = false;
            Cursor = Cursors.Default;
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && mDrag) {
                Point p = Canvas.PointToScreen(e.Location);
                // The scroll moves opposite to the mouse so the picture follows the pointer:
                // origin (50,30), press at (200,200) and pointer now at (210,190) give scroll
                // (40,40).
                Point q = mOrigin;
                q.Offset(
                    mStart.X - p.X,
                    mStart.Y - p.Y
                );
                SetScroll(q);
            }
        }

        private void Canvas_MouseLeave(object sender, System.EventArgs e)
        {
            mDrag = false;
            Cursor = Cursors.Default;
        }

        public void SetScroll(Point p)
        {
            // Each value is clamped into Minimum..Maximum, because assigning an out-of-range Value
            // throws.
            Scroll_Y.Value = System.Math.Max(
                Scroll_Y.Minimum, System.Math.Min(
                    Scroll_Y.Maximum, p.Y
                ));
            Scroll_X.Value = System.Math.Max(
                Scroll_X.Minimum, System.Math.Min(
                    Scroll_X.Maximum, p.X
                ));
            Scroll_Y.Value = System.Math.Max(
                Scroll_Y.Minimum, System.Math.Min(
                    Scroll_Y.Maximum, p.Y
                ));
            Scroll_X.Value = System.Math.Max(
                Scroll_X.Minimum, System.Math.Min(
                    Scroll_X.Maximum, p.X
                ));
        }

        public void MatchSizeCanvas()
        {
            Canvas.Size = ClientSize;
        }

        public bool ResizeCanvas(int scale)
        {
            // A negative index or no loaded image leaves the size unchanged and returns false,
            // while an index past the end of Preference.viewer_scales fits the canvas to the
            // client area.
            if (scale >= 0 && Canvas.Image != null) {
                if (scale < Preference.viewer_scales.Length) {
                    // Entries are percentages, so 150 turns an 800x600 image into 1200x900.
                    var par = Preference.viewer_scales[scale] / 100.0;
                    Canvas.Size = new Size(
                        (int)(Canvas.Image.Width * par),
                        (int)(Canvas.Image.Height * par)
                    );
                }
                else MatchSizeCanvas();
                return true;
            }
            return false;
        }

        // 表示中の絵を外して解放する
        public void ClearImage()
        {
            var old = Canvas.Image;
            Canvas.Image = null;
            old?.Dispose();
        }

        public void DisplayImage(string path)
        {
            SetScroll(new Point(0, 0));
            ClearImage();

            try {
                using (var fs = new System.IO.FileStream(
                    path, System.IO.FileMode.Open, System.IO.FileAccess.Read
                ))
                {
                    if (path.EndsWith(".webp", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        using (var wp = new WebPWrapper.WebP()) Canvas.Image = wp.Load(fs);
                    } else {
                        // The file is copied into memory so it can close at the end of the using
                        // block, since an image from Image.FromStream needs its stream to stay
                        // readable.
                        var ms = new System.IO.MemoryStream();
                        fs.CopyTo(ms);
                        ms.Position = 0;
                        Canvas.Image = WinAPI.DrawableImage(Image.FromStream(ms));
                    }
                }
            } catch {
                // Any failure to open or decode leaves the canvas empty instead of throwing.
                Canvas.Image = null;
            }
        }

        public void Copy()
        {
            if (Canvas != null && Canvas.Image != null) {
                Clipboard.SetImage((Image)Canvas.Image.Clone());  // 表示中の絵は次の絵で解放する
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.Canvas = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.Canvas)).BeginInit();
            this.SuspendLayout();
            this.Canvas.Location = new Point(0, 0);
            this.Canvas.Name = "Canvas";
            this.Canvas.Size = new Size(100, 50);
            this.Canvas.SizeMode = PictureBoxSizeMode.Zoom;
            this.Canvas.TabIndex = 0;
            this.Canvas.TabStop = false;
            this.Canvas.MouseDown += new MouseEventHandler(Canvas_MouseDown);
            this.Canvas.MouseLeave += new System.EventHandler(Canvas_MouseLeave);
            this.Canvas.MouseMove += new MouseEventHandler(Canvas_MouseMove);
            this.Canvas.MouseUp += new MouseEventHandler(Canvas_MouseUp);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.Canvas);
            this.DoubleBuffered = true;
            this.Name = "PictureBoxEx";
            this.Size = new Size(200, 150);
            ((System.ComponentModel.ISupportInitialize)(this.Canvas)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
