/*
 * Lists chart series types with display text, and the type is marked for translation. Default
 * comes first, so it has value 0 and is what an unset field of this type holds.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [Translatable]
    public enum EChartType
    {
        [Description("Default")]
        [EnumMember]
        Default,

        [Description("Line")]
        [EnumMember]
        Line,

        [Description("Area")]
        [EnumMember]
        Area,

        [Description("Column")]
        [EnumMember]
        Column,

        [Description("Area spline")]
        [EnumMember]
        Areaspline,

        [Description("Spline")]
        [EnumMember]
        Spline
    }
}
