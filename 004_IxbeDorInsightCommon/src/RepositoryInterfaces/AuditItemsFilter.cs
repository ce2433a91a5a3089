using System.Runtime.Serialization;

namespace IxbeDor.Insight.Common.RepositoryInterfaces
{
    /// <summary>
    /// Narrows an audit listing; a field left null does not filter.
    /// </summary>
    [DataContract]
    public class AuditItemsFilter
    {
        [DataMember]
        public string DocumentCategory { get; set; }

        /// <summary>
        /// Matched with LIKE, so it may hold wildcards.
        /// </summary>
        [DataMember]
        public string DocumentName { get; set; }

        [DataMember]
        public string OperationType { get; set; }

        /// <summary>
        /// The user's id as text.
        /// </summary>
        [DataMember]
        public string User { get; set; }
    }
}
