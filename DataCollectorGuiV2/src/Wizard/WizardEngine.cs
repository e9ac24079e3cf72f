using System.Collections.Generic;
using DataCollectorGuiV2.Screens;

namespace DataCollectorGuiV2.Wizard
{
    /// <summary>
    /// Drives the wizard: holds the screens in order, shows one at a time in the main form and moves
    /// between them. Next runs the screen's OnNext, then OnFinish, then OnShow of the next screen
    /// that is not skipped; Back runs OnBack, then OnShow of the previous one. Next on the last
    /// screen starts the collection.
    /// </summary>
    public class WizardEngine
    {
        public bool loadingSettings = false;
        public List<WizardScreen> screens = new List<WizardScreen>();
        public int current = -1;

        private MainForm form;

        public WizardEngine(MainForm form)
        {
            this.form = form;
        }

        /// <summary>
        /// First load: creates the screens and their steps (for the product MainForm serves; the
        /// analyzer's wizard starts with Run or View). Every load then gives each screen the
        /// settings in WizardData.
        /// </summary>
        public void LoadScreens(bool firstLoad)
        {
            if (firstLoad)
            {
                screens = new List<WizardScreen>()
                {
                    MainForm.forAnalyzer ? (WizardScreen)new AnalyzerRunViewScreen() : new ScanTypeScreen(MainForm.collectionType),
                    new ActiveDirectoryScreen(),
                    new ScanCredentialsScreen(),
                    new LocalDomainsScreen(),
                    new ExternalDomainsScreen(),
                    new SnmpScreen(),
                    new RunScreen(MainForm.forAnalyzer)
                };

                foreach (WizardScreen screen in screens)
                {
                    screen.wizardEngine = this;
                    screen.InitWizardScreen(screen.screenTitle);
                }
                form.SetSteps(screens);
            }

            loadingSettings = true;
            try
            {
                foreach (WizardScreen screen in screens)
                {
                    screen.LoadSettings();
                }
            }
            finally
            {
                loadingSettings = false;
            }
        }

        public void Start()
        {
            Show(0);
        }

        public WizardScreen CurrentScreen => current >= 0 ? screens[current] : null;

        public void Next()
        {
            WizardScreen screen = CurrentScreen;

            if (!screen.OnNext()) return;
            if (!screen.OnFinish()) return;

            int next = Neighbour(current, 1);
            if (next < 0)
            {
                form.StartCollection();
                return;
            }
            Show(next);
        }

        public void Back()
        {
            if (!CurrentScreen.OnBack()) return;

            int prev = Neighbour(current, -1);
            if (prev >= 0) Show(prev);
        }

        private void Show(int index)
        {
            if (current >= 0) screens[current].stepControl.SetCurrent(false);
            current = index;
            screens[index].stepControl.SetCurrent(true);
            form.ShowScreen(screens[index]);
            screens[index].OnShow();
        }

        private int Neighbour(int index, int step)
        {
            for (int i = index + step; i >= 0 && i < screens.Count; i += step)
            {
                if (!screens[i].skip && Applies(screens[i])) return i;
            }
            return -1;
        }

        /// <summary>
        /// Whether the chosen collectors use the screen: the domain and credential screens serve a
        /// network scan (network or security network), External Domains and SNMP the network
        /// collection.
        /// </summary>
        private bool Applies(WizardScreen screen)
        {
            if (screen is ActiveDirectoryScreen || screen is ScanCredentialsScreen || screen is LocalDomainsScreen)
                return WizardData.ndfChecked || WizardData.sdfNetChecked;
            if (screen is ExternalDomainsScreen || screen is SnmpScreen)
                return WizardData.ndfChecked;
            return true;
        }

        public void SetBackButton(bool visible, bool enabled)
        {
            form.backButton.Visible = visible;
            form.backButton.Enabled = enabled;
        }

        public void SetNextButton(bool visible, bool enabled)
        {
            form.nextButton.Visible = visible;
            form.nextButton.Enabled = enabled;
        }

        public void SetNextButtonText(string text)
        {
            form.nextButton.Text = text;
        }

        private WizardScreen Find(string screenClassName)
        {
            return screens.Find(s => s.GetType().Name == screenClassName);
        }

        public void ChangeScreenTitle(string screenClassName, string title)
        {
            WizardScreen screen = Find(screenClassName);
            if (screen == null) return;
            screen.screenTitle = title;
            if (screen.stepControl != null) screen.stepControl.Title = title;
        }

        public void SetScreenSkipFlag(string screenClassName, bool skip)
        {
            WizardScreen screen = Find(screenClassName);
            if (screen != null) screen.skip = skip;
        }

        /// <summary>
        /// While the scan type is being chosen, every step is listed.
        /// </summary>
        public void SetForScanTypeScreen()
        {
            foreach (WizardScreen screen in screens) screen.stepControl.Visible = true;
        }

        /// <summary>
        /// Lists only the steps the chosen collectors use.
        /// </summary>
        public void SetStepsForSelectedScanTypes()
        {
            foreach (WizardScreen screen in screens) screen.stepControl.Visible = Applies(screen);
        }

        /// <summary>
        /// Viewing a saved pre-scan has no steps after the first; running one lists them all.
        /// </summary>
        public void SetForAnalyzerViewSteps(bool forView)
        {
            for (int i = 1; i < screens.Count; i++) screens[i].stepControl.Visible = !forView;
        }
    }
}
