using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// A document of a project named by ids and names, for lists spanning several projects.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ProjectDocumentReference
    {
        [DataMember]
        public Guid ProjectId { get; set; }

        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public Guid DocumentId { get; set; }

        [DataMember]
        public string DocumentName { get; set; }

        [DataMember]
        public string DocumentCategory { get; set; }

        public override string ToString()
        {
            return ProjectName + ": " + DocumentName;
        }
    }
}
