using System.Drawing;
using System.Windows.Forms;
using DataCollectorGuiV2.Controls;
using DataCollectorGuiV2.Wizard;

namespace DataCollectorGuiV2.Screens
{
    /// <summary>
    /// The credentials the scan logs on to the computers with: in a workgroup a local administrator
    /// of the computers, in a domain additional credentials beside the domain ones.
    /// </summary>
    public class ScanCredentialsScreen : WizardScreen
    {
        private Label notesLabel;
        private Label userLabel;
        private Label pwdLabel;
        private MyTextBox userTextBox;
        private MyTextBox pwdTextBox;

        public ScanCredentialsScreen()
        {
            InitializeComponent();
            screenTitle = "Scan Credentials";
        }

        public override bool OnShow()
        {
            // Chosen on every show, since the domain choice can change between visits.
            notesLabel.Text = WizardData.isActiveDirectory
                ? "Optionally enter additional credentials (user, password) used when a computer refuses the domain credentials."
                : "Enter the credentials of a local administrator of the computers to scan (user, password).";
            userTextBox.Focus();
            // ActiveControl is set as well, so the username box holds focus once the screen is
            // displayed.
            ActiveControl = userTextBox;
            return base.OnShow();
        }

        public override bool OnFinish()
        {
            // The user name is trimmed but the password is stored exactly as typed, including any
            // leading or trailing spaces.
            WizardData.scanUser = userTextBox.Text.Trim();
            WizardData.scanPwd = pwdTextBox.Text;
            return base.OnFinish();
        }

        public override void LoadSettings()
        {
            userTextBox.Text = WizardData.scanUser;
            pwdTextBox.Text = WizardData.scanPwd;
            base.LoadSettings();
        }

        private void InitializeComponent()
        {
            this.notesLabel = new Label();
            this.userLabel = new Label();
            this.pwdLabel = new Label();
            this.userTextBox = new MyTextBox();
            this.pwdTextBox = new MyTextBox();
            this.SuspendLayout();
            this.notesLabel.Font = new Font("Calibri", 12F);
            this.notesLabel.ForeColor = Color.FromArgb(51, 51, 51);
            this.notesLabel.Location = new Point(0, 0);
            this.notesLabel.Size = new Size(630, 50);
            this.userLabel.Font = new Font("Calibri", 12F);
            this.userLabel.Location = new Point(0, 70);
            this.userLabel.Size = new Size(100, 26);
            this.userLabel.Text = "Username:";
            this.userTextBox.Font = new Font("Calibri", 14.25F);
            this.userTextBox.Location = new Point(110, 66);
            this.userTextBox.Size = new Size(400, 31);
            this.userTextBox.TabIndex = 1;
            this.pwdLabel.Font = new Font("Calibri", 12F);
            this.pwdLabel.Location = new Point(0, 115);
            this.pwdLabel.Size = new Size(100, 26);
            this.pwdLabel.Text = "Password:";
            this.pwdTextBox.Font = new Font("Calibri", 14.25F);
            this.pwdTextBox.Location = new Point(110, 111);
            this.pwdTextBox.Size = new Size(400, 31);
            this.pwdTextBox.TabIndex = 2;
            this.pwdTextBox.UseSystemPasswordChar = true;
            this.BackColor = Color.White;
            this.Controls.Add(this.notesLabel);
            this.Controls.Add(this.userLabel);
            this.Controls.Add(this.userTextBox);
            this.Controls.Add(this.pwdLabel);
            this.Controls.Add(this.pwdTextBox);
            this.Name = "ScanCredentialsScreen";
            this.Size = new Size(630, 510);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
