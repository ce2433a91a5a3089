/*
 * Accepts a SQL-layer visitor, either a plain one or one that carries a context value and returns
 * it.
 */
namespace IxbeDor.Insight.DBCore.SqlLayer;

public interface ISqlLayerVisitable
{
    void AcceptVisitor(SqlLayerVisitor visitor);

    TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context);
}
