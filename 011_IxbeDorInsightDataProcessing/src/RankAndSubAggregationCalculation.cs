/*
 * Post-processes query result rows for rank and sub-aggregation columns by replacing each row's
 * cells with values from per-column calculators. Rows are first grouped by their parent drill-down
 * path, meaning every drill-down except the last. The groups go to a subclass's CreateCalculator
 * once per column. Each output row then gets one cell per column, in Columns order. ColumnInfo
 * holds the per-column settings, BaseSeriesCalculator reads a column's source cell, and
 * DimensionComparer adapts a type-specific comparer for dimension values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
    public abstract class RankAndSubAggregationCalculation
    {
        /// <summary>
        /// Serves as the key comparer when rows are grouped by their parent drill-down path.
        /// </summary>
        protected static readonly IEqualityComparer<ICollection<ResultDrillDown>> ResultDrillDownCollectionComparer = Comparers.Collection<ResultDrillDown>(null);

        /// <summary>
        /// The calculator for one column receives every row group at once, so its cell values can
        /// depend on sibling rows.
        /// </summary>
        protected abstract BaseSeriesCalculator CreateCalculator(ColumnInfo column, IEnumerable<IGrouping<ICollection<ResultDrillDown>, ResultRow>> rowGroups, LogWriter log);

        protected RankAndSubAggregationCalculation(IReadOnlyList<ColumnInfo> columns, LogWriter log = null)
        {
            if (columns == null) throw new ArgumentNullException(nameof(columns));
            Columns = columns;
            Log = log;
        }

        private LogWriter Log { get; set; }

        protected IReadOnlyList<ColumnInfo> Columns { get; set; }

        /// <summary>
        /// The metadata service is created once here and shared by every call of the returned
        /// function, which maps a series to dimension metadata keyed by drill-down count.
        /// </summary>
        protected static Func<QuerySeries, IDictionary<int, DimensionMetadata>> GetDimensionMetadataFunction(ObjectQueryParameters parameters, Project project, Func<ObjectQueryParameters, IEnumerable<QueryDrillDown>, QuerySeries, ObjectMetadata, MetadataType> getMetadata)
        {
            var metadataService = MetadataService.Create(project);
            return series =>
            {
                var objectId = series.Source.ObjectId;
                var objectMetadata = metadataService[project.SourceId, objectId];
                // An unnamed source is treated as a metric object and uses its value metadata, so
                // the cast throws for any other kind of object metadata.
                var sourceMetadata = series.Source.HasName ? objectMetadata.Fields[series.Source.Name] : ((MetricObjectMetadata)objectMetadata).Value;

                // The appended empty list adds the entry for count 0. When a drill-down list's
                // nullable metadata type differs from the source type, a copy of the source
                // metadata with that type is built; otherwise the source metadata is reused.
                return parameters.DrillDowns.Iters()
                    .Concat(Sequence.EmptyReadOnlyList<QueryDrillDown>())
                    .Select(drillDowns => new { drillDowns, metadataType = getMetadata(parameters, drillDowns, series, objectMetadata).WithIsNullable(true) })
                    .Select(a => new { item = a, dimension = a.metadataType != sourceMetadata.Type ? new DimensionMetadata(sourceMetadata.Key, sourceMetadata.Name, sourceMetadata.DbName, a.metadataType, sourceMetadata.Kind, sourceMetadata.Translation, sourceMetadata.Filter, null, false, false) : sourceMetadata })
                    .Select(a => Pair.Create(a.item.drillDowns.Count, a.dimension)).ToDictionary(comparer: null);
            };
        }

        /// <summary>
        /// The input is returned untouched when no column needs calculation or source is null, and
        /// the materialized rows are returned when they are empty. Calculators are built eagerly,
        /// but the output rows are produced lazily.
        /// </summary>
        public IEnumerable<ResultRow> CalculateResultRows(IEnumerable<ResultRow> source)
        {
            if (!Columns.Any(column => column.HasCalculations) || source == null)
            {
                return source;
            }

            var rows = source.AsCollection();
            if (!rows.Any())
            {
                return rows;
            }

            // Example: rows [A, B, C] and [A, B, D] share the key [A, B] and become siblings in
            // one group, while a top-level row [A] is keyed by an empty path.
            ReadOnlyCollection<IGrouping<ICollection<ResultDrillDown>, ResultRow>> rowGroups = rows.GroupBy(row => row.DrillDowns.SkipLast(1).AsCollection(), ResultDrillDownCollectionComparer).ToReadOnlyList();
            IReadOnlyCollection<BaseSeriesCalculator> calculators = CreateCalculators(rowGroups);

            // Each new row keeps its original drill-downs, and its cells come from each
            // calculator's GetCell in Columns order.
            return rows
                .Select(row => new { row, cells = calculators.Select(calculator => calculator.GetCell(row)) })
                .Select(a => new ResultRow(a.row.DrillDowns, a.cells, false));
        }

        /// <summary>
        /// Partitioned variant with the same early returns, where an empty dictionary is also
        /// returned unchanged. A present, non-empty total is replaced by the calculators' total
        /// cells.
        /// </summary>
        public IEnumerable<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>> CalculatePartialRows(ItemSortedDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> source, ref ItemCollection<ResultCell> total)
        {
            if (!Columns.Any(column => column.HasCalculations) || source == null || !source.Any())
            {
                return source;
            }

            // Grouping runs inside each partition before the groups are flattened, so one parent
            // path present in two partitions yields two separate groups.
            ReadOnlyCollection<IGrouping<ICollection<ResultDrillDown>, ResultRow>> rowGroups = source.SelectMany(partialRows => partialRows.Value.GroupBy(row => row.DrillDowns.SkipLast(1).AsCollection(), ResultDrillDownCollectionComparer), (partialRows, rows) => rows).ToReadOnlyList();
            IReadOnlyCollection<BaseSeriesCalculator> calculators = CreateCalculators(rowGroups);

            if (total != null && total.Any())
            {
                // A ref parameter cannot be captured by a lambda, so it is copied to a local
                // first.
                var localTotal = total;
                total = calculators.Select(calculator => calculator.GetTotalCell(localTotal)).AsItemCollection();
            }

            // Partition keys and their order are kept, and only each partition's rows are rebuilt,
            // lazily.
            return source
                .Select(partialRows => new
                {
                    partialRows,
                    rows = partialRows.Value
                        .Select(row => new { row, cells = calculators.Select(calculator => calculator.GetCell(row)) })
                        .Select(a => new ResultRow(a.row.DrillDowns, a.cells, false))
                })
                .Select(a => Pair.Create(a.partialRows.Key, a.rows.AsItemCollection()));
        }

        /// <summary>
        /// Each calculator shares the same row groups and log.
        /// </summary>
        protected IReadOnlyCollection<BaseSeriesCalculator> CreateCalculators(IReadOnlyCollection<IGrouping<ICollection<ResultDrillDown>, ResultRow>> rowGroups)
        {
            return Columns.Select(column => CreateCalculator(column, rowGroups, Log)).ToReadOnlyList();
        }

        /// <summary>
        /// SeriesIndex, taken from ColumnInfo.Index, is the position of this column's cell both in
        /// a row's values and in a total cell collection.
        /// </summary>
        protected abstract class BaseSeriesCalculator
        {
            protected BaseSeriesCalculator(ColumnInfo column, bool isFake, LogWriter log = null)
            {
                if (column == null) throw new ArgumentNullException(nameof(column));
                SeriesIndex = column.Index;
                IsFake = isFake;
                Log = log;
            }

            public abstract ResultCell GetCell(ResultRow row);

            public abstract ResultCell GetTotalCell(ItemCollection<ResultCell> cells);

            public abstract void AddValues(IEnumerable<IGrouping<ICollection<ResultDrillDown>, ResultRow>> rowGroups);

            protected int SeriesIndex { get; set; }

            public bool IsFake { get; private set; }

            protected LogWriter Log { get; set; }


            protected object GetSeriesValue(ResultRow row)
            {
                if (row == null) throw new ArgumentNullException(nameof(row));
                return row.Values[SeriesIndex].Value;
            }

            protected ResultCell GetSeriesCell(ResultRow row)
            {
                if (row == null) throw new ArgumentNullException(nameof(row));
                return row.Values[SeriesIndex];
            }

            protected ResultCell GetSeriesCell(ItemCollection<ResultCell> cells)
            {
                if (cells == null) throw new ArgumentNullException(nameof(cells));
                return cells[SeriesIndex];
            }
        }

        /// <summary>
        /// Built only through the two Create factories, which take the percentile-rank flag and the
        /// sub-aggregations from a query series or from a column aggregation.
        /// </summary>
        protected sealed class ColumnInfo
        {
            private ColumnInfo(int index, IEnumerable<KeyValuePair<int, DimensionMetadata>> dimensionMetadatas, bool isRank, ISet<AggregationKind> subAggregations)
            {
                if (dimensionMetadatas == null) throw new ArgumentNullException(nameof(dimensionMetadatas));
                Index = index;
                DimensionMetadatas = dimensionMetadatas.ToDictionary(comparer: null).ToReadOnly();
                IsRank = isRank;
                // A null set becomes an empty one, so HasCalculations is true only for a rank
                // column or a column with at least one sub-aggregation.
                SubAggregations = subAggregations ?? Sequence.EmptyReadOnlyHashSet<AggregationKind>();
                HasCalculations = IsRank || SubAggregations.Any();
            }

            public int Index { get; private set; }

            public bool IsRank { get; private set; }

            public ISet<AggregationKind> SubAggregations { get; private set; }

            public IReadOnlyDictionary<int, DimensionMetadata> DimensionMetadatas { get; private set; }

            public bool HasCalculations { get; private set; }

            public static ColumnInfo Create(QuerySeries series, int index, IEnumerable<KeyValuePair<int, DimensionMetadata>> dimensionMetadatas)
            {
                return new ColumnInfo(index, dimensionMetadatas, isRank: series.IsPercentileRank, subAggregations: series.SubAggregations);
            }

            public static ColumnInfo Create(ColumnAggregation column, int index, IEnumerable<KeyValuePair<int, DimensionMetadata>> dimensionMetadatas)
            {
                return new ColumnInfo(index, dimensionMetadatas, isRank: column.IsPercentileRank, subAggregations: column.SubAggregations);
            }
        }

        /// <summary>
        /// Adapts the non-generic comparer chosen for a metadata type to IComparer&lt;object&gt;
        /// and passes every comparison to it.
        /// </summary>
        protected sealed class DimensionComparer : IComparer<object>
        {
            public DimensionComparer(MetadataType type)
            {
                Comparer = DimensionComparers.GetComparer(type);
            }

            private IComparer Comparer { get; set; }

            public int Compare(object x, object y)
            {
                return this.Comparer.Compare(x, y);
            }
        }
    }
}
