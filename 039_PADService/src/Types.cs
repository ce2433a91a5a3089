/*
 * Defines the data-contract types for a capture session: a Session owns arrays of Page, Document
 * and Custom, and each Document owns its own Field and Custom arrays. Only members marked
 * DataMember go into data-contract serialization. The Id, ParentId and time properties from
 * IHierarchical are left out of that output, though the Serializable attribute keeps every field
 * for formatter-based serialization. The subclasses add members to the base shapes; the KnownType
 * lists let a serializer read and write a subclass wherever its base type is declared.
 */
using System;
using System.Runtime.Serialization;


namespace PADService
{
    /// <summary>
    /// KnownType lets an instance typed as Session be a NumberedSession or Session121. It also
    /// covers ValidatedField and Field121 inside the nested Documents[].Fields arrays of the same
    /// graph.
    /// </summary>
    [DataContract, KnownType(typeof(NumberedSession)), KnownType(typeof(Session121)), KnownType(typeof(ValidatedField)), KnownType(typeof(Field121)), Serializable]
    public class Session : IHierarchical
    {
        /// <summary>
        /// These three properties carry no DataMember, so a data-contract round trip loses them and
        /// they must be set again afterwards; binary formatter output keeps them.
        /// </summary>
        public string Id { get; set; }
        public string ParentId { get; set; }
        public DateTime? SessionReceivedTime { get; set; }

        [DataMember]
        public int BatchCreated { get; set; }
        [DataMember]
        public string SiteName { get; set; }
        [DataMember]
        public int SiteId { get; set; }
        [DataMember]
        public string ModuleName { get; set; }
        [DataMember]
        public string ModuleUniqueId { get; set; }
        [DataMember]
        public string Operator { get; set; }
        [DataMember]
        public string StationId { get; set; }
        [DataMember]
        public DateTime? StartTime { get; set; }
        [DataMember]
        public DateTime? EndTime { get; set; }
        [DataMember]
        public string IpAddress { get; set; }
        [DataMember]
        public string MachineName { get; set; }
        [DataMember]
        public string IsRemoteSite { get; set; }
        [DataMember]
        public string ExternalBatchId { get; set; }
        [DataMember]
        public string BatchGuid { get; set; }
        [DataMember]
        public string BatchName { get; set; }
        [DataMember]
        public string BatchClassName { get; set; }
        [DataMember]
        public DateTime? BatchCreationDateTime { get; set; }
        [DataMember]
        public string BatchReferenceId { get; set; }
        [DataMember]
        public int DocumentCount { get; set; }
        [DataMember]
        public int PageCount { get; set; }
        [DataMember]
        public string Priority { get; set; }
        [DataMember]
        public string NextQueue { get; set; }
        [DataMember]
        public string NextState { get; set; }
        [DataMember]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// A child array that was never assigned goes out as nil, so readers must handle null as
        /// well as empty arrays.
        /// </summary>
        [DataMember]
        public Page[] Pages { get; set; }
        [DataMember]
        public Document[] Documents { get; set; }
        [DataMember]
        public Custom[] Customs { get; set; }
    }

    [DataContract, Serializable]
    public class Document : IHierarchical
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public DateTime? SessionReceivedTime { get; set; }
        /// <summary>
        /// SessionEndTime is unmarked like the other IHierarchical members, so it stays local and
        /// is not part of the contract.
        /// </summary>
        public DateTime? SessionEndTime { get; set; }

        [DataMember]
        public string DocNumber { get; set; }
        [DataMember]
        public string DocumentGuid { get; set; }
        [DataMember]
        public int OrderNumber { get; set; }
        [DataMember]
        public string FormType { get; set; }
        [DataMember]
        public string DocClass { get; set; }
        [DataMember]
        public string KtmDocumentType { get; set; }
        [DataMember]
        public string KtmBestSuggestedClass { get; set; }
        [DataMember]
        public string KtmReviewOutcome { get; set; }
        [DataMember]
        public int PageCount { get; set; }
        [DataMember]
        public bool Rejected { get; set; }
        [DataMember]
        public string Note { get; set; }
        [DataMember]
        public bool KtmClassificationIsConfident { get; set; }
        [DataMember]
        public double KtmClassificationConfidence { get; set; }
        [DataMember]
        public bool Exported { get; set; }
        [DataMember]
        public string Label { get; set; }

        /// <summary>
        /// Each element may be a ValidatedField or Field121 at runtime; the KnownType lists on
        /// Field and Session decide which subtypes are accepted.
        /// </summary>
        [DataMember]
        public Field[] Fields { get; set; }
        [DataMember]
        public Custom[] Customs { get; set; }
    }

    /// <summary>
    /// This list names only ValidatedField. Field121 is listed on Session, so it resolves when a
    /// field is serialized as part of a Session graph.
    /// </summary>
    [DataContract, KnownType(typeof(ValidatedField)), Serializable]
    public class Field : IHierarchical
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public DateTime? SessionReceivedTime { get; set; }
        public DateTime? SessionEndTime { get; set; }
        /// <summary>
        /// Unlike Page.DocumentGuid, this one has no DataMember, so a serialized field does not
        /// carry its document link.
        /// </summary>
        public string DocumentGuid { get; set; }

        [DataMember]
        public string FieldName { get; set; }
        [DataMember]
        public string TableName { get; set; }
        [DataMember]
        public int RowNumber { get; set; }
        [DataMember]
        public string Value { get; set; }
        /// <summary>
        /// Confidence is a string here, while Document.KtmClassificationConfidence is a double, so
        /// numeric handling needs parsing.
        /// </summary>
        [DataMember]
        public string Confidence { get; set; }
        [DataMember]
        public string FolderClass { get; set; }
        [DataMember]
        public int FolderLevel { get; set; }
        [DataMember]
        public bool IsBatchField { get; set; }
    }

    [DataContract, Serializable]
    public class Page : IHierarchical
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public DateTime? SessionReceivedTime { get; set; }
        public DateTime? SessionEndTime { get; set; }

        [DataMember]
        public string DocumentGuid { get; set; }
        [DataMember]
        public string PageId { get; set; }
        [DataMember]
        public bool Rejected { get; set; }
        [DataMember]
        public string Note { get; set; }
        [DataMember]
        public string ImageFile { get; set; }
    }

    [DataContract, Serializable]
    public class Custom : IHierarchical
    {
        public string Id { get; set; }
        public string ParentId { get; set; }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Value { get; set; }
    }


    [Serializable, DataContract]
    public class ValidatedField : Field
    {
        /// <summary>
        /// IsValid is nullable, so it has three states: true, false, or null when no result was
        /// recorded. When serialized, the base Field members are written first and then this one.
        /// </summary>
        [DataMember]
        public bool? IsValid { get; set; }
    }

    [Serializable, DataContract]
    public class NumberedSession : Session
    {
        /// <summary>
        /// SessionNumber, ChangedFieldsOnly and the version strings travel with each session of
        /// this type; the base Session members are written before them.
        /// </summary>
        [DataMember]
        public int SessionNumber { get; set; }
        [DataMember]
        public bool ChangedFieldsOnly { get; set; }
        [DataMember]
        public string KTMVersion { get; set; }
        [DataMember]
        public string KCVersion { get; set; }
        [DataMember]
        public string WFAVersion { get; set; }
    }

    [Serializable, DataContract]
    public class Field121 : ValidatedField
    {
        /// <summary>
        /// UserChanged is a nullable bool on top of IsValid, so absent stays distinct from false.
        /// </summary>
        [DataMember]
        public bool? UserChanged { get; set; }
    }

    [Serializable, DataContract]
    public class Session121 : NumberedSession
    {
        /// <summary>
        /// Because the array is typed Field121, every element carries IsValid and UserChanged as
        /// well as the base Field members.
        /// </summary>
        [DataMember]
        public Field121[] BatchFields { get; set; }

        [DataMember]
        public string CurrentState { get; set; }
    }
}
