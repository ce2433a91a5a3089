/*
 * Describes one document of a session for data contract serialization, with its fields and custom
 * values as child arrays. Only members marked DataMember are written, so the identity and session
 * time properties stay on the local object.
 */
using System;
using System.Runtime.Serialization;

namespace PADService
{
    [Serializable]
    [DataContractAttribute]
    public class Document : IHierarchical
    {
        /// <summary>
        /// Id and ParentId satisfy IHierarchical but are not data members, so they come back null
        /// after a serialize and deserialize round trip.
        /// </summary>
        public String Id { get; set; }
        public String ParentId { get; set; }

        public DateTime? SessionReceivedTime { get; set; }
        public DateTime? SessionEndTime { get; set; }

        [DataMember]
        public String DocNumber { get; set; }
        [DataMember]
        public String DocumentGuid { get; set; }
        /// <summary>
        /// Non-nullable counts and flags read as 0 or false when the incoming data omits them.
        /// </summary>
        [DataMember]
        public Int32 OrderNumber { get; set; }
        [DataMember]
        public String FormType { get; set; }
        [DataMember]
        public String DocClass { get; set; }
        [DataMember]
        public String KtmDocumentType { get; set; }
        [DataMember]
        public String KtmBestSuggestedClass { get; set; }
        [DataMember]
        public String KtmReviewOutcome { get; set; }
        [DataMember]
        public Int32 PageCount { get; set; }
        [DataMember]
        public Boolean Rejected { get; set; }
        [DataMember]
        public String Note { get; set; }
        [DataMember]
        public Boolean KtmClassificationIsConfident { get; set; }
        [DataMember]
        public Double KtmClassificationConfidence { get; set; }
        [DataMember]
        public Boolean Exported { get; set; }
        [DataMember]
        public String Label { get; set; }

        /// <summary>
        /// Either array stays null, not empty, when the incoming data leaves it out.
        /// </summary>
        [DataMember]
        public Field[] Fields { get; set; }
        [DataMember]
        public Custom[] Customs { get; set; }
    }
}
