using System;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.Components.Map
{
    [DataContract]
    [Serializable]
    public partial class MapParameter : IDataProcessingRequest
    {
        /// <summary>
        /// Request of the map's shape layer data.
        /// </summary>
        [DataMember]
        public DataRequestConfiguration ShapeRequestConfiguration { get; set; }

        /// <summary>
        /// The answer carries the calculation log.
        /// </summary>
        [DataMember]
        public bool ReturnCalculationLog { get; set; }

        [DataMember]
        public EDataRequestSource RequestSource { get; set; }

        [DataMember]
        public string RequestTitle { get; set; }

        /// <summary>
        /// The view and component of the map are those of its shape layer request.
        /// </summary>
        public Guid? ViewId => ShapeRequestConfiguration?.ViewId;

        public Guid? ComponentId => ShapeRequestConfiguration?.ComponentId;

        public EComponentType? ComponentType => ShapeRequestConfiguration?.ComponentType;

    }
}
