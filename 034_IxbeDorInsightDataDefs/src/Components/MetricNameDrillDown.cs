using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Drill-down by metric name: the metrics of a metric group series shown as dimension values.
    /// </summary>
    [DataContract]
    [Serializable]
    public class MetricNameDrillDown : BaseDrillDown
    {
        [Browsable(false)]
        public override string Id
        {
            get { return DimensionId; }
        }

        [DataMember, XmlAttribute]
        public string DimensionId { get; set; }
    }
}
