using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Provides methods to process query results.
    /// </summary>
    public static partial class ResultProcessing
    {
        /// <summary>
        /// Drill-down collections comparer.
        /// </summary>
        private static readonly IEqualityComparer<ICollection<ResultDrillDown>> DrillDownCollectionComparer = new DrillDownCollectionComparerByTitle();

        /// <summary>
        /// Drill-down collections comparer.
        /// </summary>
        private static readonly IEqualityComparer<ICollection<ResultDrillDown>> DrillDownCollectionComparerById = new DrillDownCollectionComparerById();

        /// <summary>
        /// Converts a value of empty string to the value of null.
        /// </summary>
        /// <param name="value">
        /// A value which may have null or empty string value.
        /// </param>
        /// <returns>
        /// Returns provided value if it is not null or empty string, otherwise null is returned.
        /// </returns>
        /// <seealso cref="IsNullable(object)"/>
        [ExcludeFromCodeCoverage]
        public static object AsNullable(object value) => value is string str && str.Length == 0 ? null : value;

        /// <summary>
        /// Determines if the provided value is null or string empty.
        /// </summary>
        /// <param name="value">
        /// A value to check.
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if the provided value is null or string empty, otherwise <c>false</c> is returned.
        /// </returns>
        /// <seealso cref="AsNullable(object)"/>
        [ExcludeFromCodeCoverage]
        public static bool IsNullable(this object value) => value == null || value is string str && str.Length == 0;

        /// <summary>
        /// Fills the rows of the translation table with the empty translation names values.
        /// </summary>
        /// <param name="rows">
        /// A sequence of result rows.
        /// </param>
        /// <param name="parameters">
        /// The parameters of the translation table query.
        /// </param>
        /// <param name="project">
        /// The current project.
        /// </param>
        [ExcludeFromCodeCoverage]
        public static void FillEmptyTranslationNames(ICollection<ResultRow> rows, ObjectQueryParameters parameters, Project project)
        {
            if (rows == null) throw new ArgumentNullException(nameof(rows));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            if (project == null) throw new ArgumentNullException(nameof(project));
            // Only translation-table parameters are accepted, since the first cell of each row is
            // treated as the translation name.
            if (!parameters.IsTranslationTable()) throw new ArgumentException("!parameters.IsTranslationTable()");

            var metadataAccessor = new FieldMetadataAccessor(parameters, project);
            // The first series chooses the name field; when its source has no name, the field
            // called "Name" is used. First throws if there are no serieses.
            var val = parameters.Serieses.First();
            var nameMetadataType = metadataAccessor.GetFieldMetadataType(parameters.ObjectId.Value, val.Source.Name ?? "Name");
            // ReSharper disable once UnusedVariable
            var fieldType = nameMetadataType.Kind;

            foreach (var row in rows)
            {
                var translationNameValue = row.Values[0];
                // Rows that already have a non-empty translation are left as they are; only null
                // or empty translations are filled.
                if (!IsNullable(translationNameValue.Translation)) continue;

                // The raw value is converted to the name field's kind and used as the display
                // translation. The cell is replaced rather than modified, and the original raw
                // value is kept.
                var inconvertibleValue = ValueConverter.ConvertValue(translationNameValue.Value, nameMetadataType.Kind);
                var convertedValue = new ResultCell(translationNameValue.Value, inconvertibleValue);
                row.Values[0] = convertedValue;
            }
        }

        /// <summary>
        /// Converts partial rows to the total rows.
        /// </summary>
        /// <param name="result">
        /// The result table.
        /// </param>
        [ExcludeFromCodeCoverage]
        public static ResultTable MergePartialRows(this ResultTable result)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));
            // A table with no partial rows is returned unchanged as the same instance.
            if (!result.HasPartialRows) return result;

            // Capacity is the total row count across all parts, so the merged collection never has
            // to grow while it is filled.
            return new ResultTable(new ItemCollection<ResultRow>(result.PartialRows.Sum(item => item.Value.Count)))
            {
                // Parts keyed by more drill-downs come first. Rows within one part keep their
                // order, and parts with equal key counts keep their relative order because
                // OrderByDescending is stable.
                Rows =
                {
                    // Sort rows by partial rows count in descending order to favor longest rows.
                    from rows in result.PartialRows.OrderByDescending(rows => rows.Key.Count)
                    from row in rows.Value
                    select row
                },

                TotalRowCount = result.TotalRowCount,
                TotalCells = { result.TotalCells },
                OtherCells = { result.OtherCells },
                ColumnIntervals = { result.ColumnIntervals },
                HasDrillDownFilterValues = result.HasDrillDownFilterValues,
                DrillDownFilterValues = { result.DrillDownFilterValues }
            };
        }

        /// <summary>
        /// Returns result table with unwanted filtered rows removed. This filter acts as a failsafe before sending the final results to the UI.
        /// </summary>
        /// <param name="result">
        /// The result table.
        /// </param>
        /// <param name="parameters">
        /// The parameters of the translation table query.
        /// </param>
        /// <param name="log">
        /// The log file writer.
        /// </param>
        /// <returns>
        /// A new <see cref="ResultTable"/> instance containing only rows that conform to all filters.
        /// </returns>
        [ExcludeFromCodeCoverage]
        public static ResultTable WithFinalFilter(this ResultTable result, ObjectQueryParameters parameters, LogWriter log = null)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            var filter = new RowFilter(parameters);
            // With no filters the original table is returned as is, not a copy.
            if (!filter.HasFilters) return result;

            // The total cells are checked as if they were a row with no key. If that row would be
            // filtered out, or the table has no totals, the new table gets an empty total.
            var totalCells = result.TotalCells.Any() && !filter.IsFilteredRow(new ResultRow(null, result.TotalCells))
                                 ? result.TotalCells
                                 : Enumerable.Empty<ResultCell>();

            // Main rows and each partial group are filtered the same way. Every partial key is
            // kept even when all of its rows are removed. TotalRowCount and OtherCells are not
            // carried over into the new table.
            return new ResultTable
            {
                Rows = { from row in result.Rows where !filter.IsFilteredRow(row) select row },

                PartialRows =
                    {
                        from partial in result.PartialRows
                        let rows = from row in partial.Value where !filter.IsFilteredRow(row) select row
                        select Pair.Create(partial.Key, rows.AsItemCollection())
                    },

                TotalCells = { totalCells },
                ColumnIntervals = { result.ColumnIntervals },
                HasDrillDownFilterValues = result.HasDrillDownFilterValues,
                DrillDownFilterValues = { result.DrillDownFilterValues }
            };
        }

        /// <summary>
        /// Returns result table with unwanted filtered rows removed. This filter favors longer drill downs to fill in the mandatory rows.
        /// </summary>
        /// <param name="result">
        /// The result table.
        /// </param>
        /// <param name="project">
        /// Datamart project.
        /// </param>
        /// <param name="parameters">
        /// The parameters of the translation table query.
        /// </param>
        /// <param name="log">
        /// The log file writer.
        /// </param>
        /// <returns>
        /// A new <see cref="ResultTable"/> instance containing only rows that contain all mandatory drill-down values.
        /// </returns>
        [ExcludeFromCodeCoverage]
        public static ResultTable WithMandatoryFilter(this ResultTable result, Project project, ObjectQueryParameters parameters, LogWriter log = null)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            // With fewer than two partial groups the mandatory filter runs in single-part mode.
            var isSinglePart = result.PartialRows.Count < 2;

            var filter = new MandatoryFilter(project, parameters, isSinglePart);
            if (!filter.HasFilters) return result;

            // Rows of the part with the shortest drill-down key are checked by value, the others by
            // the drill-down prefixes dropped there; -1 marks that there are no partial rows at all.
            var minDrillDownsCount = result.PartialRows.Any()
                ? result.PartialRows.Min(part => part.Key.Count)
                : -1;

            // Total cells survive only when the filter removes empty rows; otherwise the new table
            // is created with null total cells.
            var totalCells = filter.IsRemoveEmptyRows
                ? result.TotalCells
                : null;

            // Main rows are copied without filtering; only partial rows pass through the mandatory
            // filter. Parts are ordered by ascending key count, so the shorter drill-down groups
            // come first in the resulting PartialRows.
            return new ResultTable(totals: totalCells)
            {
                Rows = { from row in result.Rows select row },

                PartialRows =
                {
                    from partial in
                        from partial in result.PartialRows
                        orderby partial.Key.Count
                        select partial
                    let rows = from row in partial.Value where !filter.IsFilteredRow(row, partial.Key.Count == minDrillDownsCount) select row
                    select Pair.Create(partial.Key, rows.AsItemCollection())
                },

                ColumnIntervals = { result.ColumnIntervals },
                HasDrillDownFilterValues = result.HasDrillDownFilterValues,
                DrillDownFilterValues = { result.DrillDownFilterValues }
            };
        }

        /// <summary>
        /// Sorts rows in the result table by the given parameters.
        /// If no order by columns specified, the result is not changed.
        /// </summary>
        /// <param name="result">
        /// The result table.
        /// </param>
        /// <param name="project">
        /// The current project.
        /// </param>
        /// <param name="parameters">
        /// Parameters of the query.
        /// </param>
        /// <param name="log">
        /// The log file writer.
        /// </param>
        /// <returns>
        /// The result table with rows sorted in the specified order.
        /// </returns>
        [ExcludeFromCodeCoverage]
        public static ResultTable WithOrderBy(this ResultTable result, Project project, ObjectQueryParameters parameters, LogWriter log = null)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            // Nothing is sorted without order-by columns, or when there are fewer than two main
            // rows and no partial rows; the input instance is returned unchanged.
            if (parameters.OrderBy.Count == 0 ||
                result.Rows.Count < 2 && result.PartialRows.Count < 1)
            {
                return result;
            }

            var metadataAccessor = new FieldMetadataAccessor(parameters, project);
            return result.WithOrderBy(metadataAccessor, parameters, log);
        }

        /// <summary>
        /// Sorts rows in the result table by the given parameters.
        /// If no order by columns specified, the result is not changed.
        /// </summary>
        /// <param name="result">
        /// The result table.
        /// </param>
        /// <param name="metadataAccessor">
        /// The metadata accessor.
        /// </param>
        /// <param name="parameters">
        /// Parameters of the query.
        /// </param>
        /// <param name="log">
        /// The log file writer.
        /// </param>
        /// <returns>
        /// The result table with rows sorted in the specified order.
        /// </returns>
        [ExcludeFromCodeCoverage]
        public static ResultTable WithOrderBy(
            this ResultTable result, IFieldMetadataAccessor metadataAccessor, ObjectQueryParameters parameters, LogWriter log = null)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));
            if (metadataAccessor == null) throw new ArgumentNullException(nameof(metadataAccessor));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            // The same early exit as the overload above, repeated because this overload can be
            // called directly. A table with fewer than two main rows and no partial rows has
            // nothing to reorder and is returned as the same instance.
            if (parameters.OrderBy.Count == 0 ||
                result.Rows.Count < 2 && result.PartialRows.Count < 1)
            {
                return result;
            }

            // Main rows are sorted only when there are at least two; with drill-downs the
            // drill-down sort is used, otherwise the series comparer. Partial rows are handled
            // separately below, each part with its own sortings.
            var rows = result.Rows.Count > 1
                           ? parameters.DrillDowns.Any()
                                 ? SortWithDrillDowns(result, GetSortings(parameters, metadataAccessor, parameters.DrillDowns), parameters)
                                 : SortWithSeries(result, GetSortings(parameters, metadataAccessor, parameters.DrillDowns), parameters)
                           : result.Rows;

            // Each part is keyed by indices into parameters.DrillDowns, so its drill-down list is
            // rebuilt from those indices, and its sortings are computed against only the
            // drill-downs that part actually carries.
            var partialSortings = (from partialRows in result.PartialRows
                                   let drillDowns = (from key in partialRows.Key select parameters.DrillDowns[key]).ToList()
                                   let sorting = GetSortings(parameters, metadataAccessor, drillDowns)
                                   select Pair.Create(partialRows.Key, sorting)).ToDictionary();

            return new ResultTable(rows, result.TotalCells, result.OtherCells, result.ColumnIntervals, result.TotalRowCount)
                       {
                           PartialRows =
                               {
                                   from partial in result.PartialRows
                                   let sorting = partialSortings[partial.Key]
                                   let values = SortPartialRows(partial, sorting)
                                   select Pair.Create(partial.Key, values.AsItemCollection())
                               },

                           HasDrillDownFilterValues = result.HasDrillDownFilterValues,
                           DrillDownFilterValues = { result.DrillDownFilterValues }
                       };
        }

        /// <summary>
        /// Sorts the partial rows.
        /// </summary>
        /// <param name="partRows">
        /// The partial rows.
        /// </param>
        /// <param name="sortings">
        /// The sorting sequence.
        /// </param>
        /// <returns>
        /// The partial rows sorted by the given sortings.
        /// </returns>
        [ExcludeFromCodeCoverage]
        private static IList<ResultRow> SortPartialRows(KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> partRows, IList<FieldSorting> sortings)
        {
            var (partKeys, rows) = (partRows.Key, partRows.Value);
            // Zero or one row needs no sort, and the same collection instance is returned.
            if (rows.Count < 2) return rows;

            var max = partKeys.Count;
            // Drill-down sortings whose Index is at or past this part's key count refer to
            // breakdown columns the part does not have, so they are dropped; series sortings
            // always apply. For example, a part keyed by two drill-downs keeps drill-down sortings
            // with Index 0 and 1 and drops Index 2.
            var effSortings = sortings.Where(sort => !sort.IsDrillDown || sort.Index < max).ToList();
            // When every sorting was dropped, the rows come back unchanged rather than being
            // copied by a no-op sort.
            if (!effSortings.Any()) return rows;

            var comparer = new RowComparer(effSortings);
            // A comparer-based OrderBy sort after AsParallel is stable and returns rows in sorted
            // order, so rows that compare equal keep their original relative order.
            return rows.AsParallel().OrderBy(x => x, comparer).ToList();
        }

        /// <summary>
        /// Sorts the rows in the result table by the given sortings.
        /// </summary>
        /// <param name="result">
        /// The result table.
        /// </param>
        /// <param name="sortings">
        /// The sortings by which result rows will be sorted.
        /// </param>
        /// <param name="parameters">
        /// The parameters of the query.
        /// </param>
        /// <returns>
        /// The result table sorted by the given sortings.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// Parameter <paramref name="result"/> or
        /// Parameter <paramref name="sortings"/> or
        /// Parameter <paramref name="parameters"/> is null.
        /// </exception>
        [ExcludeFromCodeCoverage]
        private static IList<ResultRow> SortWithSeries(ResultTable result, IList<FieldSorting> sortings, ObjectQueryParameters parameters)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));
            if (sortings == null) throw new ArgumentNullException(nameof(sortings));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            if (result.Rows.Count < 2) return result.Rows;

            var comparer = new SeriesesComparer(sortings);
            return result.Rows.AsParallel().OrderBy(x => x, comparer).ToList();
        }
    }
}
