namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Marks statements that change the schema (CREATE INDEX and the like).
    /// </summary>
    public interface IDDLQuery
    {
    }
}
