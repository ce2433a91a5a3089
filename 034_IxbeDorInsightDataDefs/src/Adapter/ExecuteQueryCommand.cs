using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Asks the scheduler to run a query on the connection; Result holds the rows.
    /// </summary>
    [DataContract]
    public class ExecuteQueryCommand : TransportCommand
    {
        [DataMember]
        public ConnectionInformation Information { get; set; }

        [DataMember]
        public string SqlQuery { get; set; }

        [DataMember]
        public List<object[]> Result { get; set; }
    }
}
