using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// One problem a check found (e.g. before publishing): a short summary, the full message, how
    /// bad it is, what to do, and the document it is about (null when none).
    /// </summary>
    [DataContract]
    [Serializable]
    public class ProblemDescription
    {
        public ProblemDescription()
        {
        }

        public ProblemDescription(string summary, string message, EProblemLevel level)
        {
            Summary = summary;
            Message = message;
            Level = level;
        }

        [DataMember]
        public string Summary { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public EProblemLevel Level { get; set; }

        [DataMember]
        public string Solution { get; set; }

        [DataMember]
        public DocumentDescriptor Descriptor { get; set; }
    }
}
