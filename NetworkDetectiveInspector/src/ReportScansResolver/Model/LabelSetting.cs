using System.Xml.Linq;

namespace ReportScansResolver.Model
{
    /// <summary>
    /// The report config's label selection as ScansResolver uses it (the same XML as the Reporter's).
    /// </summary>
    public class LabelSetting : NetworkDetectiveInspector.LabelSetting
    {
        public static LabelSetting CreateFromXMLNode(XElement root)
        {
            LabelSetting setting = new LabelSetting();
            setting.Parse(root);
            return setting;
        }
    }
}
