using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
	/// <summary>
	/// Represents a modulo operation in an expression.
	/// </summary>
	[DataContract(Namespace = Constants.DataContractsNamespace)]
	public sealed class ModuloExpression : BinaryExpression, IEquatable<ModuloExpression>
	{
		#region .ctor / Data Members
		/// <summary>
		/// Creates new instance of the <see cref="ModuloExpression"/> object.
		/// </summary>
		/// <param name="left">Left expression.</param>
		/// <param name="right">Right expression.</param>
		internal ModuloExpression(ObjectExpression left, ObjectExpression right)
			: base(left, right, MetadataType.NullableInt)
		{
		}
		#endregion

		#region Properties / Methods
		/// <summary>
		/// Returns a copy of this object.
		/// </summary>
		public ModuloExpression Clone()
			=> new ModuloExpression(Left.Clone(), Right.Clone());
		#endregion

		#region Overriden Members
		/// <inheritdoc />
		public override ObjectExpressionKind Kind
			=> ObjectExpressionKind.Modulo;

		/// <inheritdoc />
		protected override ObjectExpression CloneCore()
			=> Clone();

		/// <inheritdoc />
		internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
			=> visitor?.DoVisitModulo(this);

		/// <inheritdoc />
		internal override TContext AcceptVisitor<TContext>
			(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
			=> visitor == null ? default : visitor.DoVisitModulo(this, context);

		/// <inheritdoc />
		public bool Equals(ModuloExpression other)
			=> base.Equals(other);
		#endregion
	}
}
