/*
 * Represents the Boolean constant true, typed as Bool. It holds nothing beyond its type, so Clone
 * returns the same instance. Visitors go to the true handlers, and equality comes from the
 * object-expression base.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public sealed class TrueExpression : ObjectExpression, IEquatable<TrueExpression>
  {
    internal TrueExpression()
      : base(MetadataType.Bool)
    {
    }


    /// <summary>
    /// Returning this is enough, because the node has no members to copy.
    /// </summary>
    public TrueExpression Clone() => this;


    public override ObjectExpressionKind Kind => ObjectExpressionKind.True;

    protected override ObjectExpression CloneCore() => Clone();

    internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        => visitor?.DoVisitTrue(this);

    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        => visitor == null ? default : visitor.DoVisitTrue(this, context);

    public bool Equals(TrueExpression other)
        => base.Equals(other);
  }
}
