using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ReportScansResolver.Model
{
    /// <summary>
    /// The report config's label selection as ScansResolver uses it. Shape only until issue 12.
    /// </summary>
    public class LabelSetting
    {
        public static LabelSetting CreateFromXMLNode(XElement root)
        {
            throw new NotImplementedException("issue 12: LabelSetting.CreateFromXMLNode");
        }
    }
}
