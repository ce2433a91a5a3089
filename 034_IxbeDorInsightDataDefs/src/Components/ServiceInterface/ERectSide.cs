/*
 * Sides of a rectangle; the order is Left, Right, Top, Bottom, unlike ETabAnchor, so equal names
 * have different values in the two enums.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    [DataContract]
    public enum ERectSide
    {
        [EnumMember]
        Left,
        [EnumMember]
        Right,
        [EnumMember]
        Top,
        [EnumMember]
        Bottom
    }
}
