using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Base of every command sent over the scheduler socket; CommunicationUtils writes the concrete
    /// type with it, so the receiver gets the same command type back.
    /// </summary>
    [DataContract]
    public class TransportCommand
    {
        [DataMember]
        public bool Debug { get; set; }
    }
}
