using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
	/// <summary>
	/// Represents a database column.
	/// </summary>
	[DataContract(Namespace = Constants.DataContractsNamespace)]
	public sealed class DatabaseColumnExpression : ObjectExpression, IEquatable<DatabaseColumnExpression>
	{
		#region .ctor / Data Members
		/// <summary>
		/// Creates new instance of the <see cref="DatabaseColumnExpression"/> object.
		/// </summary>
		/// <param name="sourceId">ID of the <b>Database</b> column belongs to.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="type">
		/// Type of the current expression.
		/// </param>
		internal DatabaseColumnExpression(SourceId sourceId, string tableName, string columnName, MetadataType type)
			: base(type)
		{
			// All three checks run before any field is assigned. GetHashCode and Equals call
			// members of SourceId, TableName and ColumnName with no null handling, and Clone
			// passes them back through this constructor. They therefore have to be non-null from
			// the start.
			if (sourceId == null) throw new ArgumentNullException(nameof(sourceId));
			// An empty table name is rejected just like null, and both cases are reported as
			// ArgumentNullException, not ArgumentException.
			if (String.IsNullOrEmpty(tableName)) throw new ArgumentNullException(nameof(tableName));
			// The column name follows the same rule as the table name: null and empty both throw
			// ArgumentNullException.
			if (String.IsNullOrEmpty(columnName)) throw new ArgumentNullException(nameof(columnName));

			// The fields are readonly, so these three values cannot change after construction.
			// Clone copies them as they are into a new instance.
			this.sourceId = sourceId;
			this.tableName = tableName;
			this.columnName = columnName;
		}

		/// <summary>
		/// ID of the database source column belongs to.
		/// </summary>
		[DataMember(Name = nameof(SourceId), IsRequired = true)]
		private readonly SourceId sourceId;

		/// <summary>
		/// Name of the table.
		/// </summary>
		[DataMember(Name = nameof(TableName), IsRequired = true)]
		private readonly string tableName;

		/// <summary>
		/// Name of the column.
		/// </summary>
		[DataMember(Name = nameof(ColumnName), IsRequired = true)]
		private readonly string columnName;
		#endregion

		#region Properties / Methods
		/// <summary>
		/// Gets an id of the database source
		/// <see cref="ObjectExpression" /> belongs to.
		/// </summary>
		public SourceId SourceId => sourceId;

		/// <summary>
		/// Gets a name of the table.
		/// </summary>
		public string TableName => tableName;

		/// <summary>
		/// Gets a name of the column.
		/// </summary>
		public string ColumnName => columnName;

		/// <summary>
		/// Returns a copy of the <see cref="DatabaseColumnExpression" /> object.
		/// </summary>
		public DatabaseColumnExpression Clone()
			=> new DatabaseColumnExpression(SourceId, TableName, ColumnName, Type);
		#endregion

		#region Object / Type Implementations
		/// <inheritdoc />
		public override int GetHashCode()
			=> base.GetHashCode() ^ SourceId.GetHashCode() ^ TableName.GetHashCode() ^ ColumnName.GetHashCode();

		/// <inheritdoc />
		public bool Equals(DatabaseColumnExpression other)
			=> other != null && base.Equals(other) && other.SourceId == SourceId 
			&& other.TableName == TableName && other.ColumnName == ColumnName;
		#endregion

		#region Overriden Members
		/// <inheritdoc />
		public override ObjectExpressionKind Kind => ObjectExpressionKind.DatabaseColumn;

		/// <inheritdoc />
		protected override ObjectExpression CloneCore()
			=> Clone();

		/// <inheritdoc />
		internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
			=> visitor?.DoVisitDatabaseColumn(this);

		/// <inheritdoc />
		internal override TContext AcceptVisitor<TContext>
			(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
			=> visitor == null ? default : visitor.DoVisitDatabaseColumn(this, context);

		/// <inheritdoc />
		public override bool Equals(object obj)
			=> Equals(obj as DatabaseColumnExpression);

		/// <inheritdoc />
		public sealed override bool Equals(ObjectExpression other)
			=> Equals(other as DatabaseColumnExpression);
		#endregion
	}
}
