using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Strategies for round intent
    /// </summary>
    [DataContract]
    public enum ERoundIntervalType
    {
        /// <summary>
        /// No round
        /// </summary>
        [EnumMember]
        [Description("None")]
        None,

        /// <summary>
        /// Round to left
        /// </summary>
        [EnumMember]
        [Description("Round to the left")]
        Left,

        /// <summary>
        /// Round to right
        /// </summary>
        [Description("Round to the right")]
        [EnumMember]
        Right
    }
}
