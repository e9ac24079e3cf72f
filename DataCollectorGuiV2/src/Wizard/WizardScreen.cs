/*
 * Base page for a wizard: a UserControl that carries public flags, titles, an engine reference and
 * an optional image, plus virtual hooks that subclasses override. Each bool hook returns true by
 * default. InitWizardScreen builds the page's StepControl, so image must be set before that call
 * to reach it.
 */
using System.Windows.Forms;
using System.Drawing;
using NetworkAssessmentParser;
using System.Security;
using NetworkDetective;
using System.Management;
using Microsoft.Win32;
using System.Timers;
using System.Windows.Forms.VisualStyles;
using DataCollectorGuiV2.Controls;

namespace DataCollectorGuiV2.Wizard
{
    public partial class WizardScreen : UserControl
    {
        /// <summary>
        /// Stays null until InitWizardScreen creates it.
        /// </summary>
        public StepControl stepControl;

        public bool touched = false;
        public bool skip = false;
        public string screenTitle { get; set; }
        public string screenTitleAdv { get; set; }

        public WizardEngine wizardEngine { get; set; }
        public bool screenCompleted = false;
        public Bitmap image = null;

        public WizardScreen()
        {
            touched = false;
            skip = false;
        }


        public virtual bool OnNext()
        {
            return true;
        }
        public virtual bool OnBack()
        {
            return true;
            
        }
        public virtual bool OnShow()
        {
            
            return true;
            
        }
        public virtual bool OnFinish()
        {
            return true;
            
        }
        public virtual bool OnStart()
        {
            return true;
            
        }
        public virtual void OnClose()
        {
            
        }

        /// <summary>
        /// The screenTitle parameter hides the property of the same name, which this method leaves
        /// unchanged; an image assigned after this call is not passed to stepControl.
        /// </summary>
        public virtual void InitWizardScreen(string screenTitle)
        {

            stepControl = new StepControl(screenTitle);

            if (image != null)
            {
                stepControl.SetImage(image);
            }
        }

        /// <summary>
        /// Empty by default.
        /// </summary>
        public virtual void LoadSettings()
        {

        }
    }
}
