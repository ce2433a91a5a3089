namespace IxbeDor.Insight.DBCore.SqlLayer;

/// <summary>
/// Anything that can stand in an expression list: operands, operators and brackets.
/// </summary>
public interface ISqlOperand : ISqlCode, ISqlLayerVisitable
{
}
