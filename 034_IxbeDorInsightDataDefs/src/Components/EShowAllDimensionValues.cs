using System.ComponentModel;
using System.Runtime.Serialization;
namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Enum of DrillDown count
    /// </summary>
    [DataContract]
    public enum EShowAllDimensionValues
    {
        /// <summary>
        /// Defined by translation table
        /// </summary>
        [Description("Defined by TT")]
        [EnumMember]
        DefinedByTt,

        /// <summary>
        /// Yes value
        /// </summary>
        [Description("Yes")]
        [EnumMember]
        Yes,

        /// <summary>
        /// No value
        /// </summary>
        [EnumMember]
        [Description("No")]
        No,

        // Names the service (012/035) reads
        [EnumMember]
        Always,
        [EnumMember]
        Default,
        [EnumMember]
        ForEachSeries,
        [EnumMember]
        ForFirstSeries,
        [EnumMember]
        Never,
        [EnumMember]
        None
    }
}
