using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// A query run by a data load, kept with the load's log: its text, parameters and whether it
    /// is the main query (not a helper statement).
    /// </summary>
    [DataContract]
    [Serializable]
    public class QueryInfo
    {
        public QueryInfo()
        {
        }

        public QueryInfo(string query, List<ParameterContainer> parameters, bool isMain)
        {
            Query = query;
            Parameters = parameters ?? new List<ParameterContainer>();
            IsQuery = isMain;
        }

        [DataMember]
        public string Query { get; set; }

        [DataMember]
        public List<ParameterContainer> Parameters { get; set; } = new List<ParameterContainer>();

        [DataMember]
        public bool IsQuery { get; set; }
    }
}
