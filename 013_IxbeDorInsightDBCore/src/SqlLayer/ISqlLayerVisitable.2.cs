/*
 * Double dispatch for SQL-layer nodes, either plain or with a typed context passed in and
 * returned.
 */
namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public interface ISqlLayerVisitable
    {
        void AcceptVisitor(SqlLayerVisitor visitor);
        TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context);
    }
}
