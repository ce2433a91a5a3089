using System.Runtime.Serialization;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Asks the scheduler for the description of a table (its fields) of the connection.
    /// </summary>
    [DataContract]
    public class GetTableFields : TransportCommand
    {
        [DataMember]
        public ConnectionInformation Information { get; set; }

        [DataMember]
        public string TableName { get; set; }

        [DataMember]
        public DataSourceTable TableFields { get; set; }
    }
}
