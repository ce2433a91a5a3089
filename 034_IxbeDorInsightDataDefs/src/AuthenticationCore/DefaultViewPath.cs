using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Path of default view defined in viewer profile of the user
    /// </summary>
    [DataContract]
    public struct DefaultViewPath
    {
        /// <summary>
        /// Id of project where default view is defined
        /// </summary>
        [DataMember]
        public Guid ProjectId;

        /// <summary>
        /// Id of default view
        /// </summary>
        [DataMember]
        public Guid ViewId;

        /// <summary>
        /// Name of default view
        /// </summary>
        [DataMember]
        public String ViewName;
    }
}
