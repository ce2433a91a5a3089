namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// A statement that can be run on its own; it also serves as an expression (a sub-query).
    /// </summary>
    public interface ISQLQuery : ISQLExpression
    {
    }
}
