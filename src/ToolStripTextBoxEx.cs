/*
 * A tool strip text box that asks for all the width left over on a horizontal strip. That width is
 * shared equally among every visible box of this class on the same strip. OnBoundsChanged copies
 * the item's width onto the hosted TextBox.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SYRIREL
{
    public class ToolStripTextBoxEx : ToolStripTextBox
    {
        /// <summary>
        /// ツールバーが開いてないとき表示可能な最大サイズを返す
        /// </summary>
        public override Size GetPreferredSize(Size constrainingSize)
        {
            // オーバーフロー中または縦置きのツールバーではデフォルトサイズ
            if (IsOnOverflow || Owner.Orientation == Orientation.Vertical)
            {
                return DefaultSize;
            }

            // ツールバーにオーバーフローボタンが表示されているなら,
            // オーバーフローボタンの幅, 余白を引いた, ツールバーの幅を代入
            int width = Owner.DisplayRectangle.Width;
            if (Owner.OverflowButton.Visible)
            {
                width -= Owner.OverflowButton.Width + Owner.OverflowButton.Margin.Horizontal;
            }

            // 表示されている他のコントロールのサイズを取得する
            int textBoxCount = 0;
            // This box counts itself, and for each box of this class only the margin is
            // subtracted. For example, a 500-pixel strip with one 100-pixel button and two such
            // boxes, all without margins, gives each box (500 - 100) / 2 = 200.
            foreach (ToolStripItem item in Owner.Items)
            {
                if (!item.IsOnOverflow && item.Available)
                {
                    if (item is ToolStripTextBoxEx)
                    {
                        textBoxCount++;
                        // 表示中の他のコントロールの余白を除く
                        width -= item.Margin.Horizontal;
                    }
                    else
                    {
                        // 表示中の他のコントロールの幅と余白を除く
                        width = width - item.Width - item.Margin.Horizontal;
                    }

                }
            }
            // ツールバー上のTextBoxの数で、TextBoxの幅を割る
            if (textBoxCount > 1)
            {
                width /= textBoxCount;
            }
            // TextBoxの幅が小さくなりすぎないようにする
            if (width < DefaultSize.Width)
            {
                // Width never drops below the default width, even when that overflows the strip.
                width = DefaultSize.Width;
            }
            // TextBoxの横幅以外はデフォルト通りにする
            Size sz = base.GetPreferredSize(constrainingSize);
            // Height and the other values come from the base size, and only the width is replaced.
            sz.Width = width;

            return sz;
        }

        // Mono の ToolStripControlHost は項目の幅をコントロールに渡さない
        protected override void OnBoundsChanged()
        {
            TextBox.Width = Width;
            base.OnBoundsChanged();
        }
    }
}
