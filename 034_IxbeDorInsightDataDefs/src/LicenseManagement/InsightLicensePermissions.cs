/*
 * Holds permission levels keyed by GUID and converts them to and from XML. WriteXml writes one
 * Permission element per entry with id and value attributes, and ReadXml parses those attributes
 * back into dictionary entries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.LicenseManagement
{
    public class InsightLicensePermissions : Dictionary<Guid, EPermissionType>, IXmlSerializable
    {
        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            bool wasEmpty = reader.IsEmptyElement;
            // Moves past the wrapper start element; an empty wrapper has no end element, so
            // reading stops before ReadEndElement.
            reader.Read();
            if (wasEmpty)
                return;

            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                // A repeated id makes Add throw.
                Add(Guid.Parse(reader.GetAttribute("id")), (EPermissionType)Enum.Parse(typeof(EPermissionType), reader.GetAttribute("value")));
                reader.ReadStartElement("Permission");
            }
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            foreach (KeyValuePair<Guid, EPermissionType> keyValuePair in this)
            {
                writer.WriteStartElement("Permission");
                writer.WriteAttributeString("id", keyValuePair.Key.ToString());
                writer.WriteAttributeString("value", keyValuePair.Value.ToString());
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
