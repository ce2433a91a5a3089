/*
 * Maps a query's drill-downs, series and weight columns to their positions in rows from a
 * NodeOnDemandRowExtractor, and turns such raw rows into ResultRow objects. The constructor turns
 * each drill-down and series into a ColumnKey and then into a column index through the extractor's
 * ColumnIndexes. It also builds two maps from column index to the metadata type a value must be
 * converted to: one for aggregated rows and one for record-level rows. GetRow reads each
 * drill-down and series of an AggregateLevelsBuilder.Level through the private Get overloads.
 * These pass each value through ConvertIfNeed, which uses the map the level selects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using KPITypeData = IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using ColumnKey = Ixbedor.Insight.Node.NodeOnDemandRowExtractor.ColumnKey;

namespace Ixbedor.Insight.Node
{
    public sealed class NodeOnDemandRowAccessor
    {
        /// <summary>
        /// getMetadata and weights are optional. Without getMetadata, every series is typed against
        /// dbMapping.Metadata. Null or empty weights give an empty WeightsIndexes.
        /// </summary>
        public NodeOnDemandRowAccessor(ObjectQueryParameters parameters, Func<QuerySeries, ColumnKey> getSeriesKey,
            NodeOnDemandRowExtractor extractor, NodeDbMapping dbMapping,
            Func<QuerySeries, ObjectMetadata> getMetadata = null, ISet<ColumnKey> weights = null)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            if (getSeriesKey == null)
                throw new ArgumentNullException(nameof(getSeriesKey));
            if (extractor == null)
                throw new ArgumentNullException(nameof(extractor));
            if (dbMapping == null)
                throw new ArgumentNullException(nameof(dbMapping));

            Extractor = extractor;
            ReadOnlyDictionary<ColumnKey, int> indexes = extractor.ColumnIndexes;

            DimensionMetadataCollection dimensions = dbMapping.Metadata.Dimensions;
            // Process drill-downs keep their own key, timed drill-downs all share the metadata's
            // time column, and any other drill-down uses its dimension id.
            Func<DrillDownKey, ColumnKey> drillDownKey = key =>
                (key.IsProcess)
                    ? ColumnKey.From(key)
                    : new ColumnKey(key.IsTimed ? dbMapping.Metadata.Time.Key : key.DimensionId);
            // Each drill-down's column must exist in the extractor's indexes. The
            // ReadOnlyDictionary indexer throws KeyNotFoundException otherwise, so construction
            // fails early instead of at row time.
            DrillDownIndexes = parameters.DrillDowns.Keys()
                .Select((DrillDownKey item) => new { item, dimensionKey = drillDownKey(item) })
                .Select(a => new { pa = a, index = indexes[a.dimensionKey] })
                .Select(a => Pair.Create(a.pa.item, a.index))
                .ToOrderedDictionary().AsReadOnly();

            // The key for each series is computed once here, and SeriesIndexes below looks it up
            // from this map.
            SeriesKeys = parameters.Serieses.Select((QuerySeries item) => Pair.Create(item, getSeriesKey(item)))
                .ToDictionary().AsReadOnly();
            SeriesIndexes = parameters.Serieses.Select((QuerySeries item) => new { item, dimensionKey = SeriesKeys[item] })
                .Select(a => new { pa = a, index = indexes[a.dimensionKey] })
                .Select(a => Pair.Create(a.pa.item, a.index))
                .ToOrderedDictionary().AsReadOnly();

            // Weight columns are looked up the same way, so each weight key must also be an
            // extracted column.
            if (weights != null && weights.Any())
                WeightsIndexes = weights.Select((ColumnKey item) => Pair.Create(item, indexes[item])).ToOrderedDictionary().AsReadOnly();
            else
                WeightsIndexes = ReadOnlyOrderedDictionary<ColumnKey, int>.Empty;

            // The drill-down list shares this set with each of the other two lists, so each column
            // index gets only one target type per map. The drill-down list is built at once with
            // ToList, so drill-down types win. The
            // series and dimension lists are lazy and only run when the two maps below are built,
            // in that order.
            var added = new HashSet<int>();
            // Only dimension drill-downs are considered. added.Add runs before the field-type
            // checks, so every such column is claimed even when it needs no conversion. A series
            // on the same column can then never replace the drill-down's type with its aggregated
            // type.
            List<KeyValuePair<int, MetadataType>> fromDrillDowns = DrillDownIndexes
                .Where(item => item.Key.IsDimension)
                .Select(item => new { item, dimension = dimensions[item.Key.DimensionId] })
                .Select(a => new { pc = a, fieldType = dbMapping.SourceFieldType(a.item.Key.DimensionId) })
                .Where(a => added.Add(a.pc.item.Value) && a.fieldType != null && a.fieldType != a.pc.dimension.Type)
                .Select(a => Pair.Create(a.pc.item.Value, a.pc.dimension.Type)).ToList();
            // The copy is taken after ToList has filled added. This lets the dimension list see
            // the drill-down columns without seeing columns claimed later by the series list.
            var addedDimensions = new HashSet<int>(added);

            // A series is converted to its type after aggregation under the query's drill-downs,
            // but only when its source field type is known and differs. Here added.Add is checked
            // last, so a column is claimed only when a conversion entry is emitted.
            IEnumerable<KeyValuePair<int, MetadataType>> fromSeries = SeriesIndexes.Keys
                .Select((QuerySeries series) => new { series, dimensionKey = getSeriesKey(series) })
                .Where(a => a.dimensionKey.DimensionId != null)
                .Select(a => new { pk = a, metadata = (getMetadata != null) ? getMetadata(a.series) : dbMapping.Metadata })
                .Select(a => new { pn = a, type = QuerySeriesTypeBuilder.GetTypeAfterAggregation(parameters, parameters.DrillDowns, a.pk.series, a.metadata) })
                .Select(a => new { pr = a, fieldType = dbMapping.SourceFieldType(a.pn.pk.dimensionKey.DimensionId) })
                .Where(a => a.fieldType != null && a.fieldType != a.pr.type)
                .Select(a => new { pu = a, index = indexes[a.pr.pn.pk.dimensionKey] })
                .Where(a => added.Add(a.index))
                .Select(a => Pair.Create(a.index, a.pu.pr.type));

            // Record-level rows hold raw dimension values, so here a series column is converted to
            // its dimension's own type. Series whose key names no known dimension are skipped.
            IEnumerable<KeyValuePair<int, MetadataType>> fromDimensions = SeriesIndexes.Keys
                .Select((QuerySeries series) => new { series, dimensionKey = getSeriesKey(series) })
                .Select(a => new { px = a, dimension = dimensions.GetItemOrDefault(a.dimensionKey.DimensionId) })
                .Where(a => a.dimension != null)
                .Select(a => new { qa = a, fieldType = dbMapping.SourceFieldType(a.px.dimensionKey.DimensionId) })
                .Where(a => a.fieldType != null && a.fieldType != a.qa.dimension.Type)
                .Select(a => new { qd = a, index = indexes[a.qa.px.dimensionKey] })
                .Where(a => addedDimensions.Add(a.index))
                .Select(a => Pair.Create(a.index, a.qd.qa.dimension.Type));

            // Aggregated data. Mapping of column indexes to the type of data in the result.
            ConvertAggregatedResult = fromDrillDowns
                .Concat(fromSeries)
                .ToDictionary().AsReadOnly();

            // Not aggregated data. Mapping of column indexes to the type of data in the result.
            ConvertNotAggregatedResult = fromDrillDowns
                .Concat(fromDimensions)
                .ToDictionary().AsReadOnly();

            // TimeIndex stays null when the mapping has no time or the extractor did not produce
            // the time column.
            int idx;
            ColumnKey timeKey = (dbMapping.HasTime)
                ? new ColumnKey(dbMapping.Metadata.Time.Key)
                : null;
            if (timeKey != null && indexes.TryGetValue(timeKey, out idx))
                TimeIndex = idx;
            DbMapping = dbMapping;
        }

        public ReadOnlyOrderedDictionary<DrillDownKey, int> DrillDownIndexes { get; private set; }

        public ReadOnlyOrderedDictionary<QuerySeries, int> SeriesIndexes { get; private set; }

        public ReadOnlyDictionary<QuerySeries, ColumnKey> SeriesKeys { get; private set; }

        public ReadOnlyOrderedDictionary<ColumnKey, int> WeightsIndexes { get; private set; }

        public NodeOnDemandRowExtractor Extractor { get; private set; }

        public int? TimeIndex { get; private set; }

        public NodeDbMapping DbMapping { get; private set; }

        /// <summary>
        /// Both maps are private and keyed by column index. A column absent from a map is passed
        /// through unchanged by ConvertIfNeed.
        /// </summary>
        ReadOnlyDictionary<int, MetadataType> ConvertAggregatedResult { get; set; }

        ReadOnlyDictionary<int, MetadataType> ConvertNotAggregatedResult { get; set; }

        /// <summary>
        /// Builds one ResultRow from a raw extractor row. It emits drill-downs in the level's
        /// order, then one cell per level series.
        /// </summary>
        public ResultRow GetRow(ItemCollection<object> row, AggregateLevelsBuilder.Level level,
            CalendarOptions calendarOptions = default(CalendarOptions))
        {
            if (level == null)
                throw new ArgumentNullException(nameof(level));

            var drillDowns = new ItemCollection<ResultDrillDown>(level.DrillDowns.Count);
            foreach (DrillDownKey item in level.DrillDowns)
            {
                object value = Get(row, item);
                if (item.IsTimed)
                {
                    // A timed drill-down column is read as a nullable DateTime.
                    DateTime? dateTime = (DateTime?)value;
                    if (dateTime == null)
                    {
                        // Without a time dimension in the mapping, a missing time falls back to
                        // the current moment. With one, the null is kept, so the drill-down
                        // carries no date.
                        dateTime = (!DbMapping.HasTime) ? DateTime.Now : (DateTime?)null;
                    }
                    // A date is snapped to the start of its frequency interval. For example, with
                    // a monthly frequency a mid-month value becomes the first of that month, as
                    // IntervalStart computes it with calendarOptions.
                    if (dateTime.HasValue)
                        dateTime = dateTime.Value.IntervalStart(item.Frequency, calendarOptions);
                    drillDowns.Add(new ResultDrillDown(dateTime, item.Frequency));
                }
                else
                    drillDowns.Add(new ResultDrillDown(value, null));
            }

            // At record level, a series with no source name whose roll-up counts events
            // contributes 1 per record instead of a column value. Other series read their column
            // using the record-level map when ToRecords is set and the aggregated map otherwise.
            ItemCollection<ResultCell> cells = level.Series
                .Select((QuerySeries item) => new { item, isCount = level.ToRecords && (item.Source.HasName == false && !item.RollUpMethod.IsNullOrEmpty() && item.RollUpMethod.RollUpType == KPITypeData.EStatementType.NumberFunctionForEvent) })
                .Select(a => new { a, value = (a.isCount) ? 1 : Get(row, a.item, !level.ToRecords) })
                .Select(a => new ResultCell(a.value, null, null, null))
                .ToItemCollection();

            return new ResultRow(drillDowns, cells, false);
        }

        /// <summary>
        /// With aggregated true the aggregated map is used, otherwise the record-level map.
        /// </summary>
        object ConvertIfNeed(int idx, object value, bool aggregated = true)
        {
            MetadataType type;
            if ((aggregated
                ? ConvertAggregatedResult
                : ConvertNotAggregatedResult).TryGetValue(idx, out type))
            {
                // A null stays null for nullable target types. Any other value, null included for
                // non-nullable types, goes through ValueConverter to the target kind.
                return (type.IsNullable && value == null)
                    ? null: ValueConverter.ConvertValue(value, type.Kind, null);
            }
            return value;
        }

        /// <summary>
        /// Drill-down values always use the aggregated map, because the drill-down entries are
        /// shared by both maps.
        /// </summary>
        Object Get(ItemCollection<object> row, DrillDownKey drillDownKey)
        {
            if (row == null)
                throw new ArgumentNullException(nameof(row));

            int idx = DrillDownIndexes[drillDownKey];
            return ConvertIfNeed(idx, row[idx]);
        }

        /// <summary>
        /// The series must be one of the query's series. Its index comes from SeriesIndexes.
        /// </summary>
        object Get(ItemCollection<object> row, QuerySeries series, bool aggregated = true)
        {
            if (row == null)
                throw new ArgumentNullException(nameof(row));
            if (series == null)
                throw new ArgumentNullException(nameof(series));

            int idx = SeriesIndexes[series];
            return ConvertIfNeed(idx, row[idx], aggregated);
        }
    }
}
