namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Anything that can stand in an expression list: operands, operators and brackets.
    /// </summary>
    public interface ISQLOperand : ISQLCodeContainer
    {
    }
}
