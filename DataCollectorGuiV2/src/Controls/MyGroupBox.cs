/*
 * Replaces the stock group box frame with a white background, a caption indented 50 pixels plus
 * left padding, and a one-pixel border broken around the caption. OnPaint only chooses colors: the
 * shared text and border colors when enabled, gray for both when disabled. DrawGroupBox does the
 * measuring and drawing.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DataCollectorGuiV2.Controls
{
    public class MyGroupBox : GroupBox
    {
        public MyGroupBox()
        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            if (Enabled)
            {
                DrawGroupBox(this, pe.Graphics, Helpers.textColor, Helpers.borderColor);
            }
            else
            {
                DrawGroupBox(this, pe.Graphics, Color.Gray, Color.Gray); 
            }            
        }

        /// <summary>
        /// Draw a groupbox with a specified color for border and text
        /// </summary>
        private void DrawGroupBox(GroupBox box, Graphics g, Color textColor, Color borderColor)
        {
            if (box != null)
            {
                using Brush textBrush = new SolidBrush(textColor);
                using Brush borderBrush = new SolidBrush(borderColor);
                using Pen borderPen = new Pen(borderBrush);
                SizeF strSize = g.MeasureString(box.Text, box.Font);
                // The frame starts half a caption height down, so its top edge runs through the
                // middle of the text. Width and height lose one pixel so the right and bottom
                // lines stay inside the client area.
                Rectangle rect = new Rectangle(box.ClientRectangle.X,
                                               box.ClientRectangle.Y + (int)(strSize.Height / 2),
                                               box.ClientRectangle.Width - 1,
                                               box.ClientRectangle.Height - (int)(strSize.Height / 2) - 1);

                int xIndent = 50;
                // The top line stops 15 pixels before the caption and resumes 15 pixels after its
                // measured width. With Padding.Left 3 and a 60-pixel caption, the text spans 53 to
                // 113, the left piece ends at 38 and the right piece begins at 128.
                int gapIndent = 15;

                // Clear text and border
                g.Clear(Color.White);

                // Draw text
                g.DrawString(box.Text, box.Font, textBrush, box.Padding.Left + xIndent, 0);

                // Drawing Border
                // Sides and bottom
                g.DrawLine(borderPen, rect.Location, new Point(rect.X, rect.Y + rect.Height));
                g.DrawLine(borderPen, new Point(rect.X + rect.Width, rect.Y), new Point(rect.X + rect.Width, rect.Y + rect.Height));
                g.DrawLine(borderPen, new Point(rect.X, rect.Y + rect.Height), new Point(rect.X + rect.Width, rect.Y + rect.Height));
                // Top
                // Left
                g.DrawLine(borderPen, new Point(rect.X, rect.Y), new Point(rect.X + box.Padding.Left + xIndent - gapIndent, rect.Y));
                // Right
                g.DrawLine(borderPen, new Point(rect.X + box.Padding.Left + gapIndent + xIndent + (int)strSize.Width, rect.Y), new Point(rect.X + rect.Width, rect.Y));
            }
        }
    }
}
