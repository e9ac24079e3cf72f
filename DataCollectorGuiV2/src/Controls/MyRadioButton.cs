/*
 * Paints a radio button by hand on a white background. It draws a circle of radius 7 centered at x
 * 10, adds a filled radius-4 dot inside when checked, and places the caption at x 25. Border, dot
 * and text all turn gray when the control is disabled.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DataCollectorGuiV2.Controls
{
    public class MyRadioButton : RadioButton
    {
        public MyRadioButton()
        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.Clear(Color.White);

            float x = 10f;
            // Integer division happens before the subtraction: for a 17-pixel-high control this
            // gives 17 / 2 - 1 = 7.
            float y = this.ClientRectangle.Height / 2 - 1;

            float radiusOuter = 7f;
            float radiusInner = 4f;
            // The x offset of the text, which keeps it clear of the
            // 7-pixel-radius circle centered at x 10.
            int xTextPadding = 25;

            Color c = Helpers.borderColor;
            if (!Enabled)
                c = Color.Gray;

            using Pen pen = new Pen(c);
            if (Checked)
            {
                using Brush dot = new SolidBrush(c);
                Helpers.DrawCircle(g, pen, x, y, radiusOuter);
                Helpers.FillCircle(g, dot, x, y, radiusInner);
            }
            else
            {
                Helpers.DrawCircle(g, pen, x, y, radiusOuter);
            }

            using Brush textBrush = new SolidBrush(Enabled ? Helpers.textColor : Color.Gray);
            e.Graphics.DrawString(this.Text, this.Font, textBrush, xTextPadding, 0);
        }
    }
}
