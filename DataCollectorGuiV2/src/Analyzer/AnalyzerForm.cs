/*
 * Runs a pre-scan on a background thread and shows the parsed results in a list, or, when opened
 * for viewing, shows a saved results file. OnShown picks the mode. RunPrescan writes the results
 * to a temporary file, ShowResults parses it with PrescanResults and fills the summary and list,
 * and SaveResults copies it where the user chooses. The running flag and resultsFile tie this
 * together: closing is refused while a run is in progress, and the temporary file is deleted when
 * the window closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using NetworkAssessmentParser;

namespace DataCollectorGuiV2.Analyzer
{
    /// <summary>
    /// The pre-scan analyzer: runs the pre-scan that a settings file describes through the collection
    /// engine and shows what it found (with forView, shows a saved .prescan instead). The results can be
    /// saved as a .prescan file. Closing asks first unless skipExitQuestion is set.
    /// </summary>
    public class AnalyzerForm : Form
    {
        /// <summary>
        /// The caller sets this to close without the Yes/No question; a run in progress still
        /// blocks closing.
        /// </summary>
        public bool skipExitQuestion = false;
        /// <summary>
        /// When set, file is a results file to display and the Save button is hidden; otherwise
        /// file is a settings file whose lines feed the pre-scan.
        /// </summary>
        protected bool forView;
        protected string file;

        /// <summary>
        /// True only while RunPrescan waits for its worker; OnFormClosing cancels every close
        /// during that time.
        /// </summary>
        private bool running = false;
        /// <summary>
        /// The temporary results path, set only after a run that did not throw; SaveResults copies
        /// it and OnFormClosed deletes it.
        /// </summary>
        private string resultsFile = null;
        private Label summaryLabel = new Label();
        private ListView resultsListView = new ListView();
        private Label statusLabel = new Label();
        private Button saveButton = new Button();
        private Button closeButton = new Button();

        public AnalyzerForm(string title, Icon icon, bool forView, string file)
        {
            Text = title;
            Icon = icon;
            this.forView = forView;
            this.file = file;

            ClientSize = new Size(960, 560);
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            Font = new Font("Calibri", 11F);

            summaryLabel.Bounds = new Rectangle(12, 12, 936, 30);
            summaryLabel.Font = new Font("Calibri", 14F, FontStyle.Bold);
            summaryLabel.ForeColor = DataCollectorGuiV2.Controls.Helpers.textColor;
            resultsListView.Bounds = new Rectangle(12, 50, 936, 450);
            resultsListView.View = View.Details;
            resultsListView.FullRowSelect = true;
            foreach (var column in new[] { ("Target", 130), ("Name", 130), ("Address", 110), ("Ping", 50), ("Open Ports", 110), ("Finding", 400) })
            {
                resultsListView.Columns.Add(column.Item1, column.Item2);
            }
            statusLabel.Bounds = new Rectangle(12, 515, 600, 32);
            statusLabel.TextAlign = ContentAlignment.MiddleLeft;
            saveButton.Text = "Save Results...";
            saveButton.Bounds = new Rectangle(688, 515, 140, 32);
            // Save stays off until ShowResults has parsed a finished run.
            saveButton.Enabled = false;
            saveButton.Visible = !forView;
            saveButton.Click += saveButton_Click;
            closeButton.Text = "Close";
            closeButton.Bounds = new Rectangle(848, 515, 100, 32);
            closeButton.Click += (s, e) => Close();

            Controls.AddRange(new Control[] { summaryLabel, resultsListView, statusLabel, saveButton, closeButton });
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Starting the work here rather than in the constructor lets the window appear first,
            // so the status text is visible during the run.
            if (forView)
            {
                ShowResults(file);
            }
            else
            {
                RunPrescan();
            }
        }

        /// <summary>
        /// Runs the pre-scan of the settings file into a results file while the window stays responsive.
        /// </summary>
        private void RunPrescan()
        {
            running = true;
            closeButton.Enabled = false;
            statusLabel.Text = "Running the pre-scan...";

            // A new GUID in the name gives each run its own temporary file.
            string results = Path.Combine(Path.GetTempPath(), "prescan-" + Guid.NewGuid().ToString("N") + ".prescan");
            // The worker stores its exception here, and it is read only after the thread has
            // ended.
            Exception error = null;
            Thread worker = new Thread(() =>
            {
                try { NetworkDetective.DataCollection.RunPrescan(results, File.ReadAllLines(file)); }
                catch (Exception exc) { error = exc; }
            });
            // A background thread does not keep the process alive if the application exits.
            worker.IsBackground = true;
            worker.Start();
            // Polling with DoEvents keeps the window painting and handling input while this method
            // waits for the worker; Close is disabled meanwhile.
            while (worker.IsAlive)
            {
                Thread.Sleep(100);
                Application.DoEvents();
            }

            running = false;
            closeButton.Enabled = true;
            if (error != null)
            {
                statusLabel.Text = "The pre-scan failed: " + error.Message;
                return;
            }
            resultsFile = results;
            // If the results cannot be parsed, Save stays disabled even though resultsFile is set,
            // so the file is still deleted on close.
            saveButton.Enabled = ShowResults(results);
        }

        private bool ShowResults(string path)
        {
            PrescanResults results;
            try
            {
                results = new PrescanResults(path);
            }
            catch (Exception exc)
            {
                statusLabel.Text = "The pre-scan data could not be read: " + exc.Message;
                return false;
            }

            summaryLabel.Text = results.summary;
            resultsListView.Items.Clear();
            foreach (string[] row in results.rows)
            {
                resultsListView.Items.Add(new ListViewItem(row));
            }
            statusLabel.Text = forView ? "Pre-scan " + Path.GetFileName(path) : "The pre-scan is complete.";
            return true;
        }

        /// <summary>
        /// Writes the results of the pre-scan to path, to be viewed later. False when it cannot be written.
        /// </summary>
        public bool SaveResults(string path)
        {
            try
            {
                // This overwrites any existing file at path. If no run has produced results,
                // resultsFile is null, the copy throws, and false is returned.
                File.Copy(resultsFile, path, true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            // The suggested name carries the local date as yyyyMMdd.
            SaveFileDialog sfd = new SaveFileDialog() { Filter = "ND Pre-scan Files (*.prescan)|*.prescan", FileName = "NetworkDetective-" + DateTime.Now.ToString("yyyyMMdd") + ".prescan", RestoreDirectory = true };
            if (sfd.ShowDialog(this) != DialogResult.OK) return;

            if (!SaveResults(sfd.FileName)) MessageBox.Show(this, "The pre-scan results could not be saved.", "Save Results", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The pre-scan finishes before the window closes.
            if (running)
            {
                e.Cancel = true;
            }
            else if (!skipExitQuestion && MessageBox.Show(this, "Exit the Pre-scan Analyzer?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                e.Cancel = true;
            }
            // Called after e.Cancel is set, so the base class and FormClosing handlers see the
            // decision.
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (resultsFile != null)
            {
                // Deletion errors are ignored, so closing never fails over the temporary file.
                try { File.Delete(resultsFile); } catch { }
            }
            base.OnFormClosed(e);
        }
    }
}
