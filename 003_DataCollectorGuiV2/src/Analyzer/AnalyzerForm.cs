using System.Drawing;
using System.Windows.Forms;

namespace DataCollectorGuiV2.Analyzer
{
    /// <summary>
    /// The pre-scan analyzer window for the settings file (or, with forView, a saved .prescan).
    /// Its pre-scan and results come with the analyzer's issue; the Verify and Run screen and the
    /// main form open it by this constructor.
    /// </summary>
    public class AnalyzerForm : Form
    {
        public bool skipExitQuestion = false;
        protected bool forView;
        protected string file;

        public AnalyzerForm(string title, Icon icon, bool forView, string file)
        {
            Text = title;
            Icon = icon;
            this.forView = forView;
            this.file = file;
        }
    }
}
