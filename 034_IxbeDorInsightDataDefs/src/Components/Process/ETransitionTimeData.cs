/*
 * Picks which transition-time statistic is shown: none, average, median, standard deviation, or
 * the 90th or 75th percentile, each with display text. The members from Mean onward take the
 * values 6 to 9 and carry no Description, so a display-text lookup finds none for them.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
    [DataContract]
    public enum ETransitionTimeData
    {
        [EnumMember]
        [Description("None")]
        None,
        [Description("Average time")]
        [EnumMember]
        Average,
        [EnumMember]
        [Description("Median time")]
        Median,
        [Description("Standard deviation")]
        [EnumMember]
        Deviation,
        [EnumMember]
        [Description("90 Percentile")]
        Percentile90,
        [EnumMember]
        [Description("75 Percentile")]
        Percentile75,

        // Names the service (012/035) reads
        [EnumMember]
        Mean,
        [EnumMember]
        Minimum,
        [EnumMember]
        SampleCount,
        [EnumMember]
        StandardDeviation
    }
}
