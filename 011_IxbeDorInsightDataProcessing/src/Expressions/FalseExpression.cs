/*
 * Represents the Boolean constant false, typed as Bool. It holds nothing beyond its type, so Clone
 * returns the same instance. Visitors go to the false handlers, and equality comes from the
 * object-expression base.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public sealed class FalseExpression : ObjectExpression, IEquatable<FalseExpression>
  {
    internal FalseExpression()
      : base(MetadataType.Bool)
    {
    }


    /// <summary>
    /// Returning this is enough, because the node has no members to copy.
    /// </summary>
    public FalseExpression Clone() => this;


    public override ObjectExpressionKind Kind => ObjectExpressionKind.False;

    protected override ObjectExpression CloneCore() => Clone();

    internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        => visitor?.DoVisitFalse(this);

    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        => visitor == null ? default : visitor.DoVisitFalse(this, context);

    public bool Equals(FalseExpression other)
        => base.Equals(other);
  }
}
