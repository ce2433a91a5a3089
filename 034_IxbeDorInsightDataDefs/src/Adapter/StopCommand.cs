using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Asks the scheduler to stop the runs with the given ids (or all runs); the answer lists the
    /// tasks stopped.
    /// </summary>
    [DataContract]
    public class StopCommand : TransportCommand
    {
        public StopCommand()
        {
        }

        public StopCommand(List<Guid> ids)
        {
            Ids = ids ?? new List<Guid>();
        }

        [DataMember]
        public List<Guid> Ids { get; set; } = new List<Guid>();

        [DataMember]
        public bool All { get; set; }

        [DataMember]
        public List<TaskItem> StoppedTasks { get; set; } = new List<TaskItem>();
    }
}
