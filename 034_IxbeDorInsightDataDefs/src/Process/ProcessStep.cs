using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Process
{
    /// <summary>
    /// A step of a process: its number, the record whose events (with FieldId equal to
    /// FieldValue) mark it, or the sub-process it runs, how events' fields map to the process
    /// variables, and how it is shown.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ProcessStep
    {
        private List<VariableMapping> _variableMapping = new List<VariableMapping>();

        [DataMember, XmlAttribute]
        public int Number { get; set; }

        [DataMember, XmlAttribute]
        public string Title { get; set; }

        /// <summary>
        /// The record (event) that marks the step.
        /// </summary>
        [DataMember]
        public DocumentReference<RecordDocument> Record { get; set; }

        /// <summary>
        /// Field of the record and the value it must have for the event to mark this step.
        /// </summary>
        [DataMember, XmlAttribute]
        public string FieldId { get; set; }

        [DataMember, XmlAttribute]
        public string FieldValue { get; set; }

        /// <summary>
        /// Text shown for FieldValue (e.g. the name behind an id); may be empty.
        /// </summary>
        [DataMember, XmlAttribute]
        public string FieldDisplayValue { get; set; }

        /// <summary>
        /// The process run as this step.
        /// </summary>
        [DataMember]
        public DocumentReference<Process> SubProcess { get; set; }

        [XmlIgnore]
        public Guid SubProcessId
        {
            get { return SubProcess == null ? Guid.Empty : SubProcess.Id; }
            set { SubProcess = value == Guid.Empty ? null : new DocumentReference<Process>(value); }
        }

        [DataMember]
        public List<VariableMapping> VariableMapping
        {
            get { return _variableMapping; }
            set { _variableMapping = value ?? new List<VariableMapping>(); }
        }

        [DataMember, XmlAttribute]
        public bool IsStartStep { get; set; }

        [DataMember, XmlAttribute]
        public bool IsFinishStep { get; set; }

        [DataMember, XmlAttribute]
        public bool IsAsynchronous { get; set; }

        [DataMember, XmlAttribute]
        public bool IsRepeated { get; set; }

        [DataMember, XmlAttribute]
        public double Cost { get; set; }

        [DataMember]
        public byte[] Image { get; set; }

        /// <summary>
        /// Place of the step on the process diagram.
        /// </summary>
        [DataMember]
        public ComponentCoordinates Coordinates { get; set; }

        /// <summary>
        /// TitleOrEvent translated for the user a process definition is made for; not stored.
        /// </summary>
        [DataMember, XmlIgnore]
        public string LocalizedTitle { get; set; }

        /// <summary>
        /// Id of the field giving the time of the step's events (empty: the document's time).
        /// </summary>
        [DataMember]
        public string TimeField { get; set; }

        /// <summary>
        /// Whether the step stands for a sub-process on the diagram.
        /// </summary>
        [DataMember]
        public bool IsSubprocess { get; set; }

        /// <summary>
        /// Index of the swimlane the step is drawn in.
        /// </summary>
        [DataMember]
        public int SwimlaneIndex { get; set; }

        /// <summary>
        /// Names of the text and border styles the step is drawn with.
        /// </summary>
        [DataMember]
        public string StepTextStyle { get; set; }

        [DataMember]
        public string StepBorderStyle { get; set; }

        /// <summary>
        /// The title, or the marking record and value when the step has none.
        /// </summary>
        [XmlIgnore]
        public string TitleOrEvent
        {
            get
            {
                if (!string.IsNullOrEmpty(Title))
                {
                    return Title;
                }
                string record = Record == null ? null : Record.Name;
                return string.IsNullOrEmpty(FieldValue) ? record : record + " (" + FieldValue + ")";
            }
        }

        public override string ToString()
        {
            return Number + " " + TitleOrEvent;
        }
    }
}
