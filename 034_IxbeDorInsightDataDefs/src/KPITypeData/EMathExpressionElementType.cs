/*
 * Two element kinds: Operand is 0, and so the default, and Operator is 1.
 */
namespace IxbeDor.Insight.DataDefs.KPITypeData
{
    public enum EMathExpressionElementType
    {
        Operand,
        Operator
    }
}
