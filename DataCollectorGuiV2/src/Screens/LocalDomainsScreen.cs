using System.Drawing;
using System.Windows.Forms;
using DataCollectorGuiV2.Wizard;

namespace DataCollectorGuiV2.Screens
{
    /// <summary>
    /// The domains and OUs the domain controller reported; the checked ones are scanned.
    /// </summary>
    public class LocalDomainsScreen : WizardScreen
    {
        private Label notesLabel;
        private TreeView domainTreeView;

        public LocalDomainsScreen()
        {
            InitializeComponent();
            screenTitle = "Local Domains";
        }

        /// <summary>
        /// Lists WizardData.adDomainList; a domain or OU is checked when it was chosen before, or
        /// when nothing of it was chosen yet.
        /// </summary>
        public override bool OnShow()
        {
            domainTreeView.Nodes.Clear();
            foreach (DomainController.DcDomain domain in WizardData.adDomainList)
            {
                // A domain counts as known when the scope holds its DN or any of its OUs. Every
                // box of an unknown domain starts checked. A scope holding only one OU of a domain
                // checks just that OU.
                bool known = WizardData.adScope.Exists(dn => dn == domain.dn || domain.ous.Contains(dn));
                // The key is the DN, which OnFinish reads back through Name.
                TreeNode node = domainTreeView.Nodes.Add(domain.dn, domain.name);
                node.Checked = !known || WizardData.adScope.Contains(domain.dn);
                foreach (string ou in domain.ous)
                {
                    node.Nodes.Add(ou, ou).Checked = !known || WizardData.adScope.Contains(ou);
                }
            }
            domainTreeView.ExpandAll();
            return base.OnShow();
        }

        public override bool OnFinish()
        {
            // Rebuilt from the tree alone, so scope entries for domains no longer listed are
            // dropped.
            WizardData.adScope.Clear();
            foreach (TreeNode node in domainTreeView.Nodes)
            {
                if (node.Checked) WizardData.adScope.Add(node.Name);
                foreach (TreeNode ou in node.Nodes)
                {
                    if (ou.Checked) WizardData.adScope.Add(ou.Name);
                }
            }
            return base.OnFinish();
        }

        private void InitializeComponent()
        {
            this.notesLabel = new Label();
            this.domainTreeView = new TreeView();
            this.SuspendLayout();
            this.notesLabel.Font = new Font("Calibri", 12F);
            this.notesLabel.ForeColor = Color.FromArgb(51, 51, 51);
            this.notesLabel.Location = new Point(0, 0);
            this.notesLabel.Size = new Size(630, 50);
            this.notesLabel.Text = "Check the domains and organizational units to scan.";
            this.domainTreeView.CheckBoxes = true;
            this.domainTreeView.Font = new Font("Calibri", 12F);
            this.domainTreeView.Location = new Point(0, 55);
            this.domainTreeView.Size = new Size(627, 420);
            this.BackColor = Color.White;
            this.Controls.Add(this.notesLabel);
            this.Controls.Add(this.domainTreeView);
            this.Name = "LocalDomainsScreen";
            this.Size = new Size(630, 510);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
