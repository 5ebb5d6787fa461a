/*
 * A ToolStrip item that hosts a ComboBox. It exposes the combo's index and items, and re-raises
 * the combo's KeyUp, KeyPress and SelectedIndexChanged events with the host item as sender.
 * Auto-size instances measure the owning strip in GetPreferredSize and take an equal share of the
 * width left over by the other items. OnBoundsChanged then pushes the width they are given down to
 * the inner ComboBox.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace SYRIREL
{
    public class ToolStripComboBoxEx : ToolStripControlHost
    {
        public ToolStripComboBoxEx() : base(new ComboBox())
        {
        }

        public ComboBox ComboBox
        {
            get
            {
                // Control is the ComboBox passed to the base constructor.
                return (Control as ComboBox);
            }
        }

        public int SelectedIndex
        {
            get
            {
                return ComboBox.SelectedIndex;
            }
            set
            {
                ComboBox.SelectedIndex = value;
            }
        }

        public ComboBox.ObjectCollection Items
        {
            get
            {
                return ComboBox.Items;
            }
        }

        #region sizer

        /// <summary>
        /// Fixed-size items return their own Size, and hidden ones return zero width. Otherwise the
        /// width starts at the strip's display width, minus the overflow button when it is shown.
        /// Every other available item subtracts its width and margins, while each visible auto-size
        /// ComboBoxEx subtracts only its margins and is counted. The rest is split evenly. For
        /// example: 400 minus a 30-wide button with 4 margin, minus two combos with 2 margin each,
        /// gives 362, which divides to 181 each. Only the height comes from the base size.
        /// </summary>
        public override Size GetPreferredSize(Size constrainingSize)
        {
            // Use the default size if the text box is on the overflow menu
            // or is on a vertical ToolStrip.
            if (IsOnOverflow || Owner.Orientation == Orientation.Vertical)
            {
                return DefaultSize;
            }

            // Mono は AutoSize でない項目にも問い合わせる（Windows はその Size を使う）
            if (!AutoSize)
            {
                return Size;
            }

            if (!this.Visible)
            {
                return new Size(0, this.Height);
            }

            int freeWid = this.Owner.DisplayRectangle.Width;
            if (this.Owner.OverflowButton.Visible)
            {
                freeWid -= this.Owner.OverflowButton.Width;
                freeWid -= this.Owner.OverflowButton.Margin.Horizontal;
            }

            int count = 0;

            foreach (ToolStripItem i in Owner.Items)
            {
                // Mono は前回のはみ出しを残したまま問い合わせる（Windows は配置を戻してから）ので全項目を数える
                //if (!i.IsOnOverflow)
                {
                    if (i is ToolStripComboBoxEx && i.AutoSize == true)
                    {
                        if (i.Visible)
                        {
                            // This item is itself in Owner.Items, so it counts as one of the
                            // combos sharing the space.
                            count++;
                            freeWid -= i.Margin.Horizontal;
                        }
                    }
                    else if (i.Available)
                    {
                        freeWid -= i.Width;
                        freeWid -= i.Margin.Horizontal;
                    }
                }
            }

            if (count > 1)
            {
                // Integer division, so any remainder pixel is dropped. With a single combo it
                // receives the whole remainder.
                freeWid /= count;
            }

            Size rc = base.GetPreferredSize(constrainingSize);

            rc.Width = freeWid;

            return rc;
        }

        // Mono は配置した幅を中のコンボボックスに渡さない（Windows は渡す）
        protected override void OnBoundsChanged()
        {
            ComboBox.Width = Width;
            base.OnBoundsChanged();
        }

        #endregion

        #region hosting stuff
        /// <summary>
        ///    <para> 
        ///       Subscribes events from the hosted control.
        ///    </para>
        /// </summary>
        /// <param name='control'>
        ///    The control from which to subscribe events.
        /// </param>
        protected override void OnSubscribeControlEvents(Control control)
        {
            // Each handler attached here is detached in OnUnsubscribeControlEvents. Removing a
            // freshly created delegate works because delegates compare equal by target and method.
            base.OnSubscribeControlEvents(control);
            ComboBox comboBox = (ComboBox)control;
            comboBox.KeyUp += new KeyEventHandler(OnKeyUpEx);
            comboBox.KeyPress += new KeyPressEventHandler(OnKeyPressEx);
            comboBox.SelectedIndexChanged += new System.EventHandler(OnSelectedIndexChangedEx);
        }

        /// <summary>
        ///    <para> 
        ///       Unsubscribes events from the hosted control.
        ///    </para>
        /// </summary>
        /// <param name='control'>
        ///    The control from which to unsubscribe events.
        /// </param>
        protected override void OnUnsubscribeControlEvents(Control control)
        {
            //remove event handler to avoid the memory leaks of removing controls
            base.OnUnsubscribeControlEvents(control);
            ComboBox comboBox = (ComboBox)control;
            comboBox.KeyUp -= new KeyEventHandler(OnKeyUpEx);
            comboBox.KeyPress -= new KeyPressEventHandler(OnKeyPressEx);
            comboBox.SelectedIndexChanged -= new System.EventHandler(OnSelectedIndexChangedEx);
        }

        public event KeyEventHandler KeyUpEx;

        /// <summary>
        /// Re-raised with this host as sender, so subscribers receive the ToolStrip item rather
        /// than the inner ComboBox.
        /// </summary>
        private void OnKeyUpEx(Object sender, KeyEventArgs e)
        {
            if (KeyUpEx != null)
            {
                KeyUpEx(this, e);
            }

        }
        public event KeyPressEventHandler KeyPressEx;

        private void OnKeyPressEx(Object sender, KeyPressEventArgs e)
        {
            if (KeyPressEx != null)
            {
                KeyPressEx(this, e);
            }

        }
        public event System.EventHandler SelectedIndexChangedEx;

        private void OnSelectedIndexChangedEx(Object sender, System.EventArgs e)
        {
            if (SelectedIndexChangedEx != null)
            {
                SelectedIndexChangedEx(this, e);
            }

        }
        #endregion
    }
}
