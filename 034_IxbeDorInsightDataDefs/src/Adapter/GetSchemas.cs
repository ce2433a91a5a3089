using System.Runtime.Serialization;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Asks the scheduler for the schema names of the connection.
    /// </summary>
    [DataContract]
    public class GetSchemas : TransportCommand
    {
        [DataMember]
        public ConnectionInformation Information { get; set; }

        [DataMember]
        public string[] Schemas { get; set; }
    }
}
