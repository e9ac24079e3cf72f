/*
 * On Windows, draws a one-pixel border in a chosen color over the list box's Fixed3D frame. It
 * paints into the whole-window device context after the default non-client paint. Changing
 * BorderColor or the size forces a frame redraw so that paint runs again. Disabled boxes get a
 * gray border, and a Transparent color leaves the stock frame.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DataCollectorGuiV2.Controls
{
    class MyListBox : ListBox
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        private static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprc, IntPtr hrgn, uint flags);

        private const int WM_NCPAINT = 0x85;
        private const uint RDW_INVALIDATE = 0x01;
        private const uint RDW_UPDATENOW = 0x100;
        private const uint RDW_FRAME = 0x400;

        // user32 is there on Windows only; elsewhere the stock border stays.
        private static readonly bool user32 = Environment.OSVersion.Platform == PlatformID.Win32NT;

        private Color borderColor = Helpers.borderColor;

        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                // RDW_FRAME makes Windows send a fresh non-client paint, which WndProc then
                // overdraws with the new color.
                if (user32) RedrawWindow(this.Handle, IntPtr.Zero, IntPtr.Zero, RDW_FRAME | RDW_UPDATENOW | RDW_INVALIDATE);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The default handling runs first so the custom rectangle lands on top of the system
            // frame rather than under it.
            base.WndProc(ref m);

            if (user32 && m.Msg == WM_NCPAINT && this.BorderColor != Color.Transparent && this.BorderStyle == BorderStyle.Fixed3D)
            {
                Color color = this.BorderColor;
                if (!this.Enabled)
                    color = Color.Gray;
                IntPtr hDC = GetWindowDC(this.Handle);

                using (Graphics g = Graphics.FromHdcInternal(hDC))
                {
                    using (Pen pen = new Pen(color))
                    {
                        g.DrawRectangle(pen, new Rectangle(0, 0, this.Width - 1, this.Height - 1));
                    }
                }

                // The Graphics is disposed before the DC is handed back, since it draws through
                // that handle.
                ReleaseDC(this.Handle, hDC);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (user32) RedrawWindow(this.Handle, IntPtr.Zero, IntPtr.Zero, RDW_FRAME | RDW_UPDATENOW | RDW_INVALIDATE);
        }
    }
}
