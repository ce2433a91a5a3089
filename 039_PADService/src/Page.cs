/*
 * Describes one page of a session for data contract serialization; Id, ParentId and the session
 * times stay local, while DocumentGuid, PageId, Rejected, Note and ImageFile are written.
 */
using System;
using System.Runtime.Serialization;

namespace PADService
{
    [Serializable]
    [DataContractAttribute]
    public class Page : IHierarchical
    {
        public String Id { get; set; }
        public String ParentId { get; set; }

        public DateTime? SessionReceivedTime { get; set; }
        public DateTime? SessionEndTime { get; set; }

        [DataMember]
        public String DocumentGuid { get; set; }
        [DataMember]
        public String PageId { get; set; }
        [DataMember]
        public Boolean Rejected { get; set; }
        [DataMember]
        public String Note { get; set; }
        [DataMember]
        public String ImageFile { get; set; }
    }
}
