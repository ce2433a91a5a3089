using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Components
{
    [DataContract]
    [Serializable]
    public class ProcessComponent : Component
    {
        /// <summary>
        /// The process the component shows.
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public DocumentReference<DataDefs.Process.Process> Process { get; set; }

        /// <summary>
        /// The instance filter of the component's data.
        /// </summary>
        [DataMember]
        public DataDefs.Process.ProcessFilterOptions FilterOptions { get; set; }

        /// <summary>
        /// Which instances are selected (sectors, steps ...).
        /// </summary>
        [DataMember]
        public Process.ProcessSelectionOptions SelectionOptions { get; set; }

        /// <summary>
        /// Null: the process grid; true: step series; false: non-step series.
        /// </summary>
        [DataMember]
        public bool? StepGrid { get; set; }

    }
}
