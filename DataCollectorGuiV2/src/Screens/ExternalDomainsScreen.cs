/*
 * Builds the list of external domains, either typed in one at a time or imported from a text file,
 * and records whether a Dark Web scan is wanted. SetControls keeps the error panel and the Next
 * button in step with one rule: with the Dark Web box checked, the list needs at least one entry.
 * LoadSettings fills the screen from WizardData. OnNext writes the cleaned list back to
 * WizardData.externalDomains, and OnFinish stores the checkbox state.
 */
using DataCollectorGuiV2.Controls;
using DataCollectorGuiV2.Wizard;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;


namespace DataCollectorGuiV2.Screens
{
    public class ExternalDomainsScreen : WizardScreen
    {
        private Label notesLabel;
        private MyTextBox domainTextBox;
        private Panel errPanel;
        private Panel panel1;
        private PictureBox imgPictureBox;
        private PictureBox pictureBox;
        private Label label3;
        private Button clearButton;
        private Button button1;
        private MyCheckBox dwCheckBox;
        private Label dwLabel;
        private MyListBox domainsListBox;
        private Label waterLabel;
        private Button addButton;
        private IContainer components = null;

        public ExternalDomainsScreen()
        {
            InitializeComponent();

            screenTitle = "External Domains";
        }

        private void dwCheckBox_CheckedChanged(object sender, EventArgs e)
        {

            SetControls();

        }

        /// <summary>
        /// Before checking, it resets to no error and a fully enabled Next. With the box checked
        /// and an empty list, the panel appears and Next gets (true, false) instead of (true,
        /// true).
        /// </summary>
        private void SetControls()
        {
            errPanel.Visible = false;

            wizardEngine.SetNextButton(true, true);

            if (dwCheckBox.Checked)
            {
                if (domainsListBox.Items.Count < 1)
                {
                    errPanel.Visible = true;

                    wizardEngine.SetNextButton(true, false);
                }
            }

        }
        /// <summary>
        /// Setting Checked raises CheckedChanged, which refreshes the controls through SetControls.
        /// </summary>
        private void dwLabel_Click(object sender, EventArgs e)
        {

            dwCheckBox.Checked = !dwCheckBox.Checked;

        }

        private void clearButton_Click(object sender, EventArgs e)
        {

            domainsListBox.Items.Clear();

            SetControls();

        }

        private void button1_Click(object sender, EventArgs e)
        {

            ImportDomains();

            SetControls();

        }

        /// <summary>
        /// The dialog result is not checked. A cancelled dialog leaves FileName empty, so nothing
        /// is imported.
        /// </summary>
        public void ImportDomains()
        {
            var d = new OpenFileDialog();

            d.Filter = "TXT|*.txt";
            d.Title = "Import File";
            d.RestoreDirectory = true;
            d.ShowDialog();

            if (d.FileName != "") ImportDomainsFromFile(d.FileName);
        }

        /// <summary>
        /// Duplicates are dropped only within the file, by exact trimmed text. Lines already in the
        /// list box are added again, and blank lines become one empty entry. All lines are read
        /// before anything is added, so a read error leaves the list unchanged.
        /// </summary>
        public void ImportDomainsFromFile(string filename)
        {
            try
            {
                List<string> domains = new List<string>();

                string[] lines = System.IO.File.ReadAllLines(filename);

                foreach (string s in lines)
                {
                    string domain = s.Trim();

                    if (!domains.Contains(domain)) domains.Add(domain);
                }

                foreach (string line in domains)
                {
                    domainsListBox.Items.Add(line);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// The selected items are copied first because removing them while enumerating
        /// SelectedItems would change that collection. SetControls runs on every key.
        /// </summary>
        private void domainsListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                List<string> domains = new List<string>();

                foreach (string s in domainsListBox.SelectedItems) { domains.Add(s); }

                foreach (string d in domains) { domainsListBox.Items.Remove(d); }
            }

            SetControls();
        }

        public override bool OnNext()
        {
            return ValidateControls();
        }

        /// <summary>
        /// Matching here is case-insensitive. For example, "Example.com " and "example.com" become
        /// one entry, "example.com". If no entries are left, the user must confirm, and No is the
        /// default button.
        /// </summary>
        public bool ValidateControls()
        {
            WizardData.externalDomains.Clear();

            foreach (string s in domainsListBox.Items)
            {
                string domain = s.Trim().ToLower();

                if (domain == "") continue;

                if (!WizardData.externalDomains.Contains(domain)) WizardData.externalDomains.Add(domain);
            }

            if (WizardData.externalDomains.Count() < 1)
            {
                DialogResult result = MessageBox.Show("You have not added any external domains.\nDo you still wish to continue?", "Continue?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                if (result == DialogResult.No) return false;
            }

            return true;
        }

        public override bool OnFinish()
        {
            WizardData.darkWebEnabled = dwCheckBox.Checked;

            return base.OnFinish();
        }

        public override bool OnShow()
        {
            // In this mode the scan option is hidden and cleared. Clearing it refreshes the
            // controls through CheckedChanged.
            if (MainForm.forCmAnalyzer)
            {
                dwLabel.Visible = false;
                dwCheckBox.Visible = false;
                dwCheckBox.Checked = false;
            }

            SetControls();

            domainTextBox.Focus();
            ActiveControl = domainTextBox;

            return base.OnShow();
        }

        private void addLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }

        /// <summary>
        /// The duplicate check compares the exact trimmed text, so "A.com" and "a.com" are both
        /// kept until ValidateControls merges them.
        /// </summary>
        private void AddDomain()
        {
            domainTextBox.Text = domainTextBox.Text.Trim();

            if (domainTextBox.Text == "") return;

            if (!domainsListBox.Items.Contains(domainTextBox.Text))
            {
                domainsListBox.Items.Add(domainTextBox.Text);
            }

            domainTextBox.Text = "";
            domainTextBox.SelectionStart = 0;

            SetControls();
        }

        private void domainTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                AddDomain();
            }
        }

        private void waterLabel_Click(object sender, EventArgs e)
        {
            domainTextBox.Focus();
            ActiveControl = domainTextBox;
        }

        /// <summary>
        /// waterLabel acts as placeholder text over the box and shows only while the box is empty.
        /// </summary>
        private void domainTextBox_TextChanged(object sender, EventArgs e)
        {
            waterLabel.Visible = domainTextBox.Text.Length < 1;
        }

        /// <summary>
        /// Setting Checked calls SetControls only if the value changes.
        /// </summary>
        public override void LoadSettings()
        {
            domainsListBox.Items.Clear();

            foreach (string edomain in WizardData.externalDomains)
            {
                domainsListBox.Items.Add(edomain);
            }

            dwCheckBox.Checked = WizardData.darkWebEnabled;

            base.LoadSettings();
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            AddDomain();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.notesLabel = new Label();
            this.domainTextBox = new MyTextBox();
            this.errPanel = new Panel();
            this.panel1 = new Panel();
            this.imgPictureBox = new PictureBox();
            this.pictureBox = new PictureBox();
            this.label3 = new Label();
            this.clearButton = new Button();
            this.button1 = new Button();
            this.dwCheckBox = new MyCheckBox();
            this.dwLabel = new Label();
            this.domainsListBox = new MyListBox();
            this.waterLabel = new Label();
            this.addButton = new Button();
            this.errPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)(this.imgPictureBox)).BeginInit();
            ((ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // notesLabel
            // 
            this.notesLabel.Font = new Font("Calibri", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.notesLabel.ForeColor = Color.FromArgb(51, 51, 51);
            this.notesLabel.Location = new Point(0, 0);
            this.notesLabel.Name = "notesLabel";
            this.notesLabel.Size = new Size(630, 26);
            this.notesLabel.TabIndex = 27;
            this.notesLabel.Text = "List external domains to be used for WHOIS, MX (mail) record detection, and Dark Web scans.";
            // 
            // domainTextBox
            // 
            this.domainTextBox.BorderColor = Color.FromArgb(150, 59, 3);
            this.domainTextBox.Font = new Font("Calibri", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.domainTextBox.Location = new Point(0, 65);
            this.domainTextBox.Name = "domainTextBox";
            this.domainTextBox.Size = new Size(546, 31);
            this.domainTextBox.TabIndex = 28;
            this.domainTextBox.TextChanged += new EventHandler(this.domainTextBox_TextChanged);
            this.domainTextBox.KeyDown += new KeyEventHandler(this.domainTextBox_KeyDown);
            // 
            // errPanel
            // 
            this.errPanel.BackColor = Color.FromArgb(249, 228, 227);
            this.errPanel.Controls.Add(this.panel1);
            this.errPanel.Controls.Add(this.pictureBox);
            this.errPanel.Controls.Add(this.label3);
            this.errPanel.Dock = DockStyle.Bottom;
            this.errPanel.Location = new Point(0, 462);
            this.errPanel.Name = "errPanel";
            this.errPanel.Size = new Size(630, 48);
            this.errPanel.TabIndex = 36;
            this.errPanel.Visible = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.FromArgb(150, 59, 3);
            this.panel1.Controls.Add(this.imgPictureBox);
            this.panel1.Dock = DockStyle.Left;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(4, 48);
            this.panel1.TabIndex = 4;
            // 
            // imgPictureBox
            // 
            this.imgPictureBox.Location = new Point(5, 0);
            this.imgPictureBox.Name = "imgPictureBox";
            this.imgPictureBox.Size = new Size(24, 24);
            this.imgPictureBox.TabIndex = 0;
            this.imgPictureBox.TabStop = false;
            // 
            // pictureBox
            // 
            this.pictureBox.BackgroundImage = global::DataCollectorGuiV2.Properties.Resources.icons8_delete_50;
            this.pictureBox.BackgroundImageLayout = ImageLayout.Stretch;
            this.pictureBox.Location = new Point(23, 14);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new Size(20, 20);
            this.pictureBox.TabIndex = 3;
            this.pictureBox.TabStop = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Calibri", 14F);
            this.label3.Location = new Point(55, 13);
            this.label3.Name = "label3";
            this.label3.Size = new Size(500, 23);
            this.label3.TabIndex = 0;
            this.label3.Text = "Please enter 1 or more external domains for the Dark Web scan.";
            // 
            // clearButton
            // 
            this.clearButton.BackColor = Color.FromArgb(225, 225, 225);
            this.clearButton.Font = new Font("Calibri", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.clearButton.Location = new Point(0, 343);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new Size(178, 40);
            this.clearButton.TabIndex = 37;
            this.clearButton.Text = "Clear All Entries";
            this.clearButton.UseVisualStyleBackColor = false;
            this.clearButton.Click += new EventHandler(this.clearButton_Click);
            // 
            // button1
            // 
            this.button1.BackColor = Color.FromArgb(225, 225, 225);
            this.button1.Font = new Font("Calibri", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.button1.Location = new Point(184, 343);
            this.button1.Name = "button1";
            this.button1.Size = new Size(178, 40);
            this.button1.TabIndex = 38;
            this.button1.Text = "Import from Text File";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // dwCheckBox
            // 
            this.dwCheckBox.Appearance = Appearance.Button;
            this.dwCheckBox.Checked = true;
            this.dwCheckBox.CheckState = CheckState.Checked;
            this.dwCheckBox.FlatAppearance.CheckedBackColor = SystemColors.Control;
            this.dwCheckBox.FlatAppearance.MouseDownBackColor = SystemColors.Control;
            this.dwCheckBox.FlatAppearance.MouseOverBackColor = SystemColors.Control;
            this.dwCheckBox.FlatStyle = FlatStyle.Flat;
            this.dwCheckBox.Font = new Font("Calibri", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.dwCheckBox.Location = new Point(0, 404);
            this.dwCheckBox.Name = "dwCheckBox";
            this.dwCheckBox.Size = new Size(31, 24);
            this.dwCheckBox.TabIndex = 40;
            this.dwCheckBox.Text = " ";
            this.dwCheckBox.UseVisualStyleBackColor = true;
            this.dwCheckBox.CheckedChanged += new EventHandler(this.dwCheckBox_CheckedChanged);
            // 
            // dwLabel
            // 
            this.dwLabel.AutoSize = true;
            this.dwLabel.Font = new Font("Calibri", 14F);
            this.dwLabel.ForeColor = Color.FromArgb(51, 51, 51);
            this.dwLabel.Location = new Point(25, 404);
            this.dwLabel.Name = "dwLabel";
            this.dwLabel.Size = new Size(421, 23);
            this.dwLabel.TabIndex = 39;
            this.dwLabel.Text = "Perform Dark Web Scan for Compromised Passwords";
            this.dwLabel.Click += new EventHandler(this.dwLabel_Click);
            // 
            // domainsListBox
            // 
            this.domainsListBox.BorderColor = Color.FromArgb(150, 59, 3);
            this.domainsListBox.Font = new Font("Calibri", 14F);
            this.domainsListBox.ForeColor = Color.FromArgb(51, 51, 51);
            this.domainsListBox.FormattingEnabled = true;
            this.domainsListBox.ItemHeight = 23;
            this.domainsListBox.Location = new Point(0, 115);
            this.domainsListBox.Name = "domainsListBox";
            this.domainsListBox.SelectionMode = SelectionMode.MultiExtended;
            this.domainsListBox.Size = new Size(627, 211);
            this.domainsListBox.TabIndex = 41;
            this.domainsListBox.KeyDown += new KeyEventHandler(this.domainsListBox_KeyDown);
            // 
            // waterLabel
            // 
            this.waterLabel.AutoSize = true;
            this.waterLabel.Font = new Font("Calibri", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.waterLabel.ForeColor = Color.Gray;
            this.waterLabel.Location = new Point(4, 72);
            this.waterLabel.Name = "waterLabel";
            this.waterLabel.Size = new Size(59, 19);
            this.waterLabel.TabIndex = 54;
            this.waterLabel.Text = "Domain";
            this.waterLabel.Click += new EventHandler(this.waterLabel_Click);
            // 
            // addButton
            // 
            this.addButton.BackColor = Color.FromArgb(225, 225, 225);
            this.addButton.Font = new Font("Calibri", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.addButton.Location = new Point(552, 64);
            this.addButton.Name = "addButton";
            this.addButton.Size = new Size(75, 32);
            this.addButton.TabIndex = 55;
            this.addButton.Text = "Add";
            this.addButton.UseVisualStyleBackColor = false;
            this.addButton.Click += new EventHandler(this.addButton_Click);
            // 
            // ExternalDomainsScreen
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.Controls.Add(this.dwLabel);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.dwCheckBox);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.errPanel);
            this.Controls.Add(this.notesLabel);
            this.Controls.Add(this.domainsListBox);
            this.Controls.Add(this.waterLabel);
            this.Controls.Add(this.domainTextBox);
            this.Name = "ExternalDomainsScreen";
            this.Size = new Size(630, 510);
            this.errPanel.ResumeLayout(false);
            this.errPanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((ISupportInitialize)(this.imgPictureBox)).EndInit();
            ((ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
