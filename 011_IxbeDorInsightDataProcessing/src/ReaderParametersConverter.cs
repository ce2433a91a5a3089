/*
 * Turns a ReaderParameters request and its Project into an ObjectQueryParameters query through the
 * AsQueryParameters extension method. Drill-downs and series are built first, and the series are
 * kept in a map keyed by their source column. Sorting, per-drill-down series sorting and the
 * top/bottom filter then look up those same built objects instead of building new ones. Series
 * creation recurses into metric groups. Final filter keys are matched against the static Times
 * lookup, and the result is completed by WithSwimlaneGroupsAndProcessFilterDefinitions.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataProcessing.Processes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
	public static class ReaderParametersConverter
	{
		public static ObjectQueryParameters AsQueryParameters(this ReaderParameters parameters, Project project)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			if (project == null)
				throw new ArgumentNullException(nameof(project));

			// Built before everything else because GetOrderBy and GetDrillDownFilter resolve
			// drill-downs by key from this collection.
			var drilldowns = new QueryDrillDownCollection
			{
				from ColumnDrillDown item in parameters.DrillDowns
				select CreateQueryDrillDown(parameters, project, item)
			};

			// Maps each source ColumnAggregation object to its built QuerySeries, so later lookups
			// by the same column object reach this exact series instance.
			var serieses =
				(from ColumnAggregation item in parameters.Series
				 let series = CreateQuerySeries(parameters, project, item)
				 select Pair.Create(item, series))
				.ToOrderedDictionary();

			// Every sort entry is resolved by indexer against the drill-downs and series built
			// above, so it must name a column also listed in parameters.DrillDowns or
			// parameters.Series.
			var (sorting, posedSortingInfo) = GetOrderBy(parameters, drilldowns, serieses);

			var data = new ObjectQueryParameters
			{
				SourceId = project.SourceId,
				Calendar = parameters.Calendar,
				ComponentName = parameters.ComponentName,
				ObjectId = parameters.ObjectId,

				CustomCalendar = CustomCalendar.CreateCopy(parameters.CustomCalendar),
				AllowNullsInDimensionValues = parameters.AllowNullsInDimensionValues,
				IsTransposingDisabled = parameters.IsTransposingDisabled,
				UseFullJoinForResults = parameters.UseFullJoinForResults,
				EmptyDimensionValue = parameters.EmptyDimensionValue,

				TimeInterval = parameters.TimeInterval.ToRange(),
				Paging = parameters.Paging,
				CalculateRowCountMode = parameters.CalculateRowCountMode,

				DrillDowns = { drilldowns },
				AllSerieses = { serieses.Values },
				DisplayRecordsOnLatestLevel = parameters.DisplayRecordsOnLatestLevel,
				MetricIdForDrillDownToRecords = parameters.MetricIdForDrillDownToRecords,

				DrillDownFilter = GetDrillDownFilter(parameters, project, drilldowns, serieses),

				CalculateSubTotals = parameters.CalculateSubTotals,
				CalculateTotalsMode = parameters.CalculateTotalsMode,
				ShowAllTimeIntervals = parameters.ShowAllTimeIntervals,
				ShowAllDimensionValues = parameters.ShowAllDimensionValues,
			};

			data.DimensionIdFilters.Add(parameters.CommonFilters);
			// A final filter key that matches a name in Times becomes a time-interval
			// DrillDownKey. Any other key becomes a plain DrillDownKey built from the string.
			data.FinalFilters.Add(
				from item in parameters.FinalFilters
				let key = Times.ContainsKey(item.Key) ? new DrillDownKey(Times[item.Key]) : new DrillDownKey(item.Key)
				select Pair.Create(key, item.Value));
			data.CustomIdFilters.Add(parameters.CustomIdFilters);
			data.CustomValueFilters.Add(parameters.CustomValueFilters);
			data.UserFilters.Add(parameters.UserFilters);
			data.Parameters.Add(parameters.ParameterValues);
			data.ProcessFilters.Add(parameters.ProcessFilters);
			data.OrderBy.Add(sorting);
			data.OrderBySeries.Add(posedSortingInfo);
			data.TimeDimensionId = parameters.TimeColumnName;
			data.Locale = parameters.Locale;

			// The last step takes the project's swimlane groups and process filter definitions
			// into account on the assembled query.
			return data.WithSwimlaneGroupsAndProcessFilterDefinitions(project);
		}

		/// <summary>
		/// Refers to a record field by its object id and column name.
		/// </summary>
		private static ObjectReference RecordReference(ReaderColumn column)
		{
			if (column == null)
				throw new ArgumentNullException(nameof(column));

			return new ObjectReference(column.ObjectId, column.Name);
		}

		/// <summary>
		/// Metric references carry only the object id, with no field name.
		/// </summary>
		private static ObjectReference MetricReference(ReaderColumn column)
		{
			if (column == null)
				throw new ArgumentNullException(nameof(column));

			return new ObjectReference(column.ObjectId, null);
		}

		private static ObjectReference MetricGroupReference(ReaderColumn column)
		{
			if (column == null)
				throw new ArgumentNullException(nameof(column));

			return new ObjectReference(column.ObjectId, null);
		}

		/// <summary>
		/// Dereferences column.Translation, so callers check HasTranslationTable or
		/// IsTranslationTable first.
		/// </summary>
		private static ObjectReference TranslationTableReference(ReaderColumn column)
		{
			if (column == null)
				throw new ArgumentNullException(nameof(column));

			return new ObjectReference(column.Translation.ObjectId, column.Translation.FieldName);
		}

		/// <summary>
		/// parameters is not checked here, but GetTranslationValues rejects null for it.
		/// </summary>
		private static QueryDrillDown CreateQueryDrillDown(ReaderParameters parameters, Project project, ColumnDrillDown column)
		{
			if (project == null)
				throw new ArgumentNullException(nameof(project));

			if (column == null)
				throw new ArgumentNullException(nameof(column));

			// Only scope drill-downs carry GeoOptions. Any other drill-down passes null.
			var timeScope = (column as ColumnScopeDrillDown)?.GeoOptions;
			var translationTableRefernce = column.HasTranslationTable() ? TranslationTableReference(column) : (ObjectReference?)null;
			var translationValues = GetTranslationValues(parameters, project, column);

			return new QueryDrillDown(
				column.Key,
				translationTableRefernce,
				timeScope,
				column.Index,
				column.Level,
				column.IsMandatory,
				column.AbsentValuesFillType,
				column.FixedValue,
				translationValues
			);
		}

		/// <summary>
		/// Supplies display labels for drill-down kinds whose raw values are ids or booleans,
		/// localized for parameters.Locale.
		/// </summary>
		private static IReadOnlyDictionary<object, object> GetTranslationValues(ReaderParameters parameters, Project project, ColumnDrillDown column)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			if (project == null)
				throw new ArgumentNullException(nameof(project));

			if (column == null)
				throw new ArgumentNullException(nameof(column));

			var translationMap = project.LocalizationTables.GetTranslationMap(parameters.Locale);

			// Translates the fixed labels "Other", "Yes" and "No" through the locale's translation
			// map.
			string Localize(string name) => DataDefs.Project.LocalizationTables.Translate(name, translationMap);

			switch (column.Key.Kind)
			{
				// Each swimlane group under the drill-down's process maps id to name. An extra
				// "Other" entry under SwimlaneGroup.OtherGroupId labels values outside those
				// groups.
				case DrillDownKind.SwimlaneGroup:
					var swimlaneGroups = project.SwimlaneGroups;

					return
					(
						from value in swimlaneGroups.GetAllByParent(column.Key.ProcessId)
						select Pair.Create((object)value.Id, (object)value.Name)
					)
					.Append(Pair.Create((object)SwimlaneGroup.OtherGroupId, (object)Localize("Other")))
					.ToDictionary()
					.AsReadOnly();

				// Process filter definition values are booleans, so true and false get Yes and No
				// labels.
				case DrillDownKind.ProcessFilterDefinition:
					return new Dictionary<object, object>()
					{
						[true] = Localize("Yes"),
						[false] = Localize("No"),
					}
					.AsReadOnly();

				// Every other kind returns null, which means no value translation.
				default:
					return null;
			}
		}

		private static QuerySeries CreateQuerySeries(ReaderParameters parameters, Project project, ColumnAggregation column)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			if (project == null)
				throw new ArgumentNullException(nameof(project));

			if (column == null)
				throw new ArgumentNullException(nameof(column));

			var metricGroup = column as MetricGroupColumn;
			// The reference kind is picked by precedence: a metric group comes first, then a
			// translation table (the column's own, or any column when the whole query is a
			// translation-table query), then a metric reference, then a record reference. For
			// example, with UseMetricReaders true, an auto metric still falls through to
			// RecordReference.
			var objectRef =
				metricGroup != null
					? MetricGroupReference(column)
					: (column.IsTranslationTable() || parameters.IsTranslationTableQuery)
						? TranslationTableReference(column)
						: (parameters.UseMetricReaders && !column.IsAutoMetric())
							? MetricReference(column)
							: RecordReference(column);

			// Deferred query that recurses into each metric of the group. A plain column gets no
			// subseries.
			var subseries =
				metricGroup != null
					? from item in metricGroup.Metrics select CreateQuerySeries(parameters, project, item)
					: Enumerable.Empty<QuerySeries>();

			// Translation table columns are titled by their Name rather than their Title.
			var title = column.IsTranslationTable() ? column.Name : column.Title;

			var data = new QuerySeries(objectRef, title, subseries)
			{
				IsFake = column.Fake,
				IsMandatory = column.IsMandatory,
				Interval = column.TimeInterval?.ToRange(),
			};

			data.Filters.Add(column.Filters);
			// Each process filter is cloned, so the query gets its own filter instances rather
			// than the reader column's objects.
			data.ProcessFilters.Add(
				from item in column.ProcessFilters
				select item.Clone());
			data.ResultFilter = column.ResultFilter;
			data.RollUpMethod = column.RollUpMethod;
			data.Index = column.Index;
			data.Level = column.Level;
			// Translation is left null when metric readers are used, when there is no table, or
			// when the column is itself a translation table, because in that case the table is
			// already the series reference.
			data.Translation = parameters.UseMetricReaders || !column.HasTranslationTable() || column.IsTranslationTable() ? (ObjectReference?)null : TranslationTableReference(column);
			data.History = column.GetHistoryOptions();
			data.AbsentValuesFillType = column.AbsentValuesFillType;
			data.AbsentValuesFixedValue = column.FixedValue;
			data.IsCumulative = column.Cumulative;
			data.IsPercentileRank = column.IsPercentileRank;
			data.SubAggregations.Add(column.SubAggregations);
			data.MovingAverage = column.MovingAveragePeriod.ToNullablePeriod();
			data.SummaryType = column.SummaryType;

			return data;
		}

		/// <summary>
		/// Reuses the already built drill-down and series when the filter names one of them, and
		/// builds a standalone one otherwise. Returns null when the request has no drill-down
		/// filter.
		/// </summary>
		private static TopBottomFilter GetDrillDownFilter(ReaderParameters parameters, Project project, QueryDrillDownCollection drilldowns, IDictionary<ColumnAggregation, QuerySeries> serieses)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			if (project == null)
				throw new ArgumentNullException(nameof(project));

			if (drilldowns == null)
				throw new ArgumentNullException(nameof(drilldowns));

			if (serieses == null)
				throw new ArgumentNullException(nameof(serieses));

			var filter = parameters.DrillDownFilter;
			if (filter == null)
				return null;

			var drilldown =
				drilldowns.GetItemOrDefault(filter.DrillDown.Key, null) ??
				CreateQueryDrillDown(parameters, project, filter.DrillDown);

			var order =
				serieses.GetValueOrDefault(filter.OrderBy, null) ??
				CreateQuerySeries(parameters, project, filter.OrderBy);

			return new TopBottomFilter(filter.FilterType, filter.Count, 0, drilldown, order, filter.HasValues, filter.Values);
		}

		/// <summary>
		/// Both results are deferred LINQ queries, so their lookups run when the caller enumerates
		/// them.
		/// </summary>
		private static Tuple<IEnumerable<KeyValuePair<IQueryColumn, SortOptions>>, IEnumerable<KeyValuePair<DrillDownKey, QuerySeries>>> GetOrderBy(ReaderParameters parameters, QueryDrillDownCollection drilldowns, IDictionary<ColumnAggregation, QuerySeries> serieses)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			if (drilldowns == null)
				throw new ArgumentNullException(nameof(drilldowns));

			if (serieses == null)
				throw new ArgumentNullException(nameof(serieses));

			// A sort key that is not a ColumnDrillDown is cast to ColumnAggregation. A key of any
			// other type throws InvalidCastException when the query is enumerated.
			var orderBy =
				from item in parameters.Sorting
				let drilldown = item.Key as ColumnDrillDown
				let column =
					drilldown == null
						? (IQueryColumn)serieses[(ColumnAggregation)item.Key]
						: drilldowns[drilldown.Key]
				select Pair.Create(column, item.Value);

			// A drill-down with a SourceSeries is paired with the built series for that column,
			// keyed by the drill-down key.
			var posedSortingInfo =
				from item in parameters.DrillDowns
				where item.SourceSeries != null
				select Pair.Create(item.Key, serieses[item.SourceSeries]);

			return Tuple.Create(orderBy, posedSortingInfo);
		}

		/// <summary>
		/// Maps each time drill-down name to its interval. Each name from ColumnTimeDrillDown.Names
		/// must map back to exactly one interval, because Single throws otherwise. Every interval's
		/// ToString text is added as well.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, ETimeInterval> Times =
			Pair.ChangeValueType(MultiDictionary.Revert(ColumnTimeDrillDown.Names), item => item.Single())
			.Concat(DrillDownKey.TimeIntervals.ToDictionary(item => item.ToString()))
			.ToDictionary()
			.AsReadOnly();
	}
}
