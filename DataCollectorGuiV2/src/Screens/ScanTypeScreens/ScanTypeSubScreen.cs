using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DataCollectorGuiV2.Controls;
using DataCollectorGuiV2.Wizard;

namespace DataCollectorGuiV2.Screens.ScanTypeScreens
{
    /// <summary>
    /// A product's own Scan Type choices, shown in place of the standard ones: one per collector the
    /// product runs ("ndf" network, "cdf" local computer, "sdf" security, which includes the local
    /// computer collection). A choice is passed on to the Scan Type screen's own boxes, so its rules,
    /// error panel and Next apply; OnFinish writes the choice into WizardData, LoadSettings reads it back.
    /// </summary>
    public class ScanTypeSubScreen : UserControl
    {
        protected ScanTypeScreen parent;
        private List<(MyCheckBox box, string collector)> choices = new List<(MyCheckBox box, string collector)>();

        public ScanTypeSubScreen(ScanTypeScreen parent, string product, params string[] collectors)
        {
            this.parent = parent;
            SuspendLayout();
            BackColor = Color.White;
            Color text = Helpers.textColor;

            Controls.Add(new Label() { Text = "Select type of " + product + " scan to perform", Font = new Font("Calibri", 16F, FontStyle.Bold), ForeColor = text, Bounds = new Rectangle(0, 0, 630, 30) });
            Controls.Add(new Label() { Text = "Select one or more of the " + product + " collection processes below to run. The amount of collectors to run will affect run-time.", Font = new Font("Calibri", 12F), ForeColor = text, Bounds = new Rectangle(0, 41, 630, 52) });

            int y = 96;
            foreach (string collector in collectors)
            {
                string title = collector == "ndf" ? "Network Data Collector" : collector == "cdf" ? "Local Computer Data Collector" : "Security Data Collector";
                string info = collector == "ndf" ? "Collect network-wide data using remote protocols. Required for " + product + " Assessments."
                    : collector == "cdf" ? "Collect data on the current computer. Typically, used to augment data collection when remote protocols are not available from this computer."
                    : "Collect security data from the current computer perspective, with its local computer data. Required for " + product + " security Assessments.";

                MyCheckBox box = new MyCheckBox() { Appearance = Appearance.Button, FlatStyle = FlatStyle.Flat, Location = new Point(5, y + 35), Size = new Size(22, 44), Font = new Font("Calibri", 14.25F) };
                box.FlatAppearance.CheckedBackColor = box.FlatAppearance.MouseDownBackColor = box.FlatAppearance.MouseOverBackColor = SystemColors.Control;
                box.CheckedChanged += (s, e) => Choose();
                Label infoLabel = new Label() { Text = info, Font = new Font("Calibri", 14F), ForeColor = text, Bounds = new Rectangle(25, y + 35, 605, 58) };
                // Clicking the description toggles the checkbox.
                infoLabel.Click += (s, e) => box.Checked = !box.Checked;
                Controls.Add(new Label() { Text = product + " " + title, Font = new Font("Calibri", 14F, FontStyle.Bold), ForeColor = text, AutoSize = true, Location = new Point(0, y) });
                Controls.Add(box);
                Controls.Add(infoLabel);
                choices.Add((box, collector));
                y += 104;
            }

            // Laid out like the Scan Type screen, and scaled as it is.
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ResumeLayout(false);
        }

        /// <summary>
        /// Kept above the standard choices that the Scan Type screen hides and sets, and beside its
        /// error panel.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            BringToFront();
        }

        private bool Chosen(string collector)
        {
            return choices.Any(c => c.box.Checked && (c.collector == collector || (collector == "cdf" && c.collector == "sdf")));
        }

        /// <summary>
        /// Passes the choice to the Scan Type screen's boxes; security first, as it locks the local
        /// computer box.
        /// </summary>
        private void Choose()
        {
            ((CheckBox)parent.Controls["sdcCheckBox"]).Checked = Chosen("sdf");
            ((CheckBox)parent.Controls["ndcCheckBox"]).Checked = Chosen("ndf");
            ((CheckBox)parent.Controls["ldcCheckBox"]).Checked = Chosen("cdf");
        }

        /// <summary>
        /// Writes the choice into WizardData. As on the Scan Type screen, network plus security
        /// collection scans the network for the security collection too.
        /// </summary>
        public virtual bool OnFinish()
        {
            WizardData.ndfChecked = Chosen("ndf");
            WizardData.cdfChecked = Chosen("cdf");
            WizardData.sdfChecked = Chosen("sdf");
            WizardData.sdfNetChecked = WizardData.ndfChecked && WizardData.sdfChecked;
            return true;
        }

        public virtual void LoadSettings()
        {
            foreach (var c in choices)
            {
                c.box.Checked = c.collector == "ndf" ? WizardData.ndfChecked : c.collector == "cdf" ? WizardData.cdfChecked && !WizardData.sdfChecked : WizardData.sdfChecked;
            }
        }
    }

    public class PCIScanTypeScreen : ScanTypeSubScreen { public PCIScanTypeScreen(ScanTypeScreen parent) : base(parent, "PCI", "ndf", "cdf") { } }
    public class HIPAAScanTypeScreen : ScanTypeSubScreen { public HIPAAScanTypeScreen(ScanTypeScreen parent) : base(parent, "HIPAA", "ndf", "cdf", "sdf") { } }
    public class CMHIPAAScanTypeScreen : ScanTypeSubScreen { public CMHIPAAScanTypeScreen(ScanTypeScreen parent) : base(parent, "CM HIPAA", "ndf", "cdf", "sdf") { } }
    public class GDPRScanTypeScreen : ScanTypeSubScreen { public GDPRScanTypeScreen(ScanTypeScreen parent) : base(parent, "GDPR", "ndf", "cdf", "sdf") { } }
    public class CMScanTypeScreen : ScanTypeSubScreen { public CMScanTypeScreen(ScanTypeScreen parent) : base(parent, "CM", "ndf", "cdf") { } }
    public class ComplianceManagerGRCTypeScreen : ScanTypeSubScreen { public ComplianceManagerGRCTypeScreen(ScanTypeScreen parent) : base(parent, "CM GRC", "ndf", "cdf", "sdf") { } }
}
