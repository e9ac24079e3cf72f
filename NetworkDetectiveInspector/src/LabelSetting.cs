using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Utility;

namespace NetworkDetectiveInspector
{
    /// <summary>
    /// The report config's label selection: UseLabels (true/false), LabelOption (NoLabels, AllLabels, or
    /// Labels for the ones listed under Labels/string). Without labels only the unlabeled scans are used.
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
            try
            {
                useLabels = MyUtility.GetXnodeValue(root.Element("UseLabels")).Trim().ToLower() == "true";
                labels = root.Elements("Labels").Elements("string").Select(e => e.Value.Trim()).Where(l => l != "").Distinct().ToList();
                string option = MyUtility.GetXnodeValue(root.Element("LabelOption")).Trim().ToLower();
                noLabels = !useLabels || option == "nolabels";
                allLabels = !noLabels && option == "alllabels";

                if (!noLabels && !allLabels && labels.Count < 1)
                {
                    parseError = "No labels are selected; the scans without labels are used.";
                    noLabels = true;
                }
            }
            catch (Exception ex)
            {
                parseError = ex.Message;
                noLabels = true;
                allLabels = false;
            }
        }

        /// <summary>Whether a connector file with this label ("" = none) takes part in the report.</summary>
        public bool IsWanted(string label)
        {
            if (noLabels)
            {
                return label == "";
            }

            return allLabels || labels.Contains(label);
        }
    }
}
