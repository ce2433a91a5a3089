/*
 * Time units from Seconds 0 to Years 7 in increasing size, followed by date-time format kinds
 * numbered from 8 onward, all marked Translatable.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.Common.TypeUtils
{
    [DataContract]
    [Translatable]
    public enum EFrequencyFormat
    {
        [EnumMember]
        Seconds = 0,

        [EnumMember]
        Minutes,

        [EnumMember]
        Hours,

        [EnumMember]
        Days,

        [EnumMember]
        Weeks,

        [EnumMember]
        Months,

        [EnumMember]
        Quarters,

        [EnumMember]
        Years,

        // Format kinds of the first admin database's date-time formats (008 InsightUpdateScriptContainer).
        [EnumMember]
        Time,

        /// <summary>
        /// Time is 8, so DateTime is 9, and DateDayOfWeekWithYear, the last member, is 12.
        /// </summary>
        [EnumMember]
        DateTime,

        [EnumMember]
        DateTime24,

        [EnumMember]
        Date,

        [EnumMember]
        DateDayOfWeekWithYear
    }
}
