/*
 * Match levels none, valid and partial, in declared order.
 */
namespace IxbeDor.Insight.DataProcessing.Processes
{
	public enum ProcessMatchLevel
	{
		None,
		Valid,
		Partial
	}
}
