using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;

namespace IxbeDor.Insight.DataDefs.Process
{
    /// <summary>
    /// Which process instances a process view, metric or alert takes: finished/ongoing,
    /// violated/perfect and reopened instances, missing or repeated steps, instances open or idle
    /// longer than a duration, steps not reached or transitions that took too long, field
    /// conditions, a step pattern, swimlane groups and saved process filters — or an advanced
    /// expression that replaces all of them.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ProcessFilterOptions
    {
        [DataMember]
        public bool FinishedProcessed { get; set; }

        [DataMember]
        public bool OngoingProcesses { get; set; }

        [DataMember]
        public bool AnyViolations { get; set; }

        [DataMember]
        public bool PerfectProcesses { get; set; }

        [DataMember]
        public bool ReOpened { get; set; }

        /// <summary>
        /// Numbers of steps the instance must not have passed.
        /// </summary>
        [DataMember]
        public List<int> MissingSteps { get; set; }

        /// <summary>
        /// Steps (First) that occur at least Second times.
        /// </summary>
        [DataMember]
        public List<Pair<int, int>> StepExists { get; set; }

        [DataMember]
        public DateTimeDuration OpenMoreThan { get; set; }

        [DataMember]
        public DateTimeDuration NoActionsMoreThan { get; set; }

        [DataMember]
        public bool HasntReachStepEnable { get; set; }

        [DataMember]
        public int? HasntReachStep { get; set; }

        [DataMember]
        public DateTimeDuration HasntReachStepMoreThan { get; set; }

        [DataMember]
        public bool TransitionBetweenStepsEnable { get; set; }

        [DataMember]
        public int? TransitionBetweenStepFrom { get; set; }

        [DataMember]
        public int? TransitionBetweenStepTo { get; set; }

        [DataMember]
        public DateTimeDuration TransitionBetweenStepsTookMoreThan { get; set; }

        /// <summary>
        /// Conditions on process fields, all of which must hold.
        /// </summary>
        [DataMember]
        public List<FieldCondition> Conditions { get; set; } = new List<FieldCondition>();

        /// <summary>
        /// Step numbers the instance's path must follow.
        /// </summary>
        [DataMember]
        public List<int> Pattern { get; set; }

        [DataMember]
        public List<DocumentReference<SwimlaneGroup>> SwimlaneGroups { get; set; }

        [DataMember]
        public List<DocumentReference<ProcessFilterDefinition>> ProcessFilters { get; set; }

        /// <summary>
        /// When set, replaces all the options above.
        /// </summary>
        [DataMember]
        public BaseStatement AdvancedExpression { get; set; }
    }
}
