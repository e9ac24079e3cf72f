/*
 * Adds a BorderColor property and draws a one-pixel rectangle in that color over the control's
 * edge after the default painting, unless BorderStyle is None.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DataCollectorGuiV2.Controls
{
    public class MyNumericUpDown : NumericUpDown
    {
        private Color borderColor = Helpers.borderColor;

        public Color BorderColor
        {
            get => borderColor;
            set
            {
                // Repaints only on a real change, so assigning the same color again triggers no
                // redraw.
                if (borderColor != value)
                {
                    borderColor = value;
                    Invalidate();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (BorderStyle != BorderStyle.None)
            {
                using (var pen = new Pen(BorderColor, 1f))
                {
                    e.Graphics.DrawRectangle(pen,
                        ClientRectangle.Left, ClientRectangle.Top,
                        ClientRectangle.Width - 1, ClientRectangle.Height - 1);
                }
            }
        }
    }
}
