using System.Runtime.Serialization;
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    /// <summary>
    /// Represents a future reports theme.
    /// </summary>
    [DataContract]
    public enum EThemeType
    {
        /// <summary>
        /// Shows a classic metro theme.
        /// </summary>
        [EnumMember]
        [Description("Metro")]
        Metro,
        /// <summary>
        /// Shows a new classic white theme.
        /// </summary>
        [Description("Windows 7")]
        [EnumMember]
        Windows7
    }
}
