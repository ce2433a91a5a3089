/*
 * Reads and writes a Dictionary as XML items through IXmlSerializable. Each call builds one
 * XmlSerializer for the key type and one for the value type. WriteXml emits only the item
 * elements, leaving the wrapping element to the caller, while ReadXml consumes the wrapper's start
 * and end tags itself. Reading tolerates unknown elements, empty items and missing key or value
 * parts instead of failing. GetSchema returns null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// A dictionary XmlSerializer can write: each pair is an &lt;item&gt; holding a &lt;key&gt; and a
    /// &lt;value&gt;, each written by XmlSerializer for its type (&lt;key&gt;&lt;string&gt;Region&lt;/string&gt;&lt;/key&gt;,
    /// &lt;value&gt;&lt;EAuthenticationType&gt;Insight&lt;/EAuthenticationType&gt;&lt;/value&gt;) — the form the
    /// database updater's scripts read and write in stored documents. DataContractSerializer uses
    /// the same form (the type is IXmlSerializable); binary serialization is the dictionary's own.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        private const string ItemElement = "item";
        private const string KeyElement = "key";
        private const string ValueElement = "value";

        public SerializableDictionary()
        {
        }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
        }

        protected SerializableDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Adds the pairs of the &lt;item&gt; children to the dictionary; a key read twice keeps its
        /// last value. Elements other than &lt;item&gt; are skipped.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // The empty flag must be read before ReadStartElement moves past the element. An empty
            // wrapper such as <Dict/> has no end tag, so returning here avoids calling
            // ReadEndElement on whatever node follows.
            bool wasEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (wasEmpty)
            {
                return;
            }

            reader.MoveToContent();
            // Checking for NodeType None ends the loop at the end of input instead of spinning.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType != XmlNodeType.Element || reader.LocalName != ItemElement)
                {
                    reader.Skip();
                    reader.MoveToContent();
                    continue;
                }

                // An empty <item/> holds no key, so it is skipped and adds nothing.
                if (reader.IsEmptyElement)
                {
                    reader.Skip();
                    reader.MoveToContent();
                    continue;
                }

                reader.ReadStartElement();
                reader.MoveToContent();

                TKey key = default(TKey);
                TValue value = default(TValue);
                // hasKey tells a missing key apart from a key that was read. An item with no
                // <key>, or with an empty <key/>, is dropped, while a missing <value> leaves
                // default(TValue), such as null for reference types.
                bool hasKey = false;
                while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                {
                    if (reader.NodeType == XmlNodeType.Element && (reader.LocalName == KeyElement || reader.LocalName == ValueElement))
                    {
                        bool isKey = reader.LocalName == KeyElement;
                        // An empty <key/> or <value/> is skipped and leaves the default in place.
                        if (reader.IsEmptyElement)
                        {
                            reader.Skip();
                        }
                        else
                        {
                            reader.ReadStartElement();
                            reader.MoveToContent();
                            if (isKey)
                            {
                                // Given <key><string>Region</string></key>, the reader now sits on
                                // <string>, which the key serializer consumes whole, yielding
                                // "Region". The ReadEndElement below then closes </key>.
                                key = (TKey)keySerializer.Deserialize(reader);
                                hasKey = true;
                            }
                            else
                            {
                                value = (TValue)valueSerializer.Deserialize(reader);
                            }

                            reader.MoveToContent();
                            reader.ReadEndElement();
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }

                    reader.MoveToContent();
                }

                reader.ReadEndElement();
                reader.MoveToContent();

                // The null test is needed because Dictionary rejects null keys. Using the indexer
                // rather than Add lets a repeated key overwrite instead of throwing.
                if (hasKey && key != null)
                {
                    this[key] = value;
                }
            }

            // Closes the wrapper element opened at the start, leaving the reader on the node after
            // it.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // Items come out in the dictionary's enumeration order. Each one always gets a <key>
            // followed by a <value>, though ReadXml accepts either order.
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement(ItemElement);

                writer.WriteStartElement(KeyElement);
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();

                writer.WriteStartElement(ValueElement);
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }
}
