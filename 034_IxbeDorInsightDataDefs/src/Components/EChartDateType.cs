/*
 * Data-contract choices for how a chart picks its dates. Only the first five members carry
 * Description labels; the rest serialize by name alone.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// What should we do with dates
    /// </summary>
    [DataContract]
    public enum EChartDateType
    {
        [Description("On going")]
        [EnumMember]
        OnGoing,

        [EnumMember]
        [Description("Last to current time")]
        LastToCurrentTime,

        /// <summary>
        /// Displays as "Last to available metric date"; the serialized name says Kpi instead of
        /// metric.
        /// </summary>
        [EnumMember]
        [Description("Last to available metric date")]
        LastToAvailableKpiDate,

        [EnumMember]
        [Description("Date range")]
        DateRange,

        [EnumMember]
        [Description("Metric on going")]
        MetricOnGoing,

        // Names the service (012/035) reads
        [EnumMember]
        AfterTranslationTable,
        /// <summary>
        /// These members take their numbers from their position, so inserting or reordering members
        /// here changes the integer each one holds.
        /// </summary>
        [EnumMember]
        CreateCumulativeData,
        [EnumMember]
        CurrentPeriod,
        [EnumMember]
        DataDateTime,
        [EnumMember]
        InfinityDate,
        [EnumMember]
        LAST_DATA_AVAILABLE_DATE,
        [EnumMember]
        Last,
        [EnumMember]
        LastDays,
        [EnumMember]
        LastDuration,
        [EnumMember]
        None,
        [EnumMember]
        PreviousPeriod,
        [EnumMember]
        Start,
        [EnumMember]
        TimeInterval,
        /// <summary>
        /// Average is the last member, so adding new members after it leaves the numbers of the
        /// existing ones unchanged.
        /// </summary>
        [EnumMember]
        Average
    }
}
