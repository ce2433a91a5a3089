/*
 * Converts project documents (metric, record and translation-table series, drill-downs, filter
 * items and geo layer settings) into the column-level request objects ColumnAggregation,
 * ColumnDrillDown, FilterValue and MapSeriesOptions. Metric series are resolved to their backing
 * document by reference kind, and InitFieldsFromSeries then copies the data-definition settings
 * onto the column. Record series whose field path cannot be resolved or mapped become placeholder
 * columns marked Fake. The public GetDrillDown picks a private overload by runtime type, and
 * filter items are cut down to the number of operands their operator uses. The class holds no
 * state, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.DatabaseRepository;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DataService.ResponseConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.Scope;
using Ixbedor.Insight.Node.Analyzer;
using Ixbedor.Insight.Node.Analyzer.StatAnalyzers;

namespace WcfDataService.Code
{
    /// <summary>
    /// Stateless static class; every member is static and most are extension methods on document
    /// types.
    /// </summary>
    public static class InterfaceConvert
    {
        #region Series

        /// <summary>
        /// Gets the drill down.
        /// </summary>
        /// <param name="drillDown">The drill down.</param>
        /// <param name="objectId">The object id.</param>
        /// <param name="series">The series.</param>
        /// <param name="translationTableId">The translation table id.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">drillDown</exception>
        private static ColumnScopeDrillDown GetDrillDown(this DimensionDrillDown drillDown, ObjectId? objectId,
            ColumnAggregation series = null, Guid? translationTableId = default(Guid?))
        {
            // The extension receiver can be null when called as a static method, so it is checked
            // explicitly.
            if (drillDown == null)
            {
                throw new ArgumentNullException("drillDown");
            }

            // Only geo drill-downs carry a layer, so only they produce map options; for other
            // dimension drill-downs the cast yields null and MapOptions stays null.
            GeoDrillDown geoDrillDown = drillDown as GeoDrillDown;
            // A missing objectId becomes the default ObjectId rather than failing.
            var columnDrillDown = new ColumnScopeDrillDown(drillDown.Id, objectId.GetValueOrDefault());
            columnDrillDown.OriginalId = drillDown.Id;
            // The series is attached only when the drill-down sorts by series values; otherwise it
            // is left null.
            columnDrillDown.SourceSeries = drillDown.SortParameter.IsSortedBySeries() ? series : null;
            // A null translation table is stored as Guid.Empty, the same "none" value that the
            // aggregation builders use.
            columnDrillDown.TranslationTableId = translationTableId ?? Guid.Empty;
            columnDrillDown.MapOptions = geoDrillDown != null
                ? new MapDrillDownOptions(geoDrillDown.LayerId, geoDrillDown.ByName)
                : null;

            return columnDrillDown;
        }

        /// <summary>
        /// Gets the drill down.
        /// </summary>
        /// <param name="drillDown">The drill down.</param>
        /// <param name="objectId">The object id.</param>
        /// <param name="series">The series.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">drillDown</exception>
        private static ColumnTimeDrillDown GetDrillDown(this TimeDrillDown drillDown, ObjectId? objectId,
            ColumnAggregation series = null)
        {
            if (drillDown == null)
            {
                throw new ArgumentNullException("drillDown");
            }

            // Time drill-downs are keyed by their frequency instead of their id, so OriginalId is
            // the only place the document id is kept.
            ColumnTimeDrillDown columnDrillDown = new ColumnTimeDrillDown(drillDown.Frequency, objectId.GetValueOrDefault());
            columnDrillDown.OriginalId = drillDown.Id;
            columnDrillDown.SourceSeries = drillDown.SortParameter.IsSortedBySeries() ? series : null;

            return columnDrillDown;
        }

        /// <summary>
        /// Gets the drill down.
        /// </summary>
        /// <param name="drillDown">The drill down.</param>
        /// <param name="objectId">The object id.</param>
        /// <param name="series">The series.</param>
        /// <param name="translationTableId">The translation table id.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">drillDown</exception>
        public static ColumnDrillDown GetDrillDown(this BaseDrillDown drillDown, ObjectId? objectId = null,
            ColumnAggregation series = null, Guid? translationTableId = null)
        {
            if (drillDown == null)
            {
                throw new ArgumentNullException("drillDown");
            }

            // Dimension drill-downs are tested before time drill-downs; the typed local makes the
            // call resolve to the more specific private overload instead of recursing into this
            // one.
            DimensionDrillDown dimensionDrillDown = drillDown as DimensionDrillDown;
            if (dimensionDrillDown != null)
            {
                return dimensionDrillDown.GetDrillDown(objectId, series, translationTableId);
            }

            TimeDrillDown timeDrillDown = drillDown as TimeDrillDown;
            if (timeDrillDown != null)
            {
                return timeDrillDown.GetDrillDown(objectId, series);
            }

            // Any other BaseDrillDown subtype yields null, so callers must handle a null result.
            return null;
        }

        /// <summary>
        /// Gets the series.
        /// </summary>
        /// <param name="series">The series.</param>
        /// <param name="project">The project.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">series</exception>
        /// <exception cref="System.ArgumentException">series.DataDefinition == null;series</exception>
        public static ColumnAggregation GetAggregation(this MetricSeries series, Project project, GeoLayerDetails geo = null)
        {
            if (series == null)
            {
                throw new ArgumentNullException("series");
            }

            ColumnAggregation aggregation;
            // Three kinds of reference are handled: metric groups become a MetricGroupColumn, auto
            // metrics point at a record plus one of its fields, and everything else is looked up
            // as a plain metric.
            if (series.IsMetricGroupSeries())
            {
                MetricGroupDocument doc = project.MetricGroups[series.Metric];
                ObjectId id = ObjectId.MetricGroup(doc);

                aggregation = new MetricGroupColumn(id);
            }
            else if (series.IsAutoMetric())
            {
                RecordDocument doc = project.Records[series.Metric];
                ObjectId id = ObjectId.Record(doc);
                // The cast throws InvalidCastException if the reference is not an
                // AutoMetricReference; FieldId selects the record field that is aggregated.
                AutoMetricReference metric = (AutoMetricReference) series.Metric;
                aggregation = new ColumnAggregation(id, metric.FieldId);
            }
            else
            {
                Metric doc = project.Metrics[series.Metric];
                ObjectId id = ObjectId.Metric(doc);

                aggregation = new ColumnAggregation(id);
            }
            // Title is set here because InitFieldsFromSeries does not touch it; that call also
            // throws if the series has no DataDefinition.
            aggregation.Title = series.Appearance.Caption;
            InitFieldsFromSeries(aggregation, series, geo);
            return aggregation;
        }

        /// <summary>
        /// Gets the aggregation.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="series">The series.</param>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">
        /// project
        /// or
        /// series
        /// or
        /// series
        /// </exception>
        public static ColumnAggregation GetAggregation(this Project project, TTSeries series, int index)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (series == null)
            {
                throw new ArgumentNullException("series");
            }
            // An empty attribute name is rejected with ArgumentNullException as well, not only a
            // null one.
            if (String.IsNullOrEmpty(series.TTAttributeName))
            {
                throw new ArgumentNullException("series", "String.IsNullOrEmpty(series.TTAttributeName)");
            }

            // A series without a translation table gives a null table and therefore Guid.Empty
            // further down.
            var table = series.TranslationTable != null ? project.TranslationTables[series.TranslationTable] : null;
            // Every translation-table series shares this constant column name; they are told apart
            // by OriginalId, Index and TranslationTableFieldName. Roll-up is always Sum, and
            // DataDefinition is dereferenced without a check.
            ColumnAggregation aggregation =
                new ColumnAggregation("TTSeires_A010487E_3F56_4DF7_BD64_9C40FFD4BBA7")
                {
                    Level = series.Level,
                    Index = index,
                    OriginalId = series.SeriesId.ToString(),
                    Title = series.Appearance.Caption,
                    RollUpMethod = new RecordRollUpMethod(EStatementType.Sum),
                    IsMandatory = series.DataDefinition.IsMandatory,
                    AbsentValuesFillType = series.DataDefinition.AbsentValuesFillType,
                    FixedValue = series.DataDefinition.AbsentFixedValue,
                    TranslationTableId = (table == null ? Guid.Empty : table.Id),
                    TranslationTableFieldName = series.TTAttributeName

                };

            return aggregation;
        }

        /// <summary>
        /// Builds the column for a record series. A field path that is set but does not resolve to
        /// a mapped item produces a Fake placeholder; otherwise the result is a full column with
        /// translation table, map options and filter.
        /// </summary>
        public static ColumnAggregation GetAggregation(this Project project, RecordSeries series, RecordDocument record, int index, bool visible = true, GeoLayerDetails geo = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (series == null)
            {
                throw new ArgumentNullException("series");
            }
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }

            // Item and link are both needed for a real column: the item gives the column name and
            // translation table, and the link shows that the field is mapped.
            DimensionItem item = record.Items.GetItemOrDefault(series.FieldPath);
            MappingLink link = item != null ? record.FindLink(item.Id) : null;
            // With a resolved item the column is named by the item id, otherwise by the caption.
            // For example, an item that exists but has no link still gives a Fake column named by
            // item.Id.
            string name = item != null ? item.Id : series.Appearance.Caption;
            // An empty FieldPath skips this branch and builds a full column named by the caption.
            // The placeholder carries no level, translation table, map options or filter.
            if (!String.IsNullOrEmpty(series.FieldPath) && (item == null || link == null))
            {
                return new ColumnAggregation(ObjectId.Create(record), name)
                {
                    Fake = true,
                    Title = series.Appearance.Caption,
                    RollUpMethod = series.RollUpMethod,
                    Index = index,
                    Visible = visible
                };
            }
            
            // The translation table comes only from the resolved item, never from the series.
            var table = item != null && item.TranslationTable != null ? project.TranslationTables[item.TranslationTable] : null;
            ColumnAggregation aggregation =
                new ColumnAggregation(ObjectId.Create(record), name)
                {
                    Title = series.Appearance.Caption,
                    Level = series.Level,
                    Index = index,
                    OriginalId = series.SeriesId.ToString(),
                    RollUpMethod = series.RollUpMethod,
                    AbsentValuesFillType = series.DataDefinition.AbsentValuesFillType,
                    FixedValue = series.DataDefinition.AbsentFixedValue,
                    IsMandatory = series.DataDefinition.IsMandatory,
                    TranslationTableId = (table == null ? Guid.Empty : table.Id),
                    Visible = visible,
                    MapOptions = GetMapSeriesOptions(series, geo)
                };

            var mapOptions = aggregation.MapOptions;
            // A country field given as a mapped id is rewritten to the id of the record field it
            // links to; when no link is found, the options from GetMapSeriesOptions are kept
            // unchanged.
            if (mapOptions != null && !String.IsNullOrEmpty(mapOptions.CountryField))
            {
                MappingLink countryLink = record.FindLink(mapOptions.CountryField);
                if (countryLink != null)
                {
                    string countryFieldPath = countryLink.Field(record).Id;
                    aggregation.MapOptions = new MapSeriesOptions(mapOptions.PinLoctionZip, countryFieldPath, mapOptions.ReferenceCountryByName);
                }
            }

            // Filters are keyed by column name. When an entry for this name already exists, the
            // series filter is ANDed with it so that neither condition is lost; otherwise the
            // series filter is stored alone.
            if (series.DataDefinition.HasFilterItem())
            {
                FilterValue current;
                aggregation.Filters[aggregation.Name] = aggregation.Filters.TryGetValue(aggregation.Name, out current)
                    ? series.DataDefinition.FilterItem.GetFilterValue().And(current)
                    : series.DataDefinition.FilterItem.GetFilterValue();
            }

            return aggregation;
        }

        /// <summary>
        /// Copies the data-definition settings of a metric series onto an already created
        /// aggregation; it fills everything except Title and the identity passed to the
        /// constructor.
        /// </summary>
        private static void InitFieldsFromSeries(ColumnAggregation aggregation, MetricSeries series, GeoLayerDetails geo = null)
        {
            if (aggregation == null)
            {
                throw new ArgumentNullException("aggregation");
            }
            if (series == null)
            {
                throw new ArgumentNullException("series");
            }
            if (series.DataDefinition == null)
            {
                throw new ArgumentException("series.DataDefinition == null", "series");
            }

            // The cast is null for metric and metric-group references, which then fall back to a
            // Sum roll-up.
            AutoMetricReference autoMetricReference = series.Metric as AutoMetricReference;
            SeriesDataDefinition definition = series.DataDefinition;

            aggregation.OriginalId = series.SeriesId.ToString();
            aggregation.RollUpMethod = new RecordRollUpMethod(autoMetricReference != null
                ? autoMetricReference.Aggregation.ToStatementType()
                : EStatementType.Sum);
            aggregation.IsMandatory = definition.IsMandatory;
            aggregation.AbsentValuesFillType = definition.AbsentValuesFillType;
            aggregation.FixedValue = definition.AbsentFixedValue;
            // The history shift is applied only when ShowHistory is on; otherwise it is null even
            // if HistoryDuration is set.
            aggregation.HistoryIntervalShift = definition.ShowHistory ? definition.HistoryDuration : null;
            aggregation.HistoryDelta = definition.DisplayHistoricDelta;
            aggregation.HistoryDeltaFromOriginal = definition.HistoryDeltaFromOriginal;
            aggregation.HistoryPercentFromOriginal = definition.HistoryPercentFromOriginal;
            aggregation.HistoryPercent = definition.DisplayHistoricDataAsPercentage;
            aggregation.Cumulative = definition.Cumulative;
            // Null when the moving average is off or its period is unusable; see GetMovingAverage.
            aggregation.MovingAveragePeriod = GetMovingAverage(definition);

            // The cast is needed so that both branches of the conditional share a nullable type;
            // turning UseSummary off clears SummaryType.
            aggregation.SummaryType = definition.UseSummary ? (Nullable<ESummaryType>)definition.SummaryType : null;
            aggregation.ShowAsTrendline = definition.Trendline;
            aggregation.TrendlineProjection = definition.TrendlineProject;
            aggregation.CellPaintingItems = GetCellPaintingItems(definition);
            aggregation.MapOptions = GetMapSeriesOptions(series, geo);
        }

        /// <summary>
        /// Returns map options only when a geo layer is supplied and the series is tied to it.
        /// </summary>
        private static MapSeriesOptions GetMapSeriesOptions(BaseSeries series, GeoLayerDetails geo)
        {
            if (series == null)
            {
                throw new ArgumentNullException("series");
            }
            if (geo == null)
            {
                return null;
            }
            RecordSeries recordSeries = series as RecordSeries;
            // A record series qualifies only when its field path equals the layer's location id;
            // metric series always qualify; any other series type gets no options.
            if ((recordSeries != null && recordSeries.FieldPath != geo.GeoLayerLocationId)
                || (recordSeries == null && !(series is MetricSeries)))
            {
                return null;
            }

            // The pin type is reduced to a flag: true for zip-code pins, false for every other pin
            // type.
            bool pinLocationZip = geo.PinLocationType == EPinLocationType.ZipCode;
            return new MapSeriesOptions(pinLocationZip, geo.CountryFieldPath, geo.ReferenceCountryByName);
        }

        /// <summary>
        /// Gets the filter value.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public static FilterValue GetFilterValue(this FilterItem filter)
        {
            // The filter is dereferenced without a null check, so callers test it first with
            // IsNullOrEmtpy, as HasFilterItem does.
            object[] fixedValues = GetFixedVaulesLenght(filter.OperatorType, filter.Values);
            return new FilterValue(filter.OperatorType, fixedValues);
        }

        /// <summary>
        /// Gets the filter value.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public static FilterValue GetFilterValue(this DimensionFilterValues filter)
        {
            object[] fixedValues = GetFixedVaulesLenght(filter.FilterType, filter.GetIds());
            return new FilterValue(filter.FilterType, fixedValues);
        }

        /// <summary>
        /// Gets the fixed vaules lenght.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        private static object[] GetFixedVaulesLenght(EFilterType type, IEnumerable<object> values)
        {
            // For example, Between with [1, 5, 9] keeps [1, 5], IsGreaterThan with [3, 7] keeps
            // [3], and In keeps all three. Take returns fewer items without error when the list is
            // shorter.
            switch (type)
            {
                case EFilterType.Between:
                    return values.Take(2).ToArray();
                case EFilterType.IsGreaterThan:
                case EFilterType.IsGreaterThanOrEqualTo:
                case EFilterType.IsLessThan:
                case EFilterType.IsLessThanOrEqualTo:
                case EFilterType.Contains:
                case EFilterType.DoesNotContain:
                case EFilterType.StartsWith:
                case EFilterType.DoesNotStartWith:
                case EFilterType.EndsWith:
                case EFilterType.DoesNotEndWith:
                case EFilterType.IsNull:
                case EFilterType.IsNotNull:
                    return values.Take(1).ToArray();
                case EFilterType.IsEqualTo:
                case EFilterType.IsNotEqualTo:
                case EFilterType.In:
                case EFilterType.NotIn:
                    return values.ToArray();
            }
            // Reached for None and any other unlisted operator, which keep every value.
            return values.ToArray();
        }

        /// <summary>
        /// Determines whether [is null or empty value].
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public static bool IsNullOrEmtpy(this FilterItem filter)
        {
            // An empty but non-null Values collection does not count as empty here; only a null
            // filter, null Values or the None operator do.
            return filter == null ||
                filter.Values == null ||
                filter.OperatorType == EFilterType.None;
        }

        /// <summary>
        /// Determines whether [is null or empty value].
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public static bool IsNullOrEmtpy(this DimensionFilterValues filter)
        {
            return filter == null ||
                filter.Values == null ||
                filter.FilterType == EFilterType.None;
        }

        /// <summary>
        /// Determines whether [has filter item].
        /// </summary>
        /// <param name="dataDefinition">The data definition.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">dataDefinition</exception>
        public static bool HasFilterItem(this BaseDataDefinition dataDefinition)
        {
            if (dataDefinition == null)
            {
                throw new ArgumentNullException("dataDefinition");
            }
            // A null FilterItem yields false instead of throwing, because the extension method
            // tests its own receiver for null.
            return !dataDefinition.FilterItem.IsNullOrEmtpy();
        }

        /// <summary>
        /// Determines whether [has filter item].
        /// </summary>
        /// <param name="dataDefinition">The data definition.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">dataDefinition</exception>
        public static bool HasFilterItem(this SeriesDataDefinition dataDefinition)
        {
            if (dataDefinition == null)
            {
                throw new ArgumentNullException("dataDefinition");
            }
            return !dataDefinition.FilterItem.IsNullOrEmtpy();
        }

        private static DateTimeDuration GetMovingAverage(SeriesDataDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }
            // Null means no moving average; the aggregation takes this directly as
            // MovingAveragePeriod.
            if (!definition.MovingAverage)
            {
                return null;
            }

            DateTimeDuration duration = definition.MovingAveragePeriod;
            // A period such as zero months, an empty duration or an unknown interval type is
            // treated like a disabled moving average.
            if (duration == null || duration.IntervalCount == 0 || duration.IsEmpty ||
                duration.IntervalType == ETimeInterval.Unknown)
            {
                return null;
            }
            return duration;
        }

        private static ReadOnlyCollection<ColumnAggregationCellPaintingItem> GetCellPaintingItems(SeriesDataDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException("definition");
            }
            if (definition.CellPaintingItems == null)
            {
                return null;
            }

            // Enum values are stored as ints, and the left/right icon alignment becomes a single
            // flag that is true only for Left.
            var items =
                definition.CellPaintingItems.Select(
                    item =>
                        new ColumnAggregationCellPaintingItem
                        {
                            SeriesId = item.SeriesId,
                            FilterType = (int)item.FilterType,
                            SeriesPaintingType = (int)item.SeriesPaintingType,
                            Value = item.Value,
                            Color = item.Color,
                            BackgroundColor = item.BackgroundColor,
                            WholeRow = item.WholeRow,
                            Icon = item.Icon,
                            IconOnly = item.IconOnly,
                            AlignIconToLeft =  item.IconAlign == ELeftRight.Left
                        });

            // ToList runs the deferred Select once, so the read-only collection holds a fixed set
            // of items and does not rebuild them on each enumeration.
            return items.ToList().AsReadOnly();
        }

        #endregion

        /// <summary>
        /// Left maps to parents-then-children and Right to children-then-parents; every other value
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static DrillDownFilterType ToDrillDownFilterType(this EDrillDownFillType direction)
        {
            switch (direction)
            {
                case EDrillDownFillType.Left:
                    return DrillDownFilterType.DrillParentsChildren;
                case EDrillDownFillType.Right:
                    return DrillDownFilterType.DrillChildrenParents;
                default:
                    throw new ArgumentOutOfRangeException("direction", direction, null);
            }
        }

        /// <summary>
        /// Only pin requests carry geo layer details; a null request or any other request type
        /// returns null, which makes the map-option builders return no options.
        /// </summary>
        public static GeoLayerDetails GeoLayerDetails(this DataRequestConfiguration request)
        {
            var pinRequest = request as PinRequestConfiguration;
            return pinRequest == null ? null : pinRequest.LayerDetails;
        }
    }
}
