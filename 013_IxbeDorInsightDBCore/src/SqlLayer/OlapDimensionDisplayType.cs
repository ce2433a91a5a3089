/*
 * Chooses how an OLAP dimension member is shown: as text, as key, or as both in either order. The
 * Description strings supply the display labels.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DBCore.SqlLayer;

[DataContract]
public enum OlapDimensionDisplayType
{
    [EnumMember]
    [Description("Text")]
    Text,
    [EnumMember]
    [Description("Key")]
    Key,
    [EnumMember]
    [Description("Key Text")]
    KeyText,
    [EnumMember]
    [Description("Text Key")]
    TextKey
}
