/*
 * Decides whether a query, given as a Project plus ObjectQueryParameters, can run on Node, and
 * returns either a message naming the first unsupported feature or an empty string. A static
 * constructor builds one fixed, ordered list of Filter entries, each pairing a predicate over a
 * NodeQueryFilter instance with a message. Satisfy wraps its arguments in a private instance and
 * runs the predicates in list order, stopping at the first that returns true. The predicates read
 * the query's drill-downs, series and filters, and resolve the referenced documents through
 * GetDocument, recursing into derived metrics and filter statements where needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Analyzer
{
	public sealed class NodeQueryFilter
	{
		/// <summary>
		/// Only Satisfy creates instances, so every predicate sees a non-null project and
		/// parameters for a single call.
		/// </summary>
		private NodeQueryFilter(Project project, ObjectQueryParameters parameters)
		{
			if (project == null)
				throw new ArgumentNullException("project");
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			Project = project;
			Parameters = parameters;
		}

		//**********************************************************************
		// Static properties
		//**********************************************************************
		private static IReadOnlyList<Filter> Filters { get; set; }

		//**********************************************************************
		// Properties
		//**********************************************************************
		private Project Project { get; set; }

		private ObjectQueryParameters Parameters { get; set; }

		//**********************************************************************
		// Public static methods
		//**********************************************************************
		public static string Satisfy(Project project, ObjectQueryParameters parameters)
		{
			// A fresh instance per call keeps the static, shared Filters list free of per-query
			// state.
			var query = new NodeQueryFilter(project, parameters);
			// The query is lazy, so FirstOrDefault stops at the first filter whose check is true
			// and the later, possibly costly, checks are skipped; the order of Filters therefore
			// decides which message is reported.
			var reason = Filters
				.Where(filter => filter.Check(query))
				.Select(filter => string.Format("Following is not implemented on Node: {0}", filter.Message))
				.FirstOrDefault();
			// An empty string means no filter matched and the query is supported.
			return reason ?? string.Empty;
		}

		//**********************************************************************
		// Private methods
		//**********************************************************************
		private bool HasNonsupprotedObjects()
		{
			// The sources are the query's ObjectId alone when it has one, otherwise the source
			// ObjectId of each series.
			var sources = GetAllSources();
			// Distinct avoids resolving a repeated source twice. A source whose object type
			// GetDocument does not handle yields null, and IsAcceptable throws for it rather than
			// answering false.
			return sources
				.Distinct()
				.Select(objectId => new { objectId, document = GetDocument(Project, objectId) })
				.Where(d => !IsAcceptable(d.document))
				.Select(d => 1)
				.Any();
		}

		/// <summary>
		/// A document is accepted if it is an AutoMetric or ProcessOnDemand metric, a derived
		/// metric whose operands are all accepted, or any other document that stores its data to
		/// the database or is managed.
		/// </summary>
		private static bool IsAcceptable(IDimensionItemsHolder document)
		{
			if (document == null)
				throw new ArgumentNullException("document");

			// Non depend Calculated and MetricGroup
			var metric = document as Metric;
			if (metric != null)
			{
				// The two Standard kinds break out of the switch so they face the same
				// stored-or-managed test as non-metric documents below.
				switch (metric.Kind())
				{
					case MetricKind.StandardOnDemand:
					case MetricKind.StandardSaved:
						break;
					case MetricKind.AutoMetric:
					case MetricKind.ProcessOnDemand:
						return true;
					case MetricKind.Derived:
						var derivedMetric = (DerivedMetric)document;
						// A derived metric with no statement is rejected outright.
						if (derivedMetric.Statement == null)
							return false;
						var collector = new AnotherKpiCollectorVisitor();
						derivedMetric.Statement.Accept(collector);
						// Each operand metric is checked recursively, so a derived metric built on
						// a derived metric is accepted only if the whole chain ends in accepted
						// documents; a single null operand rejects it.
						return collector.Operands.All(item => item != null && IsAcceptable(item.Metric.Document));
					default:
						return false;
				}
			}

			// Nodes:
			if (document.StoreDataToDatabase)
				return true;

			// A document that is neither stored nor an IDBMappingDocument is rejected.
			var managed = document as IDBMappingDocument;
			return managed != null && managed.IsManaged();
		}

		/// <summary>
		/// Returns true when any data filter of the document's mapping sources, plus the first
		/// root's time filter when includeTimeFilter is set, contains a direct expression operand.
		/// </summary>
		private static bool HasNonsupportedFilterOperands(IDBMappingDocument document, bool includeTimeFilter = false)
		{
			if (document == null)
				throw new ArgumentNullException("document");

			// The lambda below captures this local, so the visitor's callback is how each Visit
			// reports back.
			var hasDirectExpression = false;

			var visitor = new StatementVisitor
				{
					DirectExpressionAction = (DirectExpressionOperand direct) =>
					{
						hasDirectExpression = true;
					}
				};

			// The data filters come from every root source together with the sources reached
			// through Sources(true), and empty filters are skipped.
			var flitertems = document.DBMapping.RootSources.SelectMany(root => root.Sources(true))
									 .Where(item => !item.DataFilter.IsNullOrEmpty())
									 .Select(item => item.DataFilter);
			if (includeTimeFilter)
			{
				// Only the first root source's time filter is considered, which assumes the
				// mapping has at least one root source.
				var timeFilter = document.DBMapping.RootSources[0].TimeFilter;
				if (!timeFilter.IsNullOrEmpty())
				{
					flitertems = flitertems.Append(timeFilter);
				}
			}

			foreach (var statement in flitertems)
			{
				visitor.Visit(statement);
				// The flag is checked after each statement so the loop stops at the first
				// statement that contains a direct expression.
				if (hasDirectExpression)
					return true;
			}

			return false;
		}

		private bool HasNonsupportedDerivedFields()
		{
			// Only dimension drill-downs contribute ids; a timed drill-down is tracked separately
			// by hasTime.
			var drillDowns = Parameters.DrillDowns
								   .Where(item => item.Key.IsDimension)
								   .Select(item => item.Key.DimensionId);
			var hasTime = Parameters.DrillDowns
									.Any(item => item.Key.IsTimed);

			if (Parameters.IsRecordQuery())
			{
				// A record query is assumed to carry an ObjectId that resolves to a
				// RecordDocument; the cast throws otherwise.
				var document = (RecordDocument)GetDocument(Project, Parameters.ObjectId.Value);
				if (document.StoreDataToDatabase)
					return false;

				// For records the ids checked are the drill-down dimension ids followed by each
				// series source name.
				var serieses = Parameters.Serieses.Select(item => item.Source.Name);
				var idList = drillDowns.Concat(serieses).ToList();
				return (HasNonsupportedFilterOperands(document, false))
					   || document.HasDirectExpression(idList);
			}

			// The dimension ids are materialized once and copied per series so that ids added for
			// one series do not carry over to the next.
			var dims = drillDowns.ToList();
			foreach (var series in Parameters.Serieses)
			{
				var document = GetDocument(Project, series.Source.ObjectId) as IDBMappingDocument;
				// Sources that are not IDBMappingDocument, or that store their data to the
				// database, are never a problem here.
				if (document == null || document.StoreDataToDatabase)
					continue;

				var idList = dims.ToList();
				// A timed drill-down adds the document's own time dimension, if it has one.
				if (hasTime && document.TimeDimensionId != null)
					idList.Add(document.TimeDimensionId);

				// A standard metric's value dimension is checked too.
				var metric = document as StandardMetric;
				if (metric != null)
					idList.Add(metric.ValueDimensionId);

				// Unlike the record branch, the time filter is included here.
				if (HasNonsupportedFilterOperands(document, true)
					|| document.HasDirectExpression(idList))
					return true;
			}

			return false;
		}

		private bool HasNonsupportedAggregationTypesForRecord()
		{
			if (Parameters.IsRecordQuery())
			{
				// A record series fails only when it has a roll-up whose type maps to no
				// aggregation kind; a series with no roll-up passes.
				return Parameters.Serieses
								 .Any(item => {
													 return !item.RollUpMethod.IsNullOrEmpty() &&
															 !item.RollUpMethod.RollUpType.AsAggregationKind().HasValue;
				                                  });
			}

			return false;
		}

		private bool HasDrillDownToRecord()
		{
			if (Parameters.IsRecordQuery())
			{
				return Parameters.MetricIdForDrillDownToRecords.HasValue;
			}

			return false;
		}

		private bool HasSpecialTimeAggregation()
		{
			// True when any series sourced from a metric resolves to a StandardMetric that has a
			// special time aggregation kind.
			return Parameters.Serieses
							 .Select(series => new { series, objectId = series.Source.ObjectId })
							 .Where(d => d.objectId.ObjectType == ObjectType.Metric)
							 .Select(d => new { d, metric = Project.Metrics[d.objectId] as StandardMetric })
							 .Where(d => d.metric != null && d.metric.GetSpecialTimeAggregationKind().HasValue)
							 .Select(d => 1)
							 .Any();
		}

		private bool HasDrillDownFilterWithOthers()
		{
			return Parameters.DrillDownFilter != null
				   && (Parameters.CalculateTotalsMode & CalculateTotalsMode.Others) != 0;
		}

		private bool HasOtherTotals()
		{
			return (Parameters.CalculateTotalsMode & CalculateTotalsMode.Others) != 0;
		}

		private bool HasMetricGroup()
		{
			return Parameters.MetricGroups.Any();
		}

		private bool IsShowAllDimensionValues()
		{
			// With Yes, the setting counts only if some translated drill-down uses a translation
			// table with ShowAllValues; any value other than Yes or No always counts.
			if (Parameters.ShowAllDimensionValues == ShowAllDimensionValues.Yes)
			{
				return Parameters.DrillDowns
								 .Where(drillDown => drillDown.Translation.HasValue)
								 .Select(drillDown => new { drillDown, objectId = drillDown.Translation.Value.ObjectId })
								 .Select(d => new { d, translation = Project.TranslationTables[d.objectId] })
								 .Where(d => d.translation.ShowAllValues)
								 .Select(d => 1)
								 .Any();
			}

			return Parameters.ShowAllDimensionValues != ShowAllDimensionValues.No;
		}

		private bool HasFinalFilter()
		{
			// Final filters are ignored when there is exactly one drill-down and no totals.
			return Parameters.FinalFilters.Any() && !HasSingleDrillDownAndNoTotals();
		}

		private bool HasDrilldownGeoOptions()
		{
			return Parameters.DrillDowns
			                 .Any(drillDown => drillDown.GeoOptions.HasValue);
		}

		private bool HasSeriesChildren()
		{
			return Parameters.Serieses
			                 .Any(series => series.Children.Any());
		}

		private bool HasSeriesGeoOptions()
		{
			return Parameters.Serieses
			                 .Any(series => series.GeoOptions.HasValue);
		}

		private bool HasResultFilter()
		{
			return Parameters.Serieses.Any(series => series.ResultFilter != null) && !HasSingleDrillDownAndNoTotals();
		}

		private bool HasSummaryTypeOverlappedByDerivedMetric()
		{
			if (Parameters.GetFrequency() == null)
				return false;

			return Parameters.Serieses
							.Any(series => {
													if (series.SummaryType == null)
														return false;
													if (series.Source.ObjectId.ObjectType != ObjectType.Metric)
														return false;
													if (!Parameters.IsSummaryTypeOverlapped(series.SummaryType))
														return false;
													return Project.Metrics[series.Source.ObjectId].Kind() == MetricKind.Derived;
		                                           });
		}

		private bool HasLikeFilter()
		{
			// Filter types are gathered from dimension filters, final filters, series result
			// filters and per-series filters; Union removes duplicates before the Like check.
			var dimensionIdFilters = Parameters.DimensionIdFilters.Values.SelectMany(filters => filters, (filters, filter) => filter.FilterType);
			var finalFilters = Parameters.FinalFilters.Values.SelectMany(filters => filters, (filters, filter) => filter.FilterType);
			var resulltFilters = Parameters.Serieses
										   .Where(series => series.ResultFilter != null)
										   .Select(series => series.ResultFilter.FilterType);
			var filterFilters = Parameters.Serieses
										   .SelectMany(series => series.Filters.Values, (series, filters) => new { series, filters })
										   .SelectMany(d => d.filters, (d, filter) => filter.FilterType);
			
			var allFilters = dimensionIdFilters.Union(finalFilters).Union(resulltFilters).Union(filterFilters);
			return allFilters.Any(item => item == EFilterType.Like);
		}

		private bool HasTTAggregation()
		{
			// Any translated series counts when its roll-up is anything other than
			// SUMFunctionForEvent; a series with no roll-up is not counted.
			return Parameters.AllSerieses
								.Any(item => item.Translation.HasValue
											 && item.RollUpMethod != null
											 && item.RollUpMethod.RollUpType != IxbeDor.Insight.DataDefs.KPITypeData.EStatementType.SUMFunctionForEvent);
		}

		private bool HasSingleDrillDownAndNoTotals()
		{
			// For example, one drill-down with CalculateTotalsMode.None gives true, while two
			// drill-downs, or one drill-down with any totals flag set, gives false.
			return Parameters.DrillDowns.Count == 1
				   && Parameters.CalculateTotalsMode == CalculateTotalsMode.None;
		}

		private IEnumerable<ObjectId> GetAllSources()
		{
			// When ObjectId is set, the series sources are not yielded at all.
			if (Parameters.ObjectId.HasValue)
				yield return Parameters.ObjectId.Value;
			else
				foreach (var series in Parameters.Serieses)
					yield return series.Source.ObjectId;
		}

		private IDimensionItemsHolder GetDocument(Project project, ObjectId objectId)
		{
			// Object types not listed here yield null.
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

		private bool HasProcessDrillDowns()
		{
			return Parameters.DrillDowns.Select(item => item.Key).Any(item => item.IsProcess);
		}

		private bool HasUsupportedProcessDrillDowns()
		{
			var sources = GetAllSources();
			var nonSupportedObjects = sources
				.Distinct()
				.Select(objectId => new { objectId, document = GetDocument(Project, objectId) })
				.Where(d => !d.document.StoreDataToDatabase && !(d.document is ProcessMetric))
				.Select(d => 1);
			// HasProcessDrillDowns is evaluated first, and the lazy query resolves documents only
			// when a process drill-down is present.
			return HasProcessDrillDowns() && nonSupportedObjects.Any();
		}

		//**********************************************************************
		// Inner types
		//**********************************************************************

		[System.Diagnostics.DebuggerDisplay("Filter: {Message}")]
		private sealed class Filter
		{
			/// <summary>
			/// Both arguments are required; an empty message is rejected the same way as a null
			/// one.
			/// </summary>
			public Filter(Func<NodeQueryFilter, bool> check, string messagge)
			{
				if (check == null)
					throw new ArgumentNullException("check");
				if (string.IsNullOrEmpty(messagge))
					throw new ArgumentNullException("messagge");
				Check = check;
				Message = messagge;
			}

			public Func<NodeQueryFilter, bool> Check { get; }

			public string Message { get; }
		}

		static NodeQueryFilter()
		{
			// The order of this array sets the priority of the messages returned by Satisfy.
			Filters = new Filter[]
			{
				new Filter(item => item.HasNonsupprotedObjects(), "Non supported objects: Not-managed OnDemand or Derived on Not-Managed OnDemand"),
				new Filter(item => item.HasNonsupportedDerivedFields(), "Non supported derived fields: Some derived fields or filters contains aggregation or direct expression"),
				new Filter(item => item.HasNonsupportedAggregationTypesForRecord(), "Non supported aggregation type for record"),
				new Filter(item => item.HasDrilldownGeoOptions(), "Drilldown - Geo options"),
				new Filter(item => item.HasSeriesChildren(), "Series - Children"),
				new Filter(item => item.HasSeriesGeoOptions(), "Series - Geo options"),
				new Filter(item => item.HasTTAggregation(), "Record has aggregation on series with TranslationTable"),
			};
		}
	}
}
