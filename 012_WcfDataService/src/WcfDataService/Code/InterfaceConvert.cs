/*
 * Turns definition objects (drill-downs, metric, TT and record series, filter items and time
 * settings) into the drill-down keys, columns, filter values and calendar options used to read
 * data. Public extension methods check the runtime type of the drill-down or series and pass it to
 * a private overload. Those overloads resolve object ids through the Project, keeping the
 * unresolved id when resolution yields null, and copy titles, roll-up, absent-value and
 * translation settings. Metric series also go through InitFieldsFromSeries for history,
 * moving-average, summary, cell-painting and sub-aggregation settings. The one shared state is a
 * read-only table built once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DBCore.SqlLayer;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code
{
    public static class InterfaceConvert
    {
        /// <summary>
        /// Maps each sub-aggregation flag to the aggregation kind it turns on. InitFieldsFromSeries
        /// tests the combined flags against every key, so a flag missing from this table never
        /// yields a kind. The capacity is the number of enum members, which is at least the seven
        /// entries here.
        /// </summary>
        private static readonly IReadOnlyDictionary<ESubAggregationMode, AggregationKind>
            AggregationKindsBySubAggregationModes =
                new Dictionary<ESubAggregationMode, AggregationKind>(
                    Enum.GetValues(typeof(ESubAggregationMode)).Length
                    )
                {
                    [ESubAggregationMode.Key] = AggregationKind.Key,
                    [ESubAggregationMode.SpecialKey] = AggregationKind.SpecialKey,
                    [ESubAggregationMode.Record] = AggregationKind.Record,
                    [ESubAggregationMode.Metric] = AggregationKind.Metric,
                    [ESubAggregationMode.Value] = AggregationKind.Value,
                    [ESubAggregationMode.Count] = AggregationKind.Count,
                    [ESubAggregationMode.Total] = AggregationKind.Total,
                }.AsReadOnly();

        /// <summary>
        /// Builds the key that identifies a drill-down. Types are tested in order, and a type not
        /// matched by any branch yields null. The project argument is required even for dimension
        /// and time drill-downs, which do not use it.
        /// </summary>
        public static DrillDownKey? CreateDrillDownKey(this BaseDrillDown drilldown, Project project)
        {
            if (drilldown == null)
            {
                throw new ArgumentNullException(nameof(drilldown));
            }

            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            // Every DimensionDrillDown, including one that is also a GeoDrillDown, becomes a plain
            // dimension key built from its Id alone.
            if (drilldown is DimensionDrillDown)
            {
                return DrillDownKey.Dimension(drilldown.Id);
            }

            if (drilldown is TimeDrillDown)
            {
                // Time drill-downs are not built here; the key is fetched by Id from the shared
                // ReaderParametersBuilder.TimeDrillDowns table.
                return ReaderParametersBuilder.TimeDrillDowns[drilldown.Id];
            }

            if (drilldown is SwimlaneGroupDrillDown swimlaneGroupDrillDown)
            {
                ObjectId processId = swimlaneGroupDrillDown.Process.ObjectId();
                // If the project cannot resolve the process id, the raw id is used, so a key is
                // still produced.
                return DrillDownKey.SwimlaneGroup(project.ResolveObject(processId) ?? processId);
            }

            if (drilldown is ProcessFilterDefinitionDrilldown processFilterDefinitionDrillDown)
            {
                ObjectId filterId = processFilterDefinitionDrillDown.ProcessFilterDefinition.ObjectId();
                // The filter and the process are resolved separately, and each falls back to its
                // own unresolved id.
                ObjectId resolvedFilterId = project.ResolveObject(filterId) ?? filterId;

                ObjectId processId = processFilterDefinitionDrillDown.Process.ObjectId();
                ObjectId resolvedProcessId = project.ResolveObject(processId) ?? processId;

                return DrillDownKey.ProcessFilterDefinition(resolvedProcessId, resolvedFilterId);
            }

            return null;
        }

        /// <summary>
        /// Builds a column scope for a dimension drill-down. A null objectId becomes the default
        /// ObjectId. Geo options are filled only when the drill-down is a GeoDrillDown, taking its
        /// layer id and by-name flag; otherwise they are null.
        /// </summary>
        private static ColumnScopeDrillDown GetDrillDown(this DimensionDrillDown drillDown, ObjectId? objectId, ColumnAggregation series = null, TranslationOptions translationOptions = null)
        {
            if (drillDown == null)
            {
                throw new ArgumentNullException(nameof(drillDown));
            }

            GeoDrillDown dd = drillDown as GeoDrillDown;

            var drill = new ColumnScopeDrillDown(drillDown.Id, objectId.GetValueOrDefault())
            {
                OriginalId = drillDown.Id,
                SourceSeries = drillDown.SortParameter.IsSortedBySeries() ? series : null,
                Translation = translationOptions,
                GeoOptions = dd == null ? (GeoDrillDownOptions?)null : new GeoDrillDownOptions(dd.LayerId, dd.ByName)
            };
            return drill;
        }

        /// <summary>
        /// Builds a time column from the drill-down frequency. No object id or translation applies
        /// to time drill-downs.
        /// </summary>
        private static ColumnTimeDrillDown GetDrillDown(this TimeDrillDown drillDown, ColumnAggregation series = null)
        {
            if (drillDown == null)
            {
                throw new ArgumentNullException(nameof(drillDown));
            }

            ColumnTimeDrillDown column = new ColumnTimeDrillDown(drillDown.Frequency)
            {
                OriginalId = drillDown.Id,
                SourceSeries = drillDown.SortParameter.IsSortedBySeries() ? series : null
            };

            return column;
        }

        /// <summary>
        /// Builds a swimlane-group column for the resolved process. The translation options are
        /// derived from that resolved id, so the column and its translation always point at the
        /// same process.
        /// </summary>
        private static SwimlaneGroupDrillDownColumn GetDrillDown(this SwimlaneGroupDrillDown drillDown, Project project, ColumnAggregation series = null)
        {
            if (drillDown == null)
            {
                throw new ArgumentNullException(nameof(drillDown));
            }

            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            ObjectId processId = drillDown.Process.ObjectId();

            ObjectId resolvedProcessId = project.ResolveObject(processId) ?? processId;

            SwimlaneGroupDrillDownColumn column = new SwimlaneGroupDrillDownColumn(resolvedProcessId)
            {
                SourceSeries = drillDown.SortParameter.IsSortedBySeries() ? series : null,
                Translation = TranslationOptions.SwimlaneGroups(resolvedProcessId)
            };

            return column;
        }

        /// <summary>
        /// Builds an instance-filter column from the resolved process and filter ids. Its
        /// translation is keyed by the resolved filter id, not the process id.
        /// </summary>
        private static ProcessFilterDefinitionDrillDownColumn GetDrillDown(this ProcessFilterDefinitionDrilldown drillDown, Project project, ColumnAggregation series = null)
        {
            if (drillDown == null)
            {
                throw new ArgumentNullException(nameof(drillDown));
            }

            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            ObjectId filterId = drillDown.ProcessFilterDefinition.ObjectId();
            ObjectId resolvedFilterId = project.ResolveObject(filterId) ?? filterId;

            ObjectId processId = drillDown.Process.ObjectId();
            ObjectId resolvedProcessId = project.ResolveObject(processId) ?? processId;

            ProcessFilterDefinitionDrillDownColumn column = new ProcessFilterDefinitionDrillDownColumn(resolvedProcessId, resolvedFilterId)
            {
                SourceSeries = drillDown.SortParameter.IsSortedBySeries() ? series : null,
                Translation = TranslationOptions.InstanceFilter(resolvedFilterId)
            };

            return column;
        }

        /// <summary>
        /// Public entry that dispatches to the typed overloads above and returns null for unknown
        /// drill-down types. Although project defaults to null, swimlane and process-filter
        /// drill-downs throw ArgumentNullException without it. The objectId and translationOptions
        /// arguments reach only the dimension overload.
        /// </summary>
        public static ColumnDrillDown GetDrillDown(this BaseDrillDown drillDown, ObjectId? objectId = null, ColumnAggregation series = null, TranslationOptions translationOptions = null, Project project = null)
        {
            if (drillDown == null)
            {
                throw new ArgumentNullException(nameof(drillDown));
            }

            if (drillDown is DimensionDrillDown dimensionDrillDown)
            {
                return GetDrillDown(dimensionDrillDown, objectId, series, translationOptions);
            }

            if (drillDown is TimeDrillDown timeDrillDown)
            {
                return GetDrillDown(timeDrillDown, series);
            }

            if (drillDown is SwimlaneGroupDrillDown swimlaneDrillDown)
            {
                return GetDrillDown(swimlaneDrillDown, project, series);
            }

            if (drillDown is ProcessFilterDefinitionDrilldown processFilterDefinitionDrillDown)
            {
                return GetDrillDown(processFilterDefinitionDrillDown, project, series);
            }

            return null;
        }

        /// <summary>
        /// Builds the column for a metric series. The id and column name come from one of three
        /// project lookups, and InitFieldsFromSeries then fills the remaining settings. All four
        /// arguments must be non-null.
        /// </summary>
        public static ColumnAggregation GetAggregation(this MetricSeries series, Project project, BaseDataDefinition dataDefinition, DateTimeInterval interval)
        {
            if (series == null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (dataDefinition == null)
            {
                throw new ArgumentNullException(nameof(dataDefinition));
            }

            if (interval == null)
            {
                throw new ArgumentNullException(nameof(interval));
            }

            ColumnAggregation aggregation;
            // Metric-group series are checked first, then auto metrics, and everything else is
            // looked up as a regular metric.
            if (series.IsMetricGroupSeries())
            {
                ObjectId metricGroupId = ObjectId.MetricGroup(project.MetricGroups[series.Metric]);
                aggregation = new MetricGroupColumn(metricGroupId, metricGroupId.Name);
            }
            else if (series.IsAutoMetric())
            {
                // An auto metric is keyed by its record, and the column is the metric's field id,
                // not the id's name. The cast assumes IsAutoMetric only holds for an
                // AutoMetricReference.
                ObjectId id = ObjectId.Record(project.Records[series.Metric]);
                AutoMetricReference autoMetricReference = (AutoMetricReference)series.Metric;
                aggregation = new ColumnAggregation(id, autoMetricReference.FieldId);
            }
            else
            {
                ObjectId id = ObjectId.Metric(project.Metrics[series.Metric]);
                aggregation = new ColumnAggregation(id, id.Name);
            }

            // The title is set before InitFieldsFromSeries; that method does not touch Title.
            aggregation.Title = series.Appearance.Caption;
            InitFieldsFromSeries(aggregation, series, dataDefinition, interval);

            return aggregation;
        }

        /// <summary>
        /// Builds a column for a TT series with a default ObjectId and the series dimension id. A
        /// null or empty TTAttributeName is rejected with ArgumentNullException naming the series
        /// parameter. Roll-up is fixed to DocumentKey, and index is stored as given.
        /// </summary>
        public static ColumnAggregation GetAggregation(this TTSeries series, Project project, int index)
        {
            if (series == null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            if (String.IsNullOrEmpty(series.TTAttributeName))
            {
                throw new ArgumentNullException(nameof(series), "String.IsNullOrEmpty(series.TTAttributeName)");
            }

            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            var aggregation = new ColumnAggregation(default, series.DimensionId)
            {
                Level = series.Level,
                Index = index,
                OriginalId = "" + series.SeriesId,
                Title = series.Appearance.Caption,
                RollUpMethod = new RecordRollUpMethod(EStatementType.DocumentKey),
                IsMandatory = series.DataDefinition.IsMandatory,
                AbsentValuesFillType = series.DataDefinition.AbsentValuesFillType,
                FixedValue = series.DataDefinition.AbsentFixedValue,
                Translation = TranslationOptions.TranslationTableOrNull(
                    series.TranslationTable?.ObjectId(),
                    series.TTAttributeName
                )
            };

            return aggregation;
        }

        /// <summary>
        /// Builds the column for a record series. The column is a reduced placeholder when its
        /// field mapping is unusable, and otherwise a full column with translation and an optional
        /// result filter. TTRecordSeries get a default ObjectId; other series use the record's id.
        /// </summary>
        public static ColumnAggregation GetAggregation(this RecordSeries series, Project project, RecordDocument record, int index, bool visible = true)
        {
            if (series == null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            // Copies a roll-up so only the parts its type uses are kept. Field-based types keep
            // ReferencedField, Text keeps DisplayText, and any other type keeps just the type. A
            // null input gives null.
            RecordRollUpMethod NormalizeRollUp(RecordRollUpMethod input)
            {
                if (input == null)
                {
                    return null;
                }

                RecordRollUpMethod result = new RecordRollUpMethod(input.RollUpType);

                switch (input.RollUpType)
                {
                    case EStatementType.Field:
                    case EStatementType.Count:
                    case EStatementType.DistinctCount:
                    case EStatementType.DistinctCountNoBlanks:
                    case EStatementType.LatestField:
                    case EStatementType.EarliestField:
                        result.ReferencedField = input.ReferencedField;
                        break;
                    case EStatementType.Text:
                        result.DisplayText = input.DisplayText;
                        break;
                }

                return result;
            }

            // Finds the item for the series field path, then the link for that item; either may be
            // null, and a missing item means no field id.
            var mappingLink = record.Items.GetItemOrDefault(series.FieldPath, (DimensionItem)null);
            var mapping = mappingLink != null ? record.FindLink(mappingLink.Id) : null;

            var fieldId = mappingLink?.Id;

            var id = series is TTRecordSeries
                ? default
                : ObjectId.Create(record);

            if (!string.IsNullOrEmpty(series.FieldPath))
            {
                // Since && binds tighter than ||, this reads as: no item found, or (no link found
                // and the record is on demand). An item with no link on a record that is not on
                // demand still gets a full column.
                if (mappingLink == null || mapping == null && record.IsOnDemand())
                {
                    // The placeholder keeps only title, roll-up, index and visibility and is
                    // flagged Fake. Level, original id, absent-value settings, translation and
                    // filters are left unset.
                    return new ColumnAggregation(id, fieldId)
                    {
                        Title = series.Appearance.Caption,
                        RollUpMethod = NormalizeRollUp(series.RollUpMethod),
                        Index = index,
                        Visible = visible,
                        Fake = true
                    };
                }
            }

            var aggregation = new ColumnAggregation(id, fieldId)
            {
                Title = series.Appearance.Caption,
                Level = series.Level,
                Index = index,
                OriginalId = "" + series.SeriesId,
                RollUpMethod = NormalizeRollUp(series.RollUpMethod),
                AbsentValuesFillType = series.DataDefinition.AbsentValuesFillType,
                FixedValue = series.DataDefinition.AbsentFixedValue,
                IsMandatory = series.DataDefinition.IsMandatory,
                Translation = TranslationOptions.TranslationTableOrNull(
                    mappingLink?.TranslationTable?.ObjectId(),
                    (series as TTRecordSeries)?.TTAttributeName
                ),
                Visible = visible
            };

            // A series filter is ANDed with any result filter already on the column, or becomes
            // the filter when there is none.
            if (series.DataDefinition.HasFilterItem())
            {
                FilterValue filterValue = series.DataDefinition.FilterItem.GetFilterValue();
                aggregation.ResultFilter = aggregation.ResultFilter != null
                    ? filterValue.And(aggregation.ResultFilter)
                    : filterValue;
            }

            return aggregation;
        }

        /// <summary>
        /// Fills the shared settings of a metric column. The series must carry a DataDefinition, or
        /// ArgumentException is thrown. Settings are taken from the series definition, except
        /// sub-aggregations, which also use the outer dataDefinition.
        /// </summary>
        private static void InitFieldsFromSeries(ColumnAggregation aggregation, MetricSeries series, BaseDataDefinition dataDefinition, DateTimeInterval interval)
        {
            if (aggregation == null)
            {
                throw new ArgumentNullException(nameof(aggregation));
            }

            if (series == null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            if (dataDefinition == null)
            {
                throw new ArgumentNullException(nameof(dataDefinition));
            }

            if (interval == null)
            {
                throw new ArgumentNullException(nameof(interval));
            }

            if (series.DataDefinition == null)
            {
                throw new ArgumentException("series.DataDefinition == null", nameof(series));
            }

            AutoMetricReference autoMetricReference = series.Metric as AutoMetricReference;
            SeriesDataDefinition seriesDefinition = series.DataDefinition;

            aggregation.OriginalId = "" + series.SeriesId;

            // Auto metrics roll up with the statement type of their own aggregation; all other
            // metrics use DocumentKey.
            aggregation.RollUpMethod = new RecordRollUpMethod(
                (autoMetricReference != null)
                    ? autoMetricReference.Aggregation.ToStatementType()
                    : EStatementType.DocumentKey
            );
            aggregation.IsMandatory = seriesDefinition.IsMandatory;
            aggregation.AbsentValuesFillType = seriesDefinition.AbsentValuesFillType;
            aggregation.FixedValue = seriesDefinition.AbsentFixedValue;

            aggregation.HistoryIntervalShift = GetHistoryIntervalShift(seriesDefinition, interval);
            aggregation.HistoryDelta = seriesDefinition.DisplayHistoricDelta;
            aggregation.HistoryDeltaFromOriginal = seriesDefinition.HistoryDeltaFromOriginal;
            aggregation.HistoryPercentFromOriginal = seriesDefinition.HistoryPercentFromOriginal;
            aggregation.HistoryPercent = seriesDefinition.DisplayHistoricDataAsPercentage;

            aggregation.Cumulative = seriesDefinition.Cumulative;
            aggregation.IsPercentileRank = seriesDefinition.CalculatePercentileRank;

            aggregation.MovingAveragePeriod = GetMovingAverage(seriesDefinition);

            // The summary type is passed only when UseSummary is on; otherwise it is null,
            // whatever SummaryType holds.
            aggregation.SummaryType = seriesDefinition.UseSummary ? (ESummaryType?)seriesDefinition.SummaryType : null;
            aggregation.ShowAsTrendline = seriesDefinition.Trendline;
            aggregation.TrendlineProjection = seriesDefinition.TrendlineProject;

            aggregation.CellPaintingItems = GetCellPaintingItems(seriesDefinition);

            // The flags of both definitions are ORed, and a table entry is kept only when every
            // bit of its key is present. For example, Key on the data definition and Count on the
            // series give {Key, Count}. The set is wrapped read-only.
            aggregation.SubAggregations = AggregationKindsBySubAggregationModes
                .Select(item => new { item, modes = dataDefinition.AggregationMode | series.DataDefinition.AggregationMode })
                .Where(a => (a.modes & a.item.Key) == a.item.Key)
                .Select(a => a.item.Value)
                .ToHashSet()
                .AsReadOnly();
        }

        /// <summary>
        /// Returns how far back history is read. The result is null when history is off, the fixed
        /// HistoryDuration when PreviousPeriod is off, and otherwise the length of the current
        /// interval.
        /// </summary>
        private static DateTimeDuration GetHistoryIntervalShift(SeriesDataDefinition definition, DateTimeInterval interval)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            if (interval == null)
            {
                throw new ArgumentNullException(nameof(interval));
            }

            if (!definition.ShowHistory)
            {
                return null;
            }

            if (!definition.PreviousPeriod)
            {
                return definition.HistoryDuration;
            }

            // The interval length is expressed in whole seconds, so a one-day interval gives 86400
            // Second1 units. The int cast drops any fraction, turning 1.9 seconds into 1.
            return new DateTimeDuration((int) interval.Duration.TotalSeconds, ETimeInterval.Second1);
        }

        public static FilterValue GetFilterValue(this FilterItem filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }
            return GetFilterValue(filter.OperatorType, filter.Values);
        }

        public static FilterValue GetFilterValue(this DimensionFilterValues filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }
            return GetFilterValue(filter.FilterType, filter.GetIds());
        }

        /// <summary>
        /// Builds a filter value from raw values. Each value that SqlHelper classes as binary is
        /// replaced by its ToString() text, with null kept as null. Other values pass unchanged,
        /// and FilterValue.PrepareValues formats the sequence for the filter type.
        /// </summary>
        public static FilterValue GetFilterValue(EFilterType filterType, IEnumerable<object> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            var formattedValues = FilterValue.PrepareValues(
                filterType,
                values.Select(
                    value => SqlHelper.GetSqlDbType(value) != DbType.Binary
                        ? value
                        : value?.ToString()
                )
            );

            return new FilterValue(filterType, formattedValues);
        }

        /// <summary>
        /// Treats a filter as empty when the filter is null, its Values are null, or its operator
        /// is None. A non-null but empty Values collection with a real operator does not count as
        /// empty here.
        /// </summary>
        public static bool IsNullOrEmtpy(this FilterItem filter)
        {
            return filter?.Values == null || filter.OperatorType == EFilterType.None;
        }

        public static bool IsNullOrEmtpy(this DimensionFilterValues filter)
        {
            return filter?.Values == null || filter.FilterType == EFilterType.None;
        }

        /// <summary>
        /// A definition has a filter when its FilterItem is not empty under the rule above; the
        /// definition itself must be non-null.
        /// </summary>
        public static bool HasFilterItem(this BaseDataDefinition dataDefinition)
        {
            if (dataDefinition == null)
            {
                throw new ArgumentNullException(nameof(dataDefinition));
            }
            return !dataDefinition.FilterItem.IsNullOrEmtpy();
        }

        public static bool HasFilterItem(this SeriesDataDefinition dataDefinition)
        {
            if (dataDefinition == null)
            {
                throw new ArgumentNullException(nameof(dataDefinition));
            }
            return !dataDefinition.FilterItem.IsNullOrEmtpy();
        }

        /// <summary>
        /// Picks the financial-year start month by precedence. Calendar years use the fixed
        /// default. Otherwise a start id found among the session's starts is used. A missing or
        /// unknown id falls back to the session default. The first day of the week always comes
        /// from the session date format.
        /// </summary>
        public static CalendarOptions GetCalendar(this TimeSettings timeSettings, SessionDocuments sessionDocuments)
        {
            if (timeSettings == null)
            {
                throw new ArgumentNullException(nameof(timeSettings));
            }

            if (sessionDocuments == null)
            {
                throw new ArgumentNullException(nameof(sessionDocuments));
            }

            int financialYearStart =
                timeSettings.UseCalendarYear
                    ? FinancialYear.DefaultFinancialYearStart
                    : timeSettings.FinancialYearStartId.HasValue
                        && sessionDocuments.FinancialYearStarts.TryGetValue(timeSettings.FinancialYearStartId.Value, out int chosenStart)
                    ? chosenStart
                    : sessionDocuments.DefaultFinancialYearStart;

            return new CalendarOptions(financialYearStart, sessionDocuments.DateTimeFormat.FirstDayOfWeek);
        }

        /// <summary>
        /// Returns the moving-average period only when the feature is on and the period is usable.
        /// A null, zero-count, empty or undefined-type period gives null, so a zero period means no
        /// moving average rather than a failure.
        /// </summary>
        private static DateTimeDuration GetMovingAverage(SeriesDataDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            if (!definition.MovingAverage)
            {
                return null;
            }

            var duration = definition.MovingAveragePeriod;
            if (duration == null || duration.IntervalCount == 0 || duration.IsEmpty || duration.IntervalType == ETimeInterval.Undefined)
            {
                return null;
            }

            return duration;
        }

        /// <summary>
        /// Copies painting rules into column items. A null list gives null and an empty list gives
        /// an empty read-only list. Enum values are stored as ints, and IconAlign becomes a flag
        /// that is true only for Left.
        /// </summary>
        private static ReadOnlyCollection<ColumnAggregationCellPaintingItem> GetCellPaintingItems(SeriesDataDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            if (definition.CellPaintingItems == null)
            {
                return null;
            }

            ColumnAggregationCellPaintingItem completeCellPaintingItem(CellPaintingItem item)
            {
                return new ColumnAggregationCellPaintingItem()
                {
                    SeriesId = item.SeriesId,
                    FilterType = (int) item.FilterType,
                    SeriesPaintingType = (int) item.SeriesPaintingType,
                    Value = item.Value,
                    Color = item.Color,
                    BackgroundColor = item.BackgroundColor,
                    WholeRow = item.WholeRow,
                    Icon = item.Icon,
                    IconOnly = item.IconOnly,
                    AlignIconToLeft = item.IconAlign == ELeftRight.Left
                };
            }

            return definition.CellPaintingItems.Select(completeCellPaintingItem).ToList().AsReadOnly();
        }

        /// <summary>
        /// Only maps to Less and More maps to More. Any other fill type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static DrillDownFilterType ToDrillDownFilterType(this EDrillDownFillType direction)
        {
            switch (direction)
            {
                case EDrillDownFillType.Only:
                    return DrillDownFilterType.Less;
                case EDrillDownFillType.More:
                    return DrillDownFilterType.More;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }
    }
}
