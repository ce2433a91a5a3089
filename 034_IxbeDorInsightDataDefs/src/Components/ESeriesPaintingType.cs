/*
 * How chart series are painted, serialized by data contract; only None, Series and Value carry
 * Description labels.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Series painting types
    /// </summary>
    [DataContract]
    public enum ESeriesPaintingType
    {
        [EnumMember]
        [Description("None")]
        None,

        [EnumMember]
        [Description("Series")]
        Series,

        [EnumMember]
        [Description("Value")]
        Value,

        // Names the service (012/035) reads
        [EnumMember]
        DimensionValue,
        /// <summary>
        /// Numbered by position: DimensionValue is 3, SeriesValue 4 and StaticValue 5.
        /// </summary>
        [EnumMember]
        SeriesValue,
        [EnumMember]
        StaticValue
    }
}
