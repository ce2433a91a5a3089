/*
 * Vertical alignment, top, middle or bottom, where Top is 0 and the default.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum EVerticalAlign
    {
        [EnumMember]
        Top,
        [EnumMember]
        Middle,
        [EnumMember]
        Bottom
    }
}
