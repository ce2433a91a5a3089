/*
 * Represents an addition node over two operand expressions, with a result type that the caller
 * supplies rather than one computed from the operands. Clone copies both operand subtrees and
 * keeps the type. Visitors are routed to their add handlers, and equality is the operand
 * comparison inherited from the binary base.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  public sealed class AddExpression : BinaryExpression, IEquatable<AddExpression>
  {
    /// <summary>
    /// The type is stored exactly as given, and the base constructor rejects null operands.
    /// </summary>
    internal AddExpression(ObjectExpression left, ObjectExpression right, MetadataType type)
        : base(left, right, type)
    {
    }


    public AddExpression Clone()
        => new AddExpression(Left.Clone(), Right.Clone(), Type);


    public override ObjectExpressionKind Kind => ObjectExpressionKind.Add;

    protected override ObjectExpression CloneCore() => Clone();

    internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        => visitor?.DoVisitAdd(this);

    /// <summary>
    /// A null visitor yields the default of TContext instead of throwing.
    /// </summary>
    internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        => visitor == null ? default : visitor.DoVisitAdd(this, context);

    public bool Equals(AddExpression other)
        => base.Equals(other);
  }
}
