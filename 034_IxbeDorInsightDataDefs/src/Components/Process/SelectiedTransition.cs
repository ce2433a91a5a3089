using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	/// <summary>
	/// A transition picked on a process chart: From and To are step numbers, a missing From any
	/// step. OnlyFirstStep picks the start of the instances (no step before To).
	/// </summary>
	[DataContract]
	public class SelectiedTransition
	{
		[DataMember]
		public int? From { get; set; }

		[DataMember]
		public bool OnlyFirstStep { get; set; }

		[DataMember]
		public int? To { get; set; }
	}
}
