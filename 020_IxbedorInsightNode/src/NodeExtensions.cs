/*
 * Gathers static helpers for a node that plans and queries data. They pick the plans shared by one
 * set of servers, match object plans to load and delete updates, and write plan objects as XML
 * through one serializer per plan type. Most of the file turns object query parameters into filter
 * sequences and process reader parameters. The filter methods build lazy LINQ queries, so they
 * read the parameters only when a caller enumerates the result.
 */
namespace Ixbedor.Insight.Node {

	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Xml;

	using IxbeDor.Insight.Common;
	using IxbeDor.Insight.Common.TypeUtils;
	using IxbeDor.Insight.DataDefs.DocumentModels;
	using IxbeDor.Insight.DataProcessing;
	using IxbeDor.Insight.DataProcessing.Processes;

	public static class NodeExtensions {

		/// <summary>
		/// Of several plan lists (one per task), keeps the plans of the servers found in every list;
		/// empty when no one server serves them all.
		/// </summary>
		public static IReadOnlyCollection<PlanFinderResult> GetSameServersPlans ( this IEnumerable<IReadOnlyCollection<PlanFinderResult>> plans ) {
			if ( plans == null )
				throw new ArgumentNullException( "plans" );

			// Materialized once because the input is enumerated twice: first to intersect server
			// keys, then to collect plans.
			var lists = plans.ToList();
			if ( lists.Count == 0 )
				return new PlanFinderResult[0];

			// Starts from the first list's servers and narrows with each later list. For example,
			// lists {A,B} and {B,C} leave {B}. An empty list anywhere leaves an empty set.
			var servers = new HashSet<string>( lists[0].Select( plan => plan.ServerKey ) );
			foreach ( var taskPlans in lists.Skip( 1 ) )
				servers.IntersectWith( taskPlans.Select( plan => plan.ServerKey ) );

			// Keeps every plan, from every list and in list order, whose server survived the
			// intersection, so the result can hold one plan per task for the same server.
			return lists.SelectMany( taskPlans => taskPlans ).Where( plan => servers.Contains( plan.ServerKey ) ).ToList().AsReadOnly();
		}

		/// <summary>
		/// One serializer per plan type, built once when the class is initialized and reused by the
		/// SerializeToXml overloads below.
		/// </summary>
		private static readonly DataContractSerializer GlobalPlanSerializer = new DataContractSerializer ( typeof ( GlobalPlan ) );
		private static readonly DataContractSerializer ServerPlanSerializer = new DataContractSerializer ( typeof ( ServerPlan ) );
		private static readonly DataContractSerializer ObjectPlanSerializer = new DataContractSerializer ( typeof ( ObjectPlan ) );

		#region Загрузка данных

		public static bool ShouldUpdate ( this ObjectPlan plan, ObjectUpdate update ) {
			if ( plan == null ) {
				throw new ArgumentNullException ( "plan" );
			}
			if ( update == null ) {
				throw new ArgumentNullException ( "update" );
			}
			// The && parts bind tighter than ||. The plan must match both source and object, and
			// then at least one of the load or delete ranges must be present and intersect the
			// plan's date range. Both checks use the update's IncludeRightDate flag.
			return ( plan.SourceId == update.SourceId ) && ( plan.ObjectId == update.ObjectId )
				&& ( update.LoadRange.HasValue && DateTimeExtensions.Intersects ( plan.DateRange, update.LoadRange.Value, update.IncludeRightDate )
					|| update.DeleteRange.HasValue && DateTimeExtensions.Intersects ( plan.DateRange, update.DeleteRange.Value, update.IncludeRightDate ) );
		}

		public static IGrouping<ObjectPlan, ObjectUpdate> Updates ( this IEnumerable<ObjectPlan> plans, IEnumerable<ObjectUpdate> updates ) {
			return null;
		}

		public static DateTimeRange UpdateRange ( this ObjectUpdate update ) {
			if ( update == null ) {
				throw new ArgumentNullException ( "update" );
			}
			// The delete range takes precedence when both are set. If neither is set, reading
			// LoadRange.Value throws InvalidOperationException.
			return update.DeleteRange ?? update.LoadRange.Value;
		}

		#endregion

		private static string SerializeToXml ( DataContractSerializer serializer, object value, bool formatted = true ) {
			if ( serializer == null ) {
				throw new ArgumentNullException ( "serializer" );
			}
			// No XML declaration is written, and repeated namespace declarations are dropped.
			// Indent follows the formatted flag.
			var settings = new XmlWriterSettings {
				Indent = formatted,
				NamespaceHandling = NamespaceHandling.OmitDuplicates,
				OmitXmlDeclaration = true
			};
			using ( var stringWriter = new StringWriter () ) {
				using ( var xmlWriter = XmlWriter.Create ( stringWriter, settings ) ) {
					serializer.WriteObject ( xmlWriter, value );
					// The XmlWriter buffers output, so it is flushed before the StringWriter's
					// text is read. Otherwise the returned string could be cut short.
					xmlWriter.Flush ();
					return stringWriter.ToString ();
				}
			}
		}

		public static string SerializeToXml ( this GlobalPlan value, bool formatted = true ) {
			return SerializeToXml ( GlobalPlanSerializer, value, formatted );
		}

		public static string SerializeToXml ( this ServerPlan value, bool formatted = true ) {
			return SerializeToXml ( ServerPlanSerializer, value, formatted );
		}

		public static string SerializeToXml ( this ObjectPlan value, bool formatted = true ) {
			return SerializeToXml ( ObjectPlanSerializer, value, formatted );
		}

		public static IEnumerable<KeyValuePair<string, FilterValue>> MakeUserFilters ( UserFilterValues filters, DimensionMetadataCollection dimensions ) {
			if ( dimensions == null ) {
				throw new ArgumentNullException ( "dimensions" );
			}
			if ( filters == null ) {
				return Sequence.EmptyReadOnlyList<KeyValuePair<string, FilterValue>> ();
			}
			// Two lookups let a filter match a dimension either by Id or by Name. ToDictionary
			// throws ArgumentException if two filters share an Id or a Name.
			var items = filters.ToList ();
			var ids = items.ToDictionary ( item => item.Key.Id, item => item.Value );
			var names = items.ToDictionary ( item => item.Key.Name, item => item.Value );
			// Lazy query. A dimension without a Filter is skipped, and values found by Id win over
			// values found by Name. Each match becomes an In filter keyed by the dimension's Key.
			return from dimension in dimensions
				   where dimension.Filter != null && ( ids.ContainsKey ( dimension.Filter.Id ) || names.ContainsKey ( dimension.Filter.Name ) )
				   let values = ids.GetValueOrDefault ( dimension.Filter.Id, null ) ?? names.GetValueOrDefault ( dimension.Filter.Name, null )
				   let filter = FilterValue.In ( values )
				   select Pair.Create ( dimension.Key, filter );
		}

		public static IEnumerable<KeyValuePair<string, FilterValue>> ContainerFilters ( this ObjectQueryParameters parameters, DimensionMetadataCollection dimensions ) {
			if ( parameters == null ) {
				throw new ArgumentNullException ( "parameters" );
			}
			if ( dimensions == null ) {
				throw new ArgumentNullException ( "dimensions" );
			}
			// Only explicit dimension filters whose key is among the given dimensions are kept,
			// one pair for each filter value.
			var dimensionFilters = from item in parameters.DimensionIdFilters
								   where dimensions.Contains ( item.Key )
								   from filter in item.Value
								   select Pair.Create ( item.Key, filter );
			var drillDownFilters = ModelExtensions.MakeFilterValue ( parameters.DrillDownFilter );
			// A record query counts as a record query here only when series filters cannot be
			// applied before aggregation. In that case series filters are left out entirely.
			bool isRecord = ModelExtensions.IsRecordQuery ( parameters ) && !CanApplySeriesFiltersBeforeAggregation ( parameters );
			// Series filters come only from untranslated series. Each must target a dimension
			// present in the given dimensions and have one of the filter types accepted by
			// IsFastFilter.
			var seriesFilters = from series in parameters.Serieses
								where !isRecord && !series.Translation.HasValue
								from item in series.Filters
								where item.Key.IsDimension
								let dimensionId = item.Key.DimensionId
								where dimensions.Contains ( dimensionId )
								from filter in item.Value
								where IsFastFilter ( filter.FilterType )
								select Pair.Create ( dimensionId, filter );
			// Final filters are used only for record queries and only for keys that are also
			// drill-downs. For any other query this part is empty.
			var finalFilters = ModelExtensions.IsRecordQuery ( parameters )
				? from item in parameters.FinalFilters
				  where parameters.DrillDowns.Contains ( item.Key )
				  from filter in item.Value
				  where IsFastFilter ( filter.FilterType )
				  select Pair.Create ( item.Key.DimensionId, filter )
				: Enumerable.Empty<KeyValuePair<string, FilterValue>> ();
			var userFilters = MakeUserFilters ( parameters.UserFilters, dimensions );
			// The concatenation order sets the order of the pairs: dimension, drill-down, series,
			// user, then final filters. The same key can appear more than once.
			return dimensionFilters.Concat ( drillDownFilters ).Concat ( seriesFilters ).Concat ( userFilters ).Concat ( finalFilters );
		}

		/// <summary>
		/// Accepts exactly four filter type values and rejects every other value.
		/// </summary>
		private static bool IsFastFilter ( EFilterType filterType ) {
			switch ( filterType ) {
				case (EFilterType) 1:
				case (EFilterType) 2:
				case (EFilterType) 18:
				case (EFilterType) 19:
					return true;
				default:
					return false;
			}
		}

		public static bool CanApplySeriesFiltersBeforeAggregation ( this ObjectQueryParameters parameters ) {
			if ( parameters == null ) {
				throw new ArgumentNullException ( "parameters" );
			}
			// All three must hold: records are displayed on the latest level, the drill-down
			// levels pass AllEqual with null as its second argument, and flag value 2 is clear in
			// CalculateTotalsMode.
			return parameters.DisplayRecordsOnLatestLevel
				&& parameters.DrillDowns.AllEqual ( item => item.Level, null )
				&& !parameters.CalculateTotalsMode.HasFlag ( (CalculateTotalsMode) 2 );
		}

		public static ETimeInterval? MinimumTimeInterval ( this IEnumerable<QueryDrillDown> drilldowns ) {
			if ( drilldowns == null ) {
				throw new ArgumentNullException ( "drilldowns" );
			}
			// Only timed drill-downs count. Min over nullable values returns null when there are
			// none, so the caller gets null instead of an exception.
			return drilldowns.Where ( item => item.Key.IsTimed ).Min ( item => (ETimeInterval?) item.Key.Frequency );
		}

		public static void ApplyUserDefinedIntrerval ( this ObjectQueryParameters parameters, NodeCalculation calculation ) {
			if ( parameters == null ) {
				throw new ArgumentNullException ( "parameters" );
			}
			if ( calculation == null ) {
				throw new ArgumentNullException ( "calculation" );
			}
			// Storage settings are resolved per source through the calculation's projects. The
			// interval is then computed from them and written back into parameters, which this
			// method changes in place.
			var storageSettings = ObjectQueryExtensions.GetDocumentStorageSettings ( parameters, sourceId => calculation.GetProject ( sourceId ) );
			var interval = ObjectQueryExtensions.CalculateInterval ( parameters, storageSettings );
			parameters.MetricIntervalOptions = parameters.MetricIntervalOptions.WithUserDefinedInterval ( interval );
		}

		public static IEnumerable<ObjectId> GetLinkedProcesses ( this ObjectPlan plan, ObjectMetadata metadata ) {
			if ( plan == null ) {
				throw new ArgumentNullException ( "plan" );
			}
			if ( metadata == null ) {
				throw new ArgumentNullException ( "metadata" );
			}
			// Holds the keys of the dimensions the plan covers.
			var planDimensions = plan.Dimensions.Select ( item => item.Key ).ToHashSet ( null );
			// Groups metadata dimensions by the process each of their process properties refers
			// to. A process is returned only if every dimension linked to it is in the plan. For
			// example, a process linked to d1 and d2 is dropped when the plan has only d1.
			return from dimension in metadata.Dimensions
				   from processProperty in dimension.ProcessProperties
				   group dimension by processProperty.ObjectId into processGroup
				   where processGroup.All ( item => planDimensions.Contains ( item.Key ) )
				   select processGroup.Key;
		}

		public static ProcessReaderParameters AsProcessParameters ( this ObjectQueryParameters parameters, Project project, ProcessItemKind itemKind = (ProcessItemKind) 2 ) {
			if ( parameters == null ) {
				throw new ArgumentNullException ( "parameters" );
			}
			if ( !parameters.ObjectId.HasValue ) {
				throw new ArgumentException ( "parameters.ObjectId == null", "parameters" );
			}
			if ( parameters.ObjectId.Value.ObjectType != ObjectType.Metric ) {
				throw new ArgumentException ( "parameters.ObjectId.Value.ObjectType != ObjectType.Metric", "parameters" );
			}
			if ( project == null ) {
				throw new ArgumentNullException ( "project" );
			}
			// The metric must be a ProcessMetric, because the process id, time dimension and
			// definition used below come from it.
			var metric = project.Metrics [ parameters.ObjectId.Value ] as ProcessMetric;
			if ( metric == null ) {
				throw new InvalidOperationException ( "Object referenced by parameters.ObjectId is not ProcessMetric" );
			}
			var processId = ObjectId.Process ( metric.Process );
			// The only property requested is the metric's time dimension, and only when it has
			// one.
			IEnumerable<string> properties = string.IsNullOrEmpty ( metric.TimeDimensionId )
				? Enumerable.Empty<string> ()
				: Sequence.Single ( metric.TimeDimensionId );
			// A queue definition ignores the query's time interval and reads over an infinite
			// range.
			var timeInterval = metric.Definition is ProcessQueueDefinition ? DateTimeRange.Infinity : parameters.TimeInterval;
			// Container filters are computed against the metric's own dimensions and grouped so
			// each dimension key gets all of its filter values.
			var containerFilters = from item in ContainerFilters ( parameters, DimensionMetadataExtensions.Dimensions ( metric ) )
								   group item.Value by item.Key;

			var result = new ProcessReaderParameters ( parameters.SourceId, processId, itemKind, parameters.Calendar );
			result.Properties.Add ( properties );
			result.DrillDowns.Add ( parameters.DrillDowns );
			result.TimeInterval = timeInterval;
			result.DimensionIdFilters.Add ( containerFilters );
			result.DimensionValueFilters.Add ( from item in parameters.FinalFilters
											   where item.Key.IsDimension
											   select Pair.Create ( item.Key.DimensionId, item.Value ) );
			// The custom filters, swimlane groups and process filters passed on are only those
			// tied to this metric's process.
			result.CustomIdFilters.Add ( parameters.CustomIdFilters.Where ( item => item.Key.ProcessIdOrNull ( ) == processId ) );
			result.CustomValueFilters.Add ( parameters.CustomValueFilters.Where ( item => item.Key.ProcessIdOrNull ( ) == processId ) );
			result.SwimlaneGroups.Add ( parameters.SwimlaneGroups.Where ( item => item.ProcessId == processId ) );
			result.ProcessFilterDefinitions.Add ( parameters.ProcessFilterDefinitions.Where ( item => item.ProcessId == processId ) );
			result.ProcessFilters.Add ( parameters.ProcessFilters.Where ( item => item.ObjectId == processId ) );
			result.ProcessFilterValues.Add ( parameters.ProcessFilterValues.Where ( item => item.Key.ProcessId == processId ) );
			return result;
		}

		public static IEnumerable<ProcessFilterValues> GetProcessFilterValues ( this ObjectQueryParameters parameters, QuerySeries querySeries, Project project ) {
			if ( parameters == null ) {
				throw new ArgumentNullException ( "parameters" );
			}
			if ( querySeries == null ) {
				throw new ArgumentNullException ( "querySeries" );
			}
			// Collects the distinct processes linked through process properties to the dimensions
			// of the series source object. Each one is looked up by a key built from the process
			// id and the series filters, and processes with no stored values are skipped.
			return from processId in MetadataService.Create ( project ) [ project.SourceId, querySeries.Source.ObjectId ].Dimensions.SelectMany ( item => item.ProcessProperties ).Select ( item => item.ObjectId ).Distinct ( )
				   let key = ProcessFilterKey.Create<ItemCollection<FilterValue>> ( processId, querySeries.Filters )
				   let processFilterValues = parameters.ProcessFilterValues.GetItemOrDefault ( key, null )
				   where processFilterValues != null
				   select processFilterValues;
		}

	}

}
