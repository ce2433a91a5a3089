using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DataService.Process;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	/// <summary>
	/// One transition of a swimlane path: from PreviousStep (null for the first step) to Step.
	/// Min/MaxStepCount are the fewest and most raw steps the instances took for it.
	/// </summary>
	[DataContract]
	public class ProcessTransition
	{
		[DataMember]
		public int Step { get; set; }

		[DataMember]
		public int? PreviousStep { get; set; }

		[DataMember]
		public int MinStepCount { get; set; }

		[DataMember]
		public int MaxStepCount { get; set; }

		[DataMember]
		public ProcessTimeStatistics TimeStatistics { get; set; }

		[DataMember]
		public ETransitionValidity TransitionValidity { get; set; }

		/// <summary>
		/// Index of the first transition colour condition the statistics meet; null for none.
		/// </summary>
		[DataMember]
		public int? ConditionIndex { get; set; }

		public override string ToString()
		{
			return string.Format("{0}->{1}", PreviousStep?.ToString() ?? "*", Step);
		}
	}
}
