/*
 * Writes a document's API description as XML through IXmlSerializable. An Id attribute goes first.
 * Then come the document properties and, for each field, its properties, each as a child element
 * per key, sorted by key so the output order is stable. Only writing is done here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.ImportExport
{
    public class ExportDocumentApi : IXmlSerializable
    {
        public Guid Id { get; set; }

        public Dictionary<string, string> DocumentProperties { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, Dictionary<string, string>> FieldsProperties { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        public const string DBName = nameof(DBName);

        /// <summary>
        /// Null is the usual IXmlSerializable answer when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            throw new NotImplementedException();
        }

        public void WriteXml(XmlWriter writer)
        {
            // The Id goes on the element that the caller has already opened, so it must be written
            // before any child element.
            writer.WriteAttributeString(FieldId, Id.ToString());

            WriteProperties(writer, DocumentProperties, "Properties");
            WriteFieldsProperies(writer);
        }

        /// <summary>
        /// Writes nothing when the dictionary is empty, so no empty wrapper element appears. Each
        /// key becomes an element name, so keys must be valid XML names.
        /// </summary>
        private void WriteProperties(XmlWriter writer, Dictionary<string, string> properties, string propertiesName)
        {
            if (properties.Count > 0)
            {
                writer.WriteStartElement(propertiesName);

                foreach (KeyValuePair<string, string> property in properties.OrderBy(property => property.Key))
                {
                    writer.WriteStartElement(property.Key);
                    writer.WriteString(property.Value);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Each field's dictionary becomes its own "Field" element. The outer key only sets the
        /// order and is not written, so a field with no properties leaves no trace.
        /// </summary>
        private void WriteFieldsProperies(XmlWriter writer)
        {
            if (FieldsProperties.Count > 0)
            {
                writer.WriteStartElement("FieldsProperties");

                foreach (KeyValuePair<string, Dictionary<string, string>> fieldProperties
                    in FieldsProperties.OrderBy(property => property.Key))
                {
                    WriteProperties(writer, fieldProperties.Value, "Field");
                }

                writer.WriteEndElement();
            }
        }

        public const string FieldDBName = "DBName";
        public const string FieldId = "Id";
        public const string FieldType = "Type";
        public const string FieldLength = "Length";
        public const string FieldPurpose = "Purpose";
        public const string FieldTranslationTable = "TranslationTable";
        public const string FieldFilter = "Filter";
    }
}
