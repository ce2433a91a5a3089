using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DataService;

namespace IxbeDor.Insight.DataDefs.SpatialTypes
{
    /// <summary>
    /// One pin of a pin layer: its data row (formatted and painted as a grid row).
    /// </summary>
    [DataContract]
    [Serializable]
    public class GeometryPin
    {
        [DataMember]
        public RowData Row { get; set; }
    }
}
