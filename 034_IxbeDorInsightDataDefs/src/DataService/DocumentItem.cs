/*
 * Serializable record that names a document by Id and Name, links it to a project through
 * ProjectId and tags it with a free-text Category.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DataService
{
    [DataContract]
    public class DocumentItem
    {
        public DocumentItem()
        {
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid ProjectId { get; set; }

        [DataMember]
        public string Category { get; set; }
    }
}
