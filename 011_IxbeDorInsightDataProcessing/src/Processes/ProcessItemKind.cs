/*
 * Chooses the process items involved, instances, steps or both, plus further series-related
 * members; all are serialized by name.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public enum ProcessItemKind
	{
		[EnumMember]
		Instances,
		[EnumMember]
		Steps,
		[EnumMember]
		InstancesWithSteps,
		// Names the service (012/035) reads
		[EnumMember] Default,
		[EnumMember] NonStepSeries,
		[EnumMember] StepSeries
	}
}
