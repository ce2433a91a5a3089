/*
 * Represents a bitwise AND of two operand expressions, with a result type supplied by the caller.
 * Clone copies both operand subtrees and keeps the type. Visitors are dispatched to the
 * bitwise-and handlers, and equality is inherited from the binary base.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public sealed class BitwiseAndExpression : BinaryExpression, IEquatable<BitwiseAndExpression>
  {
    /// <summary>
    /// The type is not checked against the operand types, and the base constructor rejects null
    /// operands.
    /// </summary>
    internal BitwiseAndExpression(ObjectExpression left, ObjectExpression right, MetadataType type)
        : base(left, right, type)
    {
    }


    public BitwiseAndExpression Clone()
        => new BitwiseAndExpression(Left.Clone(), Right.Clone(), Type);


    public override ObjectExpressionKind Kind => ObjectExpressionKind.BitwiseAnd;

    protected override ObjectExpression CloneCore() => Clone();

    /// <summary>
    /// A null visitor makes the call a no-op.
    /// </summary>
    internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        => visitor?.DoVisitBitwiseAnd(this);

    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        => visitor == null ? default : visitor.DoVisitBitwiseAnd(this, context);

    public bool Equals(BitwiseAndExpression other)
        => base.Equals(other);
  }
}
