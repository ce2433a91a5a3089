/*
 * Groups parsing field definitions of one FieldDS type together with the name of the table they
 * map to, for XML and data contract serialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor {
    [DataContract]
    public class ParsingFieldCollectionDS<T> where T : FieldDS
    {
        [DataMember]
        [XmlAttribute]
        public string MappingTable { get; set; }

        [DataMember]
        [XmlElement]
        public List<T> Items
        {
            get;
            private set;
        }

        /// <summary>
        /// Items has a private setter, so this constructor is what guarantees the list exists
        /// before any items are added.
        /// </summary>
        public ParsingFieldCollectionDS()
        {
            Items = new List<T>();
        }
    }
}
