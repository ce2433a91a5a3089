/*
 * Enumerates interval units for data contracts, where EnumMember makes each value travel by its
 * member name rather than its number.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common.TypeUtils
{
    [DataContract]
    [Translatable]
    public enum EIntervalType
    {
        [EnumMember]
        Minutes = 1,

        [EnumMember]
        Hours = 2,

        [EnumMember]
        Days = 3,

        [EnumMember]
        Weeks = 4,

        [EnumMember]
        Months = 5,

        /// <summary>
        /// Numbering jumps from 5 to 7; no member has value 6.
        /// </summary>
        [EnumMember]
        Years = 7,

        // Intervals of the first admin database's date-time formats (008 InsightUpdateScriptContainer).
        [EnumMember]
        Hour15 = 8,

        [EnumMember]
        Minute15 = 9,

        [EnumMember]
        Minute5 = 10
    }
}
