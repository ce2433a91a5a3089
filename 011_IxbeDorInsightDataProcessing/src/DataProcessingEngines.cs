/*
 * Flag values naming the data processing engines, where Any combines MapAggregate and Database.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing {
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	[Flags]
	public enum DataProcessingEngines {
		[EnumMember] None = 0,
		[EnumMember] MapAggregate = 1,
		[EnumMember] Database = 2,
		[EnumMember] Any = MapAggregate | Database
	}
}
