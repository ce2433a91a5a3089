/*
 * Base shapes for process chart responses: a response with the latest data date and calculation
 * statistics, a generic variant holding a typed Value, and ProcessChartValue pairing step data
 * with transitions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	[DataContract]
	public abstract class BaseProcessChartResponse : IDataProcessingResponse
	{
		/// <summary>
		/// Serialized under the name CalculationStatistics and exposed without a setter, so callers
		/// fill this one instance rather than replace it.
		/// </summary>
		[DataMember(Name = "CalculationStatistics")]
		private readonly DataService.CalculationStatistics _calculationStatistics = new DataService.CalculationStatistics();

		/// <summary>
		/// Date of the most recent last available date for data in all vertices
		/// </summary>
		[DataMember]
		public DateTime LastAvailableDate { get; set; }
		
		public DataService.CalculationStatistics CalculationStatistics => _calculationStatistics;
	}

	[DataContract]
	public class ProcessChartValue
	{
		[DataMember]
		public List<ProcessStepData> StepsData { get; set; } = new List<ProcessStepData>();

		[DataMember]
		public List<DataService.Process.ProcessTransitionData> Transitions { get; set; } = new List<DataService.Process.ProcessTransitionData>();
	}

	/// <summary>
	/// The new() constraint lets Value start as a fresh TValue, so it is not null after
	/// construction.
	/// </summary>
	[DataContract]
	public abstract class BaseProcessChartData<TValue> : BaseProcessChartResponse where TValue : new()
	{
		[DataMember]
		public TValue Value { get; set; } = new TValue();
	}
}
