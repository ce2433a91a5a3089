/*
 * Carries one built Event to listeners, with the elapsed ticks since the previous event and an
 * exception that only the three-argument constructor sets.
 */
using IxbeDor.Insight.DataDefs.Process;
namespace IxbeDor.Insight.Storage.ExternalData
{
	public class EventExecutionArgs
	{
		public readonly Event RealEvent;
		public readonly long Time;
		public readonly System.Exception Ex;
		public EventExecutionArgs(Event @event, long time, System.Exception e)
		{
			this.RealEvent = @event;
			this.Time = time;
			this.Ex = e;
		}
		public EventExecutionArgs(Event @event, long time)
		{
			this.RealEvent = @event;
			this.Time = time;
		}
	}
}
