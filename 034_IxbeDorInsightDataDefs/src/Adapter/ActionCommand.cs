using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Asks the scheduler service to start, stop or reset itself.
    /// </summary>
    [DataContract]
    public class ActionCommand : TransportCommand
    {
        public ActionCommand()
        {
        }

        public ActionCommand(SchedulerServiceAction action)
        {
            Action = action;
        }

        [DataMember]
        public SchedulerServiceAction Action { get; set; }
    }
}
