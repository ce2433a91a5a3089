using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Enum of displaying combine chart
    /// </summary>
    [DataContract]
    public enum ECombineChart
    {
        /// <summary>
        /// Show only first chart
        /// </summary>
        [EnumMember]
        First,

        /// <summary>
        /// Show only second chart
        /// </summary>
        [EnumMember]
        Second,

        /// <summary>
        /// Show Both charts
        /// </summary>
        [EnumMember]
        Both,

        // Names the service (012/035) reads
        [EnumMember]
        Standard
    }
}
