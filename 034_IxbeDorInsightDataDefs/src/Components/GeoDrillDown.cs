using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Break-down of a map by the shapes of one geo layer: the dimension's values are matched to the
    /// layer's shapes by id, or by name when ByName is set.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GeoDrillDown : DimensionDrillDown
    {
        [DataMember, XmlAttribute]
        public Guid LayerId { get; set; }

        [DataMember, XmlAttribute]
        public bool ByName { get; set; }
    }
}
