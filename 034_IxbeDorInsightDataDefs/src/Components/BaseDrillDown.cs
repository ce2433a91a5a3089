using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// One level a component's data can be broken down by (a dimension, time, the series...),
    /// and the chart dimension it is shown on.
    /// </summary>
    [DataContract]
    [Serializable]
    [KnownType(typeof(DimensionDrillDown))]
    [KnownType(typeof(TimeDrillDown))]
    [KnownType(typeof(SeriesDrillDown))]
    [KnownType(typeof(GeoDrillDown))]
    [KnownType(typeof(MetricNameDrillDown))]
    [XmlInclude(typeof(DimensionDrillDown))]
    [XmlInclude(typeof(GeoDrillDown))]
    [XmlInclude(typeof(MetricNameDrillDown))]
    [XmlInclude(typeof(TimeDrillDown))]
    [XmlInclude(typeof(SeriesDrillDown))]
    public abstract class BaseDrillDown
    {
        /// <summary>
        /// Identifies the drill-down among the component's drill-downs.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public abstract string Id { get; }

        /// <summary>
        /// Chart dimension ("Dimension1"...) the drill-down is shown on; empty when none.
        /// </summary>
        [DataMember, XmlAttribute]
        public string ChartDimensionId { get; set; }

        [DataMember, XmlAttribute]
        public bool InUse { get; set; }

        [DataMember, XmlAttribute]
        public bool ExpandByDefault { get; set; }

        [DataMember]
        public SortParameter SortParameter { get; set; }

        /// <summary>
        /// Id of the process attribute the drill-down reads; null when not set.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public Guid? EntityId { get; set; }

        /// <summary>
        /// Process attribute the drill-down reads (its EntityId is the attribute id); null when not set.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public ProcessAttributeSeries Attribute { get; set; }

        /// <summary>
        /// A grid shows the drill-down across its columns (chart dimension "Dimension1").
        /// </summary>
        public bool IsHorizontal()
        {
            return ChartDimensionId == "Dimension1";
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
