namespace IxbeDor.Insight.DBCore.SqlLayer;

/// <summary>
/// A statement that can be run on its own; it also serves as an expression (a sub-query).
/// </summary>
public interface ISqlQuery : ISqlExpression, ISqlOperand, ISqlCode, ISqlLayerVisitable
{
}
