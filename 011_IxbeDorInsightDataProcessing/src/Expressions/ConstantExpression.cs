using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
	/// <summary>
	/// Represents a constant (boolean/numeric/date, etc).
	/// </summary>
	[DataContract(Namespace = Constants.DataContractsNamespace)]
	public sealed class ConstantExpression : ObjectExpression, IEquatable<ConstantExpression>
	{
		#region .ctor / Data Members
		/// <summary>
		/// Creates new instance of the <see cref="ConstantExpression"/> object.
		/// </summary>
		/// <param name="value">Value to represent.</param>
		/// <param name="type">
		/// Type for the given constant expression.
		/// </param>
		internal ConstantExpression(object value, MetadataType type)
			: base(type)
		{
			// The value may be null. Equals goes through object.Equals(object, object), which
			// treats two nulls as equal, and the hash uses a null-conditional call. A null
			// constant therefore compares and hashes without throwing, and only its type tells it
			// apart from another null constant.
			this.value = value;
		}

		/// <summary>
		/// Stored value.
		/// </summary>
		[DataMember(Name = nameof(Value), IsRequired = true)]
		private readonly object value;
		#endregion

		#region Properties / Methods
		/// <summary>
		/// Gets an value of the constant.
		/// </summary>
		public object Value => value;

		/// <summary>
		/// Returns a new copy of the <see cref="ConstantExpression"/> object.
		/// </summary>
		public ConstantExpression Clone()
			=> new ConstantExpression(Value, Type);
		#endregion

		#region Object / Type Implementations
		/// <inheritdoc />
		public override int GetHashCode()
			=> base.GetHashCode() ^ Value?.GetHashCode() ?? 0;

		/// <inheritdoc />
		public bool Equals(ConstantExpression other)
			=> other != null && base.Equals(other) && Equals(other.Value, Value);
		#endregion

		#region Overriden Members
		/// <inheritdoc />
		public override ObjectExpressionKind Kind => ObjectExpressionKind.Constant;

		/// <inheritdoc />
		protected override ObjectExpression CloneCore()
			=> Clone();

		/// <inheritdoc />
		internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
			=> visitor?.DoVisitConstant(this);


		/// <inheritdoc />
		internal override TContext AcceptVisitor<TContext>
			(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
			=> visitor == null ? default : visitor.DoVisitConstant(this, context);


		/// <inheritdoc />
		public override bool Equals(object obj)
			=> Equals(obj as ConstantExpression);

		/// <inheritdoc />
		public sealed override bool Equals(ObjectExpression other)
			=> Equals(other as ConstantExpression);
		#endregion
	}
}
