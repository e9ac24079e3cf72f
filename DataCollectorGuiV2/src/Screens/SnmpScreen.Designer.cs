namespace DataCollectorGuiV2.Screens
{
    partial class SnmpScreen
    {
        private System.ComponentModel.IContainer components = null;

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
            this.notesLabel = new System.Windows.Forms.Label();
            this.waterLabel = new System.Windows.Forms.Label();
            this.nonPingableLabel = new System.Windows.Forms.Label();
            this.resetButton = new System.Windows.Forms.Button();
            this.nonPingableCheckBox = new DataCollectorGuiV2.Controls.MyCheckBox();
            this.importButton = new System.Windows.Forms.Button();
            this.clearButton = new System.Windows.Forms.Button();
            this.snmpListBox = new DataCollectorGuiV2.Controls.MyListBox();
            this.addTextBox = new DataCollectorGuiV2.Controls.MyTextBox();
            this.myGB1 = new DataCollectorGuiV2.Controls.MyGroupBox();
            this.defaultButton = new System.Windows.Forms.Button();
            this.timeoutNumericUpDown = new DataCollectorGuiV2.Controls.MyNumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.addButton = new System.Windows.Forms.Button();
            this.myGB1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.timeoutNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // notesLabel
            // 
            this.notesLabel.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.notesLabel.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.notesLabel.Location = new System.Drawing.Point(0, 0);
            this.notesLabel.Name = "notesLabel";
            this.notesLabel.Size = new System.Drawing.Size(630, 42);
            this.notesLabel.TabIndex = 27;
            this.notesLabel.Text = "SNMP community strings are used to try to determine information about devices detected during the IP Range scan. Enter any additional community strings used on this network.";
            // 
            // waterLabel
            // 
            this.waterLabel.AutoSize = true;
            this.waterLabel.Font = new System.Drawing.Font("Calibri", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.waterLabel.ForeColor = System.Drawing.Color.Gray;
            this.waterLabel.Location = new System.Drawing.Point(5, 70);
            this.waterLabel.Name = "waterLabel";
            this.waterLabel.Size = new System.Drawing.Size(160, 19);
            this.waterLabel.TabIndex = 62;
            this.waterLabel.Text = "Read Community String";
            this.waterLabel.Click += new System.EventHandler(this.waterLabel_Click);
            // 
            // nonPingableLabel
            // 
            this.nonPingableLabel.AutoSize = true;
            this.nonPingableLabel.Font = new System.Drawing.Font("Calibri", 14F);
            this.nonPingableLabel.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.nonPingableLabel.Location = new System.Drawing.Point(46, 89);
            this.nonPingableLabel.Name = "nonPingableLabel";
            this.nonPingableLabel.Size = new System.Drawing.Size(562, 23);
            this.nonPingableLabel.TabIndex = 58;
            this.nonPingableLabel.Text = "Attempt SNMP against non-pingable devices (slower but more accurate)";
            this.nonPingableLabel.Click += new System.EventHandler(this.nonPingableLabel_Click);
            // 
            // resetButton
            // 
            this.resetButton.BackColor = System.Drawing.Color.FromArgb(225, 225, 225);
            this.resetButton.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.resetButton.Location = new System.Drawing.Point(378, 286);
            this.resetButton.Name = "resetButton";
            this.resetButton.Size = new System.Drawing.Size(178, 40);
            this.resetButton.TabIndex = 61;
            this.resetButton.Text = "Reset to Default";
            this.resetButton.UseVisualStyleBackColor = false;
            this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
            // 
            // nonPingableCheckBox
            // 
            this.nonPingableCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.nonPingableCheckBox.FlatAppearance.CheckedBackColor = System.Drawing.SystemColors.Control;
            this.nonPingableCheckBox.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.nonPingableCheckBox.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.nonPingableCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.nonPingableCheckBox.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nonPingableCheckBox.Location = new System.Drawing.Point(22, 89);
            this.nonPingableCheckBox.Name = "nonPingableCheckBox";
            this.nonPingableCheckBox.Size = new System.Drawing.Size(31, 23);
            this.nonPingableCheckBox.TabIndex = 59;
            this.nonPingableCheckBox.Text = " ";
            this.nonPingableCheckBox.UseVisualStyleBackColor = true;
            // 
            // importButton
            // 
            this.importButton.BackColor = System.Drawing.Color.FromArgb(225, 225, 225);
            this.importButton.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.importButton.Location = new System.Drawing.Point(194, 286);
            this.importButton.Name = "importButton";
            this.importButton.Size = new System.Drawing.Size(178, 40);
            this.importButton.TabIndex = 57;
            this.importButton.Text = "Import from Text File";
            this.importButton.UseVisualStyleBackColor = false;
            this.importButton.Click += new System.EventHandler(this.importButton_Click);
            // 
            // clearButton
            // 
            this.clearButton.BackColor = System.Drawing.Color.FromArgb(225, 225, 225);
            this.clearButton.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.clearButton.Location = new System.Drawing.Point(0, 286);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(178, 40);
            this.clearButton.TabIndex = 56;
            this.clearButton.Text = "Clear All Entries";
            this.clearButton.UseVisualStyleBackColor = false;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // snmpListBox
            // 
            this.snmpListBox.BorderColor = System.Drawing.Color.FromArgb(150, 59, 3);
            this.snmpListBox.Font = new System.Drawing.Font("Calibri", 14F);
            this.snmpListBox.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.snmpListBox.FormattingEnabled = true;
            this.snmpListBox.ItemHeight = 23;
            this.snmpListBox.Items.AddRange(new object[] {
            "public"});
            this.snmpListBox.Location = new System.Drawing.Point(0, 101);
            this.snmpListBox.Name = "snmpListBox";
            this.snmpListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.snmpListBox.Size = new System.Drawing.Size(627, 165);
            this.snmpListBox.TabIndex = 60;
            this.snmpListBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.snmpListBox_KeyDown);
            // 
            // addTextBox
            // 
            this.addTextBox.BorderColor = System.Drawing.Color.FromArgb(150, 59, 3);
            this.addTextBox.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.addTextBox.Location = new System.Drawing.Point(0, 64);
            this.addTextBox.Name = "addTextBox";
            this.addTextBox.Size = new System.Drawing.Size(546, 31);
            this.addTextBox.TabIndex = 54;
            this.addTextBox.TextChanged += new System.EventHandler(this.addTextBox_TextChanged);
            this.addTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.addTextBox_KeyDown);
            // 
            // myGB1
            // 
            this.myGB1.Controls.Add(this.defaultButton);
            this.myGB1.Controls.Add(this.timeoutNumericUpDown);
            this.myGB1.Controls.Add(this.label1);
            this.myGB1.Controls.Add(this.nonPingableLabel);
            this.myGB1.Controls.Add(this.nonPingableCheckBox);
            this.myGB1.Font = new System.Drawing.Font("Calibri", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.myGB1.Location = new System.Drawing.Point(0, 361);
            this.myGB1.Name = "myGB1";
            this.myGB1.Size = new System.Drawing.Size(627, 136);
            this.myGB1.TabIndex = 63;
            this.myGB1.TabStop = false;
            this.myGB1.Text = "Advanced SNMP Options";
            // 
            // defaultButton
            // 
            this.defaultButton.BackColor = System.Drawing.Color.FromArgb(225, 225, 225);
            this.defaultButton.Font = new System.Drawing.Font("Calibri", 14F);
            this.defaultButton.Location = new System.Drawing.Point(321, 47);
            this.defaultButton.Name = "defaultButton";
            this.defaultButton.Size = new System.Drawing.Size(117, 33);
            this.defaultButton.TabIndex = 65;
            this.defaultButton.Text = "Use Default";
            this.defaultButton.UseVisualStyleBackColor = false;
            this.defaultButton.Click += new System.EventHandler(this.defaultButton_Click);
            // 
            // timeoutNumericUpDown
            // 
            this.timeoutNumericUpDown.BorderColor = System.Drawing.Color.FromArgb(150, 59, 3);
            this.timeoutNumericUpDown.Font = new System.Drawing.Font("Calibri", 14F);
            this.timeoutNumericUpDown.Location = new System.Drawing.Point(234, 49);
            this.timeoutNumericUpDown.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.timeoutNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.timeoutNumericUpDown.Name = "timeoutNumericUpDown";
            this.timeoutNumericUpDown.Size = new System.Drawing.Size(81, 30);
            this.timeoutNumericUpDown.TabIndex = 64;
            this.timeoutNumericUpDown.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Calibri", 14F);
            this.label1.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.label1.Location = new System.Drawing.Point(20, 51);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(208, 23);
            this.label1.TabIndex = 60;
            this.label1.Text = "SNMP Timeout (seconds):";
            // 
            // addButton
            // 
            this.addButton.BackColor = System.Drawing.Color.FromArgb(225, 225, 225);
            this.addButton.Font = new System.Drawing.Font("Calibri", 14F);
            this.addButton.Location = new System.Drawing.Point(552, 63);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(75, 32);
            this.addButton.TabIndex = 64;
            this.addButton.Text = "Add";
            this.addButton.UseVisualStyleBackColor = false;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // SnmpScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.myGB1);
            this.Controls.Add(this.waterLabel);
            this.Controls.Add(this.resetButton);
            this.Controls.Add(this.importButton);
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.snmpListBox);
            this.Controls.Add(this.addTextBox);
            this.Controls.Add(this.notesLabel);
            this.Name = "SnmpScreen";
            this.Size = new System.Drawing.Size(630, 510);
            this.myGB1.ResumeLayout(false);
            this.myGB1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.timeoutNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label notesLabel;
        private System.Windows.Forms.Label waterLabel;
        private System.Windows.Forms.Label nonPingableLabel;
        private System.Windows.Forms.Button resetButton;
        private DataCollectorGuiV2.Controls.MyCheckBox nonPingableCheckBox;
        private System.Windows.Forms.Button importButton;
        private System.Windows.Forms.Button clearButton;
        private DataCollectorGuiV2.Controls.MyListBox snmpListBox;
        private DataCollectorGuiV2.Controls.MyTextBox addTextBox;
        private DataCollectorGuiV2.Controls.MyGroupBox myGB1;
        private System.Windows.Forms.Label label1;
        private DataCollectorGuiV2.Controls.MyNumericUpDown timeoutNumericUpDown;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.Button defaultButton;
    }
}
