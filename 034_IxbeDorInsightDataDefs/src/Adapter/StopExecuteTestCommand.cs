using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Asks the scheduler to stop the running test with the id.
    /// </summary>
    [DataContract]
    public class StopExecuteTestCommand : TransportCommand
    {
        public StopExecuteTestCommand()
        {
        }

        public StopExecuteTestCommand(Guid id)
        {
            Id = id;
        }

        [DataMember]
        public Guid Id { get; set; }
    }
}
