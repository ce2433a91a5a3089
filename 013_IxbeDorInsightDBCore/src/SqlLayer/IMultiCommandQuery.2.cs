/*
 * A contract for queries that render to several SQL statements for one environment.
 */
namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public interface IMultiCommandQuery
    {
        string[] GetMultiSQL(QueryEnvironment environment);
    }
}
