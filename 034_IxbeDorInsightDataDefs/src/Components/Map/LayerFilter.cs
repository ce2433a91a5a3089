using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.SpatialTypes;

namespace IxbeDor.Insight.DataDefs.Components.Map
{
    /// <summary>
    /// A shape selected on a layer that filters the map: the layer, the shape's code, its
    /// geometry (WKB, as GeometryShape.Geometry) and bounds.
    /// </summary>
    [DataContract]
    [Serializable]
    public class LayerFilter
    {
        [DataMember]
        public Guid LayerId { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public byte[] Geometry { get; set; }

        [DataMember]
        public GeometryRect Bounds { get; set; }
    }
}
