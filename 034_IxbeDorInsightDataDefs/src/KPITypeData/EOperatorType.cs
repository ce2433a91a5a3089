/*
 * Operator kinds covering arithmetic, brackets, logic, comparison, null tests and bitwise
 * operations, numbered implicitly from 0 (Addition) to 20 (BitwiseXor).
 */
namespace IxbeDor.Insight.DataDefs.KPITypeData
{
    /// <summary>
    /// Represents an operator kind.
    /// </summary>
    public enum EOperatorType
    {
        Addition,
        Subtraction,
        Multiplication,
        Division,
        /// <summary>
        /// Brackets are listed as operator kinds, with values 4 and 5.
        /// </summary>
        LeftBracket,
        RightBracket,
        And,
        Or,
        Not,
        Equal,
        NotEqual,
        GreaterThan,
        LessThan,
        IsNull,
        IsNotNull,
        GreaterOrEqual,
        LessOrEqual,
        Modulo,
        BitwiseAnd,
        BitwiseOr,
        BitwiseXor
    }
}
