using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Reference to a view: its project (empty: the project of the holder) and its id and name.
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
