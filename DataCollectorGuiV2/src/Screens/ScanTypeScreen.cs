/*
 * Lets the user choose which data collectors to run and stores the choices in the shared
 * WizardData flags. The constructor adapts the screen to the collection type: BDR hides the
 * security options and relabels the rest, several other types hide the built-in controls and dock
 * a sub-screen over the whole area, and unlisted types keep the default layout. Every checkbox
 * change, including one made by clicking a description label, runs SetControls, which applies the
 * dependencies between the boxes and enables or disables Next. OnShow prepares the wizard buttons,
 * LoadSettings copies stored flags into the boxes, and OnFinish writes them back before the engine
 * reloads screens and steps.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DataCollectorGuiV2.Wizard;

namespace DataCollectorGuiV2.Screens
{
    public class ScanTypeScreen : WizardScreen
    {
        private Label label4;
        private Controls.MyCheckBox ndcCheckBox;
        private Label ndcInfoLabel;
        private Label instructionLabel;
        private Label ndcLabel;
        private Label ldcLabel;
        private Label sdcLabel;
        private Controls.MyCheckBox ldcCheckBox;
        private Label ldcInfoLabel;
        private Controls.MyCheckBox sdcCheckBox;
        private Controls.MyCheckBox sdcNetCheckBox;
        private Label sdcNetLabel;
        private Label ldcRequiredLabel;
        private System.Windows.Forms.Panel errPanel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox imgPictureBox;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.Label label5;
        private Label securityLabel;

        /// <summary>
        /// Re-entry guard. SetControls changes Checked values, which raise CheckedChanged and call
        /// SetControls again; while this is true those nested calls return at once, so the rules
        /// run once per user action.
        /// </summary>
        private bool settingControls = false;

        /// <summary>
        /// Set by UseVariantScreen; stays null for BDR and for unmatched types, and then OnFinish
        /// and LoadSettings touch only the four checkboxes.
        /// </summary>
        public Screens.ScanTypeScreens.ScanTypeSubScreen VariantScreen = null;

        private System.ComponentModel.IContainer components = null;

        public ScanTypeScreen(CollectionType collectionType) : base()
        {
            InitializeComponent();
            this.screenTitle = "Scan Type";

            switch (collectionType)
            {
                case CollectionType.COLLECTION_TYPE_BDR:
                    sdcCheckBox.Visible = false;
                    securityLabel.Visible = false;
                    sdcNetCheckBox.Visible = false;
                    sdcLabel.Visible = false;
                    sdcNetLabel.Visible = false;
                    ndcLabel.Text = "BDR Network Data Collector";
                    ldcLabel.Text = "BDR Local Computer Data Collector";
                    // The security boxes are only hidden here, so OnFinish still copies their
                    // Checked values into WizardData.
                    this.ndcCheckBox.Checked = true;
                    this.ldcCheckBox.Checked = true;
                    this.instructionLabel.Text = "Select the type of BDR data collection to perform.";
                    this.ndcInfoLabel.Text = "Collect network-wide data using remote protocols. Required for BDR Assessments.";
                    this.ldcInfoLabel.Text = "Collect data on the current computer. Typically, used to augment data collection when remote protocols are not available from this computer.";
                    break;
                case CollectionType.COLLECTION_TYPE_PCI:
                    this.UseVariantScreen(new Screens.ScanTypeScreens.PCIScanTypeScreen(this));
                    break;
                case CollectionType.COLLECTION_TYPE_HIPAA:
                    this.UseVariantScreen(new Screens.ScanTypeScreens.HIPAAScanTypeScreen(this));
                    break;
                case CollectionType.COLLECTION_TYPE_AUDIT_GURU_GDPR:
                    this.UseVariantScreen(new Screens.ScanTypeScreens.CMHIPAAScanTypeScreen(this));
                    break;
                case CollectionType.COLLECTION_TYPE_GDPR:
                    this.UseVariantScreen(new Screens.ScanTypeScreens.GDPRScanTypeScreen(this));
                    break;
                case CollectionType.COLLECTION_TYPE_AUDIT_GURU:
                    this.UseVariantScreen(new Screens.ScanTypeScreens.CMScanTypeScreen(this));
                    break;
                case CollectionType.COLLECTION_TYPE_CM_GRC:
                    this.UseVariantScreen(new Screens.ScanTypeScreens.ComplianceManagerGRCTypeScreen(this));
                    break;
            }
        }

        public void UseVariantScreen(Screens.ScanTypeScreens.ScanTypeSubScreen screen)
        {
            // Runs after InitializeComponent, so it hides every designer control; their Checked
            // values remain and are still saved in OnFinish.
            foreach (Control c in Controls)
            {
                c.Visible = false;
            }

            Controls.Add(screen);
            screen.Dock = DockStyle.Fill;
            VariantScreen = screen;
        }

        public override bool OnShow()
        {
            this.wizardEngine.SetForScanTypeScreen();

            // Paired with ShowLoadPanel(false) in OnFinish; Back is likewise disabled here and
            // re-enabled there.
            WizardData.mainForm.ShowLoadPanel(true);

            this.wizardEngine.SetBackButton(false, true);
            this.wizardEngine.SetNextButton(true, true);
            this.wizardEngine.SetNextButtonText("Next");

            // May override the enabled Next set above: if nothing is checked, SetControls disables
            // it again.
            SetControls();

            return base.OnShow();
        }

        private void ndcInfoLabel_Click(object sender, EventArgs e)
        {
            // Toggling Checked raises CheckedChanged, so a label click goes through SetControls
            // like a direct box click.
            ndcCheckBox.Checked = !ndcCheckBox.Checked;
        }

        private void ldcInfoLabel_Click(object sender, EventArgs e)
        {
            ldcCheckBox.Checked = !ldcCheckBox.Checked;
        }

        private void securityLabel_Click(object sender, EventArgs e)
        {
            sdcCheckBox.Checked = !sdcCheckBox.Checked;
        }

        private void sdcNetLabel_Click(object sender, EventArgs e)
        {
            sdcNetCheckBox.Checked = !sdcNetCheckBox.Checked;
        }

        public override bool OnFinish()
        {
            WizardData.ndfChecked = ndcCheckBox.Checked;
            WizardData.cdfChecked = ldcCheckBox.Checked;
            WizardData.sdfChecked = sdcCheckBox.Checked;
            WizardData.sdfNetChecked = sdcNetCheckBox.Checked;

            // The flags and the variant's own values are saved before LoadScreens and
            // SetStepsForSelectedScanTypes run.
            if (VariantScreen != null) { VariantScreen.OnFinish(); }

            this.wizardEngine.LoadScreens(false);

            WizardData.mainForm.ShowLoadPanel(false);

            this.wizardEngine.SetBackButton(true, true);

            this.wizardEngine.SetStepsForSelectedScanTypes();

            return base.OnFinish();
        }

        private void ndcCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        private void ldcCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        private void sdcCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        private void sdcNetCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        private void SetControls()
        {
            // Returns when re-entered, before an engine is assigned, or while the engine is
            // loading settings, so the stepwise assignments in LoadSettings don't trigger the
            // rules on a half-loaded state.
            if (settingControls) { return; }
            if (wizardEngine == null) { return; }
            if (wizardEngine.loadingSettings) { return; }

            this.ldcRequiredLabel.Visible = sdcCheckBox.Checked;

            // Example: network and security checked gives network-scan checked and local checked
            // and greyed; then unchecking security clears and disables network-scan and re-enables
            // local, which stays checked.
            this.settingControls = true;
            {
                // This Enabled value is provisional; the final Enabled for this box is set again
                // at the end of the block.
                sdcNetCheckBox.Enabled = sdcCheckBox.Checked;

                if (!sdcCheckBox.Checked)
                {
                    sdcNetCheckBox.Enabled = false;
                    sdcNetCheckBox.Checked = false;
                }

                // Selecting both network and security forces the network-scan option to checked.
                if (ndcCheckBox.Checked && sdcCheckBox.Checked)
                {
                    sdcNetCheckBox.Enabled = false;
                    sdcNetCheckBox.Checked = true;
                }

                // Security collection needs the local collector, so it is forced on and its label,
                // description and box are greyed so it can't be cleared; turning security off
                // re-enables them without unchecking.
                if (sdcCheckBox.Checked)
                {
                    ldcLabel.Enabled = false;
                    ldcInfoLabel.Enabled = false;
                    ldcCheckBox.Enabled = false;
                    ldcCheckBox.Checked = true;
                }
                else
                {
                    ldcLabel.Enabled = true;
                    ldcInfoLabel.Enabled = true;
                    ldcCheckBox.Enabled = true;
                }

                // Only when all four boxes are clear does the error panel appear and Next become
                // unclickable; for example, unchecking the network box on the default screen with
                // nothing else selected.
                if (!ndcCheckBox.Checked && !ldcCheckBox.Checked && !sdcCheckBox.Checked && !sdcNetCheckBox.Checked)
                {
                    errPanel.Visible = true;
                    this.wizardEngine.SetNextButton(true, false);
                }
                else
                {
                    errPanel.Visible = false;
                    this.wizardEngine.SetNextButton(true, true);
                }

                // Final enabled state of the network-scan box and its label follows the security
                // box alone, after the Checked rules above.
                sdcNetCheckBox.Enabled = sdcCheckBox.Checked;
                sdcNetLabel.Enabled = sdcCheckBox.Checked;
            }

            this.settingControls = false;
        }

        public override void LoadSettings()
        {
            // Each assignment raises CheckedChanged; SetControls skips its work while
            // wizardEngine.loadingSettings is set, and OnShow re-applies the rules later.
            ndcCheckBox.Checked = WizardData.ndfChecked;
            ldcCheckBox.Checked = WizardData.cdfChecked;
            sdcCheckBox.Checked = WizardData.sdfChecked;
            sdcNetCheckBox.Checked = WizardData.sdfNetChecked;

            if (VariantScreen != null)
            {
                VariantScreen.LoadSettings();
            }

            base.LoadSettings();
        }

        protected override void Dispose(bool disposing)
        {
            // Designer-created components are released only on explicit disposal, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout: errPanel starts hidden and docked at the bottom, the network
        /// box starts checked, and the label Click and checkbox CheckedChanged handlers are wired
        /// here.
        /// </summary>
        private void InitializeComponent()
        {
            this.errPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.imgPictureBox = new System.Windows.Forms.PictureBox();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.label5 = new System.Windows.Forms.Label();
            this.ldcRequiredLabel = new System.Windows.Forms.Label();
            this.sdcNetCheckBox = new DataCollectorGuiV2.Controls.MyCheckBox();
            this.sdcNetLabel = new System.Windows.Forms.Label();
            this.sdcCheckBox = new DataCollectorGuiV2.Controls.MyCheckBox();
            this.ldcCheckBox = new DataCollectorGuiV2.Controls.MyCheckBox();
            this.ldcInfoLabel = new System.Windows.Forms.Label();
            this.sdcLabel = new System.Windows.Forms.Label();
            this.ldcLabel = new System.Windows.Forms.Label();
            this.ndcLabel = new System.Windows.Forms.Label();
            this.instructionLabel = new System.Windows.Forms.Label();
            this.ndcCheckBox = new DataCollectorGuiV2.Controls.MyCheckBox();
            this.ndcInfoLabel = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.securityLabel = new System.Windows.Forms.Label();
            this.errPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // errPanel
            // 
            this.errPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(228)))), ((int)(((byte)(227)))));
            this.errPanel.Controls.Add(this.panel1);
            this.errPanel.Controls.Add(this.pictureBox);
            this.errPanel.Controls.Add(this.label5);
            this.errPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.errPanel.Location = new System.Drawing.Point(0, 462);
            this.errPanel.Name = "errPanel";
            this.errPanel.Size = new System.Drawing.Size(630, 48);
            this.errPanel.TabIndex = 36;
            this.errPanel.Visible = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(150)))), ((int)(((byte)(59)))), ((int)(((byte)(3)))));
            this.panel1.Controls.Add(this.imgPictureBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(4, 48);
            this.panel1.TabIndex = 4;
            // 
            // imgPictureBox
            // 
            this.imgPictureBox.Location = new System.Drawing.Point(5, 0);
            this.imgPictureBox.Name = "imgPictureBox";
            this.imgPictureBox.Size = new System.Drawing.Size(24, 24);
            this.imgPictureBox.TabIndex = 0;
            this.imgPictureBox.TabStop = false;
            // 
            // pictureBox
            // 
            this.pictureBox.BackgroundImage = global::DataCollectorGuiV2.Properties.Resources.icons8_delete_50;
            this.pictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox.Location = new System.Drawing.Point(23, 14);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(20, 20);
            this.pictureBox.TabIndex = 3;
            this.pictureBox.TabStop = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Calibri", 14F);
            this.label5.Location = new System.Drawing.Point(55, 13);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(205, 23);
            this.label5.TabIndex = 0;
            this.label5.Text = "Please select a Scan Type.";
            // 
            // ldcRequiredLabel
            // 
            this.ldcRequiredLabel.AutoSize = true;
            this.ldcRequiredLabel.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ldcRequiredLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.ldcRequiredLabel.Location = new System.Drawing.Point(256, 203);
            this.ldcRequiredLabel.Name = "ldcRequiredLabel";
            this.ldcRequiredLabel.Size = new System.Drawing.Size(264, 19);
            this.ldcRequiredLabel.TabIndex = 35;
            this.ldcRequiredLabel.Text = "(required with Security Data Collection)";
            // 
            // sdcNetCheckBox
            // 
            this.sdcNetCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.sdcNetCheckBox.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            this.sdcNetCheckBox.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.sdcNetCheckBox.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.sdcNetCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.sdcNetCheckBox.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sdcNetCheckBox.Location = new System.Drawing.Point(25, 394);
            this.sdcNetCheckBox.Name = "sdcNetCheckBox";
            this.sdcNetCheckBox.Size = new System.Drawing.Size(22, 44);
            this.sdcNetCheckBox.TabIndex = 34;
            this.sdcNetCheckBox.UseVisualStyleBackColor = true;
            this.sdcNetCheckBox.CheckedChanged += sdcNetCheckBox_CheckedChanged;
            // 
            // sdcNetLabel
            // 
            this.sdcNetLabel.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sdcNetLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.sdcNetLabel.Location = new System.Drawing.Point(53, 397);
            this.sdcNetLabel.Name = "sdcNetLabel";
            this.sdcNetLabel.Size = new System.Drawing.Size(557, 44);
            this.sdcNetLabel.TabIndex = 33;
            this.sdcNetLabel.Text = "Perform Network Scan. Required for Share Permissions.";
            this.sdcNetLabel.Click += new System.EventHandler(this.sdcNetLabel_Click);
            // 
            // sdcCheckBox
            // 
            this.sdcCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.sdcCheckBox.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            this.sdcCheckBox.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.sdcCheckBox.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.sdcCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.sdcCheckBox.Font = new System.Drawing.Font("Calibri", 15.75F);
            this.sdcCheckBox.Location = new System.Drawing.Point(5, 347);
            this.sdcCheckBox.Name = "sdcCheckBox";
            this.sdcCheckBox.Size = new System.Drawing.Size(22, 44);
            this.sdcCheckBox.TabIndex = 32;
            this.sdcCheckBox.UseVisualStyleBackColor = true;
            this.sdcCheckBox.CheckedChanged += sdcCheckBox_CheckedChanged;
            // 
            // ldcCheckBox
            // 
            this.ldcCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.ldcCheckBox.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            this.ldcCheckBox.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.ldcCheckBox.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.ldcCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ldcCheckBox.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ldcCheckBox.Location = new System.Drawing.Point(5, 234);
            this.ldcCheckBox.Name = "ldcCheckBox";
            this.ldcCheckBox.Size = new System.Drawing.Size(22, 44);
            this.ldcCheckBox.TabIndex = 30;
            this.ldcCheckBox.UseVisualStyleBackColor = true;
            this.ldcCheckBox.CheckedChanged += ldcCheckBox_CheckedChanged;
            // 
            // ldcInfoLabel
            // 
            this.ldcInfoLabel.Font = new System.Drawing.Font("Calibri", 14F);
            this.ldcInfoLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.ldcInfoLabel.Location = new System.Drawing.Point(25, 234);
            this.ldcInfoLabel.Name = "ldcInfoLabel";
            this.ldcInfoLabel.Size = new System.Drawing.Size(605, 58);
            this.ldcInfoLabel.TabIndex = 29;
            this.ldcInfoLabel.Text = "Collect data on the computer. Typically, used to augment data collection when remote protocols are not available from this computer.";
            this.ldcInfoLabel.Click += new System.EventHandler(this.ldcInfoLabel_Click);
            // 
            // sdcLabel
            // 
            this.sdcLabel.AutoSize = true;
            this.sdcLabel.Font = new System.Drawing.Font("Calibri", 14F, System.Drawing.FontStyle.Bold);
            this.sdcLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.sdcLabel.Location = new System.Drawing.Point(0, 306);
            this.sdcLabel.Name = "sdcLabel";
            this.sdcLabel.Size = new System.Drawing.Size(192, 23);
            this.sdcLabel.TabIndex = 28;
            this.sdcLabel.Text = "Security Data Collector";
            // 
            // ldcLabel
            // 
            this.ldcLabel.AutoSize = true;
            this.ldcLabel.Font = new System.Drawing.Font("Calibri", 14F, System.Drawing.FontStyle.Bold);
            this.ldcLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.ldcLabel.Location = new System.Drawing.Point(0, 200);
            this.ldcLabel.Name = "ldcLabel";
            this.ldcLabel.Size = new System.Drawing.Size(250, 23);
            this.ldcLabel.TabIndex = 27;
            this.ldcLabel.Text = "Local Computer Data Collector";
            // 
            // ndcLabel
            // 
            this.ndcLabel.AutoSize = true;
            this.ndcLabel.Font = new System.Drawing.Font("Calibri", 14F, System.Drawing.FontStyle.Bold);
            this.ndcLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.ndcLabel.Location = new System.Drawing.Point(0, 96);
            this.ndcLabel.Name = "ndcLabel";
            this.ndcLabel.Size = new System.Drawing.Size(197, 23);
            this.ndcLabel.TabIndex = 26;
            this.ndcLabel.Text = "Network Data Collector";
            // 
            // instructionLabel
            // 
            this.instructionLabel.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.instructionLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.instructionLabel.Location = new System.Drawing.Point(0, 41);
            this.instructionLabel.Name = "instructionLabel";
            this.instructionLabel.Size = new System.Drawing.Size(630, 52);
            this.instructionLabel.TabIndex = 25;
            this.instructionLabel.Text = "Select one or more the collection process below to run. The amount of collectors" +
    " to run will affect run-time.";
            // 
            // ndcCheckBox
            // 
            this.ndcCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.ndcCheckBox.Checked = true;
            this.ndcCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ndcCheckBox.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            this.ndcCheckBox.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.ndcCheckBox.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.ndcCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ndcCheckBox.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ndcCheckBox.Location = new System.Drawing.Point(5, 131);
            this.ndcCheckBox.Name = "ndcCheckBox";
            this.ndcCheckBox.Size = new System.Drawing.Size(22, 44);
            this.ndcCheckBox.TabIndex = 24;
            this.ndcCheckBox.Text = " ";
            this.ndcCheckBox.UseVisualStyleBackColor = true;
            this.ndcCheckBox.CheckedChanged += ndcCheckBox_CheckedChanged;
            // 
            // ndcInfoLabel
            // 
            this.ndcInfoLabel.Font = new System.Drawing.Font("Calibri", 14F);
            this.ndcInfoLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.ndcInfoLabel.Location = new System.Drawing.Point(25, 131);
            this.ndcInfoLabel.Name = "ndcInfoLabel";
            this.ndcInfoLabel.Size = new System.Drawing.Size(605, 51);
            this.ndcInfoLabel.TabIndex = 23;
            this.ndcInfoLabel.Text = "Collect network-wide data using remote protocols. Required for Network Assessment" +
    "s.";
            this.ndcInfoLabel.Click += new System.EventHandler(this.ndcInfoLabel_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Calibri", 16F, System.Drawing.FontStyle.Bold);
            this.label4.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label4.Location = new System.Drawing.Point(0, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(298, 27);
            this.label4.TabIndex = 22;
            this.label4.Text = "Select type of scan to perform  ";
            // 
            // securityLabel
            // 
            this.securityLabel.Font = new System.Drawing.Font("Calibri", 14F);
            this.securityLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.securityLabel.Location = new System.Drawing.Point(25, 347);
            this.securityLabel.Name = "securityLabel";
            this.securityLabel.Size = new System.Drawing.Size(605, 51);
            this.securityLabel.TabIndex = 37;
            this.securityLabel.Text = "Collect security data from the current computer perspective. Required for securit" +
    "y Assesments.";
            this.securityLabel.Click += new System.EventHandler(this.securityLabel_Click);
            // 
            // ScanTypeScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.securityLabel);
            this.Controls.Add(this.errPanel);
            this.Controls.Add(this.ldcRequiredLabel);
            this.Controls.Add(this.sdcNetCheckBox);
            this.Controls.Add(this.sdcNetLabel);
            this.Controls.Add(this.sdcCheckBox);
            this.Controls.Add(this.ldcCheckBox);
            this.Controls.Add(this.ldcInfoLabel);
            this.Controls.Add(this.sdcLabel);
            this.Controls.Add(this.ldcLabel);
            this.Controls.Add(this.ndcLabel);
            this.Controls.Add(this.instructionLabel);
            this.Controls.Add(this.ndcCheckBox);
            this.Controls.Add(this.ndcInfoLabel);
            this.Controls.Add(this.label4);
            this.Name = "ScanTypeScreen";
            this.Size = new System.Drawing.Size(630, 510);
            this.errPanel.ResumeLayout(false);
            this.errPanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.imgPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
