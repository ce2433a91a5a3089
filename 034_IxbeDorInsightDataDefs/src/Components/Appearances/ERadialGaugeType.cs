/*
 * Shape of a radial gauge: a full circle, a semicircle or a quadrant, with Full as value 0 and the
 * default.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum ERadialGaugeType
    {
        [EnumMember]
        [Description("Full")]
        Full,
        [EnumMember]
        [Description("Semi-circle")]
        SemiCircle,
        [EnumMember]
        [Description("Quadrant")]
        Quadrant
    }
}
