/*
 * Builds the reader parameters for fetching raw record data behind a component request, or returns
 * null when there is nothing to read. GetRecordReaderParameter starts from the parameters produced
 * by CreateReaderParameters and fills them in step by step: object id and time column, aggregation
 * columns, default dimension filters, scope filters, display mode, drilldowns, sorting and user
 * filter pruning. Each early exit writes its reason through Log.Print before returning null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using ColumnAggregation = IxbeDor.Insight.DataProcessing.ColumnAggregation;
using ColumnScopeDrillDown = IxbeDor.Insight.DataProcessing.ColumnScopeDrillDown;
using RecordSeries = IxbeDor.Insight.DataDefs.Components.RecordSeries;

namespace WcfDataService.Code
{
	internal sealed partial class ReaderParametersBuilder
	{
		public ReaderParameters GetRecordReaderParameter(DataRequestConfiguration request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			LogRequestParameters(Log, request, item => ToJsonLogString(item));

			BaseDataDefinition componentDefinition = request.ComponentDefinition;

			// Only the first record series whose record id is not Guid.Empty is used, and its
			// record supplies the ObjectId and the field list that the later checks run against.
			RecordSeries recordSeries =
				componentDefinition
					.Series
					.OfType<RecordSeries>()
					.FirstOrDefault(item => item.Record.Id() != Guid.Empty);

			if (recordSeries == null)
			{
				Log.Print("/* There are no record series in the request. */");

				return null;
			}

			RecordDocument record = this.Project.Records[recordSeries.Record];

			// we do not need to get raw data
			if (record.SaveEventToRepository == EEventSavingMode.DontSave)
			{
				Log.Print($"/* {record.Name}.SaveEventToRepository == EEventSavingMode.DontSave */");

				return null;
			}

			// A null result from the shared builder stops the request before any record-specific
			// settings are applied.
			ReaderParameters parameters = this.CreateReaderParameters(request, false);

			if (parameters == null)
			{
				return null;
			}

			parameters.ObjectId = recordSeries.Record.ObjectId();
			// The time column first comes from the component time settings. An empty value skips
			// the check below, but a non-empty one must name an item of the record.
			parameters.TimeColumnName = componentDefinition.TimeSettings.RecordFieldId;

			if (!string.IsNullOrEmpty(parameters.TimeColumnName) &&
				!record.Items.Contains(parameters.TimeColumnName))
			{
				Log.Print($"/* Time field {parameters.TimeColumnName} is not found for record {record.Name} */");

				return null;
			}

			if (parameters.MetricIdForDrillDownToRecords != null &&
				this.Project.Metrics[parameters.MetricIdForDrillDownToRecords.Value] is IDBMappingDocument metric &&
				metric.TimeDimensionId != null)
			{
				// use time dimension id from the metric if any
				// we must process the metric here because the time dimension may be inherited from another metrics and this information is in the metric only
				IDBField field = metric.FindLink(metric.TimeDimensionId).Field(metric);

				// If the link gives no field, the time column from the time settings is kept.
				if (field != null)
				{
					parameters.TimeColumnName = field.Id;
				}
			}

			// The ids go into a set because the column and filter queries below look each series
			// up by id.
			ISet<Guid> seriesIds = DataProvider.GetSeriesIds(request).ToHashSet();

			// A series becomes a column if the request asks for it, or if it is a filtered record
			// series with aggregation even though it is not requested. A filtered, unrequested
			// record series without aggregation is left out here and becomes a final filter below.
			// Index is the position of the series' filter within request.SeriesFilters.
			List<ColumnAggregation> columns =
				componentDefinition
					.Series
					.Select(item => new { item, hasFilter = !item.DataDefinition.FilterItem.IsNullOrEmtpy() })
					.Select(a => new { a.item, a.hasFilter, inRequest = seriesIds.Contains(a.item.SeriesId) })
					.Select(a => new { a.item, a.hasFilter, a.inRequest, recordSeries = a.item as RecordSeries })
					.Select(a => new { a.item, a.hasFilter, a.inRequest, a.recordSeries, isRecordSeries = a.recordSeries != null })
					.Where(a => a.inRequest || (a.hasFilter && a.isRecordSeries && a.recordSeries.HasAggregation))
					.Select(a => new
					{
						a.item,
						a.inRequest,
						a.recordSeries,
						a.isRecordSeries,
						translationSeries = a.isRecordSeries ? null : (TTSeries)a.item,
					})
					.Select(a => new { a.inRequest, a.recordSeries, a.isRecordSeries, a.translationSeries, index = request.SeriesFilters.IndexOf(f => f.SeriesId == a.item.SeriesId) })
					.Select(a => new { aggregation = a.isRecordSeries ? a.recordSeries.GetAggregation(this.Project, record, a.index, a.inRequest) : a.translationSeries.GetAggregation(this.Project, a.index) })
					.Select(item => item.aggregation)
					.ToList();

			if (!columns.Any())
			{
				Log.Print("/* There are no columns for the request. */");

				return null;
			}

			// These are the filtered record series that the column query excluded: not requested
			// and without aggregation. Each one whose field path resolves to a linked record item
			// turns its single filter value into a filter keyed by that dimension id.
			List<KeyValuePair<string, IList<FilterValue>>> defDimFilters =
				componentDefinition
					.Series
					.OfType<RecordSeries>()
					.Where(item => !((BaseSeries)item).DataDefinition.FilterItem.IsNullOrEmtpy() &&
								  !seriesIds.Contains(((BaseSeries)item).SeriesId) &&
								  !item.HasAggregation)
					.Select(item => new { item, dimension = record.Items.GetItemOrDefault(item.FieldPath) })
					.Where(a => a.dimension != null && record.FindLink(a.dimension.Id) != null)
					.Select(a => new { a.item, a.dimension, filters = Sequence.Single(((BaseSeries)a.item).DataDefinition.FilterItem.GetFilterValue()) })
					.Select(a => Pair.Create(a.dimension.Id, Sequence.AsList(a.filters)))
					.ToList();

			if (defDimFilters.Any())
			{
				parameters.FinalFilters = parameters.FinalFilters.Merge(defDimFilters);
			}

			// request the scope filters
			List<KeyValuePair<string, IList<FilterValue>>> scopeFilters =
				componentDefinition.Series
					.Where(seria => seria.InUse)
					.SelectMany(seria => GetScopeFilters(seria.DimensionFilter.DimensionValues), (seria, filter) => new { seria, filter })
					.Where(a => !a.filter.Value.IsEmpty)
					.Select(a => Pair.Create(a.filter.Key, Sequence.AsList(new[] { a.filter.Value })))
					.ToList();

			// Scope filters come from every in-use series with a non-empty value and are merged
			// into CommonFilters, not FinalFilters.
			if (scopeFilters.Any())
			{
				parameters.CommonFilters = parameters.CommonFilters.Merge(scopeFilters);
			}

			// check if in case if `record data is displayed` we have a sushi stone scenario
			bool haveToUseRecords = true;

			// An explicit DisplayRecords request turns on record display directly and leaves
			// haveToUseRecords true.
			if (request.DisplayRecords)
			{
				parameters.DisplayRecordsOnLatestLevel = true;
			}
			else
			{
				// note, here we __can__ display records anyway if 
				// we have all other series on upper levels

				// common "display all records"
				bool displayAllRecords = componentDefinition.DisplayAllRecordsOnLatestLevel || request.DisplayRecords;

				// find a lowest level with series
				List<RecordSeries> recordSeriesList = componentDefinition.Series.OfType<RecordSeries>()
															.Where(rs => rs.InUse && !rs.HasAggregation)
															.ToList();

				if (recordSeriesList.Any())
				{
					int lastLvl = recordSeriesList.Max(l => l.Level);

					// Records are used directly only when all in-use, non-aggregated record series
					// sit on one level. For example, levels 1 and 2 give max 2 and min 1, so the
					// drilldown branch below is taken.
					haveToUseRecords = lastLvl == recordSeriesList.Min(l => l.Level);

					// Record display needs a visible, non-fake, non-aggregated column on the
					// deepest level. In this branch request.DisplayRecords is false, so
					// displayAllRecords equals the component's own flag.
					if (columns.Any(col => col.Level == lastLvl && !col.HasAggregation() && col.Visible && !col.Fake))
					{
						parameters.DisplayRecordsOnLatestLevel = displayAllRecords;
					}
				}
				else
				{
					parameters.DisplayRecordsOnLatestLevel = displayAllRecords;
				}
			}

			// Passing every column as a series requires record display, a single level, and no
			// totals. Otherwise columns are split into total series and drilldowns.
			if (parameters.DisplayRecordsOnLatestLevel && haveToUseRecords && !parameters.CalculateTotals)
			{
				// simple case -- no other series are displayed and no drilldowns are used
				parameters.Series = columns.AsReadOnly();
			}
			else
			{
				// only total series
				parameters.Series = columns.Where(item => !IsRegularColumn(item)).ToList().AsReadOnly();

				// Each regular column becomes a drilldown scope that copies the column settings.
				// Its level is flattened to 1 when the request displays records.
				Dictionary<ColumnScopeDrillDown, FilterValue> columnDrillDowns =
					columns
						.Where(column => IsRegularColumn(column))
						.Select(column =>
						{
							// convert column to scope drilldown
							ColumnScopeDrillDown scope =
								new ColumnScopeDrillDown(column.Name, column.ObjectId)
								{
									Level = request.DisplayRecords ? 1 : column.Level,
									Index = column.Index,
									OriginalId = column.OriginalId,
									IsMandatory = column.IsMandatory,
									Translation = column.Translation,
									AbsentValuesFillType = column.AbsentValuesFillType,
									FixedValue = column.FixedValue,
									Visible = column.Visible
								};

							return new { column, scope };
						})
						.Select(a => Pair.Create(a.scope, a.column.ResultFilter))
						.ToDictionary();

				parameters.DrillDowns = DrillDownReadOnlyCollection.Create(columnDrillDowns.Keys);

				// Only drilldowns that carry a result filter contribute a final filter, keyed by
				// the drilldown name.
				IEnumerable<KeyValuePair<string, FilterValue>> cat =
					from item in columnDrillDowns
					where item.Value != null
					select Pair.Create(item.Key.Name, item.Value);

				// The final filters are copied into a dictionary, the drilldown filters are
				// appended, and the combined set replaces the original.
				Dictionary<string, IList<FilterValue>> t = parameters.FinalFilters.ToDictionary();

				foreach (KeyValuePair<string, FilterValue> x in cat)
				{
					t.Add(x.Key, x.Value);
				}

				// use merged final filters later
				parameters.FinalFilters = t.AsReadOnly();
			}

			// With neither drilldowns nor series there is nothing to read.
			if (!parameters.DrillDowns.Any() && !parameters.Series.Any())
			{
				Log.Print("/* There are no drilldowns and no series found in the request. */");

				return null;
			}

			// The user check receives the finished parameters, so it runs only after series,
			// drilldowns and filters are settled.
			if (this.UserProperties.NoRecordDataForUser(this.Project, parameters))
			{
				Log.Print("/* There are no record data for user. */");

				return null;
			}

			// Sorting is computed from the completed parameters, and user filters are pruned last,
			// just before they are returned.
			parameters.Sorting = GetSortOptions(request, parameters, this.Project);

			parameters.FilterUserFilters(this.Project);

			return parameters;
		}
	}
}
