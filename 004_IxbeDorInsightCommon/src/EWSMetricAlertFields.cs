/*
 * Metric alert fields numbered 0 to 2. Breakdown's Description is Drill down, so its display text
 * does not match the member name.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Attributes;
using System.ComponentModel;

namespace IxbeDor.Insight.Common
{
    [DataContract]
    [Translatable]
    public enum EWSMetricAlertFields
    {
        [EnumMember]
        [Description("Metric Value")]
        MetricValue = 0,

        [EnumMember]
        [Description("Metric Date")]
        MetricDate = 1,

        [EnumMember]
        [Description("Drill down")]
        Breakdown = 2
    }
}
