/*
 * Lists the database engines a connection can use, as reported by each BaseSqlSettings and
 * returned by DBManager.GetDatabaseType. With DataContract and EnumMember carrying no Value, each
 * member is serialized by its name, so renaming a member breaks stored data. Numeric values follow
 * declaration order, so inserting a member shifts every number after it.
 */
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// Database engine of a connection. Each BaseSqlSettings reports one of these; members are
    /// serialized by name.
    /// </summary>
    [DataContract]
    public enum EDatabaseType
    {
        /// <summary>
        /// First member, so it is 0 and the default of an unset field. DBManager.GetDatabaseType
        /// returns it for null or unknown names.
        /// </summary>
        [EnumMember]
        Unknown_Database,
        [EnumMember]
        MS_SQL_Server,
        [EnumMember]
        Oracle,
        [EnumMember]
        MySql4,
        [EnumMember]
        MySql5,
        [EnumMember]
        Access,
        [EnumMember]
        Access2007,
        [EnumMember]
        Excel,
        [EnumMember]
        Excel2007,
        [EnumMember]
        DB2,
        [EnumMember]
        DB2AS400,
        [EnumMember]
        SyBase,
        [EnumMember]
        Universe,
        [EnumMember]
        QuickBase,
        [EnumMember]
        WS,
        [EnumMember]
        OLAP,
        [EnumMember]
        SapBW,
        [EnumMember]
        InterSystemsCache,
        [EnumMember]
        Hadoop,
        [EnumMember]
        MongoDB,
        [EnumMember]
        PostgreSQL,
        [EnumMember]
        MicrosoftAzure,
        [EnumMember]
        Teradata,
        [EnumMember]
        ClickHouse,
        [EnumMember]
        SQLite,
        [EnumMember]
        MsSqlCompact,
        [EnumMember]
        MsSqlServerExpress,
        [EnumMember]
        x2GIS,
        [EnumMember]
        InMemoryOLAP,
        [EnumMember]
        Redshift,
        [EnumMember]
        Snowflake,
        [EnumMember]
        BigQuery,
        [EnumMember]
        Denodo,
        [EnumMember]
        SnappyData,
        [EnumMember]
        Firebird,
        [EnumMember]
        OdbcDataSource,

        // Names the service (012/035) reads
        [EnumMember]
        FileExcel,
        [EnumMember]
        FileTextDelimited,
        [EnumMember]
        MicrosoftOledb,
        [EnumMember]
        MySql,
        [EnumMember]
        OLE,
        [EnumMember]
        SqlAzure,
        [EnumMember]
        SqlServer2016AzureDB,
        [EnumMember]
        SqlServer2016DB,
        [EnumMember]
        UniversalSql,
        /// <summary>
        /// Separate from Unknown_Database. DBManager's lookup never returns this member.
        /// </summary>
        [EnumMember]
        Unknown
    }
}
