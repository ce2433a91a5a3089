using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Reference to a view (ViewComponent document) by id and name; an empty ProjectId means the
    /// view's own project.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ViewObject
    {
        [DataMember]
        public Guid ProjectId { get; set; }

        [DataMember]
        public string ProjectName { get; set; }

        [DataMember]
        public Guid ViewId { get; set; }

        [DataMember]
        public string ViewName { get; set; }
    }
}
