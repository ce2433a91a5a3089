/*
 * Represents a logical AND of two operand expressions, with a result type derived from both
 * operand types through ResultOf. Clone rebuilds the node from copied operands, so the type is
 * computed again rather than copied. Visitors go to the AND handlers, and equality comes from the
 * binary base.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public sealed class AndExpression : BinaryExpression, IEquatable<AndExpression>
  {
    /// <summary>
    /// The null-conditional reads keep a null operand from being dereferenced here, before the base
    /// constructor's ArgumentNullException checks run.
    /// </summary>
    internal AndExpression(ObjectExpression left, ObjectExpression right) 
      : base(left, right, ObjectExpression.ResultOf(left?.Type, right?.Type))
    {
    }


    public AndExpression Clone()
        => new AndExpression(Left.Clone(), Right.Clone());

    
    public override ObjectExpressionKind Kind => ObjectExpressionKind.And;
    
    protected override ObjectExpression CloneCore() => Clone();

    internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        => visitor?.DoVisitAnd(this);

    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        => visitor == null ? default : visitor.DoVisitAnd(this, context);
    
    public bool Equals(AndExpression other)
        => base.Equals(other);
  }
}
