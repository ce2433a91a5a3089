/*
 * Lists the ways an MDX dimension member can be shown: its text, its key, or both in either order.
 */
namespace IxbeDor.Insight.DBCore.SQLLayer.Olap
{
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The explicit values 0 to 3 keep each member's integer fixed even if members are reordered.
    /// </summary>
    public enum MdxDimensionDisplayType
    {
        [EnumMember]
        [Description("Text")]
        Text = 0,
        [EnumMember]
        [Description("Key")]
        Key = 1,
        [EnumMember]
        [Description("Key Text")]
        KeyText = 2,
        [EnumMember]
        [Description("Text Key")]
        TextKey = 3
    }
}
