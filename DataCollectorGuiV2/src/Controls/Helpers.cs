using System.Drawing;
using System.Windows.Forms;

namespace DataCollectorGuiV2.Controls
{
    public static class Helpers
    {
        public static Color borderColor = Color.FromArgb(150, 59, 3);
        public static Color textColor = Color.FromArgb(51, 51, 51);

        /// <summary>
        /// Circle outline centred on (cx, cy).
        /// </summary>
        public static void DrawCircle(Graphics g, Pen pen, float cx, float cy, float r)
        {
            g.DrawEllipse(pen, cx - r, cy - r, r + r, r + r);
        }

        public static void FillCircle(Graphics g, Brush brush, float cx, float cy, float r)
        {
            g.FillEllipse(brush, cx - r, cy - r, r + r, r + r);
        }

        /// <summary>
        /// Checks or unchecks every enabled check box under parent; a locked box keeps its value.
        /// </summary>
        public static void CheckAll(Control parent, bool check)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is CheckBox cb && cb.Enabled) cb.Checked = check;
                CheckAll(c, check);
            }
        }
    }
}
