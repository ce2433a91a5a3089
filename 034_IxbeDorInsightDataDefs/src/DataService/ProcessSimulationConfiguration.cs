using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// A request to simulate a process (or to read its simulation statistics).
    /// </summary>
    [DataContract]
    public class ProcessSimulationConfiguration
    {
        [DataMember]
        public DocumentReference<IxbeDor.Insight.DataDefs.Process.Process> Process { get; set; }

        /// <summary>
        /// Whether the simulated instances are kept in the process's simulation tables.
        /// </summary>
        [DataMember]
        public bool SaveIntoDb { get; set; }

        /// <summary>
        /// Whether the process tolerance is applied to the simulated steps when they are saved.
        /// </summary>
        [DataMember]
        public bool ApplyTolerance { get; set; }

        /// <summary>
        /// Manual adjustments by step number.
        /// </summary>
        [DataMember]
        public Dictionary<int, ProcessSimulationStepConfiguration> StepsConfigurations { get; set; }

        /// <summary>
        /// How long an instance may stay open before the metrics count it as not completed; null
        /// counts none.
        /// </summary>
        [DataMember]
        public DateTimeDuration NotComplitedInterval { get; set; }
    }
}
