/*
 * Chooses which gridlines are drawn; Both is its own member with value 3, not a [Flags]
 * combination.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Appearances
{
    [DataContract]
    public enum EGridlines
    {
        [EnumMember]
        None,
        [EnumMember]
        Vertical,
        [EnumMember]
        Horizontal,
        [EnumMember]
        Both
    }
}
