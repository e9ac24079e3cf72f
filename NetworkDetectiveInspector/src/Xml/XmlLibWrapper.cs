using System.Xml.Linq;

namespace NetworkDetectiveInspector.Xml
{
    public interface IXmlLoader
    {
        XElement LoadXml(string file);
    }

    /// <summary>Loads XML files from disk for the Reporter.</summary>
    public class XmlLibWrapper : IXmlLoader
    {
        public XElement LoadXml(string file)
        {
            return XElement.Load(file);
        }
    }
}
