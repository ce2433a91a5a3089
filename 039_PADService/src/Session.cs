/*
 * Root of the serialized data: a batch session with module, operator and station details, batch
 * identity and routing values, and child arrays of pages, documents and custom values. Only
 * DataMember properties are written, so Id, ParentId and SessionReceivedTime stay with the local
 * object.
 */
using System;
using System.Runtime.Serialization;

namespace PADService
{
    /// <summary>
    /// Listing the derived types here lets a serialized Session graph carry NumberedSession,
    /// Session121, Session20 and the derived page, document and field types in place of their
    /// declared bases.
    /// </summary>
    [Serializable]
    [DataContractAttribute]
    [KnownType(typeof(NumberedSession))]
    [KnownType(typeof(ValidatedField))]
    [KnownType(typeof(Field121))]
    [KnownType(typeof(Session121))]
    [KnownType(typeof(Document20))]
    [KnownType(typeof(Page20))]
    [KnownType(typeof(Session20))]
    public class Session : IHierarchical
    {
        public String Id { get; set; }
        public String ParentId { get; set; }

        public DateTime? SessionReceivedTime { get; set; }

        // session properties
        [DataMember]
        public Int32 BatchCreated { get; set; }
        [DataMember]
        public String SiteName { get; set; }
        [DataMember]
        public Int32 SiteId { get; set; }
        [DataMember]
        public String ModuleName { get; set; }
        [DataMember]
        public String ModuleUniqueId { get; set; }
        [DataMember]
        public String Operator { get; set; }
        [DataMember]
        public String StationId { get; set; }
        /// <summary>
        /// StartTime and EndTime are nullable, so absent times stay null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? StartTime { get; set; }
        [DataMember]
        public DateTime? EndTime { get; set; }
        [DataMember]
        public String IpAddress { get; set; }
        [DataMember]
        public String MachineName { get; set; }
        [DataMember]
        public String IsRemoteSite { get; set; }

        // batch properties
        [DataMember]
        public String ExternalBatchId { get; set; }
        [DataMember]
        public String BatchGuid { get; set; }
        [DataMember]
        public String BatchName { get; set; }
        [DataMember]
        public String BatchClassName { get; set; }
        [DataMember]
        public DateTime? BatchCreationDateTime { get; set; }
        [DataMember]
        public String BatchReferenceId { get; set; }
        /// <summary>
        /// DocumentCount and PageCount are set on their own; nothing here derives them from the
        /// lengths of Documents and Pages.
        /// </summary>
        [DataMember]
        public Int32 DocumentCount { get; set; }
        [DataMember]
        public Int32 PageCount { get; set; }
        [DataMember]
        public String Priority { get; set; }
        [DataMember]
        public String NextQueue { get; set; }
        [DataMember]
        public String NextState { get; set; }
        [DataMember]
        public String ErrorMessage { get; set; }

        // child objects
        [DataMember]
        public Page[] Pages { get; set; }
        [DataMember]
        public Document[] Documents { get; set; }
    
        // batch custom properties
        [DataMember]
        public Custom[] Customs { get; set; }
    }
}
