/*
 * A contract for visitable nodes that render SQL text and hold an alias name prefix.
 */
namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public interface ISQLCodeContainer : ISqlLayerVisitable
    {
        string GetSQL(QueryEnvironment environment);
        string AliasNamePrefix { get; set; }
    }
}
