/*
 * Gives an ORDER BY sort direction, Ascending or Descending, plus None; the enum is marked
 * translatable and has display descriptions.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Attributes;

namespace IxbeDor.Insight.DBCore.SqlLayer;

[DataContract]
[Translatable]
public enum SqlOrderByDirection
{
    [EnumMember]
    [Description("Ascending")]
    Ascending,
    [EnumMember]
    [Description("Descending")]
    Descending,
    [EnumMember]
    [Description("None")]
    None
}
