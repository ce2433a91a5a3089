/*
 * Lists the operator kinds an SQL expression can use: arithmetic, bitwise, comparison, logical,
 * null tests, brackets, unary signs and concatenation.
 */
using System.ComponentModel;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public enum ESQLOperatorType
    {
        Add,
        Subtract,
        Multiply,
        Divide,
        Modulo,      
        BitwiseAND,
        BitwiseOR,
        BitwiseExclusiveOR,

        /// <summary>
        /// Comparison operators carry their SQL token in a Description attribute from
        /// System.ComponentModel; members without the attribute have no text attached that way.
        /// </summary>
        [Description("=")]
        Equal,
        [Description(">")]
        Greater,
        [Description("<")]
        Less,
        [Description(">=")]
        GreaterOrEqual,
        [Description("<=")]
        LessOrEqual,
        [Description("<>")]
        NotEqual,
        AND,
        OR,
        IN,
        NOT,
        BETWEEN,
        [Description("LIKE")]
        LIKE,

        Distinct,

        IsNull,
        IsNotNull,

        LeftBracket,
        RightBracket,
        Positive,
        Negative,
        BitwiseNOT,
        [Description("ANY")]
        Unknown,
        [Description("Concatenate")]
        Concat,
        Escape
    }
}
