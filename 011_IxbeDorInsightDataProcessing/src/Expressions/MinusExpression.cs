using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
	/// <summary>
	/// Represents a 'minus' (sign revert) expression.
	/// </summary>
	[DataContract(Namespace = Constants.DataContractsNamespace)]
	public sealed class MinusExpression : UnaryExpression, IEquatable<MinusExpression>
	{
		#region .ctor / Data Members
		/// <summary>
		/// Creates new instance of the <see cref="MinusExpression"/> object.
		/// </summary>
		/// <param name="expression">Source expression.</param>
		internal MinusExpression(ObjectExpression expression)
			: base(expression, expression?.Type)
		{
		}
		#endregion

		#region Properties / Methods
		/// <summary>
		/// Returns a new copy of the <see cref="MinusExpression"/> object.
		/// </summary>
		public MinusExpression Clone()
			=> new MinusExpression(Expression.Clone());
		#endregion

		#region Overriden Members
		/// <inheritdoc />
		public override ObjectExpressionKind Kind => ObjectExpressionKind.Minus;

		/// <inheritdoc />
		protected override ObjectExpression CloneCore()
			=> Clone();

		/// <inheritdoc />
		internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
			=> visitor?.DoVisitMinus(this);

		/// <inheritdoc />
		internal override TContext AcceptVisitor<TContext>
			(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
			=> visitor == null ? default : visitor.DoVisitMinus(this, context);

		/// <inheritdoc />
		public bool Equals(MinusExpression other)
			=> base.Equals(other);
		#endregion
	}
}
