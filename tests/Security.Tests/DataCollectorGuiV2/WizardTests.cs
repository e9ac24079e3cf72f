/*
 * Walks the standard wizard screen by screen on a form from Gui.NewForm. It checks how each
 * screen's controls enable Next and what each screen leaves in the static WizardData settings.
 * NextTo clicks Next up to eight times until a given screen type shows, so each test first ticks
 * the collectors that put that screen on the path. The Active Directory test logs on against the
 * domain controller named by the Slapd fixture, and the last test runs a real collection into a
 * temporary folder. The shared xUnit collection runs these tests one after another with the other
 * GUI classes, since all of them change the same static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataCollectorGuiV2;
using DataCollectorGuiV2.Controls;
using DataCollectorGuiV2.Forms;
using DataCollectorGuiV2.Screens;
using DataCollectorGuiV2.Wizard;
using Xunit;

namespace Security.Tests.DataCollectorGuiV2
{
    [Collection("DataCollectorGuiV2")]
    public class WizardTests
    {
        private readonly Slapd slapd;

        /// <summary>
        /// The class takes no class fixture, so xUnit supplies this Slapd from the collection; its
        /// dc field is the controller address typed into the Active Directory screen.
        /// </summary>
        public WizardTests(Slapd slapd)
        {
            this.slapd = slapd;
        }

        private static void Check(WizardScreen screen, string box, bool value)
        {
            Gui.Get<CheckBox>(screen, box).Checked = value;
        }

        /// <summary>
        /// Scan Type chosen, then Next until the screen of type T shows.
        /// </summary>
        private static T NextTo<T>(MainForm form) where T : WizardScreen
        {
            // Unlike the product tests' NextTo, this one answers no dialogs, so a path across an
            // empty External Domains list needs its own Answer scope.
            for (int i = 0; i < 8 && !(form.wizardEngine.CurrentScreen is T); i++) form.nextButton.PerformClick();
            Assert.IsType<T>(form.wizardEngine.CurrentScreen);
            return (T)form.wizardEngine.CurrentScreen;
        }

        [Fact]
        public void ScanTypeOpensWithItsStepsAndAppliesTheCollectorRules()
        {
            Gui.Run(() =>
            {
                MainForm form = Gui.NewForm();
                WizardScreen st = form.wizardEngine.CurrentScreen;
                Assert.IsType<ScanTypeScreen>(st);
                // Before any choice, all seven steps are listed.
                Assert.Equal(7, form.wizardEngine.screens.FindAll(s => s.stepControl.Visible).Count);

                // nothing chosen: the error and Next disabled
                Assert.True(Gui.Get<Panel>(st, "errPanel").Visible);
                Assert.False(form.nextButton.Enabled);
                Assert.False(form.backButton.Visible);

                // security forces and locks the local collector
                Check(st, "sdcCheckBox", true);
                Assert.True(Gui.Get<CheckBox>(st, "ldcCheckBox").Checked);
                Assert.False(Gui.Get<CheckBox>(st, "ldcCheckBox").Enabled);
                // The security network scan stays off until network collection is chosen as well.
                Assert.False(Gui.Get<CheckBox>(st, "sdcNetCheckBox").Checked);
                Assert.True(form.nextButton.Enabled);

                // network plus security forces the network scan
                Check(st, "ndcCheckBox", true);
                Assert.True(Gui.Get<CheckBox>(st, "sdcNetCheckBox").Checked);

                // the security description toggles its box
                Gui.Raise(Gui.Get<Label>(st, "securityLabel"), "OnClick", EventArgs.Empty);
                // Clicking the description unticks security and unlocks the local box.
                Assert.False(Gui.Get<CheckBox>(st, "sdcCheckBox").Checked);
                Assert.True(Gui.Get<CheckBox>(st, "ldcCheckBox").Enabled);

                // a local-only scan lists and walks only Scan Type and Verify and Run
                Check(st, "ndcCheckBox", false);
                form.nextButton.PerformClick();
                Assert.IsType<RunScreen>(form.wizardEngine.CurrentScreen);
                Assert.Equal(2, form.wizardEngine.screens.FindAll(s => s.stepControl.Visible).Count);
                // With only the local box left ticked, the settings hold cdf but not ndf.
                Assert.True(WizardData.cdfChecked && !WizardData.ndfChecked);
                form.backButton.PerformClick();
                Assert.IsType<ScanTypeScreen>(form.wizardEngine.CurrentScreen);
            });
        }

        [Fact]
        public void WorkgroupTakesScanCredentialsAndSkipsLocalDomains()
        {
            Gui.Run(() =>
            {
                MainForm form = Gui.NewForm();
                Check(form.wizardEngine.CurrentScreen, "ndcCheckBox", true);
                ActiveDirectoryScreen ad = NextTo<ActiveDirectoryScreen>(form);
                // Workgroup is selected by default.
                Assert.True(Gui.Get<RadioButton>(ad, "wgRadioButton").Checked);

                ScanCredentialsScreen sc = NextTo<ScanCredentialsScreen>(form);
                // In workgroup mode this step is titled Scan Credentials; after Active Directory
                // the same screen reads Additional Credentials.
                Assert.Equal("Scan Credentials", sc.stepControl.Title);
                Gui.Get<TextBox>(sc, "userTextBox").Text = "admin";
                Gui.Get<TextBox>(sc, "pwdTextBox").Text = "secret";
                form.nextButton.PerformClick();

                Assert.IsType<ExternalDomainsScreen>(form.wizardEngine.CurrentScreen);
                Assert.Equal("admin", WizardData.scanUser);
                Assert.False(WizardData.isActiveDirectory);
                form.backButton.PerformClick();
                Assert.IsType<ScanCredentialsScreen>(form.wizardEngine.CurrentScreen);
            });
        }

        [Fact]
        public void ActiveDirectoryTestsTheCredentialsAgainstTheDomainController()
        {
            Gui.Run(() =>
            {
                MainForm form = Gui.NewForm();
                Check(form.wizardEngine.CurrentScreen, "ndcCheckBox", true);
                ActiveDirectoryScreen ad = NextTo<ActiveDirectoryScreen>(form);
                Gui.Get<RadioButton>(ad, "adRadioButton").Checked = true;
                Gui.Get<TextBox>(ad, "userTextBox").Text = @"example.test\Administrator";
                Gui.Get<TextBox>(ad, "dcTextBox").Text = slapd.dc;

                // an empty field keeps Next disabled
                Assert.False(form.nextButton.Enabled);
                Gui.Get<TextBox>(ad, "pwdTextBox").Text = "wrong";
                Assert.True(form.nextButton.Enabled);

                // wrong credentials: the authentication error, and the screen stays
                List<string> dialogs = new List<string>();
                using (Gui.Answer(f => { dialogs.Add(f.Text); f.Close(); }))
                {
                    form.nextButton.PerformClick();
                }
                // A wrong password brings exactly one dialog, and the wizard stays on the same
                // screen.
                Assert.Equal(new[] { "Authentication Error" }, dialogs);
                Assert.Same(ad, form.wizardEngine.CurrentScreen);

                // good credentials: Enter in the controller box goes on; Local Domains lists the domain and its OUs
                Gui.Get<TextBox>(ad, "pwdTextBox").Text = "Passw0rd!";
                // Enter in the controller box acts as Next.
                Gui.Raise(Gui.Get<TextBox>(ad, "dcTextBox"), "OnKeyDown", new KeyEventArgs(Keys.Enter));
                Assert.Equal("Additional Credentials", NextTo<ScanCredentialsScreen>(form).stepControl.Title);
                LocalDomainsScreen ld = NextTo<LocalDomainsScreen>(form);
                TreeView tree = Gui.Get<TreeView>(ld, "domainTreeView");
                Assert.Equal("example.test", tree.Nodes[0].Text);
                Assert.Contains("ou=Servers,ou=Engineering,dc=example,dc=test", tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));

                // Unticking the first OU must drop it from adScope when Next leaves Local Domains.
                tree.Nodes[0].Nodes[0].Checked = false;
                form.nextButton.PerformClick();
                Assert.Equal(tree.Nodes[0].Nodes.Count, WizardData.adScope.Count);
                Assert.DoesNotContain(tree.Nodes[0].Nodes[0].Text, WizardData.adScope);
            });
        }

        [Fact]
        public void ExternalDomainsAreAddedImportedDeletedAndNeededForDarkWeb()
        {
            Gui.Run(() =>
            {
                MainForm form = Gui.NewForm();
                Check(form.wizardEngine.CurrentScreen, "ndcCheckBox", true);
                ExternalDomainsScreen ed = NextTo<ExternalDomainsScreen>(form);
                TextBox box = Gui.Get<TextBox>(ed, "domainTextBox");
                ListBox list = Gui.Get<ListBox>(ed, "domainsListBox");

                // Dark Web needs a domain
                Gui.Raise(Gui.Get<Label>(ed, "dwLabel"), "OnClick", EventArgs.Empty);
                Assert.False(form.nextButton.Enabled);

                // Surrounding spaces are trimmed but case is kept, so the list shows
                // 'Example.com'.
                box.Text = " Example.com ";
                Gui.Get<Button>(ed, "addButton").PerformClick();
                box.Text = "second.org";
                Gui.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                Assert.True(form.nextButton.Enabled);

                string file = Path.Combine(Gui.Temp(), "domains.txt");
                File.WriteAllLines(file, new[] { "third.net", "third.net", "example.com" });
                ed.ImportDomainsFromFile(file);
                // The import adds third.net once and keeps example.com beside Example.com, so the
                // list tells them apart by case.
                Assert.Equal(new[] { "Example.com", "second.org", "third.net", "example.com" }, list.Items.Cast<string>());

                list.SelectedIndex = 1;
                // Delete removes the selected entry, second.org.
                Gui.Raise(list, "OnKeyDown", new KeyEventArgs(Keys.Delete));
                form.nextButton.PerformClick();
                Assert.IsType<SnmpScreen>(form.wizardEngine.CurrentScreen);
                // The saved list is lowercased and merged, so Example.com and example.com become
                // one entry ahead of third.net.
                Assert.Equal(new[] { "example.com", "third.net" }, WizardData.externalDomains);
                Assert.True(WizardData.darkWebEnabled);

                form.backButton.PerformClick();
                Gui.Get<Button>(ed, "clearButton").PerformClick();
                Assert.Empty(list.Items);
                // Dark Web is still ticked, so an emptied list disables Next again.
                Assert.False(form.nextButton.Enabled);
            });
        }

        [Fact]
        public void SnmpCommunitiesAndTimeoutReachTheSettings()
        {
            Gui.Run(() =>
            {
                MainForm form = Gui.NewForm();
                Check(form.wizardEngine.CurrentScreen, "ndcCheckBox", true);
                SnmpScreen sn;
                // no external domains: answer Yes to going on without them
                using (Gui.Answer(f => f.DialogResult = DialogResult.Yes))
                {
                    sn = NextTo<SnmpScreen>(form);
                }
                TextBox box = Gui.Get<TextBox>(sn, "addTextBox");
                ListBox list = Gui.Get<ListBox>(sn, "snmpListBox");
                // The community list starts as the single default 'public'.
                Assert.Equal(new[] { "public" }, list.Items.Cast<string>());

                Gui.Get<Button>(sn, "clearButton").PerformClick();
                box.Text = "private";
                Gui.Get<Button>(sn, "addButton").PerformClick();
                box.Text = "ops";
                Gui.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                string file = Path.Combine(Gui.Temp(), "snmp.txt");
                File.WriteAllLines(file, new[] { "lab", "lab" });
                // The file's repeated 'lab' is added once.
                sn.ImportSnmpFromFile(file);
                list.SelectedIndex = 0;
                // Deleting index 0 removes 'private', leaving 'ops' and 'lab'.
                Gui.Raise(list, "OnKeyDown", new KeyEventArgs(Keys.Delete));
                Gui.Get<NumericUpDown>(sn, "timeoutNumericUpDown").Value = 30;
                Gui.Get<CheckBox>(sn, "nonPingableCheckBox").Checked = true;
                form.nextButton.PerformClick();

                Assert.IsType<RunScreen>(form.wizardEngine.CurrentScreen);
                Assert.Equal(new[] { "ops", "lab" }, WizardData.snmpList);
                Assert.Equal(30, WizardData.snmpTimeoutSeconds);
                Assert.True(WizardData.snmpNonPingable);

                form.backButton.PerformClick();
                Gui.Get<Button>(sn, "resetButton").PerformClick();
                // Reset and default together bring back the single 'public' community and the
                // 10-second timeout.
                Gui.Get<Button>(sn, "defaultButton").PerformClick();
                form.nextButton.PerformClick();
                Assert.Equal(new[] { "public" }, WizardData.snmpList);
                Assert.Equal(10, WizardData.snmpTimeoutSeconds);
            });
        }

        [Fact]
        public void VerifyAndRunOffersDefaultsAndAdvancedOptionsChangeTheSkipText()
        {
            Gui.Run(() =>
            {
                MainForm form = Gui.NewForm();
                Check(form.wizardEngine.CurrentScreen, "sdcCheckBox", true);
                RunScreen rs = NextTo<RunScreen>(form);
                // On the last screen Next reads Start.
                Assert.Equal("Start", form.nextButton.Text);
                Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Gui.Get<TextBox>(rs, "outdirTextBox").Text);
                // The default base name is the local name, a dash, and today's date as yyyyMMdd.
                Assert.Equal(WizardData.localName + "-" + DateTime.Now.ToString("yyyyMMdd"), Gui.Get<TextBox>(rs, "basenameTextBox").Text);
                Label skip = Gui.Get<Label>(rs, "skipLabel");
                // With no skips chosen, the skip text is empty.
                Assert.Equal("", skip.Text);

                using (Gui.Answer(f =>
                {
                    AdvOptionsNdf options = Gui.Get<AdvOptionsNdf>(f, "options");
                    Gui.Get<CheckBox>(options, "skipLogonEventsCheckBox").Checked = true;
                    Gui.Get<CheckBox>(options, "skipDhcpCheckBox").Checked = true;
                    Gui.Get<Button>(f, "okButton").PerformClick();
                }))
                {
                    Gui.Get<Button>(rs, "advancedButton").PerformClick();
                }
                // a security-only scan skips only what the security collection has
                Assert.Equal("The following will be SKIPPED: Logon Events", skip.Text);
                // DHCP is skipped in the settings even though a security-only scan does not list
                // it.
                Assert.True(WizardData.skipDhcp);

                // with the security network scan the network's skips apply too
                form.backButton.PerformClick();
                // Back returns to Scan Type, where adding the security network scan makes the DHCP
                // skip show too.
                Check(form.wizardEngine.CurrentScreen, "sdcNetCheckBox", true);
                NextTo<RunScreen>(form);
                Assert.Equal("The following will be SKIPPED: DHCP, Logon Events", skip.Text);
            });
        }
        [Fact]
        public void StartRunsTheCollectionIntoTheChosenFolder()
        {
            Gui.Run(() =>
            {
                string dir = Gui.Temp();
                MainForm form = Gui.NewForm();
                // The run writes its settings file here, so the test can check that the file is
                // removed afterwards.
                form.settingsFile = Path.Combine(dir, "run.ndp");
                Check(form.wizardEngine.CurrentScreen, "ndcCheckBox", true);
                Check(form.wizardEngine.CurrentScreen, "sdcCheckBox", true);
                ExternalDomainsScreen ed = NextTo<ExternalDomainsScreen>(form);
                Gui.Get<TextBox>(ed, "domainTextBox").Text = "localhost";
                Gui.Get<Button>(ed, "addButton").PerformClick();
                RunScreen rs = NextTo<RunScreen>(form);
                Gui.Get<TextBox>(rs, "outdirTextBox").Text = Path.Combine(dir, "out");
                Gui.Get<TextBox>(rs, "basenameTextBox").Text = "assessment";
                Gui.Get<CheckBox>(rs, "removeSettingFileCheckBox").Checked = true;

                List<string> dialogs = new List<string>();
                using (Gui.Answer(f => { dialogs.Add(f.Text); f.Close(); }))
                {
                    form.nextButton.PerformClick();
                }

                // The only dialog during the run is captioned Data Collection; closing it lets the
                // click return.
                Assert.Equal(new[] { "Data Collection" }, dialogs);
                string zip = Path.Combine(dir, "out", "assessment.zip");
                using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
                {
                    // Ordinal sorting keeps the expected order independent of culture; network
                    // plus security gives cdf, ndf, sdf, wdf and s3db files and three text files.
                    Assert.Equal(new[] { "assessment.cdf", "assessment.ndf", "assessment.s3db", "assessment.sdf", "assessment.wdf", "checkpoint.txt", "scan-date.txt", "status-ndc.txt" }, archive.Entries.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
                    using (var status = new StreamReader(archive.GetEntry("status-ndc.txt").Open()))
                        Assert.Contains("External Domains: Completed (1 of 1 resolved)", status.ReadToEnd());
                }
                // The settings file is gone because removeSettingFileCheckBox was ticked.
                Assert.False(File.Exists(form.settingsFile));
                // After the run finishes, the wizard is no longer visible.
                Assert.False(form.Visible);
            });
        }
    }
}
