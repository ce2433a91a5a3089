/*
 * Serializable data contract whose only member is an array of document reference items.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace Ixbedor.Insight.DocumentServiceClient
{
    [DataContract]
    public class DocumentDeletingFault
    {
        [DataMember]
        public DocumentReferenceItem[] References { get; set; }
    }
}
