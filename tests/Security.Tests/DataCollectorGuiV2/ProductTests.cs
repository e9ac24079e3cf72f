/*
 * Drives the real wizard by invoking the program's entry point with a product argument, so that
 * product's start-up flags decide which screens appear. Start runs Main inside Gui.Run and polls
 * with a Windows Forms timer until a visible MainForm exists. It hands that form to the test's
 * drive callback, closes it, resets the static MainForm flags and rethrows any captured failure
 * once Main returns. NextTo clicks Next toward a screen type and answers confirmations Yes.
 * Results and Close read and dismiss the analyzer form that a prescan or analyzer run opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataCollectorGuiV2;
using DataCollectorGuiV2.Analyzer;
using DataCollectorGuiV2.Controls;
using DataCollectorGuiV2.Screens;
using DataCollectorGuiV2.Wizard;
using Xunit;

namespace Security.Tests.DataCollectorGuiV2
{
    /// <summary>
    /// The wizard as Program.Main starts it for a product, the pre-scan analyzer and the analyzer's wizard.
    /// </summary>
    [Collection("DataCollectorGuiV2")]
    public class ProductTests
    {
        /// <summary>
        /// Program.Main with the product argument over fresh settings; drive runs once the wizard shows.
        /// </summary>
        private static void Start(string product, Action<MainForm> drive)
        {
            Gui.Run(() =>
            {
                // Rerunning WizardData's static constructor restores its default settings, so
                // choices left by an earlier test in the collection cannot carry into this run.
                typeof(WizardData).TypeInitializer.Invoke(null, null);
                Exception error = null;
                // A Windows Forms timer ticks through the message loop that Main runs, so it can
                // reach the form while Main is still blocked; it checks again every 100 ms until
                // the form is visible.
                Timer timer = new Timer() { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // Only a visible MainForm counts, so drive never runs against a form that is
                    // still being shown.
                    MainForm form = Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.Visible);
                    if (form == null) return;
                    // Stopping before drive runs matters because modal dialogs opened during drive
                    // keep pumping messages, and a running timer would tick into drive again.
                    timer.Stop();
                    // An exception escaping a tick would surface inside the message loop, so it is
                    // kept here and rethrown after Main returns.
                    try { drive(form); } catch (Exception x) { error = x; }
                    // Closing the form ends Main's message loop so the entry point returns; the
                    // check skips a form that drive already closed.
                    if (!form.IsDisposed) form.Close();
                };
                timer.Start();
                try
                {
                    // Main gets a one-element argument array; the standard wizard is started with
                    // an empty string rather than with no arguments.
                    typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { new[] { product } });
                }
                finally
                {
                    timer.Dispose();
                    // These static flags are set from the argument and outlive the form, so they
                    // are cleared even when Main throws, leaving the next run a standard wizard.
                    MainForm.forBdr = MainForm.forPci = MainForm.forHipaa = MainForm.forCmAnalyzer = MainForm.forAnalyzer = false;
                    MainForm.collectionType = CollectionType.COLLECTION_TYPE_STANDARD;
                }
                // Wrapping keeps drive's own exception, with its stack, as the inner exception.
                if (error != null) throw new Exception(error.Message, error);
            });
        }

        private static T NextTo<T>(MainForm form) where T : WizardScreen
        {
            // an empty external domain list asks whether to go on: Yes
            using (Gui.Answer(f => f.DialogResult = DialogResult.Yes))
            {
                // The loop makes at most eight clicks, so a screen that is never reached fails the
                // assertion below instead of looping forever.
                for (int i = 0; i < 8 && !(form.wizardEngine.CurrentScreen is T); i++) form.nextButton.PerformClick();
            }
            Assert.IsType<T>(form.wizardEngine.CurrentScreen);
            return (T)form.wizardEngine.CurrentScreen;
        }

        /// <summary>
        /// The analyzer's rows once it shows results, else null.
        /// </summary>
        private static List<string> Results(Form analyzer)
        {
            // An empty summary means the analyzer has not finished; null tells the caller's
            // handler to return and wait for a later call.
            if (Gui.Get<Label>(analyzer, "summaryLabel").Text == "") return null;
            return Gui.Get<ListView>(analyzer, "resultsListView").Items.Cast<ListViewItem>()
                .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToList();
        }

        /// <summary>
        /// Closes the analyzer once per answer (once without), answering its questions; returns their number.
        /// </summary>
        private static int Close(Form analyzer, params DialogResult[] answers)
        {
            int asked = 0;
            // The analyzer form itself is skipped, and each question takes the next answer,
            // repeating the last. With No then Yes, the first close is refused, the second is
            // accepted, and the count is 2.
            using (Gui.Answer(m => { if (m != analyzer) m.DialogResult = answers[Math.Min(asked++, answers.Length - 1)]; }))
            {
                // One close per answer gives each refused close another try; with no answers the
                // form is still closed once.
                for (int i = 0; i < Math.Max(1, answers.Length); i++) analyzer.Close();
            }
            return asked;
        }

        /// <summary>
        /// Runs a prescan from the standard wizard, saves it, then reopens the file through the
        /// analyzer's wizard and expects the same rows.
        /// </summary>
        [Fact]
        public void PrescanFromVerifyAndRunIsSavedAndViewedInTheAnalyzersWizard()
        {
            string prescan = Path.Combine(Gui.Temp(), "net.prescan");
            List<string> found = null, viewed = null;
            int askedAfterRun = -1, askedAfterView = -1;
            bool saved = false;

            Start("", form =>
            {
                // Ticking network collection puts External Domains and Verify and Run on the Next
                // path.
                Gui.Get<CheckBox>(form.wizardEngine.CurrentScreen, "ndcCheckBox").Checked = true;
                ExternalDomainsScreen ed = NextTo<ExternalDomainsScreen>(form);
                // One name that resolves and one that cannot give one row of each outcome.
                foreach (string domain in new[] { "localhost", "nosuch.invalid" })
                {
                    Gui.Get<TextBox>(ed, "domainTextBox").Text = domain;
                    Gui.Get<Button>(ed, "addButton").PerformClick();
                }
                RunScreen rs = NextTo<RunScreen>(form);
                using (Gui.Answer(f =>
                {
                    found = Results(f);
                    if (found == null) return;
                    // The results are saved while the analyzer is still open, before Close runs.
                    saved = ((AnalyzerForm)f).SaveResults(prescan);
                    askedAfterRun = Close(f);
                }))
                {
                    Gui.Get<Button>(rs, "prescanButton").PerformClick();
                }
            });

            Assert.True(saved);
            // Closing the analyzer right after a prescan asks no question.
            Assert.Equal(0, askedAfterRun);
            Assert.Contains(found, r => r.StartsWith(Environment.MachineName + "|") && r.EndsWith("|Blocked: RPC (135) and SMB (445) closed"));
            Assert.Contains("localhost||127.0.0.1|||External domain resolves", found);
            Assert.Contains("nosuch.invalid|||||External domain does not resolve", found);

            Start("-analyzer", form =>
            {
                WizardScreen arv = form.wizardEngine.CurrentScreen;
                // With -analyzer the wizard opens on the run-or-view choice and has Verify and Run
                // as its last screen.
                Assert.IsType<AnalyzerRunViewScreen>(arv);
                Assert.IsType<RunScreen>(form.wizardEngine.screens.Last());
                Gui.Get<RadioButton>(arv, "viewRadioButton").Checked = true;
                // Choosing view hides Next and leaves a single step listed, so the file is opened
                // directly with LoadPrescanForm.
                Assert.False(form.nextButton.Visible);
                Assert.Single(form.wizardEngine.screens, s => s.stepControl.Visible);

                using (Gui.Answer(f =>
                {
                    viewed = Results(f);
                    if (viewed != null) askedAfterView = Close(f, DialogResult.No, DialogResult.Yes);
                }))
                {
                    form.LoadPrescanForm(prescan);
                }
            });

            Assert.Equal(found, viewed);
            // Viewing the saved file asks a question on each of the two closes, unlike the run
            // above, which asked none.
            Assert.Equal(2, askedAfterView);
        }

        /// <summary>
        /// The columns are: the argument, the variant scan-type screen (null when there is none),
        /// the title prefix, the index of the box to tick counted from the top, the collectors that
        /// should run, and the output extension.
        /// </summary>
        [Theory]
        [InlineData("-bdr", null, "BDR", 0, "ndf", ".ZIP")]
        [InlineData("-pci", "PCIScanTypeScreen", "PCI", 1, "cdf", ".PCI")]
        [InlineData("-hipaa", "HIPAAScanTypeScreen", "HIPAA", 2, "cdf sdf", ".HDF")]
        [InlineData("-gdpr", "GDPRScanTypeScreen", "GDPR", 0, "ndf", ".ZIP")]
        [InlineData("-cm", "CMScanTypeScreen", "CM", 1, "cdf", ".ZIP")]
        [InlineData("-cmgrc", "ComplianceManagerGRCTypeScreen", "CM GRC", 2, "cdf sdf", ".ZIP")]
        [InlineData("-auditgurugdpr", "CMHIPAAScanTypeScreen", "CM HIPAA", 0, "ndf", ".ZIP")]
        public void EachProductOffersItsScanTypesAndStartCollectsTheChoice(string product, string variant, string title, int choice, string collectors, string ext)
        {
            string dir = Gui.Temp();
            Start(product, form =>
            {
                ScanTypeScreen st = (ScanTypeScreen)form.wizardEngine.CurrentScreen;
                // The ?. operator turns a missing variant into null, matching the rows that have
                // none.
                Assert.Equal(variant, st.VariantScreen?.GetType().Name);
                Func<Control, IEnumerable<Control>> all = null;
                // Flattens every nested control recursively, because the title label and boxes
                // need not be direct children of the screen.
                all = c => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(all(k)));
                Assert.Contains(all(st), c => c is Label && c.Visible && c.Text.StartsWith(title + " "));
                // Sorting the visible boxes by Top gives the on-screen order that the choice index
                // counts in.
                List<CheckBox> choices = all(st).OfType<CheckBox>().Where(c => c.Visible).OrderBy(c => c.Top).ToList();
                Assert.False(form.nextButton.Enabled);

                choices[choice].Checked = true;
                Assert.True(form.nextButton.Enabled);
                RunScreen rs = NextTo<RunScreen>(form);
                // The flags are listed in a fixed order, so HIPAA's choice 2 must set exactly cdf
                // and sdf to read 'cdf sdf'.
                Assert.Equal(collectors, string.Join(" ", new[] { ("cdf", WizardData.cdfChecked), ("ndf", WizardData.ndfChecked), ("sdf", WizardData.sdfChecked), ("sdfNet", WizardData.sdfNetChecked) }.Where(f => f.Item2).Select(f => f.Item1)));
                Assert.Equal(ext, Gui.Get<Label>(rs, "extLabel").Text);

                // back on Scan Type, loaded settings show the choice again
                for (int i = 0; i < 6 && form.wizardEngine.CurrentScreen != st; i++) form.backButton.PerformClick();
                // Unticking disables Next again, so only the reload below can restore the tick.
                choices[choice].Checked = false;
                Assert.False(form.nextButton.Enabled);
                // Rebuilding the screens and showing Scan Type again reapplies the WizardData
                // settings to its boxes.
                form.wizardEngine.LoadScreens(false);
                st.OnShow();
                Assert.Single(choices, c => c.Checked);
                Assert.True(choices[choice].Checked && form.nextButton.Enabled);

                rs = NextTo<RunScreen>(form);
                form.settingsFile = Path.Combine(dir, "run.ndp");
                Gui.Get<TextBox>(rs, "outdirTextBox").Text = dir;
                Gui.Get<TextBox>(rs, "basenameTextBox").Text = "a";
                // Closing whatever dialog the run shows lets Start's click return.
                using (Gui.Answer(f => f.Close()))
                {
                    form.nextButton.PerformClick();
                }
            });

            // The output opens as a zip whatever its extension; its name is the base name plus the
            // lowercased extension, such as a.hdf.
            using (var zip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(dir, "a" + ext.ToLowerInvariant())))
            {
                // Keeps the entries named after the base name, apart from .wdf and .s3db, reduced
                // to their extensions: a.cdf and a.sdf become 'cdf sdf'.
                string files = string.Join(" ", zip.Entries.Select(e => e.Name).Where(n => n.StartsWith("a.") && n != "a.wdf" && n != "a.s3db").OrderBy(n => n).Select(n => n.Substring(2)));
                Assert.Equal(collectors, files);
            }
        }

        /// <summary>
        /// For HIPAA and PCI the advanced options force the speed-check skip on and lock it.
        /// </summary>
        [Theory]
        [InlineData("-hipaa")]
        [InlineData("-pci")]
        public void HipaaAndPciSkipTheSpeedChecks(string product)
        {
            Start(product, form =>
            {
                Func<Control, IEnumerable<Control>> all = null;
                all = c => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(all(k)));
                // Ticking the topmost visible scan-type box is enough to reach Verify and Run.
                all(form.wizardEngine.CurrentScreen).OfType<CheckBox>().Where(c => c.Visible).OrderBy(c => c.Top).First().Checked = true;
                RunScreen rs = NextTo<RunScreen>(form);

                CheckBox speed = null;
                using (Gui.Answer(f =>
                {
                    speed = Gui.Get<CheckBox>(Gui.Get<AdvOptionsNdf>(f, "options"), "skipSpeedChecksCheckBox");
                    // OK dismisses the advanced options dialog, so the click below returns.
                    Gui.Get<Button>(f, "okButton").PerformClick();
                }))
                {
                    Gui.Get<Button>(rs, "advancedButton").PerformClick();
                }
                Assert.True(speed.Checked);
                Assert.False(speed.Enabled);
                Assert.True(WizardData.skipSpeedChecks);
            });
        }

        /// <summary>
        /// With -cmanalyzer the path runs from the run-or-view screen through External Domains, and
        /// Start opens the analyzer.
        /// </summary>
        [Fact]
        public void CmAnalyzerHidesDarkWebAndStartRunsTheAnalyzer()
        {
            List<string> found = null;
            int asked = -1;
            bool closed = false;
            Start("-cmanalyzer", form =>
            {
                Assert.IsType<AnalyzerRunViewScreen>(form.wizardEngine.CurrentScreen);
                ExternalDomainsScreen ed = NextTo<ExternalDomainsScreen>(form);
                Assert.False(Gui.Get<CheckBox>(ed, "dwCheckBox").Visible);
                // Next stays enabled with no domain listed, because Dark Web is not offered.
                Assert.True(form.nextButton.Enabled);

                RunScreen rs = NextTo<RunScreen>(form);
                Assert.False(Gui.Get<Control>(rs, "adGroupBox").Visible);
                Assert.False(Gui.Get<Button>(rs, "prescanButton").Visible);
                form.settingsFile = Path.Combine(Gui.Temp(), "run.ndp");
                using (Gui.Answer(f =>
                {
                    found = Results(f);
                    // Closing the analyzer asks one question, which is answered Yes.
                    if (found != null) asked = Close(f, DialogResult.Yes);
                }))
                {
                    form.nextButton.PerformClick();
                }
                // This is read before Start closes the form, so it shows whether the run itself
                // closed or hid the wizard.
                closed = form.IsDisposed || !form.Visible;
            });

            Assert.Contains(found, r => r.StartsWith(Environment.MachineName + "|"));
            Assert.Equal(1, asked);
            Assert.True(closed);
        }
    }
}
