/*
 * An abstract reader column identified by a DrillDownKey that is fixed at construction. It may
 * point back to the aggregation column it came from through SourceSeries. Equality through
 * ByKeyComparer, the log title and ToString all depend on the key alone.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
	public abstract class ColumnDrillDown : ReaderColumn
	{
		protected ColumnDrillDown(DrillDownKey key, string? name = null, ObjectId objectId = new ObjectId())
			: base(objectId, name)
		{
			Key = key;
		}

		protected ColumnDrillDown(ColumnDrillDown other)
			: base(other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			Key = other.Key;
			// SourceSeries is shared with other, not copied.
			SourceSeries = other.SourceSeries;
		}

		public DrillDownKey Key { get; }

		public ColumnAggregation? SourceSeries { get; set; }

		/// <summary>
		/// Two drill-down columns with equal keys compare equal even if their names or source
		/// series differ.
		/// </summary>
		public static EqualityComparer<ColumnDrillDown> ByKeyComparer { get; } = 
			Comparers.Create<ColumnDrillDown, DrillDownKey>(item => item.Key);

		protected override string ToLogTitleCore(LogBuilder<ReaderParametersLogContext> builder)
		{
			return Key.ToString();
		}

		protected override LogBuilder ToLogStringCore(LogBuilder<ReaderParametersLogContext> builder)
		{
			return base.ToLogStringCore(builder)
					.Value("SourceSeries", SourceSeries != null, SourceSeries);
		}

		public override string ToString()
		{
			return Key.ToString();
		}
	}
}
