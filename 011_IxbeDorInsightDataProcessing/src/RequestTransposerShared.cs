using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Contains structural elements, simple and universal methods to implement query transposers.
    /// </summary>
    public static class RequestTransposerShared
    {
        /// <summary>
        /// The drilldown values sequences comparer.
        /// </summary>
        private static readonly IEqualityComparer<IEnumerable<object>> ScopesComparer =
            Comparers.Create<IEnumerable<object>>(
                (first, second) =>
                    first == null ^ second != null
                        && (first == null || first.SequenceEqual(second, DimensionComparers.EqualityComparer)),
                values =>
                {
                    // A null sequence hashes to a fixed value, which matches the equality rule
                    // that two null sequences are equal and a null never equals a non-null one.
                    if (values == null)
                        return -1;
                    // The position is mixed into the hash by rotating each item's hash by its
                    // index, so the same values in a different order usually hash differently. The
                    // rotation count wraps modulo 31; for example, the item at index 33 is rotated
                    // by 2.
                    var index = 0;
                    return values.Aggregate(0, (seed, item) => seed ^ Comparers.RotateRight(DimensionComparers.EqualityComparer.GetHashCode(item), index++ % 31));
                });

        /// <summary>
        /// Represents the query results rows builder.
        /// </summary>
        public sealed class RowBuilder
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="RowBuilder" /> class.
            /// </summary>
            /// <param name="columns">The columns.</param>
            /// <param name="drillDownsCount">The drilldowns count.</param>
            /// <exception cref="ArgumentNullException"><paramref name="columns"/> is <see langword="null" />.</exception>
            /// <exception cref="ArgumentOutOfRangeException"><paramref name="drillDownsCount"/> is negative.</exception>
            public RowBuilder(IEnumerable<ColumnKey> columns, int drillDownsCount)
            {
                if (columns == null)
                    throw new ArgumentNullException(nameof(columns));
                if (drillDownsCount < 0)
                    throw new ArgumentOutOfRangeException(nameof(drillDownsCount));

                DrillDownsCount = drillDownsCount;

                // Columns are keyed by the sequence of their filter values, compared element by
                // element through ScopesComparer, so a row's trailing drilldown values can be
                // looked up without building a ColumnKey. Add throws on a duplicate key, so two
                // columns with equal filter value sequences make the constructor fail.
                var columnsByScopes = new Dictionary<IEnumerable<object>, IList<ColumnKey>>(ScopesComparer);
                columns.ForEach(item => columnsByScopes.Add(item.Scopes.Values, item));
                Columns = columnsByScopes.AsReadOnly();

                // The total cell count is the sum of the list lengths, so it equals the number of
                // columns passed in. Each ColumnKey.Index must fall in the range from zero to that
                // count minus one, or GetRow throws when it writes the cell.
                ColumnValuesCount = Columns.Sum(item => item.Value.Count);
            }

            /// <summary>
            /// Returns the count of the rows columns.
            /// </summary>
            private int ColumnValuesCount { get; }

            /// <summary>
            /// Returns the count of the rows drilldowns.
            /// </summary>
            private int DrillDownsCount { get; }

            /// <summary>
            /// Returns the columns dictionary.
            /// </summary>
            private ReadOnlyDictionary<IEnumerable<object>, IList<ColumnKey>> Columns { get; }

            /// <summary>
            /// Builds a row with such rows drilldowns and rows columns values.
            /// </summary>
            /// <param name="rows">A set of rows with the same drilldowns.</param>
            /// <returns>
            /// Result row.
            /// </returns>
            /// <exception cref="ArgumentNullException"><paramref name="rows"/> is <see langword="null" />.</exception>
            public ResultRow GetRow(IEnumerable<ResultRow> rows)
            {
                if (rows == null)
                    throw new ArgumentNullException(nameof(rows));

                var resultCells = new ResultCell[ColumnValuesCount];
                ResultRow resultRow = null;
                foreach (var item in rows)
                {
                    // The first DrillDownsCount drilldowns are the grouping key. The remaining
                    // ones hold the column filter values that pick the target column for this
                    // row's first value.
                    var scopes = item.DrillDowns.Skip(DrillDownsCount).Select(scope => scope.Value);
                    // A row whose trailing values match no column is skipped, and its value is
                    // dropped.
                    if (Columns.TryGetValue(scopes, out IList<ColumnKey> current))
                        foreach (var column in current)
                        {
                            // Only the first value of each sub-result row is used. If several rows
                            // map to the same column, the last one wins.
                            resultCells[column.Index] = item.Values[0];
                        }
                    // The last row seen supplies the grouping drilldowns. This is valid only
                    // because every row in the group shares the same first DrillDownsCount
                    // drilldowns.
                    resultRow = item;
                }
                // With an empty group, resultRow stays null, so the new row gets null drilldowns
                // and all empty cells.
                var drillDowns = resultRow?.DrillDowns.Take(DrillDownsCount);
                // Columns that no row filled are reported as ResultCell.Empty rather than null.
                var values = resultCells.Select(item => item ?? ResultCell.Empty);
                return new ResultRow(drillDowns, values, false);
            }
        }

        /// <summary>
        /// Represents the query results rows iterator.
        /// </summary>
        public sealed class RowsIterator
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="RowsIterator" /> class.
            /// </summary>
            /// <param name="rows">The rows.</param>
            /// <param name="keyCount">The grouping drilldowns count.</param>
            /// <exception cref="ArgumentNullException"><paramref name="rows"/> is <see langword="null" />.</exception>
            /// <exception cref="ArgumentOutOfRangeException"><paramref name="keyCount"/> is negative.</exception>
            public RowsIterator(IList<ResultRow> rows, int keyCount)
            {
                if (rows == null)
                    throw new ArgumentNullException(nameof(rows));
                if (keyCount < 0)
                    throw new ArgumentOutOfRangeException(nameof(keyCount));

                Rows = rows;
                RowsComparer = CreateComparer(keyCount);
            }

            private IEqualityComparer<ResultRow> RowsComparer { get; }

            /// <summary>
            /// Returns the sequence of rows.
            /// </summary>
            private IList<ResultRow> Rows { get; }

            /// <summary>
            /// Returns the start index of the interval with the same rows drilldowns.
            /// </summary>
            private int StartIndex { get; set; }

            /// <summary>
            /// Returns the end index of the interval with the same rows drilldowns.
            /// </summary>
            private int EndIndex { get; set; }

            /// <summary>
            /// Returns the current interval of rows with the same drilldowns.
            /// </summary>
            public IEnumerable<ResultRow> Current => Enumerable.Range(StartIndex, EndIndex - StartIndex).Select(index => Rows[index]);

            /// <summary>
            /// Returns a value indicating whether the reader can read next interval.
            /// </summary>
            private bool CanRead => EndIndex < Rows.Count;

            /// <summary>
            /// Reads next interval of the rows with the same drilldowns.
            /// </summary>
            /// <returns>
            /// true if the reader successfully advanced to the next interval; false if the reader has reached the end of the intervals.
            /// </returns>
            public bool Read()
            {
                // Intervals are found only between adjacent rows, so rows with equal keys must
                // already be contiguous. Rows with equal keys that are not adjacent form separate
                // intervals and therefore separate output rows.
                if (CanRead)
                {
                    // The new interval starts where the previous one ended. Its first row is
                    // always included, even when keyCount is zero.
                    StartIndex = EndIndex++;
                    var current = Rows[StartIndex];
                    // With a keyCount of zero, every row compares equal, so the whole list forms
                    // one interval.
                    while (EndIndex < Rows.Count && RowsComparer.Equals(current, Rows[EndIndex]))
                        EndIndex++;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Creates the rows interval comparer.
            /// </summary>
            /// <param name="keyCount">The drilldowns count.</param>
            /// <returns>Created comparer.</returns>
            private static IEqualityComparer<ResultRow> CreateComparer(int keyCount)
            {
                // Only the first keyCount drilldowns take part in the comparison and the hash.
                // Every row must have at least that many drilldowns, or indexing throws.
                return Comparers.Create<ResultRow>(
                    (first, second) =>
                    Enumerable.Range(0, keyCount).All(
                        index => first.DrillDowns[index].Equals(second.DrillDowns[index])),
                    row => Enumerable.Range(0, keyCount).Aggregate(13, (seed, index) => seed ^ (row.DrillDowns[index].GetHashCode() << (index % 32))));
            }
        }

        /// <summary>
        /// Represents the query results table columns key.
        /// </summary>
        public sealed class ColumnKey
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ColumnKey" /> class.
            /// </summary>
            /// <param name="scopes">The column filters.</param>
            /// <param name="index">The index of the column in the result set.</param>
            /// <exception cref="ArgumentNullException"><paramref name="scopes"/> is <see langword="null" />.</exception>
            public ColumnKey(ReadOnlyOrderedDictionary<DrillDownKey, object> scopes, int index)
            {
                if (scopes == null)
                    throw new ArgumentNullException(nameof(scopes));

                Scopes = scopes;
                Index = index;
            }

            /// <summary>
            /// Returns the index of the column in the result set.
            /// </summary>
            public int Index { get; }

            /// <summary>
            /// Returns the column filters.
            /// </summary>
            public ReadOnlyOrderedDictionary<DrillDownKey, object> Scopes { get; }

            /// <summary>
            /// Creates a column key for the specified query data.
            /// </summary>
            /// <param name="parameters">Query parameters.</param>
            /// <param name="metric">Metric metadata.</param>
            /// <param name="drillDowns">Query drilldowns.</param>
            /// <param name="series">Query series.</param>
            /// <param name="index">The index of the column in the result set.</param>
            /// <returns>Created column key.</returns>
            /// <exception cref="ArgumentNullException"><paramref name="parameters"/> is <see langword="null" />. -or- <paramref name="metric"/> is <see langword="null" />. -or- <paramref name="drillDowns"/> is <see langword="null" />. -or- <paramref name="series"/> is <see langword="null" />.</exception>
            public static ColumnKey Create(ReaderParameters parameters, Metric metric, IList<DrillDownKey> drillDowns, ColumnAggregation series, int index)
            {
                if (parameters == null)
                    throw new ArgumentNullException(nameof(parameters));
                if (metric == null)
                    throw new ArgumentNullException(nameof(metric));
                if (drillDowns == null)
                    throw new ArgumentNullException(nameof(drillDowns));
                if (series == null)
                    throw new ArgumentNullException(nameof(series));

                Func<DrillDownKey, object> getFilterValue =
                    column =>
                        {
                            if (!column.IsTimed)
                            {
                                var values = series.Filters.GetValueOrDefault(column);
                                if (values != null)
                                {
                                    // Single throws unless the column has exactly one filter, so a
                                    // column key can be built only from single-valued filters.
                                    var filter = values.Single();
                                    var dimension = column.IsDimension ? metric.Dimensions.GetItemOrDefault(column.DimensionId) : null;
                                    // The first filter value is cast to the dimension's type so
                                    // that it compares equal to the typed drilldown values in
                                    // result rows. If there is no dimension or the cast fails, the
                                    // raw value is kept.
                                    return dimension == null || !TypeConversion.TryCastObjectToType(filter.Values[0], dimension.Type, out object value) ? filter.Values[0] : value;
                                }
                                return null;
                            }
                            // A timed drilldown becomes a column filter only when the series
                            // interval differs from the request's interval. An equal interval adds
                            // nothing to the key.
                            return series.TimeInterval == parameters.TimeInterval ? null : (object)series.TimeInterval;
                        };
                // Drilldowns with no filter value are left out. The order of the key follows
                // drillDowns, which must match the order of the trailing drilldowns in sub-result
                // rows for the lookup in RowBuilder to hit.
                var columnScopes = drillDowns.Select(item => new { item, value = getFilterValue(item) }).Where(a => a.value != null).Select(a => Pair.Create(a.item, a.value)).ToOrderedDictionary();
                return new ColumnKey(columnScopes.AsReadOnly(), index);
            }

            /// <summary>
            /// Creates a column key for the specified query data.
            /// </summary>
            /// <param name="interval">The requesting interval of the follow-on request.</param>
            /// <param name="document">The document node.</param>
            /// <param name="drillDowns">Query drilldowns.</param>
            /// <param name="series">Query series.</param>
            /// <param name="index">The index of the column in the result set.</param>
            /// <returns>Created column key.</returns>
            /// <exception cref="ArgumentNullException"><paramref name="document" /> is <see langword="null" />. -or- <paramref name="drillDowns" /> is <see langword="null" />. -or- <paramref name="series" /> is <see langword="null" />.</exception>
            public static ColumnKey Create(DateTimeRange interval, IDimensionItemsHolder document, IList<DrillDownKey> drillDowns, QuerySeries series, int index)
            {
                if (document == null)
                    throw new ArgumentNullException(nameof(document));
                if (drillDowns == null)
                    throw new ArgumentNullException(nameof(drillDowns));
                if (series == null)
                    throw new ArgumentNullException(nameof(series));

                var dimensions = document.Dimensions();

                Func<DrillDownKey, object> getFilterValue =
                    column =>
                        {
                            if (!column.IsTimed)
                            {
                                if (series.Filters.TryGetValue(column, out ItemCollection<FilterValue> values))
                                {
                                    // Unlike the other overload, only the first filter is used
                                    // here, and any further filters are ignored.
                                    var filter = values[0];
                                    var type = DrillDownTypes.GetMetadataType(column, dimensions);
                                    // The value is converted to the drilldown's metadata kind so
                                    // that it matches the typed row values. If the conversion
                                    // fails, the raw value is kept.
                                    return !ValueConverter.TryConvertValue(filter.Values[0], type.Kind, out object value) ? filter.Values[0] : value;
                                }
                                return null;
                            }
                            // The series interval becomes a column filter only when it differs
                            // from the requested interval.
                            return series.Interval == interval ? null : (object)series.Interval;
                        };

                var columnScopes = drillDowns.Select(item => new { item, value = getFilterValue(item) }).Where(a => a.value != null).Select(a => Pair.Create(a.item, a.value)).ToOrderedDictionary();
                return new ColumnKey(columnScopes.AsReadOnly(), index);
            }
        }

        public abstract class TransposedRequestBase<TParameters> where TParameters : class
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TransposedRequestBase{TParameters}" /> class.
            /// </summary>
            /// <param name="parameters">The general query parameters.</param>
            /// <param name="project">The project metadata.</param>
            /// <param name="metric">The metric metadata.</param>
            /// <param name="transposedParameters">The transposed query parameters.</param>
            /// <param name="additionalDrillDowns">The transposed additional drilldowns.</param>
            /// <param name="pagingFilter">The paging precise filter.</param>
            /// <param name="totalDrillDown">The drilldown, used for totals calculation.</param>
            /// <param name="log">The logger.</param>
            /// <exception cref="ArgumentNullException"><paramref name="parameters"/> is <see langword="null" />. -or- <paramref name="project"/> is <see langword="null" />. -or- <paramref name="metric"/> is <see langword="null" />. -or- <paramref name="transposedParameters"/> is <see langword="null" />. -or- <paramref name="additionalDrillDowns"/> is <see langword="null" />.</exception>
            protected TransposedRequestBase(TParameters parameters, Project project, Metric metric, IList<TParameters> transposedParameters, IList<DrillDownKey> additionalDrillDowns, DrillDownKey? totalDrillDown = null, TParameters pagingFilter = default, LogWriter log = null)
            {
                if (parameters == null)
                    throw new ArgumentNullException(nameof(parameters));
                if (project == null)
                    throw new ArgumentNullException(nameof(project));
                if (metric == null)
                    throw new ArgumentNullException(nameof(metric));
                if (transposedParameters == null)
                    throw new ArgumentNullException(nameof(transposedParameters));
                if (additionalDrillDowns == null)
                    throw new ArgumentNullException(nameof(additionalDrillDowns));

                Parameters = parameters;
                Project = project;
                TransposedParameters = transposedParameters.AsReadOnly();
                AdditionalDrillDowns = additionalDrillDowns.AsReadOnly();
                TotalDrillDown = totalDrillDown;
                PagingFilter = pagingFilter;
                Metric = metric;
                Log = log;
            }

            /// <summary>
            /// Returns the source query parameters.
            /// </summary>
            public TParameters Parameters { get; }

            /// <summary>
            /// Returns the project metadata.
            /// </summary>
            public Project Project { get; }

            /// <summary>
            /// Returns the transposed additional drilldowns.
            /// </summary>
            public ReadOnlyCollection<DrillDownKey> AdditionalDrillDowns { get; }

            /// <summary>
            /// Returns transposed query parameters.
            /// </summary>
            public ReadOnlyCollection<TParameters> TransposedParameters { get; }

            /// <summary>
            /// Returns the drilldown, used for totals calculation.
            /// </summary>
            public DrillDownKey? TotalDrillDown { get; }

            /// <summary>
            /// Returns the additional paging filter, rendered in addition to the requested paging.
            /// </summary>
            public TParameters PagingFilter { get; }

            /// <summary>
            /// Returns the metric metadata.
            /// </summary>
            protected Metric Metric { get; }

            /// <summary>
            /// Returns the logger.
            /// </summary>
            protected LogWriter Log { get; }

            /// <summary>
            /// Gets the original result.
            /// </summary>
            /// <param name="parameters">Query parameters.</param>
            /// <param name="results">A set of columns.</param>
            /// <param name="subResults">The sub-results.</param>
            /// <param name="totalRowsCount">The total number of rows if available.</param>
            /// <returns>
            /// Joined result set.
            /// </returns>
            /// <exception cref="ArgumentNullException"><paramref name="subResults"/> is <see langword="null" />.</exception>
            protected ResultTable Join(ObjectQueryParameters parameters, IList<ColumnKey> results, IList<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>> subResults, int? totalRowsCount)
            {
                if (subResults == null)
                    throw new ArgumentNullException(nameof(subResults));

                // This checks whether startFrom is a prefix of source, comparing the keys position
                // by position.
                Func<IList<DrillDownKey>, IList<DrillDownKey>, bool> contains =
                    (source, startFrom) =>
                    startFrom.Count <= source.Count &&
                    !startFrom
                        .Where((item, i) => item != source[i])
                        .Any();
                // There is one section per prefix of the requested drilldowns. For example,
                // drilldowns A, B, C give the sections [A], [A,B] and [A,B,C], in that order.
                var sections = new OrderedDictionary<ItemCollection<DrillDownKey>, IDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>>();
                for (var i = 0; i < parameters.DrillDowns.Count; i++)
                {
                    var currentDrillDowns = parameters.DrillDowns.Take(i + 1).Select(item => item.Key).ToItemCollection();
                    sections.Add(currentDrillDowns, new Dictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>());
                }

                foreach (var subResult in subResults)
                {
                    // The longest matching prefix is tried first, so each sub-result goes into the
                    // deepest section whose key starts its own key. Sub-results that match no
                    // section are dropped.
                    for (var i = sections.Count - 1; i >= 0; i--)
                        if (contains(subResult.Key, sections[i].Key))
                        {
                            // Add throws if two sub-results share the same key within one section.
                            sections[i].Value.Add(subResult.Key, subResult.Value);
                            break;
                        }
                }

                IList<ResultCell> totals = null;
                // Totals come from the sub-result keyed by the transposed drilldowns, the first of
                // which is the total drilldown. First throws if that sub-result is missing, and the
                // first rotated row is taken as the totals row.
                if ((parameters.CalculateTotalsMode & CalculateTotalsMode.Totals) == CalculateTotalsMode.Totals)
                {
                    // A key count of zero rotates all rows of that sub-result into a single row,
                    // whose cells become the totals.
                    totals = RotateResult(subResults.First(item => item.Key.SequenceEqual(this.AdditionalDrillDowns) && item.Key.First() == this.TotalDrillDown).Value, results, 0).First().Values;
                }

                var processingParameters = new ResultProcessingParameters(parameters, this.Project, Log);
                return
                    ResultProcessing.Process(
                        new ResultTable(totals: totals, totalRowCount: totalRowsCount)
                        {
                            PartialRows =
                            {
                                sections
                                    .Select(
                                        item => new
                                                    {
                                                        item,
                                                        set = ResultProcessing.JoinResults(item.Value, false)
                                                    })
                                    .Select(
                                        (joined) => new
                                                    {
                                                        item = joined.item,
                                                        result = RotateResult(joined.set, results, joined.item.Key.Count)
                                                    })
                                    .Select(a => Pair.Create(a.item.Key, a.result))
                            }
                        },
                        processingParameters);
            }

            /// <summary>
            /// Rotates the result to turn it in grouping format.
            /// </summary>
            /// <param name="rows">The request result.</param>
            /// <param name="columns">The drilldowns.</param>
            /// <param name="keyCount">The number of key columns to separate.</param>
            /// <returns>
            /// The rotated result.
            /// </returns>
            /// <exception cref="ArgumentNullException"><paramref name="rows" /> is <see langword="null" />. -or- <paramref name="columns" /> is <see langword="null" />.</exception>
            protected static ItemCollection<ResultRow> RotateResult(IList<ResultRow> rows, IList<ColumnKey> columns, int keyCount)
            {
                if (rows == null)
                    throw new ArgumentNullException(nameof(rows));
                if (columns == null)
                    throw new ArgumentNullException(nameof(columns));

                // The same keyCount drives both the column lookup and the grouping, so the leading
                // keyCount drilldowns form the row key and the rest select the column.
                var buidler = new RowBuilder(columns, keyCount);
                var reader = new RowsIterator(rows, keyCount);
                var resultRows = new ItemCollection<ResultRow>();
                // Each interval of adjacent rows that share a key yields exactly one output row,
                // in the order of the input.
                while (reader.Read())
                {
                    var resultRow = buidler.GetRow(reader.Current);
                    resultRows.Add(resultRow);
                }
                return resultRows;
            }
        }

        /// <summary>
        /// Represents transposed request level, drilldowns and filters.
        /// </summary>
        public sealed class TransposedLevel
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TransposedLevel" /> class.
            /// </summary>
            /// <param name="drillDowns">The drilldowns.</param>
            /// <param name="calculateSubTotals">A value indicating whether request drilldowns have totals on the same level.</param>
            /// <exception cref="ArgumentNullException"><paramref name="drillDowns"/> is <see langword="null" />.</exception>
            private TransposedLevel(IOrderedDictionary<DrillDownKey, HashSet<object>> drillDowns, bool calculateSubTotals)
            {
                if (drillDowns == null)
                    throw new ArgumentNullException(nameof(drillDowns));
                DrillDowns = drillDowns;
                CalculateSubTotals = calculateSubTotals;
            }

            public TransposedLevel(IOrderedDictionary<DrillDownKey, HashSet<object>> drillDowns, bool calculateSubTotals, IDictionary<DrillDownKey, FilterValue> dimensionsIdFilters = null)
                : this(drillDowns, calculateSubTotals)
            {
                // Each single filter is wrapped in a one-item collection, so that every drilldown
                // maps to exactly one filter value.
                this.DimensionIdsFilters = new ItemMultiDictionary<DrillDownKey, FilterValue>();
                if (dimensionsIdFilters != null)
                    this.DimensionIdsFilters.AddRange(dimensionsIdFilters.Select(item => Pair.Create(item.Key, new[] { item.Value }.ToItemCollection())));
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="TransposedLevel" /> class.
            /// </summary>
            /// <param name="drillDowns">The drilldowns.</param>
            /// <param name="calculateSubTotals">A value indicating whether request drilldowns have totals on the same level.</param>
            /// <param name="dimensionsIdFilters">The additional filters.</param>
            /// <exception cref="ArgumentNullException"><paramref name="drillDowns"/> is <see langword="null" />.</exception>
            public TransposedLevel(IOrderedDictionary<DrillDownKey, HashSet<object>> drillDowns, bool calculateSubTotals, ItemMultiDictionary<DrillDownKey, FilterValue> dimensionsIdFilters = null)
                : this(drillDowns, calculateSubTotals)
            {
                // A null argument becomes an empty dictionary, so DimensionIdsFilters is never
                // null.
                DimensionIdsFilters = dimensionsIdFilters ?? new ItemMultiDictionary<DrillDownKey, FilterValue>();
            }

            /// <summary>
            /// Returns the level drilldowns.
            /// </summary>
            public IOrderedDictionary<DrillDownKey, HashSet<object>> DrillDowns { get; }

            /// <summary>
            /// Returns the additional dimensionId filters.
            /// </summary>
            public ItemMultiDictionary<DrillDownKey, FilterValue> DimensionIdsFilters { get; }

            /// <summary>
            /// Returns a value indicating whether request drilldowns have totals on the same level.
            /// </summary>
            public bool CalculateSubTotals { get; }
        }

        /// <summary>
        /// Represents the query transposition filter.
        /// </summary>
        /// <typeparam name="TParameters">Reader parameters.</typeparam>
        public sealed class Filter<TParameters>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Filter{TParameters}" /> class.
            /// </summary>
            /// <param name="checker">The checking method.</param>
            /// <param name="condition">The short description.</param>
            /// <exception cref="ArgumentNullException"><paramref name="checker"/> is <see langword="null" />. -or- <paramref name="condition"/> is <see langword="null" />.</exception>
            public Filter(Func<TParameters, bool> checker, string condition)
            {
                if (checker == null)
                    throw new ArgumentNullException(nameof(checker));
                if (condition == null)
                    throw new ArgumentNullException(nameof(condition));

                Condition = condition;
                Checker = checker;
            }

            /// <summary>
            /// Gets the filtering condition for debugging.
            /// </summary>
            public string Condition { get; }

            /// <summary>
            /// Gets the checker.
            /// </summary>
            private Func<TParameters, bool> Checker { get; }

            /// <summary>
            /// Answers the question of whether the reader should be processed with the specified parameters.
            /// </summary>
            /// <param name="parameters">Request parameters.</param>
            /// <returns>
            ///   <c>true</c> if the specified parameters is satisfy; otherwise, <c>false</c>.
            /// </returns>
            public bool IsSatisfy(TParameters parameters)
            {
                // The checker is passed the parameters unchanged, and any exception it throws
                // reaches the caller.
                return this.Checker(parameters);
            }
        }
    }
}
