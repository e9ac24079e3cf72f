/*
 * On Windows, gives the list view a one-pixel border in BorderColor, or gray when disabled. The
 * border is drawn over the Fixed3D frame each time the window handles a non-client paint. Setting
 * BorderColor or resizing asks Windows to redraw the frame, so the border is repainted at the new
 * color or size. Transparent keeps the stock frame.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DataCollectorGuiV2.Controls
{
    class MyListView : ListView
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
                // Without RDW_FRAME only the client area would be invalidated, and no new
                // non-client paint would run the border drawing in WndProc.
                if (user32) RedrawWindow(this.Handle, IntPtr.Zero, IntPtr.Zero, RDW_FRAME | RDW_UPDATENOW | RDW_INVALIDATE);
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // The window DC uses window coordinates, so (0, 0) to (Width - 1, Height - 1) is the
            // outermost ring of pixels over the 3D edge.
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
