using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Answer of the scheduler to a started task: the id of the run (the task's session id) and
    /// the scheduler's clock at the start.
    /// </summary>
    [DataContract]
    public class CurrentTimeResponse : TransportCommand
    {
        [DataMember]
        public Guid ProcessId { get; set; }

        [DataMember]
        public DateTime CurrentTime { get; set; }
    }
}
