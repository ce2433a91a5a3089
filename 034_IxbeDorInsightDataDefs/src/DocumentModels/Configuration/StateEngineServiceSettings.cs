using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Configuration
{
    /// <summary>
    /// Settings of the state engine service: its port, how long it keeps logs, query and save
    /// limits.
    /// </summary>
    [DataContract]
    [Serializable]
    public class StateEngineServiceSettings
    {
        [DataMember]
        public int TransportPort { get; set; }

        [DataMember]
        public string ExecutedPath { get; set; }

        [DataMember]
        public int KeepLogIndays { get; set; }

        [DataMember]
        public int QueryExecutionTimeLimitInSeconds { get; set; }

        [DataMember]
        public int DBItemsSavePeriodInSeconds { get; set; }

        [DataMember]
        public int RowsCountLimit { get; set; }
    }
}
