/*
 * Sets how a parameter value is driven: by a field, a slider or check-off, plus Max, Min and
 * MinAndMax at values 3 to 5.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum ParameterDriverMode
    {
        [EnumMember]
        Field,
        [EnumMember]
        Slider,
        [EnumMember]
        CheckOff,

        // Names the service (012/035) reads
        [EnumMember]
        Max,
        [EnumMember]
        Min,
        [EnumMember]
        MinAndMax
    }
}
