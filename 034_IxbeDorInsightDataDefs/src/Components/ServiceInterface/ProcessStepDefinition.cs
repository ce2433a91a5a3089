/*
 * Describes one process step for the public listing: its number, position, icon bytes, its start,
 * finish, repeated and asynchronous flags, and the step numbers its transitions go to and come
 * from. Both transition lists turn a null assignment into a new empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Appearances;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    /// <summary>
    /// A step of a process as the public API lists it, with the numbers of the steps its
    /// transitions lead to and come from.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ProcessStepDefinition : BaseDefinition
    {
        private List<int> _transitions = new List<int>();
        private List<int> _incomingTransitions = new List<int>();

        /// <summary>
        /// The step's own number, the same kind of value held in Transitions and
        /// IncomingTransitions.
        /// </summary>
        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public ComponentCoordinates Coordinates { get; set; }

        /// <summary>
        /// Raw image bytes; null when the step has no icon.
        /// </summary>
        [DataMember]
        public byte[] Icon { get; set; }

        [DataMember]
        public bool IsAsynchronous { get; set; }

        [DataMember]
        public bool IsFinishStep { get; set; }

        [DataMember]
        public bool IsRepeated { get; set; }

        [DataMember]
        public bool IsStartStep { get; set; }

        [DataMember]
        public List<int> Transitions
        {
            get { return _transitions; }
            // Null becomes an empty list, so callers can enumerate without a check.
            set { _transitions = value ?? new List<int>(); }
        }

        [DataMember]
        public List<int> IncomingTransitions
        {
            get { return _incomingTransitions; }
            // Null becomes an empty list here as well, keeping both directions enumerable.
            set { _incomingTransitions = value ?? new List<int>(); }
        }
    }
}
