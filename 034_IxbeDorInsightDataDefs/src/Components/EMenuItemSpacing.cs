using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Menu item spacing type
    /// </summary>
    [DataContract]
    public enum EMenuItemSpacing
    {
        /// <summary>
        /// Spacing between items is chosen automatically.
        /// </summary>
        [EnumMember]
        Auto,

        /// <summary>
        /// A specific, user-given spacing value is used.
        /// </summary>
        [EnumMember]
        Specific,
    }
}
