using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// The project and view a user starts in.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DefaultViewPath
    {
        [DataMember]
        public Guid ProjectId { get; set; }

        [DataMember]
        public Guid ViewId { get; set; }

        [DataMember]
        public string ViewName { get; set; }
    }
}
