using System;
using System.Globalization;
using System.Xml;

namespace IxbeDor.Insight.ImportExport.Toolkit.SerializerEngine
{
    /// <summary>
    /// Typed attribute writers and readers and element probes for the table files.
    /// </summary>
    internal static class XmlSerializationExtensions
    {
        public static void WriteAttributeInt(this XmlWriter writer, string name, int value)
        {
            writer.WriteAttributeString(name, XmlConvert.ToString(value));
        }

        public static void WriteAttributeBool(this XmlWriter writer, string name, bool value)
        {
            writer.WriteAttributeString(name, XmlConvert.ToString(value));
        }

        /// <summary>
        /// Enum values are written by name.
        /// </summary>
        public static void WriteAttributeEnum<T>(this XmlWriter writer, string name, T value) where T : struct
        {
            writer.WriteAttributeString(name, value.ToString());
        }

        public static int ReadAttributeInt(this XmlReader reader, string name)
        {
            return int.Parse(reader.GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static bool ReadAttributeBool(this XmlReader reader, string name)
        {
            return XmlConvert.ToBoolean(reader.GetAttribute(name));
        }

        public static T ReadAttributeEnum<T>(this XmlReader reader, string name) where T : struct
        {
            return (T)Enum.Parse(typeof(T), reader.GetAttribute(name), true);
        }

        /// <summary>
        /// True when the reader, moved to the next content node, stands on a start element of that name.
        /// </summary>
        public static bool CanReadElement(this XmlReader reader, string elementName)
        {
            reader.MoveToContent();
            return reader.NodeType == XmlNodeType.Element && reader.Name == elementName;
        }

        /// <summary>
        /// True when the reader, moved to the next content node, stands on the end element of that name.
        /// </summary>
        public static bool CanReadEndElement(this XmlReader reader, string elementName)
        {
            reader.MoveToContent();
            return reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName;
        }
    }
}
