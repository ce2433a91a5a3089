using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.Common.RepositoryInterfaces
{
    /// <summary>
    /// A named value stored beside a document (e.g. its table name), optionally for one part of it,
    /// so documents can be found by it without being loaded.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DocumentAttribute
    {
        public DocumentAttribute()
        {
        }

        public DocumentAttribute(DocumentDescriptor descriptor, string name)
        {
            Descriptor = descriptor;
            Name = name;
        }

        public DocumentAttribute(string name, string value) : this(name, value, null)
        {
        }

        public DocumentAttribute(string name, string value, string documentPart)
        {
            Name = name;
            Value = value;
            DocumentPart = documentPart;
        }

        /// <summary>
        /// The document the attribute belongs to; not serialized, to keep the two from
        /// referring to each other.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public DocumentDescriptor Descriptor { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string DocumentPart { get; set; }

        public override string ToString()
        {
            return string.Format("{0}={1}", Name, Value);
        }
    }
}
