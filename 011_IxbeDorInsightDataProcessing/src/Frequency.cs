using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// Frequency is an enum that used widely during assembling an SQL queries.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public enum Frequency
	{
		/// <summary>
		/// Ordered from finest to coarsest, so comparisons by integer value follow the length of
		/// the period.
		/// </summary>
		[EnumMember] Seconds,
		[EnumMember] Minutes,
		[EnumMember] Hours,
		[EnumMember] Days,
		[EnumMember] Weeks,
		[EnumMember] Months,
		[EnumMember] Quarters,
		[EnumMember] Years
	}
}
