using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
	/// <summary>
	/// Represents a divide operation in an expression.
	/// </summary>
	[DataContract(Namespace = Constants.DataContractsNamespace)]
	public sealed class DivideExpression : BinaryExpression, IEquatable<DivideExpression>
	{
		#region .ctor / Data Members
		/// <summary>
		/// Creates new instance of the <see cref="DivideExpression"/> object.
		/// </summary>
		/// <param name="left">Left expression.</param>
		/// <param name="right">Right expression.</param>
		/// <param name="type">
		/// Type for the given binary expression.
		/// If type was not specified, it will be inferred from the left/right operand types.
		/// </param>
		internal DivideExpression(ObjectExpression left, ObjectExpression right, MetadataType type)
			: base(left, right, type)
		{
		}
		#endregion

		#region Properties / Methods
		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		public DivideExpression Clone()
			=> new DivideExpression(Left.Clone(), Right.Clone(), Type);
		#endregion

		#region Overriden Members
		/// <inheritdoc />
		public override ObjectExpressionKind Kind 
			=> ObjectExpressionKind.Divide;

		/// <inheritdoc />
		protected override ObjectExpression CloneCore()
			=> Clone();

		/// <inheritdoc />
		internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
			=> visitor?.DoVisitDivide(this);

		/// <inheritdoc />
		internal override TContext AcceptVisitor<TContext>
			(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
			=> visitor == null ? default : visitor.DoVisitDivide(this, context);

		/// <inheritdoc />
		public bool Equals(DivideExpression other)
			=> base.Equals(other);
		#endregion
	}
}
