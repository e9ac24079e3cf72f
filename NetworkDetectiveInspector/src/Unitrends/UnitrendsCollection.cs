/*
 * Serializable container for a list of helper objects; XmlInclude registers the helper type for
 * XmlSerializer, and DataMember exposes the list to data-contract serialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnitrendsUtil;

namespace NetworkDetectiveInspector.Unitrends
{
    [System.Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(Name = "UnitrendsCollection", Namespace = "http://www.evlatro.com")]
    [XmlInclude(typeof(UnitrendsHelper))]
    public class UnitrendsCollection
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<UnitrendsHelper> ServerHelpers { get; set; }
    }
}
