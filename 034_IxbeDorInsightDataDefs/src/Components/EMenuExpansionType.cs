/*
 * Data-contract choice of showing menu items as a tree or as a menu; Tree is 0 and so the default.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Implementing menu type
    /// </summary>
    [DataContract]
    public enum EMenuExpansionType
    {
        [Description("Tree")]
        [EnumMember]
        Tree, // Tree

        [Description("Menu")]
        [EnumMember]
        Menu, // Menu
    }
}
