/*
 * Holds a process as published: its source process document, attribute definitions, id strings,
 * steps keyed by number and the arrows between steps. Each collection setter turns an assigned
 * null into a new empty collection, and the field initializers supply empty collections on
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    /// <summary>
    /// A process as the public API lists it: its attributes, the properties its steps write, its
    /// steps by number and the arrows between them.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ProcessDefinition : BaseDefinition
    {
        private List<ProcessAttributeDefinition> _processAttributes = new List<ProcessAttributeDefinition>();
        private List<string> _processIds = new List<string>();
        /// <summary>
        /// Keys are step numbers, so a number found in an arrow point's StepIndex or in a step's
        /// transition lists can be looked up here.
        /// </summary>
        private Dictionary<int, ProcessStepDefinition> _steps = new Dictionary<int, ProcessStepDefinition>();
        private List<ProcessStepArrow> _stepArrows = new List<ProcessStepArrow>();

        /// <summary>
        /// The whole process document is serialized alongside the flattened lists below.
        /// </summary>
        [DataMember]
        public DataDefs.Process.Process OriginalProcess { get; set; }

        [DataMember]
        public List<ProcessAttributeDefinition> ProcessAttributes
        {
            get { return _processAttributes; }
            // A null assignment becomes a new empty list rather than a null property.
            set { _processAttributes = value ?? new List<ProcessAttributeDefinition>(); }
        }

        [DataMember]
        public List<string> ProcessIds
        {
            get { return _processIds; }
            set { _processIds = value ?? new List<string>(); }
        }

        /// <summary>
        /// Steps by step number.
        /// </summary>
        [DataMember]
        public Dictionary<int, ProcessStepDefinition> Steps
        {
            get { return _steps; }
            // A null assignment becomes a new empty dictionary, so lookups by step number need no
            // null check.
            set { _steps = value ?? new Dictionary<int, ProcessStepDefinition>(); }
        }

        [DataMember]
        public List<ProcessStepArrow> StepArrows
        {
            get { return _stepArrows; }
            set { _stepArrows = value ?? new List<ProcessStepArrow>(); }
        }
    }
}
