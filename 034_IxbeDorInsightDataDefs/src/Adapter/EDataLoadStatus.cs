using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Result of data load operation
    /// </summary>
    [DataContract]
    public enum EDataLoadStatus
    {
        /// <summary>
        /// Data load was started
        /// </summary>
        [EnumMember] Started,

        /// <summary>
        /// The data load was successfully finished
        /// </summary>
        [EnumMember] Success,

        /// <summary>
        /// The data load was failed
        /// </summary>
        [EnumMember] Failed,

        /// <summary>
        /// The data load was sheduled
        /// </summary>
        [EnumMember] Scheduled,

        /// <summary>
        /// The data load was canceled
        /// </summary>
        [EnumMember] Canceled,

        // Names the service (012/035) reads
        [EnumMember]
        NotStarted,
        [EnumMember]
        Running
    }
}
