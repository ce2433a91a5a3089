using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Aggregations;

namespace Ixbedor.Insight.Node.Services
{
	/// <summary>
	/// Base of the builders that turn the rows of one container into a query result: selects the
	/// rows (Wrap gives the row type TValue the builder groups), groups them by drill-downs and
	/// aggregates each group with the series aggregations. A group keeps its partial aggregation
	/// results, so a coarser level can be built by regrouping groups with the Next aggregations.
	/// </summary>
	internal abstract class ResultBuilder<TModel, TValue> : IResultBuilder
		where TModel : class
		where TValue : class
	{
		/// <summary>
		/// Model comparers by drill-downs, time shift and calendar; they read only the model
		/// properties, so one comparer serves every container of the model type.
		/// </summary>
		private static readonly ConcurrentDictionary<CreateComparerKey, IEqualityComparer<TModel>> ModelComparers =
			new ConcurrentDictionary<CreateComparerKey, IEqualityComparer<TModel>>();

		private readonly Lazy<IReadOnlyList<IAggregation<TModel>>> firstAggregations;
		private readonly Lazy<IReadOnlyList<IAggregation<IAggregationResult>>> nextAggregations;

		protected ResultBuilder(ModelContainers containers, ObjectQueryParameters parameters, RowContainer<TModel> rows,
			AggregationFactory<TModel> aggregationFactory, LogWriter log = null)
		{
			if (containers == null)
				throw new ArgumentNullException(nameof(containers));
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			if (rows == null)
				throw new ArgumentNullException(nameof(rows));

			Containers = containers;
			Parameters = parameters;
			Rows = rows;
			AggregationFactory = aggregationFactory;
			Log = log;
			// One key per series, in series order; without an aggregation factory the builder does
			// not aggregate and has no keys.
			AggregationKeys = aggregationFactory != null
				? parameters.Serieses.Select(series => series.GetAggregationKey(Metadata.Metadata)).ToList().AsReadOnly()
				: Sequence.EmptyReadOnlyList<AggregationKey>();
			firstAggregations = new Lazy<IReadOnlyList<IAggregation<TModel>>>(
				() => AggregationKeys.Select(key => AggregationFactory.GetAggregation(key)).ToList().AsReadOnly());
			nextAggregations = new Lazy<IReadOnlyList<IAggregation<IAggregationResult>>>(
				() => FirstAggregations.Select(aggregation => aggregation?.Next()).ToList().AsReadOnly());
		}

		#region Properties

		protected ModelContainers Containers { get; }

		protected ObjectQueryParameters Parameters { get; }

		protected RowContainer<TModel> Rows { get; }

		protected AggregationFactory<TModel> AggregationFactory { get; }

		protected LogWriter Log { get; }

		protected ModelMetadata Metadata => Rows.Metadata;

		protected IObjectAccessor<TModel> Accessor => Rows.ObjectAccessor;

		/// <summary>Aggregation keys of the series, in the order of Parameters.Serieses.</summary>
		protected IReadOnlyList<AggregationKey> AggregationKeys { get; }

		/// <summary>Aggregations over the source rows, one per series.</summary>
		protected IReadOnlyList<IAggregation<TModel>> FirstAggregations => firstAggregations.Value;

		/// <summary>Aggregations over the partial results of FirstAggregations, one per series.</summary>
		protected IReadOnlyList<IAggregation<IAggregationResult>> NextAggregations => nextAggregations.Value;

		#endregion

		#region Calculate

		public ResultTable Calculate(CancellationToken cancellationToken = default)
		{
			using (Log.StartStopwatch($"{GetType().Name} \"{Metadata.ObjectPlanKey}\""))
			{
				return CalculateCore(cancellationToken);
			}
		}

		protected abstract ResultTable CalculateCore(CancellationToken cancellationToken = default);

		/// <summary>Gives the rows the builder works on for the selected model rows.</summary>
		protected abstract IEnumerable<TValue> Wrap(IEnumerable<TModel> rows);

		/// <summary>Gives the model row behind a row of Wrap.</summary>
		protected abstract TModel GetModel(TValue row);

		public IEnumerable<TValue> Select(CancellationToken cancellationToken = default)
		{
			return SelectCore(cancellationToken);
		}

		/// <summary>The rows of the query interval that pass the filters.</summary>
		protected virtual IEnumerable<TValue> SelectCore(CancellationToken cancellationToken = default)
		{
			var rows = Rows.Select(Parameters.TimeInterval, GetFilters(), null, null, Log, cancellationToken);
			return Wrap(rows);
		}

		/// <summary>
		/// Row filters of the query: dimension id filters, the drill-down (top/bottom) filter, user
		/// filters on the dimensions they restrict, and the process filters of the query.
		/// </summary>
		protected RowContainerFilters<TModel> GetFilters()
		{
			var dimensions = Metadata.Metadata.Dimensions;
			var dimensionIdFilters = Parameters.DimensionIdFilters
				.Where(item => dimensions.Contains(item.Key))
				.SelectMany(item => item.Value, (item, filter) => Pair.Create(item.Key, filter));
			var drillDownFilters = Parameters.DrillDownFilter != null
				? Parameters.DrillDownFilter.MakeFilterValue().Where(item => dimensions.Contains(item.Key))
				: Enumerable.Empty<KeyValuePair<string, FilterValue>>();
			var userFilters = Parameters.UserFilters.MakeUserFilters(dimensions);

			var processFilterValues = Parameters.ProcessFilterValues.Where(item => item.Key.InstanceFilterId.HasValue).ToList();
			IEnumerable<RowContainerProcessFilter<TModel>> processFilters = null;
			if (processFilterValues.Any())
			{
				var context = RowContainerProcessFilterContext<TModel>.Create(Rows);
				processFilters = processFilterValues
					.Select(item => RowContainerProcessFilter<TModel>.Create(context, item.Key.ProcessId, item,
						Parameters.ProcessFilterFieldLinks.GetValueOrDefault(item.Key.ProcessId)))
					.ToList();
			}

			return RowContainerFilters<TModel>.Create(dimensionIdFilters.Concat(drillDownFilters).Concat(userFilters), processFilters);
		}

		/// <summary>Runs the step, writing its time to the log.</summary>
		protected T Measure<T>(string name, Func<T> func)
		{
			if (func == null)
				throw new ArgumentNullException(nameof(func));

			using (Log.StartStopwatch(name))
			{
				return func();
			}
		}

		/// <summary>Runs the step and materialises its result inside the timing.</summary>
		protected TResult Measure<T, TResult>(string name, Func<T> func, Func<T, TResult> materialize)
		{
			if (func == null)
				throw new ArgumentNullException(nameof(func));
			if (materialize == null)
				throw new ArgumentNullException(nameof(materialize));

			using (Log.StartStopwatch(name))
			{
				return materialize(func());
			}
		}

		#endregion

		#region Grouping

		protected IEnumerable<IGrouping<TValue, TValue>> GroupBy(IEnumerable<DrillDownKey> drilldowns, IEnumerable<TValue> rows)
		{
			if (rows == null)
				throw new ArgumentNullException(nameof(rows));

			return rows.GroupBy(row => row, GetEqualityComparer(drilldowns));
		}

		protected ParallelQuery<IGrouping<TValue, TValue>> GroupBy(IEnumerable<DrillDownKey> drilldowns, ParallelQuery<TValue> rows)
		{
			if (rows == null)
				throw new ArgumentNullException(nameof(rows));

			return rows.GroupBy(row => row, GetEqualityComparer(drilldowns));
		}

		/// <summary>Regroups groups of a finer level; a group stands for its first row.</summary>
		protected IEnumerable<IGrouping<Grouping, Grouping>> GroupBy(IEnumerable<DrillDownKey> drilldowns, IEnumerable<Grouping> groupings)
		{
			if (groupings == null)
				throw new ArgumentNullException(nameof(groupings));

			return groupings.GroupBy(item => item, Grouping.CreateComparer(GetEqualityComparer(drilldowns)));
		}

		protected ParallelQuery<IGrouping<Grouping, Grouping>> GroupBy(IEnumerable<DrillDownKey> drilldowns, ParallelQuery<Grouping> groupings)
		{
			if (groupings == null)
				throw new ArgumentNullException(nameof(groupings));

			return groupings.GroupBy(item => item, Grouping.CreateComparer(GetEqualityComparer(drilldowns)));
		}

		/// <summary>Rows are equal when their values of the drill-downs are.</summary>
		protected virtual IEqualityComparer<TValue> GetEqualityComparer(IEnumerable<DrillDownKey> drilldowns)
		{
			return GetModelEqualityComparer(new CreateComparerKey(drilldowns, default(DateTimePeriod), Parameters.Calendar)) as IEqualityComparer<TValue>;
		}

		protected static IEqualityComparer<TModel> GetEqualityComparer(IEnumerable<DrillDownKey> drilldowns, CalendarOptions calendar)
		{
			return GetModelEqualityComparer(new CreateComparerKey(drilldowns, default(DateTimePeriod), calendar));
		}

		/// <summary>
		/// Compares model rows by the dimension and time drill-downs of the key (other kinds are
		/// compared by the builders that know them): a dimension by its stored value, a time by the
		/// start of its interval after the time shift.
		/// </summary>
		protected static IEqualityComparer<TModel> GetModelEqualityComparer(CreateComparerKey key)
		{
			if (key == null)
				throw new ArgumentNullException(nameof(key));

			return ModelComparers.GetOrAdd(key, CreateModelEqualityComparer);
		}

		/// <summary>Builds the comparers of the first indexed dimensions, one for each leading set.</summary>
		public static void PreBuildDimensionComparers(int indexingDepth)
		{
			var metadata = ModelMetadata.Instance(typeof(TModel));
			var dimensions = metadata.Dimensions.Take(indexingDepth).Select(item => new DrillDownKey(item.Metadata.Key)).ToList();
			for (var count = 1; count <= dimensions.Count; count++)
			{
				GetEqualityComparer(dimensions.Take(count), default(CalendarOptions));
			}
		}

		private static IEqualityComparer<TModel> CreateModelEqualityComparer(CreateComparerKey key)
		{
			var metadata = ModelMetadata.Instance(typeof(TModel));
			var builder = new ComparerBuilder<TModel>();
			var row = Expression.Parameter(typeof(TModel), "row");
			foreach (var drilldown in key.Drilldowns)
			{
				if (drilldown.IsDimension)
				{
					var field = metadata.Fields[drilldown.DimensionId];
					var property = Expression.Lambda(Expression.Property(row, field.PropertyInfo), row);
					var comparer = ValueComparers.GetEqualityComparer(field.PropertyInfo.PropertyType, field.Metadata.Type.IsStringOrText());
					builder.Add(property, comparer != null ? Expression.Constant(comparer) : null, null);
				}
				else if (drilldown.IsTimed)
				{
					var time = GetRowTimeSelector(metadata);
					var frequency = drilldown.Frequency;
					var shift = key.TimeShift;
					var calendar = key.Calendar;
					builder.AddEquality(item => GetIntervalStart(time(item), frequency, shift, calendar));
				}
			}

			return builder.ToEqualityComparer();
		}

		private static Func<TModel, DateTime?> GetRowTimeSelector(ModelMetadata metadata)
		{
			if (metadata.RowTime == null)
				throw new InvalidOperationException($"Model \"{typeof(TModel)}\" does not have a row time.");

			var row = Expression.Parameter(typeof(TModel), "row");
			var value = Expression.Convert(Expression.Property(row, metadata.RowTime.PropertyInfo), typeof(DateTime?));
			return Expression.Lambda<Func<TModel, DateTime?>>(value, row).Compile();
		}

		private static DateTime? GetIntervalStart(DateTime? time, ETimeInterval frequency, DateTimePeriod timeShift, CalendarOptions calendar)
		{
			return time.HasValue ? (time.Value + timeShift).IntervalStart(frequency, calendar) : (DateTime?)null;
		}

		#endregion

		#region Aggregating

		/// <summary>Aggregates the rows of a group, one result per aggregation (null where there is none).</summary>
		protected IReadOnlyList<IAggregationResult> Aggregate(IEnumerable<TValue> rows, IReadOnlyList<IAggregation<TModel>> aggregations)
		{
			if (rows == null)
				throw new ArgumentNullException(nameof(rows));
			if (aggregations == null)
				throw new ArgumentNullException(nameof(aggregations));

			var aggregators = aggregations.Select(item => item?.GetAggregator()).ToArray();
			foreach (var row in rows)
			{
				var model = GetModel(row);
				foreach (var aggregator in aggregators)
				{
					aggregator?.Add(model);
				}
			}

			return aggregators.Select(item => item?.GetResult()).ToList().AsReadOnly();
		}

		/// <summary>Aggregates the partial results of the groups of a finer level, position by position.</summary>
		protected IReadOnlyList<IAggregationResult> Aggregate(IEnumerable<Grouping> groupings, IReadOnlyList<IAggregation<IAggregationResult>> aggregations)
		{
			if (groupings == null)
				throw new ArgumentNullException(nameof(groupings));
			if (aggregations == null)
				throw new ArgumentNullException(nameof(aggregations));

			var aggregators = aggregations.Select(item => item?.GetAggregator()).ToArray();
			foreach (var grouping in groupings)
			{
				for (var i = 0; i < aggregators.Length; i++)
				{
					aggregators[i]?.Add(i < grouping.Results.Count ? grouping.Results[i] : null);
				}
			}

			return aggregators.Select(item => item?.GetResult()).ToList().AsReadOnly();
		}

		#endregion

		#region Drill-downs

		/// <summary>The drill-down values of a row, in the order of the drill-downs.</summary>
		protected IReadOnlyList<ResultDrillDown> GetResultDrillDowns(TValue row, IEnumerable<DrillDownKey> drilldowns, DateTimePeriod timeShift = default(DateTimePeriod))
		{
			if (drilldowns == null)
				throw new ArgumentNullException(nameof(drilldowns));

			var timeDimensionId = !string.IsNullOrEmpty(Parameters.TimeDimensionId) ? Parameters.TimeDimensionId : null;
			return drilldowns
				.Select(drilldown => GetDrillDown(row, drilldown, timeDimensionId, timeShift))
				.ToList()
				.AsReadOnly();
		}

		private ResultDrillDown GetDrillDown(TValue row, DrillDownKey drilldown, string timeDimensionId, DateTimePeriod timeShift)
		{
			switch (drilldown.Kind)
			{
				case DrillDownKind.Dimension:
					return new ResultDrillDown(Accessor.GetDimension(GetModel(row), drilldown.DimensionId));

				case DrillDownKind.DateTime:
					var model = GetModel(row);
					var time = timeDimensionId != null ? Accessor.GetRowTime(model, timeDimensionId) : Accessor.GetRowTime(model);
					return new ResultDrillDown(GetIntervalStart(time, drilldown.Frequency, timeShift, Parameters.Calendar), drilldown.Frequency);

				default:
					return GetExtendedDrillDown(Accessor, row, drilldown, timeDimensionId, timeShift, Parameters.Calendar);
			}
		}

		/// <summary>The value of a drill-down that is neither a dimension nor a time.</summary>
		protected virtual ResultDrillDown GetExtendedDrillDown(IObjectAccessor<TModel> accessor, TValue row,
			DrillDownKey drilldown,
			string timeDimensionId = null,
			DateTimePeriod timeShift = default(DateTimePeriod),
			CalendarOptions calendar = default(CalendarOptions))
		{
			throw DrillDownKey.UnsupportedKind(drilldown);
		}

		#endregion

		#region Nested types

		/// <summary>
		/// One group of a level: the row standing for the group, its drill-down values and the
		/// aggregation results; Row is the result row made of them.
		/// </summary>
		protected internal sealed class Grouping
		{
			private Grouping(TValue key, IReadOnlyList<ResultDrillDown> drilldowns, IReadOnlyList<IAggregationResult> results)
			{
				Key = key;
				DrillDowns = drilldowns;
				Results = results;
				Row = new ResultRow(drilldowns, results.Select(item => new ResultCell(item?.Value)));
			}

			public TValue Key { get; }

			public IReadOnlyList<ResultDrillDown> DrillDowns { get; }

			public IReadOnlyList<IAggregationResult> Results { get; }

			public ResultRow Row { get; }

			public static Grouping Create(TValue key, IEnumerable<ResultDrillDown> drilldowns, IReadOnlyList<IAggregationResult> results)
			{
				if (drilldowns == null)
					throw new ArgumentNullException(nameof(drilldowns));
				if (results == null)
					throw new ArgumentNullException(nameof(results));

				return new Grouping(key, drilldowns.ToList().AsReadOnly(), results);
			}

			/// <summary>Groups are compared by their rows.</summary>
			public static IEqualityComparer<Grouping> CreateComparer(IEqualityComparer<TValue> rowComparer)
			{
				return new ComparerBuilder<Grouping>()
					.AddEquality(item => item.Key, rowComparer)
					.ToEqualityComparer();
			}
		}

		/// <summary>What a row comparer is built for: drill-downs, history time shift and calendar.</summary>
		protected internal sealed class CreateComparerKey : IEquatable<CreateComparerKey>
		{
			public CreateComparerKey(IEnumerable<DrillDownKey> drilldowns, DateTimePeriod timeShift, CalendarOptions calendar)
			{
				if (drilldowns == null)
					throw new ArgumentNullException(nameof(drilldowns));

				Drilldowns = drilldowns.ToList().AsReadOnly();
				TimeShift = timeShift;
				Calendar = calendar;
			}

			public IReadOnlyList<DrillDownKey> Drilldowns { get; }

			public DateTimePeriod TimeShift { get; }

			public CalendarOptions Calendar { get; }

			public bool Equals(CreateComparerKey other)
			{
				return other != null
					&& Drilldowns.SequenceEqual(other.Drilldowns)
					&& TimeShift.Equals(other.TimeShift)
					&& Calendar.Equals(other.Calendar);
			}

			public override bool Equals(object obj) => Equals(obj as CreateComparerKey);

			public override int GetHashCode()
			{
				return Drilldowns.Aggregate(HashCode.Combine(TimeShift, Calendar), (hash, item) => HashCode.Combine(hash, item));
			}
		}

		#endregion
	}
}
