using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DataCollectorGuiV2.Analyzer;
using DataCollectorGuiV2.Wizard;

namespace DataCollectorGuiV2
{
    /// <summary>
    /// The wizard's window: the step list on the left, the current screen beside it, Back and Next
    /// below, and on the first and last steps the panels that load and save the settings.
    /// </summary>
    public class MainForm : Form
    {
        public static bool forHipaa = false;
        public static bool forPci = false;
        public static bool forBdr = false;
        public static bool forCmAnalyzer = false;
        /// <summary>
        /// The pre-scan analyzer's wizard: Run or View first, and Start runs the analyzer.
        /// </summary>
        public static bool forAnalyzer = false;
        public static CollectionType collectionType = CollectionType.COLLECTION_TYPE_STANDARD;

        public WizardEngine wizardEngine;
        public Button backButton = new Button();
        public Button nextButton = new Button();
        private FlowLayoutPanel stepPanel = new FlowLayoutPanel();
        private Panel contentPanel = new Panel();
        private Panel loadPanel = new Panel();
        private Panel savePanel = new Panel();
        private Label statusLabel = new Label();

        /// <summary>
        /// The settings file the Start writes before the collection begins.
        /// </summary>
        public string settingsFile = "run.ndp";

        public MainForm()
        {
            WizardData.mainForm = this;

            Text = "Data Collector";
            ClientSize = new Size(1000, 650);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            BackColor = Color.White;

            stepPanel.Bounds = new Rectangle(0, 0, 210, 650);
            stepPanel.FlowDirection = FlowDirection.TopDown;
            stepPanel.BackColor = Color.FromArgb(240, 240, 240);
            stepPanel.Padding = new Padding(4, 20, 0, 0);
            // The screens are 630x510 (713x442 for Run or View); Mono's default font scales them up a little.
            contentPanel.Bounds = new Rectangle(230, 20, 760, 560);
            contentPanel.AutoScroll = true;

            backButton.Font = nextButton.Font = new Font("Calibri", 12F);
            backButton.Text = "Back";
            backButton.Bounds = new Rectangle(760, 600, 100, 32);
            backButton.Click += (s, e) => wizardEngine.Back();
            nextButton.Text = "Next";
            nextButton.Bounds = new Rectangle(875, 600, 100, 32);
            nextButton.Click += (s, e) => wizardEngine.Next();

            loadPanel.Controls.Add(Link("Load settings from a file...", (s, e) => LoadSettingsFile()));
            savePanel.Controls.Add(Link("Save settings to a file...", (s, e) => SaveSettingsFile()));
            foreach (Panel p in new[] { loadPanel, savePanel })
            {
                p.Bounds = new Rectangle(230, 600, 300, 32);
                p.Visible = false;
            }
            statusLabel.Bounds = new Rectangle(230, 600, 480, 32);
            statusLabel.TextAlign = ContentAlignment.MiddleLeft;

            Controls.AddRange(new Control[] { stepPanel, contentPanel, backButton, nextButton, loadPanel, savePanel, statusLabel });

            wizardEngine = new WizardEngine(this);
            wizardEngine.LoadScreens(true);
            wizardEngine.Start();
        }

        private static LinkLabel Link(string text, LinkLabelLinkClickedEventHandler clicked)
        {
            LinkLabel link = new LinkLabel() { Text = text, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Calibri", 11F) };
            link.LinkClicked += clicked;
            return link;
        }

        public void SetSteps(List<WizardScreen> screens)
        {
            stepPanel.Controls.Clear();
            foreach (WizardScreen screen in screens) stepPanel.Controls.Add(screen.stepControl);
        }

        public void ShowScreen(WizardScreen screen)
        {
            contentPanel.Controls.Clear();
            contentPanel.Controls.Add(screen);
        }

        public void ShowError(string title, string message)
        {
            MessageBox.Show(this, message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void SimulateNext()
        {
            if (nextButton.Visible && nextButton.Enabled) wizardEngine.Next();
        }

        public void ShowLoadPanel(bool show)
        {
            loadPanel.Visible = show;
        }

        public void ShowSavePanel(bool show)
        {
            savePanel.Visible = show;
        }

        public void LoadPrescanForm(string path)
        {
            new AnalyzerForm(Text, Icon, true, path).ShowDialog(this);
        }

        private void LoadSettingsFile()
        {
            OpenFileDialog ofd = new OpenFileDialog() { Filter = "Settings Files (*.ndp)|*.ndp", RestoreDirectory = true };
            if (ofd.ShowDialog(this) != DialogResult.OK) return;

            if (!WizardData.LoadRuntimeSettingsFromFile(ofd.FileName))
            {
                ShowError("Load Settings", "The settings file could not be read.");
                return;
            }
            wizardEngine.LoadScreens(false);
            wizardEngine.CurrentScreen.OnShow();
        }

        private void SaveSettingsFile()
        {
            SaveFileDialog sfd = new SaveFileDialog() { Filter = "Settings Files (*.ndp)|*.ndp", FileName = "run.ndp", RestoreDirectory = true };
            if (sfd.ShowDialog(this) != DialogResult.OK) return;

            wizardEngine.CurrentScreen.OnFinish();
            if (!WizardData.SaveRuntimeSettingToFile(sfd.FileName)) ShowError("Save Settings", "The settings file could not be written.");
        }

        /// <summary>
        /// The Start of the last step: writes the settings file, runs the collection it describes
        /// into the output folder, and reports where the assessment file went. In the analyzer's
        /// wizard it runs the pre-scan of the settings file in the analyzer, and ends with it.
        /// </summary>
        public void StartCollection()
        {
            if (!WizardData.SaveRuntimeSettingToFile(settingsFile))
            {
                ShowError("Start", "The settings file " + settingsFile + " could not be written.");
                return;
            }

            if (forAnalyzer)
            {
                new AnalyzerForm(Text, Icon, false, settingsFile).ShowDialog(this);
                Close();
                return;
            }

            string[] flags = File.ReadAllLines(settingsFile);
            backButton.Enabled = false;
            nextButton.Enabled = false;
            savePanel.Visible = false;
            statusLabel.Text = "Collecting data...";

            string result = null;
            Exception error = null;
            Thread worker = new Thread(() =>
            {
                try { result = CollectionManager.StartCollections(flags); }
                catch (Exception exc) { error = exc; }
            });
            worker.IsBackground = true;
            worker.Start();

            // The collection has started: the settings file can go now when the user asked so.
            if (WizardData.removeSettingsFile)
            {
                try { File.Delete(settingsFile); } catch { }
            }

            while (worker.IsAlive)
            {
                Thread.Sleep(100);
                Application.DoEvents();
            }

            statusLabel.Text = "";
            if (error != null)
            {
                ShowError("Data Collection", error.Message);
                backButton.Enabled = true;
                nextButton.Enabled = true;
                return;
            }

            // HIPAA and PCI assessment files are .hdf and .pci, as Verify and Run names them.
            if (forHipaa || forPci)
            {
                string named = Path.ChangeExtension(result, forHipaa ? ".hdf" : ".pci");
                File.Delete(named);
                File.Move(result, named);
                result = named;
            }

            MessageBox.Show(this, "The data collection is complete." + Environment.NewLine + result, "Data Collection", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
        }
    }
}
