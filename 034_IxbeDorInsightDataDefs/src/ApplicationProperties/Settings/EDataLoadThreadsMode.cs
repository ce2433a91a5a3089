using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.ApplicationProperties.Settings
{
	/// <summary>
	/// Defines data load threads mode
	/// </summary>
	[Serializable]
	[DataContract]
	public enum EDataLoadThreadsMode
	{
		/// <summary>
		/// Do not use any threads
		/// </summary>
		[EnumMember]
		[Description("None")]
		None,

		/// <summary>
		/// Use exact number of threads specified by administrator
		/// </summary>
		[EnumMember]
		[Description("Fixed thread count")]
		FixedThreadCount,

		/// <summary>
		/// The number of threads is calculated automatically
		/// </summary>
		[EnumMember]
		[Description("Auto")]
		Auto
	}
}
