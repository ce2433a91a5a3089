using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// One accelerator query: its SQL text, and whether the user wrote it by hand (then it is not
    /// generated again).
    /// </summary>
    [DataContract]
    [Serializable]
    public class AcceleratorQuery
    {
        [DataMember]
        public string Query { get; set; }

        [DataMember, XmlAttribute]
        public bool IsCustom { get; set; }
    }
}
