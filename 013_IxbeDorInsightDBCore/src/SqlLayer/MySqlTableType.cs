/*
 * Lists MySQL storage engine names that can serve as a table type.
 */
namespace IxbeDor.Insight.DBCore.SqlLayer;

public enum MySqlTableType
{
    MyISAM,
    MERGE,
    ISAM,
    HEAP,
    InnoDB,
    BDB
}
