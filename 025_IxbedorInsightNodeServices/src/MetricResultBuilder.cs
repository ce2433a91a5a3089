/*
 * Builds a result table of aggregated metric rows for one object query. The constructor fixes the
 * per-query state: the history shift of the first series, the storage settings of the queried
 * document, whether any aggregation works by time, and which aggregation columns are converted to
 * Float. CalculateCore walks each drill-down key set from GetSetOfDrillDowns. Each set's groupings
 * become the pre-aggregated input of the next set, and an optional grand total is computed over an
 * empty key set. Each pass runs as linear or parallel LINQ. Subclasses supply SelectAndGroupBy for
 * grouping inside the row container.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Aggregations;

using Ixbedor.Insight.Node.Services.Properties;

using Frequency = IxbeDor.Insight.DataProcessing.Frequency;

namespace Ixbedor.Insight.Node.Services
{
	internal abstract class MetricResultBuilder<TModel, TValue> : ResultBuilder<TModel, TValue>
			where TModel : class
			where TValue : class
	{
		/// <summary>
		/// Passed as the drill-down set of the grand-total pass in CalculateCore.
		/// </summary>
		private static readonly DrillDownKey[] EmptyDrillDownKeys = new DrillDownKey[0];

		/// <summary>
		/// Selects and groups rows in one step inside the row container; it is only called when
		/// CanGroupInRowContainer returns true.
		/// </summary>
		protected abstract IEnumerable<IGrouping<TValue, TValue>> SelectAndGroupBy(IEnumerable<DrillDownKey> drilldowns, CancellationToken cancellationToken = default);

		public MetricResultBuilder(ModelContainers containers, ObjectQueryParameters parameters, RowContainer<TModel> rows, AggregationFactory<TModel> aggregationFactory, LogWriter log = null)
				: base(containers, parameters, rows, aggregationFactory, log)
		{
			// This check runs only after the base constructor has already received the factory.
			if (aggregationFactory == null)
				throw new ArgumentNullException(nameof(aggregationFactory));

			// Only the first series is read; with no series or no History the shift stays an empty
			// DateTimePeriod, which keeps container grouping possible in CanGroupInRowContainer.
			var series = parameters.Serieses.FirstOrDefault();
			HistoryTimeShift = series?.History != null ? series.History.Period : new DateTimePeriod();
			// The `as` cast leaves the storage settings null when the stored object is not an
			// IStorableDocument.
			var storage = containers.Projects[Parameters.SourceId].GetAccessor(Parameters.ObjectId.Value.ObjectType).Get(Parameters.ObjectId.Value) as IStorableDocument;
			DocumentStorageSettings = storage?.StorageSettings;
			IsAggregatingByTime = AggregationKeys.Any(item => item.ByTimeAggregationKind.HasValue);
			// Holds one entry per aggregation key, in key order: Float for the exceptional count
			// case and null otherwise, so index i lines up with result column i in CalculateCore.
			AggregationsToConvert = AggregationFactory != null
					? AggregationKeys.Select(key => QuerySeriesTypeBuilder.IsExceptionalCountAggregationCase(key.AggregationKind, key.Value.Type) ? MetadataType.Float : null).ToList().AsReadOnly()
					: Sequence.EmptyReadOnlyList<MetadataType>();
		}

		private bool IsAggregatingByTime { get; set; }

		protected DateTimePeriod HistoryTimeShift { get; set; }

		private DocumentStorageSettings DocumentStorageSettings { get; set; }

		protected IReadOnlyList<MetadataType> AggregationsToConvert { get; }

		#region CreateComparer

		/// <summary>
		/// Calls GetEqualityComparer for every time interval and calendar combination; ToList
		/// forces the lazy query to run, and its result is discarded, so the calls are made only
		/// for their side effects.
		/// </summary>
		public static void PreBuildTimeComparers()
		{
			// Two months times two weekdays give four calendar options per frequency; with three
			// time intervals that is twelve calls.
			var months = new[] { 1, 7 };
			var weekdays = new[] { DayOfWeek.Sunday, DayOfWeek.Monday };

			_ = (from frequency in DrillDownKey.TimeIntervals
					 let drilldown = new { Frequency = frequency, DrillDown = new DrillDownKey(frequency) }
					 from month in months
					 from weekday in weekdays
					 select new { DrillDown = drilldown, Calendar = new CalendarOptions(new DateTime(2000, month, 1), weekday) })
					.Select(comparerKey => GetEqualityComparer(Sequence.Single(comparerKey.DrillDown.DrillDown), comparerKey.Calendar))
					.ToList();
		}

		#endregion

		#region Calculate

		/// <summary>
		/// With drill-downs and subtotals requested, yields the Iters() sequence of the keys in
		/// reverse order; without subtotals, it yields the single full key set. With no
		/// drill-downs, it yields one empty set unless the Totals flag is set; in that case it
		/// yields nothing and the totals step in CalculateCore computes directly from raw rows.
		/// </summary>
		private IEnumerable<ICollection<DrillDownKey>> GetSetOfDrillDowns()
		{
			if (Parameters.DrillDowns.Any())
			{
				return Parameters.CalculateSubTotals
						? (IEnumerable<ICollection<DrillDownKey>>)(Parameters.DrillDowns.Keys().Iters()).Reverse()
						: Sequence.Single(Parameters.DrillDowns.Keys());
			}
			return ((Parameters.CalculateTotalsMode & CalculateTotalsMode.Totals) != CalculateTotalsMode.Totals)
					? Sequence.Single(Sequence.EmptyReadOnlyList<DrillDownKey>())
					: Enumerable.Empty<ICollection<DrillDownKey>>();
		}

		protected IReadOnlyList<DateTimeRange> GetIntervals()
		{
			// The whole interval depends on the document's storage settings, which may be null;
			// custom intervals are then cut from it.
			var entireInterval = Parameters.CalculateInterval(DocumentStorageSettings);
			var intervals = Parameters.CalculateCustomIntervals(entireInterval);

			return intervals;
		}

		private ICollection<Grouping> Calculate(ICollection<DrillDownKey> drilldowns, ICollection<Grouping> groupings, CancellationToken cancellationToken = default)
		{
			// When aggregating by time and no timed drill-down is at or below the metric pool
			// calculation interval, rows are first grouped with an extra drill-down at that
			// interval. Those pre-groupings are then regrouped by the requested keys; in this
			// branch the incoming groupings are not used.
			if (IsAggregatingByTime && !drilldowns.Any(item => item.IsTimed && item.Frequency.ToFrequency() <= Metadata.MetricPoolCalculationInterval))
			{
				var preCalcDrilldowns = new List<DrillDownKey>(drilldowns) { new DrillDownKey(Metadata.MetricPoolCalculationInterval.Value) };

				var preGroupings = CalculateCore(preCalcDrilldowns, null, cancellationToken);
				return CalculateCore(drilldowns, preGroupings, cancellationToken);
			}

			return CalculateCore(drilldowns, groupings, cancellationToken);
		}

		private ICollection<Grouping> CalculateCore(ICollection<DrillDownKey> drilldowns, ICollection<Grouping> groupings, CancellationToken cancellationToken = default)
		{
			// A settings flag chooses between sequential and PLINQ execution; both paths produce
			// the same groupings.
			return Settings.Default.UseParallelGrouping
					? CalculateParallel(drilldowns, groupings, cancellationToken)
					: CalculateLinear(drilldowns, groupings, cancellationToken);
		}

		private ICollection<Grouping> CalculateLinear(ICollection<DrillDownKey> drilldowns, ICollection<Grouping> groupings, CancellationToken cancellationToken = default)
		{
			// The verbose branch repeats the plain path below but wraps each stage in Measure with
			// a log label, so changes to one path must be copied to the other.
			if (Log.IsVerboseEnabled())
			{
				if (groupings == null)
				{
					IEnumerable<IGrouping<TValue, TValue>> groups;
					if (CanGroupInRowContainer(drilldowns))
					{
						groups = this.Measure(@"Select & Group", () => SelectAndGroupBy(drilldowns, cancellationToken), items => items.AsCollection());
					}
					else
					{
						var rows = this.Measure(@"Selecting     ", () => Select(cancellationToken));
						groups = this.Measure(@"Grouping      ", () => GroupBy(drilldowns, rows), items => items.AsCollection());
					}

					return this.Measure(@"Aggregating   ", () => Aggregate(drilldowns, groups), items => items.AsCollection());
				}
				else
				{
					var groups = this.Measure(@"Re-Grouping   ", () => GroupBy(drilldowns, groupings), items => items.AsCollection());
					return this.Measure(@"Re-Aggregating", () => Aggregate(drilldowns, groups), items => items.AsCollection());
				}
			}

			// Null groupings mean the first pass over raw rows. Otherwise, the groupings of the
			// previous drill-down set are regrouped and aggregated with NextAggregations.
			if (groupings == null)
			{
				IEnumerable<IGrouping<TValue, TValue>> groups;
				if (CanGroupInRowContainer(drilldowns))
				{
					groups = SelectAndGroupBy(drilldowns, cancellationToken);
				}
				else
				{
					var rows = Select(cancellationToken);
					groups = GroupBy(drilldowns, rows);
				}

				// AsCollection materializes the lazy pipeline so the next pass in CalculateCore
				// can reuse the groupings.
				return Aggregate(drilldowns, groups).AsCollection();
			}
			else
			{
				var groups = GroupBy(drilldowns, groupings);
				return Aggregate(drilldowns, groups).AsCollection();
			}
		}

		/// <summary>
		/// PLINQ queries are deferred, so the stages only build the query; the ToList call is where
		/// the work runs, which is why the verbose branch times it separately.
		/// </summary>
		private ICollection<Grouping> CalculateParallel(ICollection<DrillDownKey> drilldowns, ICollection<Grouping> groupings, CancellationToken cancellationToken = default)
		{
			if (Log.IsVerboseEnabled())
			{
				if (groupings == null)
				{
					ParallelQuery<IGrouping<TValue, TValue>> groups;
					if (CanGroupInRowContainer(drilldowns))
					{
						// The container grouping itself runs sequentially; only the aggregation
						// over the resulting groups is parallelized.
						groups = this.Measure(@"Select & Group    ", () => SelectAndGroupBy(drilldowns, cancellationToken)).AsParallel();
					}
					else
					{
						var rows = this.Measure(@"Selecting         ", () => Select(cancellationToken));
						groups = this.Measure(@"Grouping          ", () => GroupBy(drilldowns, rows.AsParallel()));
					}

					var aggregates = this.Measure(@"Aggregating       ", () => Aggregate(drilldowns, groups));
					return this.Measure(@"Parallel executing", () => aggregates.ToList());
				}
				else
				{
					var groups = this.Measure(@"Re-Grouping       ", () => GroupBy(drilldowns, groupings.AsParallel()));
					var aggregates = this.Measure(@"Re-Aggregating    ", () => Aggregate(drilldowns, groups));
					return this.Measure("Parallel executing", () => aggregates.ToList());
				}
			}

			if (groupings == null)
			{
				ParallelQuery<IGrouping<TValue, TValue>> groups;
				if (CanGroupInRowContainer(drilldowns))
				{
					groups = SelectAndGroupBy(drilldowns, cancellationToken).AsParallel();
				}
				else
				{
					var rows = Select(cancellationToken);
					groups = GroupBy(drilldowns, rows.AsParallel());
				}

				return Aggregate(drilldowns, groups).ToList();
			}
			else
			{
				var groups = GroupBy(drilldowns, groupings.AsParallel());
				return Aggregate(drilldowns, groups).ToList();
			}
		}

		/// <summary>
		/// Refuses when the setting is off or a history shift applies, so shifted data always goes
		/// through Select and GroupBy; otherwise the row container decides.
		/// </summary>
		protected virtual bool CanGroupInRowContainer(ICollection<DrillDownKey> drilldowns)
		{
			if (drilldowns == null) throw new ArgumentNullException(nameof(drilldowns));
			if (!Settings.Default.UseGroupByInRowContainer || !HistoryTimeShift.IsEmpty)
				return false;

			return Rows.CanGroupInContainer(drilldowns, Log);
		}

		/// <summary>
		/// First-pass aggregation applies FirstAggregations to raw groups. The overloads over
		/// Grouping keys apply NextAggregations and read the inner Key, and every overload maps its
		/// key through GetResultDrillDowns with the history shift.
		/// </summary>
		private IEnumerable<Grouping> Aggregate(IEnumerable<DrillDownKey> drilldowns, IEnumerable<IGrouping<TValue, TValue>> groups)
		{
			if (drilldowns == null) throw new ArgumentNullException(nameof(drilldowns));
			if (groups == null) throw new ArgumentNullException(nameof(groups));

			var aggregate = groups
					.Select(rows => new { rows, results = Aggregate(rows, FirstAggregations) })
					.Select(item => new { item, resultDrilldowns = GetResultDrillDowns(item.rows.Key, drilldowns, HistoryTimeShift) })
					.Select(item => Grouping.Create(item.item.rows.Key, item.resultDrilldowns, item.item.results));

			return aggregate;
		}

		private IEnumerable<Grouping> Aggregate(IEnumerable<DrillDownKey> drilldowns, IEnumerable<IGrouping<Grouping, Grouping>> groups)
		{
			if (drilldowns == null) throw new ArgumentNullException(nameof(drilldowns));
			if (groups == null) throw new ArgumentNullException(nameof(groups));

			var aggregate = groups
					.Select(rows => new { rows, results = Aggregate(rows, NextAggregations) })
					.Select(item => new { item, resultDrilldowns = GetResultDrillDowns(item.rows.Key.Key, drilldowns, HistoryTimeShift) })
					.Select(item => Grouping.Create(item.item.rows.Key.Key, item.resultDrilldowns, item.item.results));

			return aggregate;
		}

		/// <summary>
		/// Parallel counterpart of the first-pass overload; its result stays deferred until the
		/// caller's ToList.
		/// </summary>
		private ParallelQuery<Grouping> Aggregate(IEnumerable<DrillDownKey> drilldowns, ParallelQuery<IGrouping<TValue, TValue>> groups)
		{
			if (drilldowns == null) throw new ArgumentNullException(nameof(drilldowns));
			if (groups == null) throw new ArgumentNullException(nameof(groups));

			var aggregates = groups
					.Select(rows => new { rows, input = rows as ICollection<TModel> })
					.Select(item => new { item, results = Aggregate(item.rows, FirstAggregations) })
					.Select(item => new { item, resultDrilldowns = GetResultDrillDowns(item.item.rows.Key, drilldowns, HistoryTimeShift) })
					.Select(item => Grouping.Create(item.item.item.rows.Key, item.resultDrilldowns, item.item.results));

			return aggregates;
		}

		/// <summary>
		/// Parallel counterpart of the regrouping overload, applying NextAggregations to groups
		/// keyed by a previous Grouping.
		/// </summary>
		private ParallelQuery<Grouping> Aggregate(IEnumerable<DrillDownKey> drilldowns, ParallelQuery<IGrouping<Grouping, Grouping>> groups)
		{
			if (drilldowns == null) throw new ArgumentNullException(nameof(drilldowns));
			if (groups == null) throw new ArgumentNullException(nameof(groups));

			var aggregates = groups
					.Select(rows => new { rows, input = rows as ICollection<TValue> })
					.Select(item => new { item, results = Aggregate(item.rows, NextAggregations) })
					.Select(item => new { item, resultDrilldowns = GetResultDrillDowns(item.item.rows.Key.Key, drilldowns, HistoryTimeShift) })
					.Select(item => Grouping.Create(item.item.item.rows.Key.Key, item.resultDrilldowns, item.item.results));

			return aggregates;
		}

		#endregion

		#region Select

		/// <summary>
		/// The comparer key combines the drill-downs, the history shift and the query calendar; the
		/// `as` cast yields null if the model comparer does not compare TValue.
		/// </summary>
		protected override IEqualityComparer<TValue> GetEqualityComparer(IEnumerable<DrillDownKey> drilldowns)
		{
			return GetModelEqualityComparer(new CreateComparerKey(drilldowns, HistoryTimeShift, Parameters.Calendar)) as IEqualityComparer<TValue>;
		}

		protected override IEnumerable<TValue> SelectCore(CancellationToken cancellationToken = default)
		{
			// Filters and intervals go to the row container, and the selected rows are wrapped
			// into TValue items.
			var filters = GetFilters();
			var intervals = GetIntervals();
			var rows = Rows.Select(intervals, filters, null, null, Log, cancellationToken);
			return Wrap(rows);
		}

		#endregion

		protected override ResultTable CalculateCore(CancellationToken cancellationToken = default)
		{
			var table = new ResultTable();
			ICollection<Grouping> totals = null;

			// The per-cell conversion loop is skipped entirely when no aggregation needs
			// conversion.
			var putConvertedValues = AggregationsToConvert.Any(item => item != null);

			foreach (var drilldowns in GetSetOfDrillDowns())
			{
				// Each drill-down set regroups the previous set's groupings; the first iteration
				// starts from null, that is, from raw rows.
				totals = Calculate(drilldowns, totals, cancellationToken);

				var resultRows = totals.Select(item => item.Row).AsItemCollection();
				if (putConvertedValues)
				{
					foreach (var row in resultRows)
					{
						// This assumes each row has no more values than there are aggregation
						// keys, since both are indexed by i. A converted cell keeps its
						// translation, original value and sub-aggregations.
						for (int i = 0; i < row.Values.Count; i++)
						{
							var metadata = AggregationsToConvert[i];
							if (metadata != null)
							{
								var value = row.Values[i];
								var converted = ValueConverter.ConvertValue(value.Value, metadata.Kind, null);
								row.Values[i] = new ResultCell(converted, value.Translation, value.Original, value.SubAggregations);
							}
						}
					}
				}

				// Partial rows are stored under their own drill-down set, so each subtotal level
				// is kept apart.
				table.PartialRows.Add(drilldowns.AsItemCollection(), resultRows);
			}

			// The grand total regroups the last computed groupings under an empty key set, or the
			// raw rows when no drill-down set ran.
			if ((Parameters.CalculateTotalsMode & CalculateTotalsMode.Totals) == CalculateTotalsMode.Totals)
			{
				// FirstOrDefault returns null when there are no groups, and then no total cells
				// are added.
				var total = Calculate(EmptyDrillDownKeys, totals, cancellationToken).FirstOrDefault();
				if (total != null)
					table.TotalCells.Add(total.Row.Values);
			}

			return table;
		}
	}
}
