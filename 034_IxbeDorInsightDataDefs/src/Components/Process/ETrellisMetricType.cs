/*
 * Lists the value a trellis cell shows: an instance count, a time statistic or a metric. Count is
 * 0 and Metric is 8. Percentile90 is declared before Percentile75, so their values are 4 and 5.
 */
using System.ComponentModel;
using IxbeDor.Insight.Common.Attributes;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	public enum ETrellisMetricType
	{
        [EnumMember]
		[Description("Count")]
		Count,

        [EnumMember]
		[Description("Average time")]
		Average,

        [EnumMember]
		[Description("Median time")]
		Median,

        [EnumMember]
		[Description("Standard deviation")]
		Deviation,

        [EnumMember]
		[Description("90 Percentile")]
		Percentile90,

        [EnumMember]
		[Description("75 Percentile")]
		Percentile75,

        [EnumMember]
		[Description("Minimum time")]
		Min,

        [EnumMember]
		[Description("Maximum time")]
		Max,

        [EnumMember]
        [Description("Metric")]
        Metric
	}
}
