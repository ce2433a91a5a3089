using System.Runtime.Serialization;

namespace WcfDataService
{
    /// <summary>
    /// The time format that best reads an OLAP cube's time fields
    /// (HtmlDataService.FindBestAppropriateGroup).
    /// </summary>
    [DataContract]
    public class FindBestGroupResult
    {
        [DataMember]
        public string BestFormat { get; set; }
    }
}
