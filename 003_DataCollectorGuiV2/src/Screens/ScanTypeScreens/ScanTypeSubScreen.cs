using System.Windows.Forms;

namespace DataCollectorGuiV2.Screens.ScanTypeScreens
{
    /// <summary>
    /// A product's own Scan Type choices, shown in place of the standard ones. The products'
    /// choices come with the product variants' issue.
    /// </summary>
    public class ScanTypeSubScreen : UserControl
    {
        protected ScanTypeScreen parent;

        public ScanTypeSubScreen(ScanTypeScreen parent)
        {
            this.parent = parent;
        }

        public virtual bool OnFinish()
        {
            return true;
        }

        public virtual void LoadSettings()
        {
        }
    }

    public class PCIScanTypeScreen : ScanTypeSubScreen { public PCIScanTypeScreen(ScanTypeScreen parent) : base(parent) { } }
    public class HIPAAScanTypeScreen : ScanTypeSubScreen { public HIPAAScanTypeScreen(ScanTypeScreen parent) : base(parent) { } }
    public class CMHIPAAScanTypeScreen : ScanTypeSubScreen { public CMHIPAAScanTypeScreen(ScanTypeScreen parent) : base(parent) { } }
    public class GDPRScanTypeScreen : ScanTypeSubScreen { public GDPRScanTypeScreen(ScanTypeScreen parent) : base(parent) { } }
    public class CMScanTypeScreen : ScanTypeSubScreen { public CMScanTypeScreen(ScanTypeScreen parent) : base(parent) { } }
    public class ComplianceManangerGRCTypeScreen : ScanTypeSubScreen { public ComplianceManangerGRCTypeScreen(ScanTypeScreen parent) : base(parent) { } }
}
