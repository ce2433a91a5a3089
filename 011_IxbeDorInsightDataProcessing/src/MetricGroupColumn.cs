namespace IxbeDor.Insight.DataProcessing
{
	using IxbeDor.Insight.Common;
	using System.Collections.ObjectModel;
	using System.Diagnostics;

	public sealed class MetricGroupColumn : ColumnAggregation
	{
		/// <summary>
		/// For internal use only.
		/// </summary>
		readonly ReadOnlyCollection<ColumnAggregation> EmptyMetrics = Sequence.EmptyReadOnlyList<ColumnAggregation>();

		ReadOnlyCollection<ColumnAggregation>? metrics;

		/// <inheritdoc cref="BaseExportColumn(ObjectId, string, ColumnType?)" />
		public MetricGroupColumn(ObjectId objectId, string? name = null)
			: base(objectId, name)
		{
		}

		/// <summary>
		/// Gets or sets metrics inside the metric collection if this object specifies a metric collection;
		/// otherwise, an empty collection.
		/// </summary>
		public ReadOnlyCollection<ColumnAggregation> Metrics
		{
			[DebuggerStepThrough]
			get => this.metrics ?? this.EmptyMetrics;
			// Assigning null is allowed and makes the getter fall back to the empty list again.
			set => this.metrics = value;
		}

		/// <inheritdoc/>
		protected override LogBuilder ToLogStringCore(LogBuilder<ReaderParametersLogContext> builder)
		{
			// Each metric writes itself with the same builder, so nested metrics share the log
			// context of this column.
			return base.ToLogStringCore(builder)
				.Collection(nameof(this.Metrics), this.Metrics, item => item.ToLogString(builder), true);
		}
	}
}
