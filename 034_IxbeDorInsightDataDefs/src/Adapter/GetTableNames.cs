using System.Runtime.Serialization;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Asks the scheduler for the names of the tables of the connection matching the schemas and
    /// the mask.
    /// </summary>
    [DataContract]
    public class GetTableNames : TransportCommand
    {
        [DataMember]
        public ConnectionInformation Information { get; set; }

        [DataMember]
        public string[] Schemas { get; set; }

        [DataMember]
        public string TableMask { get; set; }

        [DataMember]
        public bool UseView { get; set; } = true;

        [DataMember]
        public string[] Names { get; set; }

        [DataMember]
        public string[] AdditionObject { get; set; }
    }
}
