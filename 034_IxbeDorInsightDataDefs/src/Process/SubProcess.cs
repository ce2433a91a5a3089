/*
 * Serializable data-contract record of a sub-process: its Guid id, its name, and a list of integer
 * steps that starts empty rather than null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Process
{
    [Serializable]
    [DataContract]
    public class SubProcess
    {
        private List<Int32> _steps = new List<Int32>();

        [DataMember]
        public List<Int32> Steps
        {
            get { return _steps; }
            set { _steps = value; }
        }
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public String Name { get; set; }
    }
}
