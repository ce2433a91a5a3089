/*
 * Produces several SQL statements, one per array element, for a given query environment.
 */
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.SqlLayer;

public interface IMultiCommandQuery
{
    string[] GetMultiSql(SqlQueryEnvironment environment);
}
