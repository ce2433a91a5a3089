using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
	/// <summary>
	/// Represents an 'multiply' operation in an expression.
	/// </summary>
	[DataContract(Namespace = Constants.DataContractsNamespace)]
	public sealed class MultiplyExpression : BinaryExpression, IEquatable<MultiplyExpression>
	{
		#region .ctor / Data Members
		/// <summary>
		/// Creates new instance of the <see cref="MultiplyExpression"/> object.
		/// </summary>
		/// <param name="left">Left expression.</param>
		/// <param name="right">Right expression.</param>
		/// <param name="type">
		/// Type for the given binary expression.
		/// If type was not specified, it will be inferred from the left/right operand types.
		/// </param>
		internal MultiplyExpression(ObjectExpression left, ObjectExpression right, MetadataType type)
			: base(left, right, type)
		{
		}
		#endregion

		#region Properties / Methods
		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		public MultiplyExpression Clone()
			=> new MultiplyExpression(Left.Clone(), Right.Clone(), Type);
		#endregion

		#region Overriden Members
		/// <inheritdoc />
		public override ObjectExpressionKind Kind 
			=> ObjectExpressionKind.Multiply;

		/// <inheritdoc />
		protected override ObjectExpression CloneCore()
			=> Clone();

		/// <inheritdoc />
		internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
			=> visitor?.DoVisitMultiply(this);

		/// <inheritdoc />
		internal override TContext AcceptVisitor<TContext>
			(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
			=> visitor == null ? default : visitor.DoVisitMultiply(this, context);

		/// <inheritdoc />
		public bool Equals(MultiplyExpression other)
			=> base.Equals(other);
		#endregion
	}
}
