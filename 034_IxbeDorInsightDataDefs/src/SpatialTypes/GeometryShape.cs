using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.SpatialTypes
{
    /// <summary>
    /// One shape of a geo layer with its data value. Geometry1..3 are the stored detail levels
    /// (WKB), Geometry the level chosen for the current scale, GeometryText its well-known text.
    /// </summary>
    [DataContract]
    [Serializable]
    public class GeometryShape
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public GeometryPoint Center { get; set; }

        [DataMember]
        public GeometryRect Bounds { get; set; }

        /// <summary>
        /// Smallest map scale the shape is shown at; null shows it at every scale.
        /// </summary>
        [DataMember]
        public int? MinScale { get; set; }

        public byte[] Geometry { get; set; }

        public byte[] Geometry1 { get; set; }

        public byte[] Geometry2 { get; set; }

        public byte[] Geometry3 { get; set; }

        [DataMember]
        public string GeometryText { get; set; }

        /// <summary>
        /// Drill-down key the data value was joined on.
        /// </summary>
        [DataMember]
        public string Key { get; set; }

        /// <summary>
        /// Data value of the shape; null when the data has none for it.
        /// </summary>
        [DataMember]
        public double? Value { get; set; }
    }
}
