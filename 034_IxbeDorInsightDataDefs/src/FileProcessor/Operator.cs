/*
 * Comparison operators whose Description holds the symbol, so MoreOrEqual reads as ">=", while
 * Between's text marks it as inclusive of both bounds.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.FileProcessor
{
    public enum Operator
    {
        [Description("")]
        Undefined,
        [Description("=")]
        Equal,
        [Description(">")]
        More,
        [Description("<")]
        Less,
        [Description(">=")]
        MoreOrEqual,
        [Description("<=")]
        LessOrEqual,
        [Description("between (inclusive)")]
        Between
    }
}
