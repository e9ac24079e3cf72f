using System.Windows.Forms;

namespace DataCollectorGuiV2.Controls
{
    // Class to handle resizing issue for panels in GUI
    public class MyPanel : Panel
    {
        /// <summary>
        /// Double buffering plus ResizeRedraw repaint the whole panel on every resize without
        /// flicker.
        /// </summary>
        public MyPanel()
        {
            DoubleBuffered = true;
            this.ResizeRedraw = true;
        }
    }
}
