using System.Runtime.Serialization;

namespace WcfDataService
{
    /// <summary>
    /// When a project's documents (views left out) and its components last changed, as tick
    /// counts written as strings (HtmlDataService.LoadProjectChangeTimes).
    /// </summary>
    [DataContract]
    public class ProjectChangeTimes
    {
        [DataMember]
        public string LastProjectChangeTime { get; set; }

        [DataMember]
        public string LastComponentChangeTime { get; set; }
    }
}
