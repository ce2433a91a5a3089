using System;
using System.Runtime.Serialization;

namespace WcfDataService
{
    /// <summary>
    /// A node of a project's view menu (HtmlDataService.GetDynamicItems): a folder with its
    /// children or a view.
    /// </summary>
    [DataContract]
    public class DynamicMenuItem
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public bool IsFolder { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public Guid ParentId { get; set; }

        [DataMember]
        public string OwnerId { get; set; }

        [DataMember]
        public DynamicMenuItem[] Children { get; set; }
    }
}
