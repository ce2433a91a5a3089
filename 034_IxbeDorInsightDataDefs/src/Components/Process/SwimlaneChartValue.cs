/*
 * Result for one swimlane chart: the process paths, per-step data and the number of process
 * instances.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	public class SwimlaneChartValue
	{
		[DataMember]
		public List<ProcessPath> ProcessPaths { get; set; } = new List<ProcessPath>();

		[DataMember]
		public List<ProcessStepData> StepsData { get; set; } = new List<ProcessStepData>();

		[DataMember]
		public int InstancesCount { get; set; }
	}
}
