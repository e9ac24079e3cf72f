/*
 * Final "Verify and Run" wizard step. It fills in a default output folder and file basename, then
 * shows or hides the remaining controls according to the WizardData collection flags and the
 * MainForm mode flags. Each edit to the folder, basename or checkbox is copied into WizardData at
 * once, and OnFinish copies all three again. OnShow must set the three skip flags before
 * SetControls runs, because SetControls passes them to WizardData.GetSkippedMsg to build the
 * skipped-items label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DataCollectorGuiV2.Wizard;
using DataCollectorGuiV2.Analyzer;
using DataCollectorGuiV2.Forms;
using NetworkAssessmentParser;

namespace DataCollectorGuiV2.Screens
{
    public partial class RunScreen : WizardScreen
    {
        /// <summary>
        /// Created once in the constructor and reused by every Advanced Options click, so its state
        /// carries over between openings; LoadSettings forwards to it.
        /// </summary>
        private AdvancedForm advancedForm;

        /// <summary>
        /// These stay false until OnShow sets them, so any GetSkippedMsg call made before then
        /// receives all false.
        /// </summary>
        private bool ndfSkipsAllowed = false;
        private bool speedCheckSkipsAllowed = false;
        private bool sdfSkipsAllowed = false;

        /// <summary>
        /// When true, SetControls hides the output file group and all skip-related controls.
        /// </summary>
        private bool analyzer = false;

        public RunScreen(bool forAnalyzer)
        {
            InitializeComponent();

            screenTitle = "Verify and Run";

            skipLabel.Text = "";
            advancedForm = new AdvancedForm();

            if (MainForm.forHipaa)
            {
                extLabel.Text = ".HDF";
                // Cuts the last four characters ("zip.") off the designer text and appends the new
                // extension, so "...<basename>.zip." becomes "...<basename>.hdf.". HIPAA is
                // checked first, so it wins if both mode flags are set.
                notesLabel.Text = notesLabel.Text.Substring(0, notesLabel.Text.Length - 4) + "hdf.";
            }
            else if(MainForm.forPci)
            {
                extLabel.Text = ".PCI";
                notesLabel.Text = notesLabel.Text.Substring(0, notesLabel.Text.Length - 4) + "pci.";
            }


            analyzer = forAnalyzer;

        }
        public override bool OnShow()
        {
            // Network skips apply to both network collection kinds, but the speed check can be
            // skipped only for the ndf collection.
            ndfSkipsAllowed = WizardData.ndfChecked || WizardData.sdfNetChecked;
            speedCheckSkipsAllowed = WizardData.ndfChecked;
            sdfSkipsAllowed = WizardData.sdfChecked;

            SetControls();

            WizardData.mainForm.ShowSavePanel(true);

            wizardEngine.SetNextButtonText("Start");

            return base.OnShow();
        }
        public override bool OnBack()
        {
            WizardData.mainForm.ShowSavePanel(false);
            wizardEngine.SetNextButtonText("Next");
            return base.OnBack();
        }
        public override bool OnNext()
        {
            wizardEngine.SetNextButtonText("Next");
            return base.OnBack();
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            using FolderBrowserDialog dlg = new FolderBrowserDialog();
            // The ShowDialog result is not checked, so on Cancel the preset path is written back.
            // Because outdirTextBox is disabled, this button is the only way to change the folder,
            // and its TextChanged handler then updates WizardData.outdir.
            dlg.SelectedPath = outdirTextBox.Text;
            dlg.ShowDialog();

            outdirTextBox.Text = dlg.SelectedPath;
        }

        public override bool OnFinish()
        {
            // Takes a final trimmed copy of all three values as the wizard finishes.
            WizardData.outdir = outdirTextBox.Text.Trim();
            WizardData.outbase = basenameTextBox.Text.Trim();
            WizardData.removeSettingsFile = removeSettingFileCheckBox.Checked;
            return base.OnFinish();
        }

        private void SetControls()
        {
            //default output folder
            if (outdirTextBox.Text.Trim() == "")
            {
                // Filled only when empty, so a folder the user has already chosen survives going
                // back and showing this screen again.
                outdirTextBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop).Trim();
            }

            //default output file basename
            if (basenameTextBox.Text.Trim() == "")
            {
                // The basename gets the date as eight digits (year, month, day), e.g.
                // "NetworkDetective-" followed by those digits.
                string currentDate = string.Format("{0:yyyyMMdd}", DateTime.Now);

                //network collection: generic file name
                if (WizardData.ndfChecked || WizardData.sdfNetChecked)
                {
                    basenameTextBox.Text = "NetworkDetective-" + currentDate;
                }
                //local scan: use the host name as the device name
                else
                {
                    basenameTextBox.Text = WizardData.localName + "-" + currentDate;
                }
            }

            // Everything is shown first, then hidden case by case. With no collection checked, all
            // five controls are hidden. With only the local sdf collection checked, Advanced
            // Options and the skip label stay visible.
            removeSettingFileCheckBox.Visible = true;
            removeSettingFileLabel.Visible = true;
            prescanButton.Visible = true;
            advancedButton.Visible = true;
            skipLabel.Visible = true;



            if (!WizardData.ndfChecked && !WizardData.sdfChecked && !WizardData.sdfNetChecked)
            {
                removeSettingFileCheckBox.Visible = false;
                removeSettingFileLabel.Visible = false;
                prescanButton.Visible = false;
                advancedButton.Visible = false;
                skipLabel.Visible = false;
            }

            else if (!WizardData.ndfChecked && !WizardData.sdfNetChecked)
            {
                removeSettingFileCheckBox.Visible = false;
                removeSettingFileLabel.Visible = false;
                prescanButton.Visible = false;
            }



            //what collections have skips allowed
            skipLabel.Text = WizardData.GetSkippedMsg(ndfSkipsAllowed, speedCheckSkipsAllowed, sdfSkipsAllowed);


            // The mode checks and the analyzer check below run after this line and can hide the
            // label even when the message is not empty, so they must stay in this order.
            skipLabel.Visible = skipLabel.Text != "";


            //hide skip info for BDR, PCI or HIPAA
            if (MainForm.forBdr)
            {
                skipLabel.Visible = false;
                advancedButton.Visible = false;

            }
            else if (MainForm.forPci || MainForm.forHipaa)
            {
                skipLabel.Visible = false;
            }


            // Makes WizardData hold the default values even if the user never edits a field.
            WizardData.outdir = outdirTextBox.Text.Trim();
            WizardData.outbase = basenameTextBox.Text.Trim();
            WizardData.removeSettingsFile = removeSettingFileCheckBox.Checked;


            //if running analyzer turn off all skipping and verification objects
            if (analyzer)
            {
                adGroupBox.Visible = false;
                prescanButton.Visible = false;
                advancedButton.Visible = false;
                skipLabel.Visible = false;
                notesLabel.Text = "Ready to run the analyzer. Press the Start button to begin.";
            
            }
        }

        private void outdirTextBox_TextChanged(object sender, EventArgs e)
        {
            WizardData.outdir = outdirTextBox.Text.Trim();
        }

        private void basenameTextBox_TextChanged(object sender, EventArgs e)
        {
            WizardData.outbase = basenameTextBox.Text.Trim();
        }
        private void advancedButton_Click(object sender, EventArgs e)
        {
            // The skip message is rebuilt after the modal dialog closes, so the label reflects
            // whatever the advanced options now make WizardData report.
            advancedForm.SetControls();
            advancedForm.ShowDialog();

            skipLabel.Text = WizardData.GetSkippedMsg(ndfSkipsAllowed, speedCheckSkipsAllowed, sdfSkipsAllowed);
            skipLabel.Visible = skipLabel.Text != "";
        }

        private void prescanButton_Click(object sender, EventArgs e)
        {
            // The pre-scan analyzer opens only if the settings are saved to "run.ndp" first. The
            // dialog gets the parent form's title and icon along with that file name.
            if (WizardData.SaveRuntimeSettingToFile("run.ndp"))
            {
                Form parentForm = this.FindForm();

                using AnalyzerForm dlg = new AnalyzerForm(parentForm.Text, parentForm.Icon, false, "run.ndp");
                dlg.skipExitQuestion = true;
                dlg.ShowDialog();



            }
        }

        public override void LoadSettings()
        {
            // Loading settings into advancedForm comes before the skip message is rebuilt, so the
            // message uses the newly loaded values.
            advancedForm.LoadSettings();

            skipLabel.Text = WizardData.GetSkippedMsg(ndfSkipsAllowed, speedCheckSkipsAllowed, sdfSkipsAllowed);
            skipLabel.Visible = skipLabel.Text != "";

            removeSettingFileCheckBox.Checked = WizardData.removeSettingsFile;

            base.LoadSettings();
        }

        private void removeSettingFileLabel_Click(object sender, EventArgs e)
        {
            // Clicking the label toggles the checkbox, and its CheckedChanged handler then writes
            // the new value to WizardData.
            removeSettingFileCheckBox.Checked = !removeSettingFileCheckBox.Checked;
        }

        private void removeSettingFileCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            WizardData.removeSettingsFile = removeSettingFileCheckBox.Checked;
        }
    }
}
