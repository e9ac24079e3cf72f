/*
 * Offers a choice between starting a new pre-scan and opening a saved pre-scan file. Both radio
 * buttons route to SetControls, which enables the matching text, sets the wizard's Back and Next
 * buttons and switches the wizard between its run and view step sets. A saved scan is opened from
 * the link inside viewPanel, which hands the chosen path to the main form. OnShow and OnFinish
 * show and hide the main form's load panel in pairs.
 */
using DataCollectorGuiV2.Controls;
using DataCollectorGuiV2.Wizard;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DataCollectorGuiV2.Screens
{
    public class AnalyzerRunViewScreen : WizardScreen
    {
        private Label label1;
        private MyRadioButton runRadioButton;
        private MyRadioButton viewRadioButton;
        private Panel viewPanel;
        private Label label3;
        private Label label2;
        private LinkLabel loadLinkLabel;
        private Label label4;
        private Label label5;
        private IContainer components = null;

        public AnalyzerRunViewScreen()
        {
            InitializeComponent();

            screenTitle = "Run or View";
        }

        /// <summary>
        /// SetControls runs before the base call, so the buttons and step set match the current
        /// radio choice each time the screen appears.
        /// </summary>
        public override bool OnShow()
        {
            SetControls();

            WizardData.mainForm.ShowLoadPanel(true);

            return base.OnShow();
        }

        /// <summary>
        /// ndfChecked is set to true here whichever mode was chosen.
        /// </summary>
        public override bool OnFinish()
        {
            WizardData.ndfChecked = true;

            WizardData.mainForm.ShowLoadPanel(false);

            // SetControls always hides Back here, so it is shown again when leaving.
            wizardEngine.SetBackButton(true, true);

            return base.OnFinish();
        }

        /// <summary>
        /// Switching modes raises CheckedChanged on both radio buttons. SetControls reads only the
        /// current Checked values, so running it twice gives the same state.
        /// </summary>
        private void runRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        private void viewRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        /// <summary>
        /// Back stays hidden in both modes. Next is shown only for a new pre-scan. In view mode
        /// the user goes on by loading a file instead.
        /// </summary>
        private void SetControls()
        {
            label2.Enabled = runRadioButton.Checked;
            viewPanel.Enabled = viewRadioButton.Checked;

            if (viewRadioButton.Checked)
            {
                wizardEngine.SetBackButton(false, true);
                wizardEngine.SetNextButton(false, true);

                wizardEngine.SetForAnalyzerViewSteps(true);
            }
            else
            {
                wizardEngine.SetBackButton(false, true);
                wizardEngine.SetNextButton(true, true);

                wizardEngine.SetForAnalyzerViewSteps(false);
            }
        }

        /// <summary>
        /// If the dialog is cancelled, nothing is loaded and the screen stays as it is. Otherwise
        /// the selected .prescan path goes to the main form's LoadPrescanForm.
        /// </summary>
        private void loadLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using OpenFileDialog ofd = new OpenFileDialog();

            ofd.Filter = "ND Pre-scan Files (*.prescan)|*.prescan";
            ofd.FilterIndex = 1;
            ofd.RestoreDirectory = true;

            if (ofd.ShowDialog() != DialogResult.OK) return;

            WizardData.mainForm.LoadPrescanForm(ofd.FileName);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// runRadioButton is checked before its CheckedChanged handler is attached, so building the
        /// form does not call SetControls. Run mode is the default.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.runRadioButton = new MyRadioButton();
            this.viewRadioButton = new MyRadioButton();
            this.viewPanel = new Panel();
            this.loadLinkLabel = new LinkLabel();
            this.label3 = new Label();
            this.label2 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.viewPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Calibri", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = Color.FromArgb(51, 51, 51);
            this.label1.Location = new Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(529, 26);
            this.label1.TabIndex = 1;
            this.label1.Text = "Run a new pre-scan or view the results of a saved pre-scan?";
            // 
            // runRadioButton
            // 
            this.runRadioButton.Checked = true;
            this.runRadioButton.Font = new Font("Calibri", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.runRadioButton.Location = new Point(5, 85);
            this.runRadioButton.Name = "runRadioButton";
            this.runRadioButton.Size = new Size(121, 17);
            this.runRadioButton.TabIndex = 2;
            this.runRadioButton.TabStop = true;
            this.runRadioButton.UseVisualStyleBackColor = true;
            this.runRadioButton.CheckedChanged += new EventHandler(this.runRadioButton_CheckedChanged);
            // 
            // viewRadioButton
            // 
            this.viewRadioButton.Location = new Point(5, 155);
            this.viewRadioButton.Name = "viewRadioButton";
            this.viewRadioButton.Size = new Size(178, 17);
            this.viewRadioButton.TabIndex = 3;
            this.viewRadioButton.UseVisualStyleBackColor = true;
            this.viewRadioButton.CheckedChanged += new EventHandler(this.viewRadioButton_CheckedChanged);
            // 
            // viewPanel
            // 
            this.viewPanel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this.viewPanel.Controls.Add(this.loadLinkLabel);
            this.viewPanel.Controls.Add(this.label3);
            this.viewPanel.Location = new Point(30, 152);
            this.viewPanel.Name = "viewPanel";
            this.viewPanel.Size = new Size(660, 100);
            this.viewPanel.TabIndex = 4;
            // 
            // loadLinkLabel
            // 
            this.loadLinkLabel.AutoSize = true;
            this.loadLinkLabel.Font = new Font("Calibri", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.loadLinkLabel.Location = new Point(0, 30);
            this.loadLinkLabel.Name = "loadLinkLabel";
            this.loadLinkLabel.Size = new Size(243, 23);
            this.loadLinkLabel.TabIndex = 7;
            this.loadLinkLabel.TabStop = true;
            this.loadLinkLabel.Text = "Load saved pre-scan data now";
            this.loadLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.loadLinkLabel_LinkClicked);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Calibri", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = Color.FromArgb(51, 51, 51);
            this.label3.Location = new Point(0, 0);
            this.label3.Name = "label3";
            this.label3.Size = new Size(344, 23);
            this.label3.TabIndex = 6;
            this.label3.Text = "View the results of previously run pre-scan.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Calibri", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = Color.FromArgb(51, 51, 51);
            this.label2.Location = new Point(30, 82);
            this.label2.Name = "label2";
            this.label2.Size = new Size(352, 23);
            this.label2.TabIndex = 5;
            this.label2.Text = "Start a new pre-scan of the current network.";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Calibri", 14.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = Color.FromArgb(51, 51, 51);
            this.label4.Location = new Point(0, 50);
            this.label4.Name = "label4";
            this.label4.Size = new Size(164, 23);
            this.label4.TabIndex = 6;
            this.label4.Text = "Run a new pre-scan";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new Font("Calibri", 14.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label5.ForeColor = Color.FromArgb(51, 51, 51);
            this.label5.Location = new Point(0, 120);
            this.label5.Name = "label5";
            this.label5.Size = new Size(264, 23);
            this.label5.TabIndex = 7;
            this.label5.Text = "View results of a saved pre-scan";
            // 
            // AnalyzerRunViewScreen
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.viewPanel);
            this.Controls.Add(this.viewRadioButton);
            this.Controls.Add(this.runRadioButton);
            this.Controls.Add(this.label1);
            this.Name = "AnalyzerRunViewScreen";
            this.Size = new Size(713, 442);
            this.viewPanel.ResumeLayout(false);
            this.viewPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
