/*
 * Marks the scheduler as online or offline; OnLine is 0.
 */
namespace IxbeDor.Insight.DataDefs
{
	public enum ESchedulerState
	{
		OnLine,
		OffLine
	}
}
