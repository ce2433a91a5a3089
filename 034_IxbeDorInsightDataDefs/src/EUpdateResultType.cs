/*
 * Update outcomes; Actual comes first, so it has value 0.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
	[DataContract]
	public enum EUpdateResultType
	{
		Actual,
		NeedToUpdate,
		Error,

		// Names the service (012/035) reads
		DBNeedToBeUpdated,
		Success
	}
}
