/*
 * Computes, for each query series, the requested sub-aggregations over groups of result rows and
 * attaches them to the matching result cells and to the total cell. Create turns each indexed
 * series into a ColumnInfo with its dimension metadata, and CreateCalculator builds one
 * SubAggregationCalculator per column from the row groups. That calculator prepares one
 * aggregation per sub-aggregation kind for each drill-down depth. AddValues fills a dictionary
 * keyed by drill-down collection, which GetCell and GetTotalCell then read. A column with no
 * sub-aggregations gets a fake calculator that skips all of this and returns plain series cells.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing.Aggregations;

using ResultDrillDownCollection = System.Collections.Generic.ICollection<IxbeDor.Insight.DataProcessing.ResultDrillDown>;
using SubAggragationsDictionary =
    System.Collections.Generic.IReadOnlyDictionary<IxbeDor.Insight.DataProcessing.AggregationKind, object>;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>Calculates SubAggregations</summary>
    /// <exclude/>
    public sealed class SubAggregationCalculation : RankAndSubAggregationCalculation
    {
        #region Constructors/Cleanup
        private SubAggregationCalculation(
                IReadOnlyList<ColumnInfo> columns,
                LogWriter log = null) : base(columns, log)
        { }
        #endregion Constructors/Cleanup

        #region Interface
        public static SubAggregationCalculation Create(
                ObjectQueryParameters parameters,
                Project project,
                LogWriter log = null)
        {
            // Both arguments are required; null fails here, before any metadata lookup is built.
            if (parameters == null) { throw new ArgumentNullException("parameters"); }
            if (project == null) { throw new ArgumentNullException("project"); }

            // The metadata function is built once and reused for every series, and its lambda
            // types each series as it stands after percentile rank.
            var getDimensionMetadata = GetDimensionMetadataFunction(
                    parameters,
                    project,
                    (query, drillDowns, serieses, result) =>
                        QuerySeriesTypeBuilder.GetTypeAfterPercentileRank(query, drillDowns, serieses, result));

            // Each series is numbered by its position in parameters.Serieses. That index is both
            // the column key and the argument used to fetch the series' dimension metadata.
            return new SubAggregationCalculation(
                parameters.Serieses.Indexed().Select(series =>
                    ColumnInfo.Create(
                        series.Key,
                        series.Value,
                        getDimensionMetadata(series.Key))
                ).ToReadOnlyList(),
                log);
        }

        #region RankAndSubAggregationCalculation overrides
        protected override BaseSeriesCalculator CreateCalculator(
            ColumnInfo column,
            IEnumerable<IGrouping<ResultDrillDownCollection, ResultRow>> rowGroups,
            LogWriter log)
        { return SubAggregationCalculator.Create(column, rowGroups, log); }
        #endregion RankAndSubAggregationCalculation overrides
        #endregion Interface

        #region SubAggregationCalculator subclass
        /// <summary>
        /// Aggregations is fixed at construction, while SubAggragations grows as AddValues runs.
        /// GetCell therefore finds results only for groups added before it is called.
        /// </summary>
        private sealed class SubAggregationCalculator : BaseSeriesCalculator
        {
            #region Constructors/Cleanup
            /// <summary>
            /// The base receives the fake flag, which is true exactly when the column requests no
            /// sub-aggregations.
            /// </summary>
            private SubAggregationCalculator(
                ColumnInfo column,
                LogWriter log = null) :
            base(
                column,
                !column.SubAggregations.Any(),
                log)
            {
                if (column == null) { throw new ArgumentNullException("column"); }

                var aggregationFactory = new ResultTableAggregationFactory(log);

                // Builds a two-level lookup. The outer key is the dimension metadata key, which
                // CalculateSubAggregation indexes with a row's drill-down count. The inner map
                // goes from sub-aggregation kind to an aggregation made for that kind and that
                // dimension's metadata. For example, two kinds at depths 1 and 2 yield four
                // aggregations.
                Aggregations = column.DimensionMetadatas.Select(dimension =>
                    Pair.Create(
                        dimension.Key,
                        column.SubAggregations.Select(subAggregation =>
                            new { subAggregation, aggregationKey = new AggregationKey(
                                subAggregation,
                                dimension.Value) })
                        .Select(a => new
                            {
                                a.subAggregation,
                                aggregation = aggregationFactory.GetAggregation(
                                        a.aggregationKey)
                            })
                        .Select(a => Pair.Create(a.subAggregation, a.aggregation))
                        .ToDictionary().ToReadOnly())
                ).ToDictionary().AsReadOnly();

                // Keys are matched by ResultDrillDownCollectionComparer rather than by the
                // collections' default equality, so a key stored from a group and the
                // row.DrillDowns used later in GetCell can find each other.
                SubAggragations = new Dictionary<
                        ResultDrillDownCollection,
                        SubAggragationsDictionary>(
                    ResultDrillDownCollectionComparer);
            }
            #endregion Constructors/Cleanup

            #region Static
            public static SubAggregationCalculator Create(
                    ColumnInfo column,
                    IEnumerable<IGrouping<ResultDrillDownCollection, ResultRow>> rowGroups,
                    LogWriter log = null)
            {
                var calculator = new SubAggregationCalculator(column, log);

                // A fake calculator has no sub-aggregations to compute, so its row groups are
                // never read.
                if (!calculator.IsFake) { calculator.AddValues(rowGroups); }

                return calculator;
            }
            #endregion Static

            #region Properties
            private ReadOnlyDictionary<int, ReadOnlyDictionary<AggregationKind, IAggregation<object>>>
                Aggregations
            { get; set; }

            private IDictionary<ResultDrillDownCollection, SubAggragationsDictionary>
                SubAggragations
            { get; set; }
            #endregion Properties

            #region Base class overrides
            public override void AddValues(IEnumerable<IGrouping<ResultDrillDownCollection, ResultRow>> rowGroups)
            {
                // Each group's rows are turned into series values. The depth used to pick
                // aggregations comes from the first row's own drill-downs, not from the group key,
                // so a group keyed by a shorter or empty list is still aggregated with the
                // metadata of its rows' depth. First throws on an empty group.
                foreach (var c in rowGroups.Select(row => new
                    {
                        row,
                        values = row.Select(GetSeriesValue).ToReadOnlyList()
                    })
                    .Select(a => new
                        {
                            a.row,
                            a.values,
                            sourceDrillDownCount = a.row.First().DrillDowns.Count
                        })
                    .Select(a => new
                        {
                            a.row,
                            drilldowns = a.row.Key.AsCollection(),
                            a.sourceDrillDownCount,
                            a.values
                        })
                    .Select(a => new
                        {
                            a.drilldowns,
                            subAggregations = IsFake ? null : CalculateSubAggregation(a.sourceDrillDownCount, a.values)
                        })
                    .Select(a => new
                        {
                            DrillDowns = a.drilldowns,
                            SubAggregations = a.subAggregations
                        }))
                {
                    // A result is stored under its group key; a fake calculator computes null and
                    // stores nothing.
                    if (c.SubAggregations != null) { SubAggragations.Append(c.DrillDowns, c.SubAggregations); }
                }
            }

            /// <summary>
            /// Returns one entry per kind configured for that depth, each holding the Value of
            /// aggregating every value in the group. A depth missing from Aggregations makes the
            /// indexer throw KeyNotFoundException.
            /// </summary>
            private SubAggragationsDictionary CalculateSubAggregation(
                int drillDownCount,
                IReadOnlyCollection<object> values)
            {
                if (values == null) { throw new ArgumentNullException("values"); }

                return Aggregations[drillDownCount].Select(
                        item => Pair.Create(
                            item.Key,
                            item.Value.Aggregate(values).Value))
                    .ToDictionary();
            }

            /// <summary>
            /// Starts from the plain series cell; sub-aggregations are attached only when the
            /// column has any.
            /// </summary>
            public override ResultCell GetCell(ResultRow row)
            {
                var cell = GetSeriesCell(row);

                if (!IsFake)
                {
                    // A row whose drill-downs were never added gets null sub-aggregations rather
                    // than an error.
                    var subAggragations = SubAggragations.GetValueOrDefault(
                        row.DrillDowns, null as SubAggragationsDictionary);

                    cell = cell.WithSubAggragations(subAggragations);
                }

                return cell;
            }

            public override ResultCell GetTotalCell(ItemCollection<ResultCell> cells)
            {
                var totalCell = GetSeriesCell(cells);

                if (IsFake) { return totalCell; }

                // The total uses the entry stored under an empty drill-down list, that is,
                // whatever group AddValues received with an empty key. Without such a group the
                // total gets null.
                var totalSubAggragations = SubAggragations.GetValueOrDefault(
                    Sequence.EmptyReadOnlyList<ResultDrillDown>(), null as SubAggragationsDictionary);

                return totalCell.WithSubAggragations(totalSubAggragations);
            }
            #endregion Base class overrides
        }
        #endregion SubAggregationCalculator subclass

        #region ResultTableAggregationFactory subclass
        private sealed class ResultTableAggregationFactory : AggregationFactory<object>
        {
            #region Constructors/Cleanup
            public ResultTableAggregationFactory(LogWriter log = null) : base(log) { }
            #endregion Constructors/Cleanup

            #region AggregationFactory overrides
            /// <summary>
            /// The aggregation key is not used; the selector depends only on the dimension's
            /// runtime type.
            /// </summary>
            protected override LambdaExpression BuildSelector(
                AggregationKey key, DimensionMetadata dimension)
            {
                if (dimension == null) { throw new ArgumentNullException("dimension"); }

                var targetType = dimension.Type.GetRuntimeType();
                var parameter = Expression.Parameter(typeof(object));

                // Builds a lambda of the form (object p) => (T)p, which unboxes or casts each
                // stored object to the dimension's runtime type. The aggregation therefore
                // receives values of that type, and a value of any other type throws
                // InvalidCastException when the selector is invoked.
                return Expression.Lambda(
                    Expression.Convert(parameter, targetType),
                    parameter);
            }
            #endregion AggregationFactory overrides
        }
        #endregion ResultTableAggregationFactory subclass
    }
}
