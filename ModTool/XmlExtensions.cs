using System.Xml;
using System.Xml.Linq;

namespace ModTool
{
    /// <summary>
    /// Converts whole documents between XmlDocument and XDocument, content unchanged, for the
    /// template merge of AssetFix and AssetSplit.
    /// </summary>
    public static class XmlExtensions
    {
        public static XDocument ToXDocument(this XmlDocument xmlDocument)
        {
            using (XmlNodeReader reader = new XmlNodeReader(xmlDocument))
            {
                return XDocument.Load(reader);
            }
        }

        public static XmlDocument ToXmlDocument(this XDocument xDocument)
        {
            XmlDocument xmlDocument = new XmlDocument();
            using (XmlReader reader = xDocument.CreateReader())
            {
                xmlDocument.Load(reader);
            }
            return xmlDocument;
        }
    }
}
