/*
 * Provides the wizard step where the user picks Active Directory or workgroup scanning and, for
 * Active Directory, enters a user, password and domain controller. SetControls recomputes the
 * screen from the current radio choice and text, and every change handler, OnShow and LoadSettings
 * call it; it also renames and skips later wizard screens. In Active Directory mode, OnNext starts
 * the BackgroundWorker, which queries domains and OUs with the captured credentials, and pumps
 * messages until the completion handler clears workRunning. An empty domainList then keeps the
 * wizard on this screen with an error, and OnFinish copies the fields and the list into
 * WizardData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Utility;
using DataCollectorGuiV2.Wizard;
using System.Threading;

namespace DataCollectorGuiV2.Screens
{
    public partial class ActiveDirectoryScreen : WizardScreen
    {
        /// <summary>
        /// Trimmed copies of the three text boxes, captured by OnNext before the worker starts, so
        /// DoWork never reads controls from the worker thread.
        /// </summary>
        public string credsUser = "";
        public string credsPwd = "";
		public string credsDc = "";
		/// <summary>
		/// Replaced by each lookup; after a run, zero entries is how OnNext detects failure.
		/// </summary>
		public List<DomainController.DcDomain> domainList = new List<DomainController.DcDomain>();
		/// <summary>
		/// Recreated each run and filled by reference during the lookup; saved to a file only when
		/// the lookup threw.
		/// </summary>
		private List<string> debugList = new List<string>();


        public ActiveDirectoryScreen()
        {
            InitializeComponent();
            screenTitle = "Active Directory";
        }

        public override bool OnShow()
        {
            wizardEngine.SetBackButton(true, true);
            SetControls();
            return base.OnShow();
        }

        private void wgRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        private void adRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        /// <summary>
        /// Runs on every keystroke and radio change, so it must stay cheap and idempotent.
        /// </summary>
        private void SetControls()
        {
            bool nextEnabled = true;

            adGroupBox.Enabled = adRadioButton.Checked;

            // The gray labels sit over the boxes as placeholders: typing one character hides the
            // label, and clearing the box shows it again.
            waterUserLabel.Visible = userTextBox.Text.Length < 1;
            waterPwdLabel.Visible = pwdTextBox.Text.Length < 1;
            waterDcLabel.Visible = dcTextBox.Text.Length < 1;

            if (adRadioButton.Checked)
            {
                wizardEngine.ChangeScreenTitle("ScanCredentialsScreen", "Additional Credentials");
                wizardEngine.ChangeScreenTitle("LocalDomainsScreen", "Local Domains");
                wizardEngine.SetScreenSkipFlag("LocalDomainsScreen", false);

                // Trimmed checks mean a field of only spaces counts as empty, which shows the
                // error panel and disables Next.
                if ((userTextBox.Text.Trim() == "") || (pwdTextBox.Text.Trim() == "") || (dcTextBox.Text.Trim() == ""))
                {
                    errPanel.Visible = true;
                    nextEnabled = false;
                }
                else
                {
                    errPanel.Visible = false;
                }
            }
            else
            {
                // Workgroup mode leaves Next enabled whatever the fields hold, and the local
                // domains screen is skipped.
                wizardEngine.ChangeScreenTitle("ScanCredentialsScreen", "Scan Credentials");
                wizardEngine.ChangeScreenTitle("LocalDomainsScreen", "Local Domains (N/A)");
                wizardEngine.SetScreenSkipFlag("LocalDomainsScreen", true);
                errPanel.Visible = false;
            }

            wizardEngine.SetNextButton(true, nextEnabled);
        }

        public override bool OnBack()
        {
            return base.OnBack();
        }

        public override bool OnFinish()
        {
            WizardData.isActiveDirectory = adRadioButton.Checked;
            WizardData.adUser = userTextBox.Text.Trim();
            WizardData.adPwd = pwdTextBox.Text.Trim();
			WizardData.adDomain = dcTextBox.Text.Trim();
            // A new list is copied so that a later Clear in DoWork does not empty the list stored
            // in WizardData.
            WizardData.adDomainList = new List<DomainController.DcDomain>(domainList);

            return base.OnFinish();
        }

		bool workRunning = false;
		string workError = "";

		private void bgw_DoWork(object sender, DoWorkEventArgs e)
		{
			DoWork();
		}

		private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			WorkRunning(false);
		}

		/// <summary>
		/// Locks the inputs and both wizard buttons while a lookup runs, and shows the progress
		/// panel.
		/// </summary>
		private void WorkRunning(bool forRunning)
		{
			workRunning = forRunning;
			runningPanel.Visible = forRunning;

			adGroupBox.Enabled = !forRunning;
			scanGroupBox.Enabled = !forRunning;
			wizardEngine.SetBackButton(true, !forRunning);
			wizardEngine.SetNextButton(true, !forRunning);
		}

		/// <summary>
		/// Runs on the worker thread and resets the error and results first, so a thrown exception
		/// leaves domainList empty with workError set.
		/// </summary>
		private void DoWork()
		{
			workError = "";

			domainList.Clear();

			debugList = new List<string>();

			try
			{
				domainList = DomainController.DcUtilities.GetDomainsAndOus(credsUser, credsPwd, credsDc, false, true, ref debugList, false);

			}
			catch (Exception exc)
			{
				workError = exc.Message;
			}

		}

        public override bool OnNext()
        {
            credsUser = userTextBox.Text.Trim();
			credsDc = dcTextBox.Text.Trim();
			credsPwd = pwdTextBox.Text.Trim();

			errPanel.Visible = false;

			// Returning false keeps the wizard on this screen.
			if (adRadioButton.Checked)
            {
				if ((credsUser == "") || (credsPwd == "") || (credsDc == ""))
				{
					errPanel.Visible = true;
					return false;

				}
				else if (adRadioButton.Checked)
				{
					WorkRunning(true);
					bgw.RunWorkerAsync();

					// Polls every 250 ms while pumping messages, so the RunWorkerCompleted handler
					// can run on this thread and clear workRunning, which ends the loop.
					while (workRunning)
					{
						Thread.Sleep(250);
						Application.DoEvents();
					}


					// No error text with no domains is treated as rejected credentials; a message
					// starting "No Domains were found" gets an extra hint appended.
					if (domainList.Count < 1)
					{
						if (workError == "")
						{
							WizardData.mainForm.ShowError("Authentication Error", "The specified credentials are not valid to access the Domain Controller and Active Directory!");
						}
						else
						{
							if (workError.StartsWith("No Domains were found"))
							{
								workError += Environment.NewLine + Environment.NewLine 
									+ "The above error can result from running as an Administrator of a child domain or against a child domain controller. " 
									+ "Please ensure you run as the root level Administrator and against a root level domain controller.";

								WizardData.mainForm.ShowError("Authentication Error", workError);
							}
							else
							{
								WizardData.mainForm.ShowError("Authentication Error", workError);
							}

							// Write debug to the file af a error
							try
							{
								// The relative path resolves against the current working
								// directory, and any write failure is ignored.
								System.IO.File.WriteAllLines("ad-auth-debug.txt", debugList.ToArray());
							}
							catch { }
						}
						
						return false;
                    }
                }
            }

            return base.OnNext();
        }

		private void dcTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter in the domain controller box acts like pressing Next.
			if ((e.KeyCode == Keys.Enter) || (e.KeyCode == Keys.Return))
			{
				WizardData.mainForm.SimulateNext();
			}

		}

        public override void LoadSettings()
        {
            // All three saved values must be non-empty to restore Active Directory mode; otherwise
            // workgroup is selected and the fields are cleared.
            if ((!string.IsNullOrEmpty(WizardData.adUser)) && (!string.IsNullOrEmpty(WizardData.adPwd)) && (!string.IsNullOrEmpty(WizardData.adDomain)))
            {
                adRadioButton.Checked = true;
                userTextBox.Text = WizardData.adUser;
                pwdTextBox.Text = WizardData.adPwd;
				dcTextBox.Text = WizardData.adDomain;
            }
            else
            {
                wgRadioButton.Checked = true;
                userTextBox.Text = "";
                pwdTextBox.Text = "";
				dcTextBox.Text = "";
            }

            SetControls();
            base.LoadSettings();
        }

        private void userTextBox_TextChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        private void pwdTextBox_TextChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        private void dcTextBox_TextChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        /// <summary>
        /// The placeholder label covers part of the box, so clicking it passes focus to the box
        /// underneath.
        /// </summary>
        private void waterUserLabel_Click(object sender, EventArgs e)
        {
            userTextBox.Focus();
            this.ActiveControl = userTextBox;
        }

        private void waterPwdLabel_Click(object sender, EventArgs e)
        {
            pwdTextBox.Focus();
            this.ActiveControl = pwdTextBox;
        }

        private void waterDcLabel_Click(object sender, EventArgs e)
        {
            dcTextBox.Focus();
            this.ActiveControl = dcTextBox;
        }

    }
}
