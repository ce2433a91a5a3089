/*
 * Chooses whether a between-transition filter compares as at least or at most.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
	[DataContract]
	public enum FilterTransitionBetweenComparison
	{
		[EnumMember] AtLeast,
		[EnumMember]AtMost
	}
}
