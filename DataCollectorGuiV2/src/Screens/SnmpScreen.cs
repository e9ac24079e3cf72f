/*
 * Wizard screen that edits the SNMP community strings, the non-pingable option and the SNMP
 * timeout. Strings reach the list box when typed and confirmed with Enter or Add, imported from a
 * text file, or restored by Reset; the Delete key removes the selected ones. LoadSettings copies
 * the values from Wizard.WizardData into the controls, and OnFinish writes them back. Between
 * those two calls the list box holds the working copy of the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace DataCollectorGuiV2.Screens
{
    public partial class SnmpScreen : DataCollectorGuiV2.Wizard.WizardScreen
    {
        public SnmpScreen()
        {
            InitializeComponent();
            screenTitle = "SNMP Information";
        }

        private void waterLabel_Click(object sender, EventArgs e)
        {
            addTextBox.Focus();
            this.ActiveControl = addTextBox;
        }

        private void addTextBox_TextChanged(object sender, EventArgs e)
        {
            // The grey label works as a placeholder over the text box and is shown only while the
            // box is empty.
            waterLabel.Visible = (addTextBox.Text.Length < 1);
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            snmpListBox.Items.Clear();
        }

        private void importButton_Click(object sender, EventArgs e)
        {
            ImportSnmp();
        }

        private void resetButton_Click(object sender, EventArgs e)
        {
            snmpListBox.Items.Clear();
            snmpListBox.Items.Add("public");
        }

        public void ImportSnmp()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "TXT|*.txt";
            ofd.Title = "Import File";
            ofd.RestoreDirectory = true;
            ofd.ShowDialog();
            // FileName is still empty when no file was chosen, so cancelling imports nothing.
            if (ofd.FileName != "") ImportSnmpFromFile(ofd.FileName);
        }

        public void ImportSnmpFromFile(string filename)
        {
            // If the file can't be read, the exception is swallowed before anything is added, so
            // the list stays as it was.
            try
            {
                // Duplicates within the file are dropped after trimming, so "public" and " public
                // " give one entry. Entries already in the list box are not compared, so an import
                // can repeat them. Blank lines become "" items, which OnFinish skips.
                List<string> communities = new List<string>();

                string[] lines = File.ReadAllLines(filename);
                foreach (string s in lines)
                {
                    string val = s.Trim();
                    if (!communities.Contains(val)) communities.Add(val);
                }

                foreach (string s in communities)
                    snmpListBox.Items.Add(s);
            }
            catch
            { }
        }
        
        private void nonPingableLabel_Click(object sender, EventArgs e)
        {
            nonPingableCheckBox.Checked = !nonPingableCheckBox.Checked;
        }

        private void defaultLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }

        private void AddSnmp()
        {
            // The trimmed text is written back to the box, so the check below compares the trimmed
            // value. A duplicate is not added, but the box is still cleared.
            addTextBox.Text = addTextBox.Text.Trim();

            if (addTextBox.Text == "") // invalid entry
                return;

            if (!snmpListBox.Items.Contains(addTextBox.Text))
            {
                snmpListBox.Items.Add(addTextBox.Text);      
            }
            addTextBox.Text = "";
            addTextBox.SelectionStart = 0;
        }

        private void addTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
            {
                AddSnmp();
            }
        }

        public override bool OnShow()
        {
            addTextBox.Focus();
            this.ActiveControl = addTextBox;
            return base.OnShow();
        }
        private void snmpListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // Selected items are copied first because removing them directly would change
                // SelectedItems while it is being enumerated.
                List<string> selected = new List<string>();

                foreach (string line in snmpListBox.SelectedItems)
                {
                    selected.Add(line);
                }

                foreach (string line in selected)
                {
                    snmpListBox.Items.Remove(line);
                }
            }
        }

        private void addLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {

        }

        public override bool OnFinish()
        {
            Wizard.WizardData.snmpList.Clear();
            // Each string is trimmed, and empty ones, such as blank lines from an import, are left
            // out of the saved list.
            foreach (string item in snmpListBox.Items)
            {
                string s = item.Trim();
                if (s == "")
                    continue;
                else
                    Wizard.WizardData.snmpList.Add(s);
            }
            Wizard.WizardData.snmpNonPingable = nonPingableCheckBox.Checked;
            // The designer limits the value to 1–60, so the cast to int loses nothing.
            Wizard.WizardData.snmpTimeoutSeconds = (int)timeoutNumericUpDown.Value;

            return base.OnFinish();
        }

        public override void LoadSettings()
        {
            snmpListBox.Items.Clear();
            foreach (string s in Wizard.WizardData.snmpList)
            {
                snmpListBox.Items.Add(s);
            }
            nonPingableCheckBox.Checked = Wizard.WizardData.snmpNonPingable;
            // NumericUpDown throws ArgumentOutOfRangeException if the stored value is outside
            // 1–60.
            timeoutNumericUpDown.Value = Wizard.WizardData.snmpTimeoutSeconds;

            base.LoadSettings();
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            AddSnmp();
        }

        private void defaultButton_Click(object sender, EventArgs e)
        {
            // Restores the designer's initial timeout of 10 seconds.
            timeoutNumericUpDown.Value = 10;
        }
    }
}
