using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.Components.Appearances.Map;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.SpatialTypes;

namespace IxbeDor.Insight.DataDefs.Components.Map
{
    /// <summary>
    /// The map's view and layers the request is made for (read by the service's GeoProvider).
    /// </summary>
    public partial class MapParameter
    {
        /// <summary>
        /// Layers shown on the map: the data layer, the information layers and the pin layers.
        /// </summary>
        [DataMember]
        public LayerCollection LayerCollection { get; set; }

        /// <summary>
        /// One request per pin layer; empty when the map has no pins.
        /// </summary>
        [DataMember]
        public List<DataRequestConfiguration> PinRequestConfigurations { get; set; } = new List<DataRequestConfiguration>();

        /// <summary>
        /// The rectangle the map shows now.
        /// </summary>
        [DataMember]
        public GeometryRect MapRect { get; set; }

        /// <summary>
        /// The shape selected on a layer the map is filtered by; null when none.
        /// </summary>
        [DataMember]
        public LayerFilter LayerFilter { get; set; }

        [DataMember]
        public EZoomToData ZoomToData { get; set; }

        [DataMember]
        public EDrawShapes DrawShapes { get; set; }

        /// <summary>
        /// The map's current scale (zoom level).
        /// </summary>
        [DataMember]
        public int CurrentScale { get; set; }

        /// <summary>
        /// Size of the map control (X width, Y height), used to fit the data when zooming to it.
        /// </summary>
        [DataMember]
        public GeometryPoint ControlSize { get; set; }
    }
}
