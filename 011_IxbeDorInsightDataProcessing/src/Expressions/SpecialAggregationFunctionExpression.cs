/*
 * Represents a function call with a name, argument list and result type all supplied by the
 * caller. It is reported under its own expression kind, so visitors handle it apart from other
 * functions. Clone passes the existing name and arguments back to the constructor, so the copy
 * shares its argument expressions. Equality is the function-level comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public sealed class SpecialAggregationFunctionExpression : FunctionExpression, IEquatable<SpecialAggregationFunctionExpression>
  {
    internal SpecialAggregationFunctionExpression(string name, IEnumerable<ObjectExpression> arguments, MetadataType type)
        : base(name, arguments, type)
    {
    }


    public SpecialAggregationFunctionExpression Clone()
        => new SpecialAggregationFunctionExpression(Name, Arguments, Type);


    public override ObjectExpressionKind Kind => ObjectExpressionKind.SpecialAggregationFunction;

    protected override ObjectExpression CloneCore() => Clone();

    internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        => visitor?.DoVisitSpecialAggregationFunction(this);

    /// <summary>
    /// A null visitor returns the default of TContext.
    /// </summary>
    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        => visitor == null ? default : visitor.DoVisitSpecialAggregationFunction(this, context);

    public bool Equals(SpecialAggregationFunctionExpression other)
        => base.Equals(other);
  }
}
