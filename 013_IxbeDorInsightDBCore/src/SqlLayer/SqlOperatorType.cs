/*
 * Enumerates the operators a SQL expression can use: arithmetic and bitwise ones, comparisons that
 * carry their symbol as Description, logical and set tests, null checks, unary signs, brackets,
 * concatenation and escape.
 */
using IxbeDor.Insight.Common;
using System.ComponentModel;

namespace IxbeDor.Insight.DBCore.SqlLayer;

public enum SqlOperatorType
{
    /// <summary>+</summary>
    Add,
    /// <summary>-</summary>
    Subtract,
    /// <summary>*</summary>
    Multiply,
    /// <summary>/</summary>
    Divide,
    /// <summary>%</summary>
    Modulo,
    /// <summary>&amp;</summary>
    BitwiseAnd,
    /// <summary>|</summary>
    BitwiseOr,
    /// <summary>^</summary>
    BitwiseXor,

    /// <summary>=</summary>
    [Description("=")]
    Equal,
    /// <summary>&gt;</summary>
    [Description(">")]
    Greater,
    /// <summary>&lt;</summary>
    [Description("<")]
    Less,
    /// <summary>&gt;=</summary>
    [Description(">=")]
    GreaterOrEqual,
    /// <summary>&lt;=</summary>
    [Description("<=")]
    LessOrEqual,
    /// <summary>&lt;&gt;</summary>
    [Description("<>")]
    NotEqual,
    /// <summary>
    /// From here to the end, Like and Concat are the only members that carry a Description.
    /// </summary>
    And,
    Or, 
    In,  
    Not,
    Between,
    [Description("LIKE")]
    Like,
    IsNull,
    IsNotNull,
    LeftBracket,
    RightBracket,
    Positive,
    Negative,
    BitwiseNot,
    [Description("Concatenate")]
    Concat,
    Escape
}
