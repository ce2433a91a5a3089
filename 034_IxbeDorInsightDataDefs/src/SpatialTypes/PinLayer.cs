using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.SpatialTypes
{
    /// <summary>
    /// The pins read for one pin layer of a map. GeometryPins starts empty, never null.
    /// </summary>
    [DataContract]
    [Serializable]
    public class PinLayer
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public List<GeometryPin> GeometryPins { get; set; } = new List<GeometryPin>();
    }
}
