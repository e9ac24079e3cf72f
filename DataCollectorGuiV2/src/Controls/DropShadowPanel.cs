/*
 * Paints a soft orange shadow as twelve nested one-pixel rectangle outlines. Each outline sits one
 * pixel further in and is more opaque than the last, so the edge fades from clear to the shadow
 * color.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DataCollectorGuiV2.Controls
{
    public class DropShadowPanel : Panel
    {
        private Color shadowColor = Color.FromArgb(205, 78, 0); //FFCD4E00

        protected override void OnPaint(PaintEventArgs e)
        {
            int margin = 8;
            int increment = 1;

            using Pen p = new Pen(Color.White, increment);            

            int yPos = 0;

            // Pass i draws at x = y = 8 + i with width Width - 8 - 2i. For a 200-pixel-wide panel,
            // that runs from width 192 down to 170.
            foreach (Color c in GetGradientColors())
            {
                p.Color = c;
                Rectangle r = new Rectangle(
                    margin + yPos,
                    margin + yPos,
                    this.Width - margin - yPos * 2,                    
                    this.Height - margin - yPos * 2);
                e.Graphics.DrawRectangle(p, r);
                yPos = yPos + increment;
            }
        }

        private Color[] GetGradientColors()
        {
            // 12 is number of steps
            int quantity = 12;            

            // Integer division gives 21, so the alphas run 0, 21, ..., 231 and the outermost ring
            // is fully transparent.
            int plus = 255 / quantity;

            Color[] colorList = new Color[quantity];
            
            for (int i = 0; i < quantity; i++)
            {
                colorList[i] = Color.FromArgb(plus * i, shadowColor);
            }
            
            return colorList;
        }
    }
}
