/*
 * A flat row of a data load's processing log, sent by data contract or stored by binary
 * serialization. Every property is a plain auto-property with no checks, so anyone reading a row
 * must handle the unset defaults.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// One row of a data load's processing log (ProcessingMetadata), as the scheduler reports it.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ExecutionInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DocumentType { get; set; }

        [DataMember]
        public string PlanName { get; set; }

        [DataMember]
        public EDataLoadStatus Status { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public TimeSpan ExecutionTime { get; set; }

        [DataMember]
        public string Error { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public bool IsQuery { get; set; }

        [DataMember]
        public string Query { get; set; }

        /// <summary>
        /// There is no initializer here, so Parameters stays null unless the sender fills it.
        /// </summary>
        [DataMember]
        public List<ParameterContainer> Parameters { get; set; }

        /// <summary>
        /// Both counts are nullable, so a row can report "no count" apart from a count of 0.
        /// </summary>
        [DataMember]
        public int? ResultCount { get; set; }

        [DataMember]
        public int? DeleteCount { get; set; }

        /// <summary>
        /// From and To are not nullable, so a row that never sets them carries DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime From { get; set; }

        [DataMember]
        public DateTime To { get; set; }

        [DataMember]
        public DateTime? ResultFrom { get; set; }

        [DataMember]
        public DateTime? ResultTo { get; set; }

        [DataMember]
        public DateTime? DeleteFrom { get; set; }

        [DataMember]
        public DateTime? DeleteTo { get; set; }

        /// <summary>
        /// This flag has three states: true, false, or null when it was not reported.
        /// </summary>
        [DataMember]
        public bool? RecordInTheFuture { get; set; }
    }
}
