using System.Runtime.Serialization;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Asks the scheduler how many tables of the connection match the schemas and the mask.
    /// </summary>
    [DataContract]
    public class GetTablesCount : TransportCommand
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
        public int Count { get; set; }

        [DataMember]
        public string[] AdditionObject { get; set; }
    }
}
