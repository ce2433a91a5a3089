/*
 * Summary display modes: None is 0, Totals 1, Others 2 and Both 3, so Both equals Totals | Others
 * numerically, although the enum has no Flags attribute.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    public enum EShowSummaryMode
    {
        [EnumMember]
        [Description("None")]
        None = 0,

        [EnumMember]
        [Description("Show totals")]
        Totals = 1,

        [EnumMember]
        [Description("Show others")]
        Others = 2,

        [EnumMember]
        [Description("Both")]
        Both = 3,

        // Names the service (012/035) reads
        [EnumMember]
        AggregateOthers,
        /// <summary>
        /// The members after Both count on from 4, so Entire is 5 and TopNAggregateOthers, the last
        /// member, is 12.
        /// </summary>
        [EnumMember]
        Entire,
        [EnumMember]
        Hide,
        [EnumMember]
        RecordsAndSummary,
        [EnumMember]
        ShowTTopNReduceOthers,
        [EnumMember]
        ShowTopN,
        [EnumMember]
        Summary,
        [EnumMember]
        SummaryOnly,
        [EnumMember]
        TopNAggregateOthers
    }
}
