namespace DataCollectorGuiV2.Screens
{
    partial class ActiveDirectoryScreen
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActiveDirectoryScreen));
            this.bgw = new System.ComponentModel.BackgroundWorker();
            this.errPanel = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.imgPictureBox = new System.Windows.Forms.PictureBox();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.runningPanel = new System.Windows.Forms.Panel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.adGroupBox = new DataCollectorGuiV2.Controls.MyGroupBox();
            this.waterDcLabel = new System.Windows.Forms.Label();
            this.waterPwdLabel = new System.Windows.Forms.Label();
            this.waterUserLabel = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.dcTextBox = new DataCollectorGuiV2.Controls.MyTextBox();
            this.pwdTextBox = new DataCollectorGuiV2.Controls.MyTextBox();
            this.userTextBox = new DataCollectorGuiV2.Controls.MyTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.scanGroupBox = new DataCollectorGuiV2.Controls.MyGroupBox();
            this.adRadioButton = new DataCollectorGuiV2.Controls.MyRadioButton();
            this.wgRadioButton = new DataCollectorGuiV2.Controls.MyRadioButton();
            this.errPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.runningPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.adGroupBox.SuspendLayout();
            this.scanGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // bgw
            // 
            this.bgw.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgw_DoWork);
            this.bgw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgw_RunWorkerCompleted);
            // 
            // errPanel
            // 
            this.errPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(249)))), ((int)(((byte)(228)))), ((int)(((byte)(227)))));
            this.errPanel.Controls.Add(this.panel1);
            this.errPanel.Controls.Add(this.pictureBox);
            this.errPanel.Controls.Add(this.label1);
            this.errPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.errPanel.Location = new System.Drawing.Point(0, 414);
            this.errPanel.Name = "errPanel";
            this.errPanel.Size = new System.Drawing.Size(630, 48);
            this.errPanel.TabIndex = 29;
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
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Calibri", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(55, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(506, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Username, Password, and Domain Controller are required fields.";
            // 
            // runningPanel
            // 
            this.runningPanel.BackColor = System.Drawing.Color.White;
            this.runningPanel.Controls.Add(this.pictureBox2);
            this.runningPanel.Controls.Add(this.label2);
            this.runningPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.runningPanel.Location = new System.Drawing.Point(0, 462);
            this.runningPanel.Name = "runningPanel";
            this.runningPanel.Size = new System.Drawing.Size(630, 48);
            this.runningPanel.TabIndex = 30;
            this.runningPanel.Visible = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox2.Image = global::DataCollectorGuiV2.Properties.Resources.ajax_loader;
            this.pictureBox2.Location = new System.Drawing.Point(23, 14);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(20, 20);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 3;
            this.pictureBox2.TabStop = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Calibri", 12F);
            this.label2.ForeColor = System.Drawing.Color.Navy;
            this.label2.Location = new System.Drawing.Point(55, 13);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(491, 19);
            this.label2.TabIndex = 0;
            this.label2.Text = "Testing credentials and gathering Domain/OU listings, please be patient...";
            // 
            // adGroupBox
            // 
            this.adGroupBox.Controls.Add(this.waterDcLabel);
            this.adGroupBox.Controls.Add(this.waterPwdLabel);
            this.adGroupBox.Controls.Add(this.waterUserLabel);
            this.adGroupBox.Controls.Add(this.label7);
            this.adGroupBox.Controls.Add(this.dcTextBox);
            this.adGroupBox.Controls.Add(this.pwdTextBox);
            this.adGroupBox.Controls.Add(this.userTextBox);
            this.adGroupBox.Font = new System.Drawing.Font("Calibri", 15.75F);
            this.adGroupBox.Location = new System.Drawing.Point(0, 285);
            this.adGroupBox.Name = "adGroupBox";
            this.adGroupBox.Size = new System.Drawing.Size(627, 159);
            this.adGroupBox.TabIndex = 28;
            this.adGroupBox.TabStop = false;
            this.adGroupBox.Text = "Active Directory Credentials";
            // 
            // waterDcLabel
            // 
            this.waterDcLabel.AutoSize = true;
            this.waterDcLabel.BackColor = System.Drawing.Color.Transparent;
            this.waterDcLabel.Font = new System.Drawing.Font("Calibri", 12F);
            this.waterDcLabel.ForeColor = System.Drawing.Color.Gray;
            this.waterDcLabel.Location = new System.Drawing.Point(27, 125);
            this.waterDcLabel.Name = "waterDcLabel";
            this.waterDcLabel.Size = new System.Drawing.Size(240, 19);
            this.waterDcLabel.TabIndex = 70;
            this.waterDcLabel.Text = "Domain Controller (IP or Hostname)";
            this.waterDcLabel.Click += new System.EventHandler(this.waterDcLabel_Click);
            // 
            // waterPwdLabel
            // 
            this.waterPwdLabel.AutoSize = true;
            this.waterPwdLabel.BackColor = System.Drawing.Color.Transparent;
            this.waterPwdLabel.Font = new System.Drawing.Font("Calibri", 12F);
            this.waterPwdLabel.ForeColor = System.Drawing.Color.Gray;
            this.waterPwdLabel.Location = new System.Drawing.Point(27, 85);
            this.waterPwdLabel.Name = "waterPwdLabel";
            this.waterPwdLabel.Size = new System.Drawing.Size(71, 19);
            this.waterPwdLabel.TabIndex = 69;
            this.waterPwdLabel.Text = "Password";
            this.waterPwdLabel.Click += new System.EventHandler(this.waterPwdLabel_Click);
            // 
            // waterUserLabel
            // 
            this.waterUserLabel.AutoSize = true;
            this.waterUserLabel.BackColor = System.Drawing.Color.Transparent;
            this.waterUserLabel.Font = new System.Drawing.Font("Calibri", 12F);
            this.waterUserLabel.ForeColor = System.Drawing.Color.Gray;
            this.waterUserLabel.Location = new System.Drawing.Point(27, 47);
            this.waterUserLabel.Name = "waterUserLabel";
            this.waterUserLabel.Size = new System.Drawing.Size(75, 19);
            this.waterUserLabel.TabIndex = 68;
            this.waterUserLabel.Text = "Username";
            this.waterUserLabel.Click += new System.EventHandler(this.waterUserLabel_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Calibri", 16F);
            this.label7.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label7.Location = new System.Drawing.Point(489, 42);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(128, 27);
            this.label7.TabIndex = 36;
            this.label7.Text = "(FQDN\\user)";
            // 
            // dcTextBox
            // 
            this.dcTextBox.BackColor = System.Drawing.Color.White;
            this.dcTextBox.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(150)))), ((int)(((byte)(59)))), ((int)(((byte)(3)))));
            this.dcTextBox.Location = new System.Drawing.Point(23, 118);
            this.dcTextBox.Name = "dcTextBox";
            this.dcTextBox.Size = new System.Drawing.Size(436, 33);
            this.dcTextBox.TabIndex = 3;
            this.dcTextBox.TextChanged += new System.EventHandler(this.dcTextBox_TextChanged);
            this.dcTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dcTextBox_KeyDown);
            // 
            // pwdTextBox
            // 
            this.pwdTextBox.BackColor = System.Drawing.Color.White;
            this.pwdTextBox.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(150)))), ((int)(((byte)(59)))), ((int)(((byte)(3)))));
            this.pwdTextBox.Location = new System.Drawing.Point(23, 78);
            this.pwdTextBox.Name = "pwdTextBox";
            this.pwdTextBox.Size = new System.Drawing.Size(436, 33);
            this.pwdTextBox.TabIndex = 2;
            this.pwdTextBox.UseSystemPasswordChar = true;
            this.pwdTextBox.TextChanged += new System.EventHandler(this.pwdTextBox_TextChanged);
            // 
            // userTextBox
            // 
            this.userTextBox.BackColor = System.Drawing.Color.White;
            this.userTextBox.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(150)))), ((int)(((byte)(59)))), ((int)(((byte)(3)))));
            this.userTextBox.Font = new System.Drawing.Font("Calibri", 14.25F);
            this.userTextBox.Location = new System.Drawing.Point(23, 41);
            this.userTextBox.Name = "userTextBox";
            this.userTextBox.Size = new System.Drawing.Size(436, 31);
            this.userTextBox.TabIndex = 1;
            this.userTextBox.TextChanged += new System.EventHandler(this.userTextBox_TextChanged);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Calibri", 12F);
            this.label3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label3.Location = new System.Drawing.Point(0, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(627, 170);
            this.label3.TabIndex = 28;
            this.label3.Text = resources.GetString("label3.Text");
            // 
            // scanGroupBox
            // 
            this.scanGroupBox.Controls.Add(this.adRadioButton);
            this.scanGroupBox.Controls.Add(this.wgRadioButton);
            this.scanGroupBox.Font = new System.Drawing.Font("Calibri", 15.75F);
            this.scanGroupBox.Location = new System.Drawing.Point(0, 197);
            this.scanGroupBox.Name = "scanGroupBox";
            this.scanGroupBox.Size = new System.Drawing.Size(627, 67);
            this.scanGroupBox.TabIndex = 25;
            this.scanGroupBox.TabStop = false;
            this.scanGroupBox.Text = "I want to scan";
            // 
            // adRadioButton
            // 
            this.adRadioButton.AutoSize = true;
            this.adRadioButton.Checked = true;
            this.adRadioButton.Font = new System.Drawing.Font("Calibri", 14F, System.Drawing.FontStyle.Bold);
            this.adRadioButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.adRadioButton.Location = new System.Drawing.Point(23, 33);
            this.adRadioButton.Name = "adRadioButton";
            this.adRadioButton.Size = new System.Drawing.Size(157, 27);
            this.adRadioButton.TabIndex = 26;
            this.adRadioButton.TabStop = true;
            this.adRadioButton.Text = "Active Directory";
            this.adRadioButton.UseVisualStyleBackColor = true;
            this.adRadioButton.CheckedChanged += new System.EventHandler(this.adRadioButton_CheckedChanged);
            // 
            // wgRadioButton
            // 
            this.wgRadioButton.AutoSize = true;
            this.wgRadioButton.Font = new System.Drawing.Font("Calibri", 14F, System.Drawing.FontStyle.Bold);
            this.wgRadioButton.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.wgRadioButton.Location = new System.Drawing.Point(244, 32);
            this.wgRadioButton.Name = "wgRadioButton";
            this.wgRadioButton.Size = new System.Drawing.Size(215, 27);
            this.wgRadioButton.TabIndex = 27;
            this.wgRadioButton.Text = "Workgroup (no domain)";
            this.wgRadioButton.UseVisualStyleBackColor = true;
            this.wgRadioButton.CheckedChanged += new System.EventHandler(this.wgRadioButton_CheckedChanged);
            // 
            // ActiveDirectoryScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.errPanel);
            this.Controls.Add(this.runningPanel);
            this.Controls.Add(this.adGroupBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.scanGroupBox);
            this.Name = "ActiveDirectoryScreen";
            this.Size = new System.Drawing.Size(630, 510);
            this.errPanel.ResumeLayout(false);
            this.errPanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.imgPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.runningPanel.ResumeLayout(false);
            this.runningPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.adGroupBox.ResumeLayout(false);
            this.adGroupBox.PerformLayout();
            this.scanGroupBox.ResumeLayout(false);
            this.scanGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Label label3;
        private Controls.MyGroupBox scanGroupBox;
        private Controls.MyRadioButton wgRadioButton;
        private Controls.MyRadioButton adRadioButton;
        private Controls.MyGroupBox adGroupBox;
        private Controls.MyTextBox userTextBox;
        private Controls.MyTextBox dcTextBox;
        private Controls.MyTextBox pwdTextBox;
        private System.Windows.Forms.Panel errPanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox imgPictureBox;
        private System.Windows.Forms.Panel runningPanel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.ComponentModel.BackgroundWorker bgw;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label waterPwdLabel;
        private System.Windows.Forms.Label waterUserLabel;
        private System.Windows.Forms.Label waterDcLabel;
    }
}
