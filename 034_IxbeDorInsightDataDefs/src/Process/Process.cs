using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.DataDefs.Process
{
    /// <summary>
    /// A business process: its steps and the transitions between them, its sub-processes, and
    /// the properties (Items) its instances carry. Instances are stored in the process table and
    /// their step visits in the step table; simulations use tables of their own.
    /// </summary>
    [XmlRoot("Process")]
    [DataContract(IsReference = true)]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "Process", DocumentBuilder = typeof(ProcessBuilder))]
    public class Process : DocumentBase, IDimensionItemsHolder, IDBTable, IDBName, IIdentifiable, IDocumentMarker
    {
        private DimensionItemCollection _items = new DimensionItemCollection();
        private List<ProcessStep> _steps = new List<ProcessStep>();
        private List<ProcessStepTransition> _transitions = new List<ProcessStepTransition>();
        private List<SubProcess> _subProcesses = new List<SubProcess>();

        public Process()
        {
        }

        public Process(Guid id, string name) : base(id, name)
        {
        }

        /// <summary>
        /// Table of the process instances.
        /// </summary>
        [XmlAttribute, DataMember]
        public string DBName { get; set; }

        /// <summary>
        /// Table of the step visits.
        /// </summary>
        [XmlAttribute, DataMember]
        public string StepDBName { get; set; }

        [XmlAttribute, DataMember]
        public string DBNameSim { get; set; }

        [XmlAttribute, DataMember]
        public string StepDBNameSim { get; set; }

        /// <summary>
        /// Properties of the process instances.
        /// </summary>
        [XmlArray, DataMember]
        public DimensionItemCollection Items
        {
            get { return _items; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                _items = value;
            }
        }

        [XmlArray, DataMember]
        public List<ProcessStep> Steps
        {
            get { return _steps; }
            set { _steps = value ?? new List<ProcessStep>(); }
        }

        [XmlArray, DataMember]
        public List<ProcessStepTransition> Transitions
        {
            get { return _transitions; }
            set { _transitions = value ?? new List<ProcessStepTransition>(); }
        }

        [XmlArray, DataMember]
        public List<SubProcess> SubProcesses
        {
            get { return _subProcesses; }
            set { _subProcesses = value ?? new List<SubProcess>(); }
        }

        /// <summary>
        /// Name of the sub-process shown when the process is opened; empty for the whole process.
        /// </summary>
        [XmlAttribute, DataMember]
        public string VisibleSubProcess { get; set; }

        /// <summary>
        /// Time after which an unfinished instance is treated as timed out.
        /// </summary>
        [XmlAttribute, DataMember]
        public double TimeoutInterval { get; set; }

        /// <summary>
        /// When set, finished instances are not looked up again to be re-opened by new steps.
        /// </summary>
        [XmlAttribute, DataMember]
        public bool IsReopeningDisabled { get; set; }

        /// <summary>
        /// TimeoutInterval (milliseconds) as a TimeSpan.
        /// </summary>
        public TimeSpan GetTimeoutInterval()
        {
            return TimeSpan.FromMilliseconds(TimeoutInterval);
        }

        [XmlAttribute, DataMember]
        public bool RoundToMidnight { get; set; }

        /// <summary>
        /// Days the simulation runs forward from its start.
        /// </summary>
        [XmlAttribute, DataMember]
        public int ForwardSimulationPeriod { get; set; }

        /// <summary>
        /// Days of history the simulation's throughput and transition statistics are read from.
        /// </summary>
        [XmlAttribute, DataMember]
        public int HistorySimulationPeriod { get; set; }

        /// <summary>
        /// Days of history the simulation's metrics are read from.
        /// </summary>
        [XmlAttribute, DataMember]
        public int HistoryMetricPeriod { get; set; }

        [XmlAttribute, DataMember]
        [DefaultValue(true)]
        public bool UseClusteredIndex { get; set; } = true;

        [XmlIgnore]
        public string TimeDimensionId
        {
            get { return null; }
        }

        [XmlIgnore]
        public bool StoreDataToDatabase
        {
            get { return true; }
        }

        [XmlIgnore]
        public Guid DocumentId
        {
            get { return Id; }
        }

        [XmlIgnore]
        public string TableName
        {
            get { return DBName; }
        }

        /// <summary>
        /// The process table's name, or the simulation one's.
        /// </summary>
        public string ProcessDbName(bool simulation)
        {
            return simulation ? DBNameSim : DBName;
        }

        /// <summary>
        /// The step table's name, or the simulation one's.
        /// </summary>
        public string StepsDbName(bool simulation)
        {
            return simulation ? StepDBNameSim : StepDBName;
        }

        public ProcessStep FindStep(int number)
        {
            return _steps.FirstOrDefault(step => step.Number == number);
        }

        public Process DeepClone()
        {
            return DeepClone<Process>();
        }

        [XmlIgnore]
        string IDBTable.Id
        {
            get { return Name; }
        }

        [XmlIgnore]
        IEnumerable<IDBField> IDBTable.Fields
        {
            get { return Items.Cast<IDBField>(); }
        }

        bool IDBTable.ContainsField([NotNull] string fieldId)
        {
            if (fieldId == null) throw new ArgumentNullException("fieldId");
            return Items.Contains(fieldId);
        }

        IDBField IDBTable.GetFieldById([NotNull] string fieldId)
        {
            if (fieldId == null) throw new ArgumentNullException("fieldId");
            return Items[fieldId];
        }
    }
}
