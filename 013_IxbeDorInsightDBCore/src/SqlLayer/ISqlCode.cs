/*
 * Renders a visitable SQL fragment to text for an environment and exposes a settable alias prefix.
 */
namespace IxbeDor.Insight.DBCore.SqlLayer;

public interface ISqlCode : ISqlLayerVisitable
{
    string GetSql(SqlQueryEnvironment environment);
        
    string AliasPrefix { get; set; }
}
