/*
 * Builds XmlDocument and XDocument instances with XmlResolver set to null, so external DTDs and
 * entities that the input references are not fetched during load.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace IxbeDor.Insight.Common
{
    public static class XmlHelper
    {
        public static XmlDocument Load(string filename)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(filename);
            return doc;
        }

        public static XmlDocument Load(Stream inStream)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.Load(inStream);
            return doc;
        }

        public static XmlDocument LoadXml(string xml)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            return doc;
        }

        public static XDocument XLoad(byte[] data)
        {
            // Beyond the null resolver, DtdProcessing.Prohibit makes any DOCTYPE throw
            // XmlException, and only significant whitespace is kept; a null data array throws from
            // the MemoryStream constructor.
            using (var ms = new MemoryStream(data))
            using (var reader = new XmlTextReader(ms)
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                WhitespaceHandling = WhitespaceHandling.Significant
            })
            {
                return XDocument.Load(reader);
            }
        }

    }
}
