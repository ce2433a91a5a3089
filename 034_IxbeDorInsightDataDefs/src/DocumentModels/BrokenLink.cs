/*
 * Carries the record of one broken reference between documents as a data contract. It holds the
 * document that contains the reference (base), the document it pointed to (old), the part and part
 * type where the reference sits, a comment, and an optional replacement id. The class has no
 * logic: every member is a plain get/set marked for data contract serialization, whether it uses a
 * backing field or is an auto-property.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [DataContract]
    public class BrokenLink
    {
        /// <summary>
        /// The Guid fields hold Guid.Empty until assigned, so an id that was never set looks the
        /// same as an empty id once serialized.
        /// </summary>
        private Guid _baseDocumentId;
        private string _baseDocumentName;
        private Guid _oldDocumentId;
        private string _oldDocumentName;
        private string _oldDocumentCategory;
        private string _documentPart;
        private string _comment;
        private EPartType _partType;

        [DataMember]
        public Guid BaseDocumentId
        {
            get { return _baseDocumentId; }
            set { _baseDocumentId = value; }
        }

        [DataMember]
        public string BaseDocumentName
        {
            get { return _baseDocumentName; }
            set { _baseDocumentName = value; }
        }

        [DataMember]
        public string BaseDocumentCategory { get; set; }

        [DataMember]
        public Guid OldDocumentId
        {
            get { return _oldDocumentId; }
            set { _oldDocumentId = value; }
        }

        [DataMember]
        public string OldDocumentName
        {
            get { return _oldDocumentName; }
            set { _oldDocumentName = value; }
        }

        [DataMember]
        public string OldDocumentCategory
        {
            get { return _oldDocumentCategory; }
            set { _oldDocumentCategory = value; }
        }

        /// <summary>
        /// Nullable, unlike the base and old ids, so a missing parent can be told apart from
        /// Guid.Empty.
        /// </summary>
        [DataMember]
        public Guid? OldDocumentParentId { get; set; }

        [DataMember]
        public string DocumentPart
        {
            get { return _documentPart; }
            set { _documentPart = value; }
        }

        [DataMember]
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        [DataMember]
        public EPartType PartType
        {
            get { return _partType; }
            set { _partType = value; }
        }

        /// <summary>
        /// Null means no replacement document id has been assigned; BaseDocumentId and
        /// OldDocumentId have no such null state.
        /// </summary>
        [DataMember]
        public Guid? NewDocumentId { get; set; }
    }
}
