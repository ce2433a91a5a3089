using System.Xml.Serialization;
using IxbeDor.Insight.Common.Exceptions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    /// <summary>
    /// A field definition whose Prefix, stored as an XML attribute, is the base field's Prefix.
    /// </summary>
    [DataContract]
    public class FieldWithPrefixDS : FieldDS
    {
        [DataMember]
        [XmlAttribute]
        public new string Prefix { get { return base.Prefix; } set { base.Prefix = value; } }
    }
}
