using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.KPITypeData
{
    /// <summary>
    /// Represents a metric kind.
    /// </summary>
    [DataContract]
    public enum EKPIKind
    {
        /// <summary>
        /// Basic metric.
        /// </summary>
        [EnumMember]
        Basic,
        /// <summary>
        /// Process metric.
        /// </summary>
        [EnumMember]
        Process,

        /// <summary>
        /// Event metric.
        /// </summary>
        [Description("Record")]
        [EnumMember]
        Event,
        /// <summary>
        /// Separate KPI.
        /// </summary>
        [EnumMember]
        [Description("On-Demand")]
        ExternalKPI,
        /// <summary>
        /// Another metric.
        /// </summary>
        [EnumMember]
        [Description("Derived")]
        AnotherKPI,

        /// <summary>
        /// Metric on Olap.
        /// </summary>
        [Description("Analysis Service")]
        [EnumMember]
        Olap,

        /// <summary>
        /// Forecast
        /// </summary>
        [Description("Forecast")]
        [EnumMember]
        Forecast,
        /// <summary>
        /// Unknown is the last member; inserting kinds before it shifts the numeric value of every
        /// later member.
        /// </summary>
        [EnumMember]
        Unknown
    }
}
