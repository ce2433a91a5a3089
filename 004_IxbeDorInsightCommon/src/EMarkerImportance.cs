/*
 * Three importance levels numbered 0 to 2 from Low to High, so a plain numeric comparison orders
 * them, and each Description repeats the member name.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    [Translatable]
    public enum EMarkerImportance
    {
        [EnumMember]
        [Description("Low")]
        Low = 0,

        [EnumMember]
        [Description("Medium")]
        Medium = 1,

        [EnumMember]
        [Description("High")]
        High = 2
    }
}
