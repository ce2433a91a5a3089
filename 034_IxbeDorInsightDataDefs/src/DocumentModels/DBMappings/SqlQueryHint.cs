/*
 * Query hint flags that combine bitwise; None is zero and means no hint is set.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.DBMappings
{
	[Serializable]
	[Flags]
	[DataContract]
	public enum SqlQueryHint
	{
		[EnumMember]
		None = 0,
		[EnumMember]
		JoinSingleQuery = 2
	}
}
