/*
 * Draws a one-pixel frame around a text box by painting on its parent's surface, and follows the
 * box when it moves to another parent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DataCollectorGuiV2.Controls
{
    /// <summary>
    /// A text box with a one-pixel BorderColor frame, drawn by its parent around it.
    /// </summary>
    public class MyTextBox : TextBox
    {
        private Color borderColor = Helpers.borderColor;
        private Control framedParent = null;

        public Color BorderColor
        {
            get => borderColor;
            set
            {
                borderColor = value;
                // Inflating by 2 repaints the frame, which lies one pixel outside Bounds.
                Parent?.Invalidate(Rectangle.Inflate(Bounds, 2, 2));
            }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            // Unhooking the former parent stops it from drawing a frame for a box it no longer
            // holds.
            if (framedParent != null) framedParent.Paint -= ParentPaint;
            framedParent = Parent;
            if (framedParent != null) framedParent.Paint += ParentPaint;
        }

        private void ParentPaint(object sender, PaintEventArgs e)
        {
            if (!Visible || borderColor == Color.Transparent) return;
            using (var pen = new Pen(Enabled ? borderColor : Color.Gray))
            {
                // Width + 1 puts the right edge at Left + Width, one pixel past the box, matching
                // the left edge at Left - 1.
                e.Graphics.DrawRectangle(pen, Left - 1, Top - 1, Width + 1, Height + 1);
            }
        }
    }
}
