using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
    /// <summary>
    /// A field a source's rows are ordered by; FieldIndex gives the order among the source's
    /// order fields.
    /// </summary>
    [DataContract]
    [Serializable]
    public class OrderByField
    {
        [DataMember, XmlAttribute]
        public string FieldId { get; set; }

        [DataMember, XmlAttribute]
        public int FieldIndex { get; set; }

        [DataMember, XmlAttribute]
        public EQueryOrder QueryOrderType { get; set; }
    }
}
