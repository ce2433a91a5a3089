/*
 * Lists time statistics, serialized by name. Some are overlapping spellings, such as Average and
 * Mean or StdDev and StandardDeviation; each is a distinct member with its own value, not an
 * alias.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public enum TimeStatisticsKind
	{
		[EnumMember] Min,
		[EnumMember] Max,
		[EnumMember] Average,
		[EnumMember] StdDev,
		[EnumMember] Median,
		[EnumMember] Percentile75,
		[EnumMember] Percentile90,
		// Names the service (012/035) reads
		[EnumMember] Both,
		[EnumMember] BreakDownTime,
		[EnumMember] MaintenanceTime,
		[EnumMember] Mean,
		[EnumMember] NoLaborCapacity,
		[EnumMember] ProcessingTime,
		[EnumMember] SampleCount,
		[EnumMember] SetupTime,
		[EnumMember] StandardDeviation,
		[EnumMember] WaitingTime
	}
}
