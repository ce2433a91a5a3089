using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Fill type for points with the absent data
    /// </summary>
    [DataContract]
    public enum EAbsentValuesFillType
    {
        /// <summary>
        /// Absent points are left unfilled.
        /// </summary>
        [EnumMember]
        [Description("None")]
        None = 0,

        /// <summary>
        /// Fill a gap with the last value seen before it.
        /// </summary>
        [Description("Last value")]
        [EnumMember]
        LastValue = 1,

        /// <summary>
        /// Fill a gap with zero.
        /// </summary>
        [Description("Zero")]
        [EnumMember]
        Zero = 2,

        /// <summary>
        /// Draw a line across the gap between neighbouring points.
        /// </summary>
        [EnumMember]
        [Description("Draw line")]
        Line = 3,

        /// <summary>
        /// Fill a gap with a configured fixed value.
        /// </summary>
        [EnumMember]
        [Description("Fixed value")]
        FixedValue = 4,

        // Names the service (012/035) reads
        [EnumMember]
        SeriesIntermediateIntervals
    }
}
