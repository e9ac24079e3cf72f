/*
 * Draws a check box entirely by hand. When unchecked it shows a rounded 16-pixel square outline;
 * when checked, the same square is filled and marked with a white Wingdings glyph. The caption
 * follows in black. The constructor's UserPaint and AllPaintingInWmPaint styles route all drawing
 * through OnPaint, which picks the border color (gray when disabled) and passes the shape to the
 * two rounded-rectangle helpers.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DataCollectorGuiV2.Controls
{
    public class MyCheckBox : CheckBox
    {
        public MyCheckBox()
        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.Clear(Color.White);

            int boxSize = 16;
            int cornerSize = 2;

            g.Clear(Color.White);

            Color c = Helpers.borderColor;
            if (!Enabled)
                c = Color.Gray;

            if (Checked)
            {
                // This rectangle only places the glyph, offset from the filled box at (0, 4) so
                // the mark sits over it.
                Rectangle r = new Rectangle(-2, 3, boxSize, boxSize);
                FillRoundedRect(g, 0, 4, boxSize, cornerSize, c);
                using (Font checkSymbol = new Font("Wingdings", 14.25f))
                {
                    g.DrawString("\xFC", checkSymbol, Brushes.White, r); // ü
                }
            }
            else
            {
                DrawRoundedRect(g, 0, 4, boxSize, cornerSize, c);
            }

            using Brush myBrush = new SolidBrush(Color.Black);
            // The caption starts at x = 16 - 10 = 6, and its three leading spaces push the visible
            // text past the box.
            g.DrawString("   " + this.Text, this.Font, myBrush, boxSize - 10, -1);
        }

        private void FillRoundedRect(Graphics g, int x, int y, int size, int cornerSize, Color c)
        {
            using Brush b = new SolidBrush(c);
            // Eight points cut each corner by cornerSize. With x 0, y 4, size 16 and corner 2 they
            // run (2,4), (14,4), (16,6), (16,18) and so on, and the closed curve through them
            // rounds the corners.
            Point[] filledCurve = new Point[]
            {
                new Point(x + cornerSize, y),
                new Point(x + size - cornerSize, y),
                new Point(x + size, y + cornerSize),
                new Point(x + size, y + size - cornerSize),
                new Point(x + size - cornerSize, y + size),
                new Point(x + cornerSize, y + size),
                new Point(x, y + size - cornerSize),
                new Point(x, y + cornerSize)
            };
            g.FillClosedCurve(b, filledCurve);
        }

        private void DrawRoundedRect(Graphics g, int x, int y, int size, int cornerSize, Color c)
        {
            using Pen p = new Pen(c);
            // Uses the same eight points as FillRoundedRect, so the unchecked outline matches the
            // checked fill.
            Point[] filledCurve = new Point[]
            {
                new Point(x + cornerSize, y),
                new Point(x + size - cornerSize, y),
                new Point(x + size, y + cornerSize),
                new Point(x + size, y + size - cornerSize),
                new Point(x + size - cornerSize, y + size),
                new Point(x + cornerSize, y + size),
                new Point(x, y + size - cornerSize),
                new Point(x, y + cornerSize)
            };
            g.DrawClosedCurve(p, filledCurve);
        }
    }
}
