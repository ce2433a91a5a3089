/*
 * Lists the join kinds a query can use; only Inner, Left, Right and Full are marked for data
 * contract serialization.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.SqlLayer;

[DataContract]
public enum SqlJoinType
{
    [EnumMember]
    Inner,
    [EnumMember]
    Left,
    [EnumMember]
    Right,
    [EditorBrowsable(EditorBrowsableState.Never)]
    LeftOuter,
    [EditorBrowsable(EditorBrowsableState.Never)]
    RightOuter,
    [EnumMember]
    Full,
    /// <summary>
    /// An alias with the same value as Full (5), so the two compare equal.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    FullJoin = Full
}
