/*
 * Two display enums: EBorderType lists the interaction states of a border, and ECellType, a data
 * contract, lists the kinds of cell.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    public enum EBorderType
    {
        Normal,
        Hover,
        Pressed,
        Selected
    }

    /// <summary>
    /// Enum of cell types
    /// </summary>
    [DataContract]
    public enum ECellType
    {
        /// <summary>
        /// The serialized name is Simple, but the Description shows "Data".
        /// </summary>
        [EnumMember]
        [Description("Data")]
        Simple,

        [EnumMember]
        [Description("Spark")]
        Spark,

        [Description("Bullet")]
        [EnumMember]
        Bullet
    }
}
