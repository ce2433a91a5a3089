using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// An entry of the search index: a text (DocumentPart) found in a document of a project.
    /// </summary>
    [DataContract]
    [Serializable]
    public class IndexObject
    {
        public IndexObject()
        {
        }

        public IndexObject(Guid projectId, string projectName, Guid documentId, string documentName, string documentPart, string documentCategory)
        {
            ProjectId = projectId;
            ProjectName = projectName;
            DocumentId = documentId;
            DocumentName = documentName;
            DocumentPart = documentPart;
            DocumentCategory = documentCategory;
        }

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

        /// <summary>
        /// The text found.
        /// </summary>
        [DataMember]
        public string DocumentPart { get; set; }
    }
}
