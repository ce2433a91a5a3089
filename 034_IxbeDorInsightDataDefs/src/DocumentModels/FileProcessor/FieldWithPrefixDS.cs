using System.Xml.Serialization;
using IxbeDor.Insight.Common.Exceptions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    /// <summary>
    /// A field definition that also carries a Prefix, stored as an XML attribute.
    /// </summary>
    [DataContract]
    public class FieldWithPrefixDS : FieldDS
    {
        [DataMember]
        [XmlAttribute]
        public string Prefix { get; set; }
    }
}
