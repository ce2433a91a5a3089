/*
 * Short (0) or long (1) date-time format choice, marked Translatable.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;
using System.ComponentModel;

namespace IxbeDor.Insight.Common.TypeUtils
{
    [DataContract]
    [Translatable]
    public enum EDateTimeFormatType
    {
        [EnumMember]
        [Description("Short")]
        Short,

        [EnumMember]
        [Description("Long")]
        Long
    }
}
