using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Reports
{
    /// <summary>
    /// A view a report prints, by id and name; an empty ProjectId means the report's own project.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ReportView
    {
        [DataMember]
        public Guid ProjectId { get; set; }

        [DataMember]
        public Guid ViewId { get; set; }

        [DataMember]
        public string ViewName { get; set; }
    }
}
