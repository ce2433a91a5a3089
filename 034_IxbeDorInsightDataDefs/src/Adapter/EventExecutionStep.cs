/*
 * Events starts as an empty list, and the setter turns an assigned null into a new empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Step that loads the events of records.
    /// </summary>
    [DataContract]
    [Serializable]
    public class EventExecutionStep : ExecutionStep
    {
        private List<ExecutionStepItem> _events = new List<ExecutionStepItem>();

        [DataMember, XmlArray]
        public List<ExecutionStepItem> Events
        {
            get { return _events; }
            // A null assigned here is replaced rather than stored, so a later Add on Events does
            // not fail on null.
            set { _events = value ?? new List<ExecutionStepItem>(); }
        }

        [DataMember, XmlAttribute]
        public ERebuildIndexesMode RebuildIndexesMode { get; set; }
    }
}
