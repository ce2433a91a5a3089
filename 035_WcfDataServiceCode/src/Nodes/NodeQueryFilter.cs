/*
 * Checks whether a query, described by ObjectQueryParameters against a Project, uses anything that
 * Node does not implement. It returns a message for the first unsupported feature it finds, or an
 * empty string if none is found. A static, ordered table pairs each predicate with its message.
 * Satisfy wraps the inputs in an instance and runs the predicates lazily in table order. Several
 * checks share GetAllSources and GetDocument to resolve the queried objects into project
 * documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code.Nodes
{
	internal sealed class NodeQueryFilter
	{
		/// <summary>
		/// Pairs one predicate over the query wrapper with the text reported when that predicate
		/// returns true.
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("Filter: {Message}")]
		private sealed class Filter
		{
			#region Constructors

			public Filter(Func<NodeQueryFilter, bool> check, string messagge)
			{
				Check = check;
				Message = messagge;
			}

			#endregion

			#region Properties

			public Func<NodeQueryFilter, bool> Check { get; private set; }
			public string Message { get; private set; }

			#endregion
		}

		#region Constructors

		static NodeQueryFilter()
		{
			// The order of this array sets which message wins when several features are present.
			// The object-type check comes first, so a source of an unknown type is reported as
			// nonsupported before the on-demand check, which sees it as a null document.
			Filters = new[]
			{
				new Filter(item => item.HasNonsupprotedObjects(), "Nonsupported objects. [Supported: Record, TranslationTable, Standard Metric, DerivedMetric(from Standard Metrics)]"),
				new Filter(item => item.HasOnDemandsObjects(), "OnDemand objects"),
				new Filter(item => item.HasAutometrics(), "Autometrics"),
				new Filter(item => item.HasSpecialTimeAggregation(), "Time aggregation"),
				new Filter(item => item.HasOtherTotals(), "Summary mode: Others"),
				new Filter(item => item.HasMetricGroup(), "Metric groups"),
				new Filter(item => item.IsShowAllDimensionValues(), "ShowAllDimensionValues"),
				new Filter(item => item.HasFinalFilter(), "FinalFilter (Supported only with one drilldown and Summary mode: None)"),
				new Filter(item => item.HasResultFilter(), "Series - ResultFilter (Supported only with one drilldown and Summary mode: None)"),
				new Filter(item => item.HasDrillDownFilter(), "DrillDownFilter"),
				new Filter(item => item.HasDrilldownGeoOptions(), "Drilldown - Geo options"),
				new Filter(item => item.HasSeriesChildren(), "Series - Children"),
				new Filter(item => item.HasSeriesGeoOptions(), "Series - Geo options"),
				new Filter(item => item.HasSeriesHistory(), "Series - History"),
				new Filter(item => item.HasMovingAveragePeriod(), "Series - MovingAveragePeriod"),
				new Filter(item => item.HasSummaryType(), "Series - SummaryType"),
				new Filter(item => item.HasLikeFilter(), "\"Like\" filter"),
				new Filter(item => item.HasTTAggregation(), "Record has aggregation on series with TranslationTable"),
				new Filter(item => item.HasMandatoryWithTotals(), "Mandatory filter with totals."),
				new Filter(item => item.TimeDimensionIsNotDefault(), "Query time dimension is not equal to default record time dimension.")
			};
		}

		private NodeQueryFilter(Project project, ObjectQueryParameters parameters)
		{
			if (project == null)
				throw new ArgumentNullException("project");

			if (parameters == null)
				throw new ArgumentNullException("parameters");

			Project = project;
			Parameters = parameters;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Assigned once by the static constructor and shared read-only by every call to Satisfy.
		/// </summary>
		private static IReadOnlyList<Filter> Filters { get; set; }

		private Project Project { get; set; }
		private ObjectQueryParameters Parameters { get; set; }

		#endregion

		#region Methods

		public static string Satisfy(Project project, ObjectQueryParameters parameters)
		{
			var query = new NodeQueryFilter(project, parameters);
			// FirstOrDefault stops the enumeration at the first filter that matches, so the checks
			// after it are never evaluated.
			var messages = from filter in Filters where filter.Check(query) select string.Format("Following is not implemented on Node: {0}", filter.Message);

			return messages.FirstOrDefault() ?? string.Empty;
		}

		private bool HasNonsupprotedObjects()
		{
			// A source is rejected unless it is a Record, TranslationTable or MetricPool, or a
			// Metric that IsAcceptableMetric accepts. Distinct keeps an object queried by several
			// series from being resolved more than once.
			return GetAllSources()
				.Distinct()
				.Select(objectId => new { objectId, document = GetDocument(Project, objectId) })
				.Where(a =>
				       	a.objectId.ObjectType != ObjectType.Record &&
				       	a.objectId.ObjectType != ObjectType.TranslationTable &&
				       	a.objectId.ObjectType != ObjectType.MetricPool &&
				       	(a.objectId.ObjectType != ObjectType.Metric || !IsAcceptableMetric(a.document)))
				.Select(a => 1)
				.Any();
		}

		/// <summary>
		/// Accepts a StandardMetric only when it stores data to the database. A DerivedMetric is
		/// accepted when every metric it references is acceptable, checked recursively, so a
		/// derived metric with no operands is accepted. Any other document, including null, is
		/// rejected.
		/// </summary>
		private bool IsAcceptableMetric(IDimensionItemsHolder document)
		{
			if ((document is StandardMetric) && (document as StandardMetric).StoreDataToDatabase)
				return true;

			if (document is DerivedMetric)
			{
				var metric = (DerivedMetric) document;

				var visitor = new AnotherKpiCollectorVisitor();
				metric.Statement.Accept(visitor);

				var operands = from o in visitor.Operands select o.Metric;
				foreach (var operand in operands)
				{
					if (!IsAcceptableMetric(operand.Document))
						return false;
				}

				return true;
			}

			return false;
		}

		private bool HasOnDemandsObjects()
		{
			// A null document, which GetDocument returns for unhandled object types, counts as
			// on-demand. Derived metrics are exempt here because IsAcceptableMetric already
			// checked their operands.
			return GetAllSources()
				.Distinct()
				.Select(objectId => new { objectId, document = GetDocument(Project, objectId) })
				.Where(a => a.document == null || !a.document.StoreDataToDatabase && !(a.document is DerivedMetric))
				.Select(a => 1)
				.Any();
		}

		private bool HasAutometrics()
		{
			// Record queries are never flagged here. For other queries, any series whose roll-up
			// is not Sum is flagged.
			return !Parameters.IsRecordQuery() && Parameters.Serieses.Any(item => item.RollUpMethod != null && item.RollUpMethod.RollUpType != EStatementType.Sum);
		}

		private bool HasSpecialTimeAggregation()
		{
			// The as cast turns derived metrics into null, so only standard metrics with a special
			// time aggregation kind make this true.
			var q = from series in Parameters.Serieses
			        select new { series, objectId = series.Source.ObjectId } into a
					where a.objectId.ObjectType == ObjectType.Metric
					select new { a.series, metric = Project.Metrics[a.objectId] as StandardMetric } into a
					where a.metric != null && a.metric.GetSpecialTimeAggregationKind() != null
			        select 1;

			return q.Any();
		}

		private bool HasOtherTotals()
		{
			// This is a bit test, so a combined totals mode that includes Others is also flagged.
			return (Parameters.CalculateTotalsMode & CalculateTotalsMode.Others) != 0;
		}

		private bool HasCustomCalendar()
		{
			return Parameters.Calendar != default(CalendarOptions);
		}

		private bool HasMetricGroup()
		{
			return Parameters.MetricGroups.Any();
		}

		private bool IsShowAllDimensionValues()
		{
			// In TranslationTable mode, the query is flagged only if a drilldown's translation
			// table itself has ShowAllValues set. Any other mode except None is flagged outright.
			if (Parameters.ShowAllDimensionValues == ShowAllDimensionValues.TranslationTable)
			{
				var q = from drillDown in Parameters.DrillDowns
						where drillDown.Translation.HasValue
						select new { drillDown, objectId = drillDown.Translation.Value.ObjectId } into a
						select new { a.drillDown, translation = Project.TranslationTables[a.objectId] } into a
				        where a.translation.ShowAllValues
					    select 1;

				return q.Any();
			}

			return Parameters.ShowAllDimensionValues != ShowAllDimensionValues.None;
		}

		private bool HasFinalFilter()
		{
			// Final filters are allowed only with exactly one drilldown and no totals. For
			// example, a final filter with two drilldowns returns true.
			return Parameters.FinalFilters.Any() && !HasSingleDrillDownAndNoTotals();
		}

		private bool HasGeoOptions()
		{
			return Parameters.Geo != null;
		}

		private bool HasDrillDownFilter()
		{
			return Parameters.DrillDownFilter != null;
		}

		private bool HasDrilldownGeoOptions()
		{
			return Parameters.DrillDowns.Any(drillDown => drillDown.GeoOptions != null);
		}

		private bool HasSeriesChildren()
		{
			return Parameters.Serieses.Any(series => series.Children.Any());
		}

		private bool HasSeriesGeoOptions()
		{
			return Parameters.Serieses.Any(series => series.GeoOptions != null);
		}

		private bool HasSeriesHistory()
		{
			return Parameters.Serieses.Any(series => series.History != null);
		}

		private bool HasMovingAveragePeriod()
		{
			return Parameters.Serieses.Any(series => !series.MovingAveragePeriod.IsNullOrEmpty());
		}

		private bool HasResultFilter()
		{
			return Parameters.Serieses.Any(series => series.ResultFilter != null) && !HasSingleDrillDownAndNoTotals();
		}

		private bool HasSummaryType()
		{
			return Parameters.Serieses.Any(series => series.SummaryType != null);
		}

		private bool HasLikeFilter()
		{
			// Collects filter types from dimension-id filters, final filters, series result
			// filters and per-series filters. One Like filter in any of these places is enough to
			// flag the query.
			var x = Parameters.DimensionIdFilters.Values.SelectMany(filters => filters, (filters, filter) => filter.FilterType);
			var y = Parameters.FinalFilters.Values.SelectMany(filters => filters, (filters, filter) => filter.FilterType);
			var z = Parameters.Serieses.Where(series => series.ResultFilter != null).Select(series => series.ResultFilter.FilterType);
			var q = Parameters.Serieses.SelectMany(series => series.Filters.Values, (series, filters) => new { series, filters }).SelectMany(a => a.filters, (series, filter) => filter.FilterType);

			return x.Union(y).Union(z).Union(q).Any(filterType => filterType == EFilterType.Like);
		}

		private bool HasTTAggregation()
		{
			// A series with a translation and a roll-up other than Sum is flagged. A series with
			// no roll-up method passes.
			var q = Parameters.AllSerieses.Where(series =>series.Translation.HasValue && 
				series.RollUpMethod != null && series.RollUpMethod.RollUpType != EStatementType.Sum);

			return q.Any();
		}

		private bool HasMandatoryWithTotals()
		{
			// With totals on, take 3 series of which 1 is mandatory: 1 < 3, so the query is
			// flagged. If all 3 are mandatory, only a record query is flagged. With totals None,
			// nothing is flagged.
			var countMandatory = Parameters.Serieses.Count(s => s.IsMandatory);

			return Parameters.CalculateTotalsMode != CalculateTotalsMode.None && countMandatory > 0
				   && (countMandatory < Parameters.Serieses.Count || Parameters.IsRecordQuery());
		}

		private bool TimeDimensionIsNotDefault()
		{
			// Applies only to record queries that name a record. A null or empty TimeDimensionId
			// is treated as the default and passes.
			if (!Parameters.IsRecordQuery() || !Parameters.ObjectId.HasValue)
				return false;

			var record = GetDocument(Project, Parameters.ObjectId.Value);

			return !String.IsNullOrEmpty(Parameters.TimeDimensionId) && Parameters.TimeDimensionId != record.TimeDimensionId;
		}

		private bool HasSingleDrillDownAndNoTotals()
		{
			// Shared condition under which final and result filters are tolerated.
			return Parameters.DrillDowns.Count == 1 && Parameters.CalculateTotalsMode == CalculateTotalsMode.None;
		}

		/// <summary>
		/// Yields the query's own object first, if any, then each series source, duplicates
		/// included. Callers apply Distinct.
		/// </summary>
		private IEnumerable<ObjectId> GetAllSources()
		{
			if (Parameters.ObjectId.HasValue)
				yield return Parameters.ObjectId.Value;

			foreach (var series in Parameters.Serieses)
				yield return series.Source.ObjectId;
		}

		/// <summary>
		/// Resolves an id into the matching project collection by its type. Types outside these
		/// four cases return null.
		/// </summary>
		private IDimensionItemsHolder GetDocument(Project project, ObjectId objectId)
		{
			switch (objectId.ObjectType)
			{
				case ObjectType.Metric:
					return project.Metrics[objectId];
				case ObjectType.Record:
					return project.Records[objectId];
				case ObjectType.MetricPool:
					return project.MetricPools[objectId];
				case ObjectType.TranslationTable:
					return project.TranslationTables[objectId];
			}

			return null;
		}

		#endregion
	}
}
