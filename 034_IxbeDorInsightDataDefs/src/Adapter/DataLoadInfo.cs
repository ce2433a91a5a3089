/*
 * Carries one data load run as a data contract. Every property is a DataMember, so all of them
 * travel and none is computed here. The CurrentTimeResponse constructor fills only the run id and
 * the start time; the rest keep their defaults until set, which means null strings, Parameters and
 * counts, and a zero Elapsed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// One data load run as the data service reports it: started loads and rows of the
    /// processing log.
    /// </summary>
    [DataContract]
    public class DataLoadInfo
    {
        public DataLoadInfo()
        {
        }

        /// <summary>
        /// A load the scheduler has just started.
        /// </summary>
        public DataLoadInfo(CurrentTimeResponse response)
        {
            // The scheduler's id for the started task becomes the run id, and the scheduler's
            // clock, not the local one, gives the start time.
            ProcessPid = response.ProcessId;
            BeginTaskTime = response.CurrentTime;
        }

        [DataMember]
        public Guid ProcessPid { get; set; }

        [DataMember]
        public DateTime BeginTaskTime { get; set; }

        [DataMember]
        public TimeSpan Elapsed { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public EDataLoadStatus Status { get; set; }

        [DataMember]
        public string DetailedMessage { get; set; }

        [DataMember]
        public bool IsQuery { get; set; }

        [DataMember]
        public List<ParameterContainer> Parameters { get; set; }

        [DataMember]
        public int Pid { get; set; }

        /// <summary>
        /// Nullable, so a count that was never set stays apart from a real zero.
        /// </summary>
        [DataMember]
        public int? RecordDeleted { get; set; }

        [DataMember]
        public int? RecordLoaded { get; set; }

        [DataMember]
        public string TaskName { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public Guid RowId { get; set; }

        [DataMember]
        public string PlanName { get; set; }
    }
}
