namespace IxbeDor.Insight.DBCore.SqlLayer;

/// <summary>
/// Marks statements that change the schema (CREATE INDEX and the like). Oracle runs them apart
/// from the other statements of a batch.
/// </summary>
public interface IDdlQuery
{
}
