/*
 * Represents a bitwise XOR of two operand expressions, with a result type supplied by the caller.
 * Clone copies both operand subtrees and keeps the stored type. Calls are dispatched to the
 * bitwise-xor handlers, and equality is inherited from the binary base.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public sealed class BitwiseXorExpression : BinaryExpression, IEquatable<BitwiseXorExpression>
  {
    /// <summary>
    /// The type is not checked against the operand types, and the base constructor rejects null
    /// operands.
    /// </summary>
    internal BitwiseXorExpression(ObjectExpression left, ObjectExpression right, MetadataType type)
        : base(left, right, type)
    {
    }


    public BitwiseXorExpression Clone()
        => new BitwiseXorExpression(Left.Clone(), Right.Clone(), Type);
    

    public override ObjectExpressionKind Kind => ObjectExpressionKind.BitwiseXor;
    
    protected override ObjectExpression CloneCore() => Clone();

    /// <summary>
    /// A null visitor makes the call a no-op.
    /// </summary>
    internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        => visitor?.DoVisitBitwiseXor(this);

    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        => visitor == null ? default : visitor.DoVisitBitwiseXor(this, context);

    public bool Equals(BitwiseXorExpression other)
        => base.Equals(other);
  }
}
