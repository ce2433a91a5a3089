/*
 * Chooses whether a bottleneck is measured by the count of process instances or by a metric.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	[Translatable]
	public enum EBottleneckValueSource
	{
		[EnumMember]
		[Description("Process instances count")]
		InstanceCount,

		[EnumMember]
		[Description("Metric")]
		Metric
	}
}
