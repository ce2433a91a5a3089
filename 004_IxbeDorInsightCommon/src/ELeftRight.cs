/*
 * Left-or-right side choice for data contracts: Left is 0, Right is 1, and ByDefault, which has no
 * explicit number, becomes 2.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    [Translatable]
    public enum ELeftRight
    {
        [EnumMember]
        Left = 0,

        [EnumMember]
        Right = 1,

        // Names the service (012/035) reads
        [EnumMember]
        ByDefault
    }
}
