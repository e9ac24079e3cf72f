using System;
using System.IO;
using System.Xml.Serialization;

namespace NetworkDetectiveHelper.Util.Appliance
{
    /// <summary>
    /// Reads a site's alert configuration (the XML of PlusAlerts, as the site parameter ALERTCONFIG
    /// carries it base64-encoded and alert.config holds it).
    /// </summary>
    public class PlusAlertSerializationManager
    {
        public static PlusAlerts BytesToPlusAlerts(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                return (PlusAlerts)new XmlSerializer(typeof(PlusAlerts)).Deserialize(ms);
            }
        }
    }
}
