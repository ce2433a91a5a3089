/*
 * A step that lists the processes to run as id/name items; the list can never be null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Step that runs the processes whose instances are calculated.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ProcessExecutionStep : ExecutionStep
    {
        private List<ExecutionStepItem> _items = new List<ExecutionStepItem>();

        [DataMember, XmlArray]
        public List<ExecutionStepItem> Processes
        {
            get { return _items; }
            // A null value is swapped for an empty list, so code iterating Processes needs no null
            // check.
            set { _items = value ?? new List<ExecutionStepItem>(); }
        }
    }
}
