using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.Adapter;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// The state of a client's running data loads (or data deletes): whether one is still running
    /// and what the scheduler reported of them so far.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DataLoadInfoContainer
    {
        public DataLoadInfoContainer()
        {
            DataLoadInfos = new List<DataLoadInfo>();
        }

        public DataLoadInfoContainer(bool isRunning, List<DataLoadInfo> dataLoadInfos)
        {
            IsRunning = isRunning;
            DataLoadInfos = dataLoadInfos ?? new List<DataLoadInfo>();
        }

        [DataMember]
        public bool IsRunning { get; set; }

        [DataMember]
        public List<DataLoadInfo> DataLoadInfos { get; set; }
    }
}
