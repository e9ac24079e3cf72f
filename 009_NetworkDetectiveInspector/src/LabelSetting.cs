using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace NetworkDetectiveInspector
{
    /// <summary>
    /// The report config's label selection. Parse is a shape until issue 12.
    /// </summary>
    public class LabelSetting
    {
        public string parseError = "";
        public bool useLabels = false;
        public bool noLabels = false;
        public bool allLabels = false;
        public List<string> labels = new List<string>();

        public void Parse(XElement root)
        {
            throw new NotImplementedException("issue 12: LabelSetting.Parse");
        }
    }
}
