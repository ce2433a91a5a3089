/*
 * Lists time-interval choices serialized by member name, with Description supplying display text;
 * early members are single bits, later ones reuse those bits.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Web.UI.WebControls;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common.TypeUtils
{
    [DataContract]
    [Translatable]
    public enum ETimeInterval
    {
        [EnumMember]
        [Description("Default")]
        Default = 0,
        [EnumMember]
        [Description("Custom")]
        Custom = 0x00000001,
        [EnumMember]
        [Description("Second")]
        Second1 = 1 << 1,
        [EnumMember]
        [Description("Minute")]
        Minute1 = 1 << 2,
        [EnumMember]
        [Description("Hour")]
        Hour1 = 1 << 3,
        /// <summary>
        /// Day1 is 8 | 4 = 12; Week1, Month1 and Quarter1 give 13, 14 and 15, overlapping Minute1
        /// and Hour1 bits.
        /// </summary>
        [EnumMember]
        [Description("Day")]
        Day1 = (1 << 3) | (1 << 2),
        [EnumMember]
        [Description("Week")]
        Week1 = (1 << 3) | (1 << 2) | (1 << 0),
        [EnumMember]
        [Description("Month")]
        Month1 = (1 << 3) | (1 << 2) | (1 << 1),
        [EnumMember]
        [Description("Quarter")]
        Quarter1 = (1 << 0) | (1 << 1) | (1 << 2) | (1 << 3),
        /// <summary>
        /// Undefined follows Year1 without a value, so it becomes 17.
        /// </summary>
        [EnumMember]
        [Description("Year")]
        Year1 = 1 << 4,

        // Names the service (012/035) reads
        [EnumMember]
        Undefined
    }
}
