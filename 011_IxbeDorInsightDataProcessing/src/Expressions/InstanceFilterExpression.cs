using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
	/// <summary>
	/// Represents an expression that filter processes by that are related to given instance.
	/// </summary>
	[DataContract(Namespace = Constants.DataContractsNamespace)]
	public sealed class InstanceFilterExpression : ProcessFilterExpression, IEquatable<InstanceFilterExpression>
	{
		#region .ctor / Data Members
		/// <summary>
		/// Creates new instance of the <see cref="InstanceFilterExpression"/> object.
		/// </summary>
		/// <param name="processId">Id of the process to select.</param>
		/// <param name="objectId">Filters by given related object.</param>
		internal InstanceFilterExpression(ObjectId processId, ObjectId objectId)
			: base(processId, MetadataType.Bool)
			=> this.objectId = objectId;


		/// <summary>
		/// Filters by given related object.
		/// </summary>
		[DataMember(Name = nameof(ObjectId))]
		private readonly ObjectId objectId;
		#endregion

		#region Properties / Methods
		/// <summary>
		/// Gets an object id filter value.
		/// </summary>
		public ObjectId ObjectId => objectId;

		/// <summary>
		/// Returns a new copy of the <see cref="InstanceFilterExpression"/> object.
		/// </summary>
		public InstanceFilterExpression Clone()
			=> new InstanceFilterExpression(ProcessId, ObjectId);
		#endregion

		#region Object / Type Implementations
		/// <inheritdoc/>
		public override int GetHashCode()
			=> base.GetHashCode() ^ ObjectId.GetHashCode();

		/// <inheritdoc />
		public bool Equals(InstanceFilterExpression other)
			=> other != null && base.Equals(other) && other.ObjectId == ObjectId;
		#endregion

		#region OVerriden Members
		/// <inheritdoc />
		public override ObjectExpressionKind Kind => ObjectExpressionKind.InstanceFilter;

		/// <inheritdoc />
		protected override ObjectExpression CloneCore()
			=> Clone();

		/// <inheritdoc />
		internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
			=> visitor?.DoVisitInstanceFilter(this);


		/// <inheritdoc />
		internal override TContext AcceptVisitor<TContext>
			(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
			=> visitor == null ? default : visitor.DoVisitInstanceFilter(this, context);


		/// <inheritdoc />
		public override bool Equals(object obj)
			=> Equals(obj as InstanceFilterExpression);

		/// <inheritdoc />
		public sealed override bool Equals(ProcessFilterExpression other)
			=> Equals(other as InstanceFilterExpression);
		#endregion
	}
}
