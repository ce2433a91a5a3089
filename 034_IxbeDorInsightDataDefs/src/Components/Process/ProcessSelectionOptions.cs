using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
	/// <summary>
	/// What is picked on a process chart: an instance, whole paths (step number sequences), a
	/// sub-path, a step or a transition.
	/// </summary>
	[DataContract]
	public class ProcessSelectionOptions
	{
		[DataMember]
		public Guid InstanceId { get; set; }

		[DataMember]
		public List<int[]> Paths { get; set; }

		[DataMember]
		public int? Step { get; set; }

		[DataMember]
		public int[] SubPath { get; set; }

		[DataMember]
		public SelectiedTransition Transition { get; set; }

		/// <summary>
		/// Position in the path where the picked transition starts; null for any position.
		/// </summary>
		[DataMember]
		public int? TransitionStartIndex { get; set; }
	}
}
