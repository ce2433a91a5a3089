/*
 * Represents the bitwise complement of a single operand, with a result type taken from the
 * operand's type rather than passed in. Clone copies the operand subtree and rebuilds the node, so
 * the type is read again from the copy. Visitors go to the bitwise-not handlers, and equality
 * comes from the unary base.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public sealed class BitwiseNotExpression : UnaryExpression, IEquatable<BitwiseNotExpression>
  {
    /// <summary>
    /// The null-conditional read avoids dereferencing a null operand while the type is picked,
    /// which leaves any null handling to the base constructor.
    /// </summary>
    internal BitwiseNotExpression(ObjectExpression expression)
      : base(expression, expression?.Type)
    {
    }


    public BitwiseNotExpression Clone()
        => new BitwiseNotExpression(Expression.Clone());

    
    public override ObjectExpressionKind Kind => ObjectExpressionKind.BitwiseNot;
    
    protected override ObjectExpression CloneCore() => Clone();

    internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        => visitor?.DoVisitBitwiseNot(this);

    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        => visitor == null ? default : visitor.DoVisitBitwiseNot(this, context);

    public bool Equals(BitwiseNotExpression other)
        => base.Equals(other);
  }
}
