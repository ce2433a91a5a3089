using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Ranging types for filter
    /// </summary>
    [DataContract]
    public enum EDrillDownFillType
    {
        ///<summary>
        ///Minimum It should be "Min"
        ///</summary>
        [EnumMember]
        [Description("Bottom")]
        Min,

        /// <summary>
        /// Shown to users as "Top".
        /// </summary>
        [Description("Top")]
        [EnumMember]
        Max,

        /// <summary>
        /// Exact means no ranging filter is applied; the UI label is "No filter".
        /// </summary>
        [EnumMember]
        [Description("No filter")]
        Exact,

        // Names the service (012/035) reads
        [EnumMember]
        More,
        [EnumMember]
        None,
        [EnumMember]
        Only
    }
}
