/*
 * Enumerations used when building SQL statements: the statement kind, join kind, query hints, sort
 * direction, MySQL table storage type and column change operation. The ones marked DataContract
 * are serialized by member name, so renaming a member changes the serialized form. Every member
 * takes its implicit value from its declaration order, starting at 0, so reordering members
 * changes any numeric value stored or compared elsewhere.
 */
namespace IxbeDor.Insight.DBCore.SQLLayer
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using Common.Attributes;

    /// <summary>
    /// Only members carrying EnumMember take part in data contract serialization, so any member
    /// added here needs the attribute too.
    /// </summary>
    [DataContract]
    public enum EQueryType
    {
        [EnumMember]
        Create,

        [EnumMember]
        Select,

        [EnumMember]
        Drop,

        [EnumMember]
        Update,

        [EnumMember]
        Insert,

        [EnumMember]
        Rename,

        [EnumMember]
        Delete,

        [EnumMember]
        Alter
    }

    /// <summary>
    /// Marked both Serializable and DataContract, so it works with either serializer; the two
    /// right-join members are separate values, 2 and 6.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum EJoinType
    {
        [EnumMember]
        Inner,

        [EnumMember]
        Left,

        [EnumMember]
        Right,

        [EnumMember]
        LeftOuter,

        [EnumMember]
        RightOuter,

        [EnumMember]
        FullJoin,

        // Names the service (012/035) reads
        [EnumMember]
        RightJoin
    }

    /// <summary>
    /// Member names mirror query hint keywords, with underscores standing where the hint text has
    /// spaces or an argument; nothing in this enum turns them into SQL text.
    /// </summary>
    public enum EQueryHint
    {
        HASH_GROUP,
        ORDER_GROUP,
        CONCAT_UNION,
        HASH_UNION,
        MERGE_UNION,
        LOOP_JOIN,
        MERGE_JOIN,
        HASH_JOIN,
        FAST_number_rows,
        FORCE_ORDER,
        MAXDOP_number,
        ROBUST_PLAN,
        KEEP_PLAN,
        KEEPFIXED_PLAN,
        EXPAND_VIEWS
    }

    [DataContract]
    [Translatable]
    public enum EOrderByDirection
    {
        /// <summary>
        /// Ascending is 0, so an unset field of this type reads as Ascending, not None; None is 2.
        /// Description gives the display text for each member.
        /// </summary>
        [Description("Ascending")]
        [EnumMember]
        Ascending,
        [Description("Descending")]
        [EnumMember]
        Descending,
        [Description("None")]
        [EnumMember]
        None
    }

    /// <summary>
    /// MySQL 5 database table types
    /// </summary>
    public enum EMySqlTableType
    {
        DEFAULT,
        MyISAM,
        MERGE,
        ISAM,
        HEAP,
        InnoDB,
        BDB
    }

    /// <summary>
    /// Provides all possible operation on column
    /// </summary>
    public enum ESQLColumnOperation
    {
        /// <summary>
        /// Add column
        /// </summary>
        Add,
        /// <summary>
        /// Alter column
        /// </summary>
        Alter,
        /// <summary>
        /// Drop column
        /// </summary>
        Drop,
        /// <summary>
        /// Drop constraint
        /// </summary>
        Drop_Constraint
    }
}
