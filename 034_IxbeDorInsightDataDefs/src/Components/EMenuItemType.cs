/*
 * Kinds of menu entries, serialized by name; View is 0 and so the default kind.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Menu item type
    /// </summary>
    [DataContract]
    public enum EMenuItemType
    {
        [EnumMember] View,

        [EnumMember]
        DynamicItem,

        [EnumMember]
        Separator
    }
}
