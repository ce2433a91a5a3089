/*
 * Lists the kinds of mapping rule, serialized by member name through the data contract.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
	[DataContract]
	public enum EMappingRuleType
	{
		[EnumMember]
		Empty,

		[EnumMember]
		SessionProperty,

		[EnumMember]
		Query,

		// Names the service (012/035) reads
		[EnumMember]
		DatabaseQuery
	}
}
