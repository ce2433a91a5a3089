using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
	/// <summary>
	/// Task Item Types
	/// </summary>
	[Serializable]
	[DataContract]
	public enum SchedulerPlanType
	{
		/// <summary>
		/// All is the default value 0 and is listed alongside the concrete plan kinds.
		/// </summary>
		[EnumMember]
		All,
		[EnumMember]
		ExecutionPlan,
		[EnumMember]
		Report,
		[EnumMember]
		Alert,

		// Names the service (012/035) reads
		[EnumMember]
		AlertsDistributionPlan,
		[EnumMember]
		ScheduleSourcePlan,
		[EnumMember]
		Staging
	}
}
