/*
 * Chooses whether grouped pins appear as a bubble or an image.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components.Map
{
    [DataContract]
    [Translatable]
    public enum EPinGroupType
    {
        [EnumMember]
        Bubble,

        [EnumMember]
        Image
    }
}
