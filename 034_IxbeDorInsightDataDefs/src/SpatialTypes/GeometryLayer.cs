using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.SpatialTypes
{
    /// <summary>
    /// The shapes read for one geo layer. GeometryShapes starts empty, never null.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GeometryLayer
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public GeometryShape[] GeometryShapes { get; set; } = new GeometryShape[0];

        /// <summary>
        /// Count of shapes before any were cut; null when all are present.
        /// </summary>
        [DataMember]
        public int? RealCountOfShapes { get; set; }
    }
}
