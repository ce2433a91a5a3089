/*
 * Horizontal (0) or vertical (1) orientation, serialized as a data contract, with Descriptions
 * that match the member names.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    public enum EOrientation
    {
        [EnumMember]
        [Description("Horizontal")]
        Horizontal = 0,

        [EnumMember]
        [Description("Vertical")]
        Vertical = 1,
    }
}
