/*
 * Configures splitting a process chart into a trellis of smaller charts by process property: an on
 * switch, the metric and display type, a drill-down id, and the ordered list of properties offered
 * for breakdown.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	public class ProcessTrellisChartConfiguration
	{
		/// <summary>
		/// False on a new object, so breakdown stays off until set.
		/// </summary>
		[DataMember]
		[DisplayName("Enabled")]
		[Description("Sets state of dimensional breakdown of the process chart")]
		public bool Enabled { get; set; }

		[DataMember]
		[DisplayName("Metric")]
		[Description("Sets metric for display")]
		public ETrellisMetricType MetricType { get; set; }

		[DataMember]
		[DisplayName("Drill down")]
		public string DrillDownId { get; set; }

		[DataMember]
		[DisplayName("Display type")]
		[Description("Sets display type for charts")]
		public EDisplayType DisplayType { get; set; }

		/// <summary>
		/// Stores list of <see cref="ProcessAttribute.Id"/> which should be available for breakdown, order is important
		/// </summary>
		[DataMember]
		[DisplayName("Breakdowns")]
		[Description("Sets the list of process properties available for breakdown")]
		public List<string> AvailableBreakdowns { get; set; } = new List<string>();
	}
}
