using System.Runtime.Serialization;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Asks the scheduler to open the connection; Message is null on success, else what failed.
    /// </summary>
    [DataContract]
    public class TestConnectionCommand : TransportCommand
    {
        public TestConnectionCommand()
        {
        }

        public TestConnectionCommand(ConnectionInformation information)
        {
            Information = information;
        }

        [DataMember]
        public ConnectionInformation Information { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
