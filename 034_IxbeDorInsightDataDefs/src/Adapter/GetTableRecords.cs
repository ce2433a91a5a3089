using System.Runtime.Serialization;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Asks the scheduler for the tables (with their fields) of the connection matching the
    /// schemas and the mask; AdditionObject carries back what the connection gathered (web
    /// services).
    /// </summary>
    [DataContract]
    public class GetTableRecords : TransportCommand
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
        public DataSourceTable[] Records { get; set; }

        [DataMember]
        public string[] AdditionObject { get; set; }
    }
}
