using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Map
{
    /// <summary>
    /// Ids of the layers a map shows. The data layer (if any) is one of the information layers.
    /// </summary>
    [DataContract]
    [Serializable]
    public class LayerCollection
    {
        [DataMember]
        public Guid? DataLayerId { get; set; }

        [DataMember]
        public Guid[] InformationLayers { get; set; } = new Guid[0];

        [DataMember]
        public Guid[] PinLayers { get; set; } = new Guid[0];
    }
}
