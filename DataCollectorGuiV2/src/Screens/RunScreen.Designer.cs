namespace DataCollectorGuiV2.Screens
{
    partial class RunScreen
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
            this.notesLabel = new System.Windows.Forms.Label();
            this.adGroupBox = new DataCollectorGuiV2.Controls.MyGroupBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.extLabel = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.basenameTextBox = new DataCollectorGuiV2.Controls.MyTextBox();
            this.outdirTextBox = new DataCollectorGuiV2.Controls.MyTextBox();
            this.advancedButton = new System.Windows.Forms.Button();
            this.prescanButton = new System.Windows.Forms.Button();
            this.skipLabel = new System.Windows.Forms.Label();
            this.removeSettingFileLabel = new System.Windows.Forms.Label();
            this.removeSettingFileCheckBox = new DataCollectorGuiV2.Controls.MyCheckBox();
            this.adGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // notesLabel
            // 
            this.notesLabel.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.notesLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.notesLabel.Location = new System.Drawing.Point(0, 0);
            this.notesLabel.Name = "notesLabel";
            this.notesLabel.Size = new System.Drawing.Size(630, 42);
            this.notesLabel.TabIndex = 27;
            this.notesLabel.Text = "Ready to run the data collection.  Select your output file location and basename. The final assessment file will be <folder>\\<basename>.zip.";
            // 
            // adGroupBox
            // 
            this.adGroupBox.Controls.Add(this.browseButton);
            this.adGroupBox.Controls.Add(this.extLabel);
            this.adGroupBox.Controls.Add(this.label4);
            this.adGroupBox.Controls.Add(this.label5);
            this.adGroupBox.Controls.Add(this.basenameTextBox);
            this.adGroupBox.Controls.Add(this.outdirTextBox);
            this.adGroupBox.Font = new System.Drawing.Font("Calibri", 15.75F);
            this.adGroupBox.Location = new System.Drawing.Point(0, 61);
            this.adGroupBox.Name = "adGroupBox";
            this.adGroupBox.Size = new System.Drawing.Size(624, 134);
            this.adGroupBox.TabIndex = 29;
            this.adGroupBox.TabStop = false;
            this.adGroupBox.Text = "Output Assessment File";
            // 
            // browseButton
            // 
            this.browseButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
            this.browseButton.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseButton.Location = new System.Drawing.Point(558, 46);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(44, 30);
            this.browseButton.TabIndex = 48;
            this.browseButton.Text = "...";
            this.browseButton.UseVisualStyleBackColor = false;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // extLabel
            // 
            this.extLabel.AutoSize = true;
            this.extLabel.Font = new System.Drawing.Font("Calibri", 16F);
            this.extLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.extLabel.Location = new System.Drawing.Point(559, 85);
            this.extLabel.Name = "extLabel";
            this.extLabel.Size = new System.Drawing.Size(45, 27);
            this.extLabel.TabIndex = 35;
            this.extLabel.Text = ".ZIP";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Calibri", 16F);
            this.label4.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label4.Location = new System.Drawing.Point(17, 85);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(113, 27);
            this.label4.TabIndex = 34;
            this.label4.Text = "Basename:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Calibri", 16F);
            this.label5.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.label5.Location = new System.Drawing.Point(17, 46);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(76, 27);
            this.label5.TabIndex = 33;
            this.label5.Text = "Folder:";
            // 
            // basenameTextBox
            // 
            this.basenameTextBox.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(150)))), ((int)(((byte)(59)))), ((int)(((byte)(3)))));
            this.basenameTextBox.Font = new System.Drawing.Font("Calibri", 16F);
            this.basenameTextBox.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.basenameTextBox.Location = new System.Drawing.Point(131, 82);
            this.basenameTextBox.Name = "basenameTextBox";
            this.basenameTextBox.Size = new System.Drawing.Size(422, 34);
            this.basenameTextBox.TabIndex = 2;
            this.basenameTextBox.TextChanged += new System.EventHandler(this.basenameTextBox_TextChanged);
            // 
            // outdirTextBox
            // 
            this.outdirTextBox.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(150)))), ((int)(((byte)(59)))), ((int)(((byte)(3)))));
            this.outdirTextBox.Enabled = false;
            this.outdirTextBox.Font = new System.Drawing.Font("Calibri", 14F);
            this.outdirTextBox.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.outdirTextBox.Location = new System.Drawing.Point(130, 45);
            this.outdirTextBox.Name = "outdirTextBox";
            this.outdirTextBox.Size = new System.Drawing.Size(422, 30);
            this.outdirTextBox.TabIndex = 1;
            this.outdirTextBox.TextChanged += new System.EventHandler(this.outdirTextBox_TextChanged);
            // 
            // advancedButton
            // 
            this.advancedButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
            this.advancedButton.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.advancedButton.Location = new System.Drawing.Point(404, 258);
            this.advancedButton.Name = "advancedButton";
            this.advancedButton.Size = new System.Drawing.Size(226, 40);
            this.advancedButton.TabIndex = 50;
            this.advancedButton.Text = "Advanced Options";
            this.advancedButton.UseVisualStyleBackColor = false;
            this.advancedButton.Click += new System.EventHandler(this.advancedButton_Click);
            // 
            // prescanButton
            // 
            this.prescanButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
            this.prescanButton.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.prescanButton.Location = new System.Drawing.Point(0, 258);
            this.prescanButton.Name = "prescanButton";
            this.prescanButton.Size = new System.Drawing.Size(226, 40);
            this.prescanButton.TabIndex = 49;
            this.prescanButton.Text = "Launch Pre-scan Analyzer";
            this.prescanButton.UseVisualStyleBackColor = false;
            this.prescanButton.Click += new System.EventHandler(this.prescanButton_Click);
            // 
            // skipLabel
            // 
            this.skipLabel.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.skipLabel.ForeColor = System.Drawing.Color.Red;
            this.skipLabel.Location = new System.Drawing.Point(0, 330);
            this.skipLabel.Name = "skipLabel";
            this.skipLabel.Size = new System.Drawing.Size(630, 102);
            this.skipLabel.TabIndex = 51;
            this.skipLabel.Text = "The following will be SKIPPED:";
            this.skipLabel.Visible = false;
            // 
            // removeSettingFileLabel
            // 
            this.removeSettingFileLabel.AutoSize = true;
            this.removeSettingFileLabel.Font = new System.Drawing.Font("Calibri", 14F);
            this.removeSettingFileLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.removeSettingFileLabel.Location = new System.Drawing.Point(25, 214);
            this.removeSettingFileLabel.Name = "removeSettingFileLabel";
            this.removeSettingFileLabel.Size = new System.Drawing.Size(357, 23);
            this.removeSettingFileLabel.TabIndex = 52;
            this.removeSettingFileLabel.Text = "Remove settings file after collection is started";
            this.removeSettingFileLabel.Click += new System.EventHandler(this.removeSettingFileLabel_Click);
            // 
            // removeSettingFileCheckBox
            // 
            this.removeSettingFileCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.removeSettingFileCheckBox.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            this.removeSettingFileCheckBox.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.removeSettingFileCheckBox.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.removeSettingFileCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.removeSettingFileCheckBox.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.removeSettingFileCheckBox.Location = new System.Drawing.Point(0, 214);
            this.removeSettingFileCheckBox.Name = "removeSettingFileCheckBox";
            this.removeSettingFileCheckBox.Size = new System.Drawing.Size(31, 24);
            this.removeSettingFileCheckBox.TabIndex = 53;
            this.removeSettingFileCheckBox.Text = " ";
            this.removeSettingFileCheckBox.UseVisualStyleBackColor = true;
            this.removeSettingFileCheckBox.CheckedChanged += new System.EventHandler(this.removeSettingFileCheckBox_CheckedChanged);
            // 
            // RunScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.removeSettingFileLabel);
            this.Controls.Add(this.removeSettingFileCheckBox);
            this.Controls.Add(this.skipLabel);
            this.Controls.Add(this.advancedButton);
            this.Controls.Add(this.prescanButton);
            this.Controls.Add(this.adGroupBox);
            this.Controls.Add(this.notesLabel);
            this.Name = "RunScreen";
            this.Size = new System.Drawing.Size(630, 510);
            this.adGroupBox.ResumeLayout(false);
            this.adGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label notesLabel;
        private DataCollectorGuiV2.Controls.MyGroupBox adGroupBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private DataCollectorGuiV2.Controls.MyTextBox basenameTextBox;
        private DataCollectorGuiV2.Controls.MyTextBox outdirTextBox;
        private System.Windows.Forms.Label extLabel;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.Button advancedButton;
        private System.Windows.Forms.Button prescanButton;
        private System.Windows.Forms.Label skipLabel;
        private System.Windows.Forms.Label removeSettingFileLabel;
        private DataCollectorGuiV2.Controls.MyCheckBox removeSettingFileCheckBox;
    }
}
