using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.DataService;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Break-down by the values of one dimension, optionally limited to chosen values.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DimensionDrillDown : BaseDrillDown
    {
        private List<DimensionFilterValue> _dimensionFilterValues = new List<DimensionFilterValue>();

        [Browsable(false)]
        public override string Id
        {
            get { return DimensionId; }
        }

        [DataMember, XmlAttribute]
        public string DimensionId { get; set; }

        /// <summary>
        /// Values the break-down is limited to; empty for all.
        /// </summary>
        [DataMember]
        public List<DimensionFilterValue> DimensionFilterValues
        {
            get { return _dimensionFilterValues; }
            set { _dimensionFilterValues = value ?? new List<DimensionFilterValue>(); }
        }
    }
}
