using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components.Appearances;

namespace IxbeDor.Insight.DataDefs.Components.Process
{
    [DataContract]
    [Serializable]
    public class ProcessStepData
    {
        /// <summary>
        /// Number of the process step.
        /// </summary>
        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public int InstancesCount { get; set; }

        /// <summary>
        /// Instances that ran a subprocess at this step; null when the step has no subprocess.
        /// </summary>
        [DataMember]
        public int? SubInstancesCount { get; set; }

        /// <summary>
        /// Index of the first bottleneck condition the step meets; null for none.
        /// </summary>
        [DataMember]
        public int? ConditionIndex { get; set; }

        /// <summary>
        /// Value of the metric shown on the chart for this step; null when it has none.
        /// </summary>
        [DataMember]
        public double? MetricValue { get; set; }
    }
}
