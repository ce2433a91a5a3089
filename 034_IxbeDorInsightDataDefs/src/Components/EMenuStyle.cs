/*
 * Menu layouts serialized by data contract; the Descriptions drop the Menu suffix, so
 * HorizontalMenu displays as "Horizontal".
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Menu style
    /// </summary>
    [DataContract]
    public enum EMenuStyle
    {
        [Description("Horizontal")]
        [EnumMember]
        HorizontalMenu,
        
        [EnumMember]
        [Description("Vertical")]
        VerticalMenu,

        [Description("Tab")]
        [EnumMember]
        Tab,
    }
}
