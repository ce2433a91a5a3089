/*
 * Sort orders serialized by data contract; None is 0, so an unset value of this type selects it.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Sort types
    /// </summary>
    [DataContract]
    public enum ESortType
    {
        /// <summary>
        /// No sorting
        /// </summary>
        [EnumMember] None,

        [EnumMember]
        [Description("By dimension name")]
        ByDimensionName,

        [Description("By dimension ID")]
        [EnumMember]
        ByDimensionId,

        /// <summary>
        /// Labeled "By series", while the member name says BySeriesId.
        /// </summary>
        [Description("By series")]
        [EnumMember]
        BySeriesId
    }
}
