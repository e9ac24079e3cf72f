/*
 * Paints a close mark as two diagonals in the control's ForeColor with a 2-pixel pen, each inset
 * one pixel from every edge of the control.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DataCollectorGuiV2.Controls
{
    public class MyCloseButton : UserControl
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            using Pen p = new Pen(this.ForeColor, 2);

            Point upperLeft = new Point(1, 1);
            Point bottomRight = new Point(this.Width - 1, this.Height - 1);

            // This pair forms the second diagonal, from bottom-left to top-right.
            Point bottomLeft = new Point(1, this.Height - 1);
            Point upperRight = new Point(this.Width - 1, 1);

            e.Graphics.DrawLine(p, upperLeft, bottomRight); // x
            e.Graphics.DrawLine(p, bottomLeft, upperRight); // x
        }
    }
}
