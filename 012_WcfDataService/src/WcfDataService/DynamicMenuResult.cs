using System.Runtime.Serialization;

namespace WcfDataService
{
    /// <summary>
    /// The view menu of one project (HtmlDataService.GetDynamicItems).
    /// </summary>
    [DataContract]
    public class DynamicMenuResult
    {
        [DataMember]
        public string ProjectId { get; set; }

        [DataMember]
        public DynamicMenuItem[] Items { get; set; }
    }
}
