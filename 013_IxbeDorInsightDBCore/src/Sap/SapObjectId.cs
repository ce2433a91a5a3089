/*
 * Pairs an SAP object's identifier with its name. Both values are data-contract members and XML
 * attributes, so the type can be written by the DataContract and XML serializers, which need the
 * parameterless constructor.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DBCore.Sap
{
    /// <summary>
    ///     Содержит описание объекта SAP.
    /// </summary>
    [Serializable]
    [DataContract]
    [DebuggerDisplay("{Id} - {Name}")]
    public class SapObjectId
    {
        public SapObjectId()
        {
        }

        public SapObjectId(string id, string name)
        {
            Id = id;
            Name = name;
        }

        [DataMember]
        [XmlAttribute]
        public string Id { get; set; }

        [DataMember]
        [XmlAttribute]
        public string Name { get; set; }
    }
}
