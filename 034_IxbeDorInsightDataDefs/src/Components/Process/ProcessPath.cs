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
    public class ProcessPath
    {
        [DataMember]
        public int InstancesCount { get; set; }

        /// <summary>
        /// Share of all instances that took this path, from 0 to 1.
        /// </summary>
        [DataMember]
        public double Percent { get; set; }

        [DataMember]
        public List<ProcessTransition> Transitions { get; set; } = new List<ProcessTransition>();

        [DataMember]
        public DataService.Process.ProcessTimeStatistics TimeStatistics { get; set; }

        /// <summary>
        /// Sum of the step costs along the path.
        /// </summary>
        [DataMember]
        public double Cost { get; set; }
    }
}
