/*
 * Holds the map response a data request returns: the rectangle shown, the last available date, the
 * data layer and further geometry and pin layers, plus calculation statistics.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.SpatialTypes;

namespace IxbeDor.Insight.DataDefs.Components.Map
{
    /// <summary>
    /// Map response: the map rectangle shown, the data layer (Layer) and any further layers.
    /// </summary>
    [DataContract]
    public class MapData : IDataProcessingResponse
    {
        /// <summary>
        /// Serialized under the read-only property's name; the property hands out this same
        /// instance, so it can be filled but never replaced.
        /// </summary>
        [DataMember(Name = "CalculationStatistics")]
        private readonly CalculationStatistics _calculationStatistics = new CalculationStatistics();

        [DataMember]
        public GeometryRect MapRect { get; set; }

        [DataMember]
        public DateTime LastAvailableDate { get; set; }

        [DataMember]
        public GeometryLayer Layer { get; set; }

        [DataMember]
        public List<GeometryLayer> Layers { get; set; } = new List<GeometryLayer>();

        [DataMember]
        public List<PinLayer> PinLayers { get; set; } = new List<PinLayer>();

        public CalculationStatistics CalculationStatistics => _calculationStatistics;
    }
}
