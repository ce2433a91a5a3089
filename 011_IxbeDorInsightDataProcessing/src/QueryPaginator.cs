/*
 * Pages data in two ways: in memory over any sequence, and in SQL by rewriting a select. The
 * in-memory side wraps a source in a paged view that skips items outside the requested index range
 * and learns the total count only when the source is read to the end. The SQL side is Paginate
 * over IQueryPaginator, which picks one approach per case: just adding ORDER BY, a start offset
 * and top limit for Firebird, a plain top limit for the first page, or a row-number column plus a
 * wrapped outer select filtered by BETWEEN. SimpleQueryPaginator and SimplePaginableQuery carry a
 * single select through those steps, appending row-number and total-count columns and remembering
 * their indices.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using static IxbeDor.Insight.DBCore.SqlLayer.SqlLayerExtensions;

namespace IxbeDor.Insight.DataProcessing
{
    public static class QueryPaginator
    {
        /// <summary>
        /// Empty paging returns the source unpaged, with a null total count meaning unknown.
        /// </summary>
        public static IPagedEnumerable<T> Paginate<T>(this IEnumerable<T> source, PagingOptions paging = default)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return
                !paging.IsEmpty ? new PagedEnumerable<T>(source, paging) :
                (IPagedEnumerable<T>)new SimplePagedEnumerable<T>(source, null);
        }

        /// <summary>
        /// A source that is already paged passes through unchanged and keeps its own count;
        /// otherwise a given totalCount wins over any count found on the source.
        /// </summary>
        public static IPagedEnumerable<T> AsPaged<T>(this IEnumerable<T> source, int? totalCount = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (source is IPagedEnumerable<T> paged)
            {
                return paged;
            }

            var count = totalCount ?? FindCount(source);

            return new SimplePagedEnumerable<T>(source, count);
        }

        /// <summary>
        /// Only reads Count from collection interfaces, so a lazy sequence gives null and is not
        /// enumerated just to count it.
        /// </summary>
        private static int? FindCount<T>(IEnumerable<T> source)
        {
            switch (source)
            {
                case IReadOnlyCollection<T> c: return c.Count;
                case ICollection<T> c: return c.Count;
                case ICollection c: return c.Count;
                default: return null;
            }
        }

        /// <summary>
        /// Held in a nested static class so that each T gets one shared instance.
        /// </summary>
        private static class EmptyPagedEnumerable<T>
        {
            public static readonly IPagedEnumerable<T> Value =
                new SimplePagedEnumerable<T>(Enumerable.Empty<T>(), 0);
        }

        public static IPagedEnumerable<T> Empty<T>() => EmptyPagedEnumerable<T>.Value;

        [Serializable]
        private sealed class SimplePagedEnumerable<T> : IPagedEnumerable<T>
        {
            /// <summary>
            /// A null source becomes an empty sequence; totalCount is stored as given, with null
            /// meaning unknown.
            /// </summary>
            public SimplePagedEnumerable(IEnumerable<T> source, int? totalCount = default)
            {
                Items = source ?? Enumerable.Empty<T>();
                TotalCount = totalCount;
            }

            IEnumerable<T> Items { get; }

            public int? TotalCount { get; }

            public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        [Serializable]
        private sealed class PagedEnumerable<T> : IPagedEnumerable<T>
        {
            public PagedEnumerable(IEnumerable<T> items, PagingOptions paging)
            {
                if (items == null)
                {
                    throw new ArgumentNullException(nameof(items));
                }

                Items = items;
                Paging = paging;
            }

            IEnumerable<T> Items { get; }

            PagingOptions Paging { get; }

            public int? TotalCount { get; private set; }

            bool IsEnumerating { get; set; }

            /// <summary>
            /// The check runs when the enumerator is requested, but the flag is set only once the
            /// iterator starts moving. So a second enumeration requested while one is in progress
            /// throws.
            /// </summary>
            public IEnumerator<T> GetEnumerator()
            {
                if (IsEnumerating)
                {
                    throw new InvalidOperationException(nameof(IsEnumerating));
                }

                return GetEnumeratorIterator();
            }            

            /// <summary>
            /// TotalCount is cleared first and set only after the whole source has been read, so
            /// stopping early leaves it null. With StartIndex 10 and EndIndex 19, items at
            /// positions 10 through 19 are yielded, and the rest are still walked to count them; 45
            /// items give TotalCount 45.
            /// </summary>
            IEnumerator<T> GetEnumeratorIterator()
            {
                TotalCount = null;

                try
                {
                    IsEnumerating = true;

                    var count = 0;

                    foreach (var item in Items)
                    {
                        if (count >= Paging.StartIndex && count <= Paging.EndIndex)
                        {
                            yield return item;
                        }

                        count++;
                    }

                    TotalCount = count;
                }
                finally
                {
                    // Runs when the loop ends or the enumerator is disposed, which allows the next
                    // enumeration.
                    IsEnumerating = false;
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>
        /// Pairs a select with the column indices of its row-number and total-count columns; either
        /// index may be null.
        /// </summary>
        private sealed class SimplePaginableQuery : IQuerySource<SqlSelect>
        {
            public SimplePaginableQuery(SqlSelect query, ExpressionIndex rowNumber = null, ExpressionIndex totalCount = null, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
            {
                Query = query ?? throw new ArgumentNullException(nameof(query));
                RowNumber = rowNumber;
                TotalCount = totalCount;
                Queries = queries.ToReadOnlyList();
            }

            public ExpressionIndex RowNumber { get; }

            public ExpressionIndex TotalCount { get; }

            /// <summary>
            /// Builds an outer select whose columns refer to the inner ones, leaving out the
            /// row-number and total-count columns and then appending their aliased versions, so
            /// those two come last. Passing false drops Queries from the result.
            /// </summary>
            public SimplePaginableQuery Wrap(bool queries = true)
            {
                var columns = Query
                            .Columns
                            .Where(item => !ReferenceEquals(item, RowNumber?.Expression) &&
                                           !ReferenceEquals(item, TotalCount?.Expression))
                            .Select(item => QueryExtensions.Reference(item, Query).AsSqlExpression())
                            .ToList();

                var rowNumber = RowNumber?.Alias(Query);
                var totalCount = TotalCount?.Alias(Query);

                if (rowNumber != null)
                {
                    columns.Add(rowNumber.Expression);
                }

                if (totalCount != null)
                {
                    columns.Add(totalCount.Expression);
                }

                return new SimplePaginableQuery(new SqlSelect(Query, columns), rowNumber, totalCount, queries ? Queries : null);
            }

            public SqlSelect Query { get; }
            public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }
        }

        /// <summary>
        /// Compares ORDER BY items by their expression, so that sort keys repeated on the same
        /// expression can be removed.
        /// </summary>
        private static readonly EqualityComparer<SqlOrderBy> SqlOrderByExpressionComparer =
            Comparers
            .Create<SqlOrderBy, ISqlExpression>(item => item.Expression.As<ISqlExpression>());

        /// <summary>
        /// Returns the paginator's order items with duplicates by expression removed.
        /// </summary>
        internal static IEnumerable<SqlOrderBy> cur<TQuery>(IQueryPaginator<TQuery> paginator) =>
                                         paginator.GetOrderBy().Distinct(SqlOrderByExpressionComparer);

        public static IQueryPaginator<TQuery> Paginate<TQuery>(this IQueryPaginator<TQuery> source, PagingOptions paging, EDatabaseType databaseType = EDatabaseType.Unknown_Database, bool needTotalCount = false)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Appends the de-duplicated order items to the select. Every return below calls this
            // except the wrapped row-number path.
            void ApplyOrderBy(IQueryPaginator<TQuery> paginator) => paginator.Select.OrderItems.AddRange(cur(paginator));

            if (paging.IsEmpty)
            {
                ApplyOrderBy(source);

                return source;
            }

            if (databaseType == EDatabaseType.Firebird)
            {
                var topRecords = source.Select.TopRecordsCount;

                // No existing limit (negative) gives the page size. A limit beyond the start gives
                // what is left of it, capped at the page size. Otherwise the result is 0. Example:
                // limit 25, start 20 and size 10 give min(10, 5) = 5.
                source.Select.TopRecordsCount = topRecords < 0 ? paging.Size :
                                         topRecords > paging.StartIndex ? Math.Min(paging.Size, topRecords - paging.StartIndex) : 0;

                source.Select.StartFromRecord = paging.StartIndex;
                ApplyOrderBy(source); // required

                return source;
            }

            // A total is added only when it is asked for and the paging options report in-place
            // counting for this database. An unlimited query gets a count aggregate, and a limited
            // one reports its limit as a constant.
            var totalSelector =
                needTotalCount &&
                paging.IsCalculateRowCountSupported(CalculateRowCountMode.Inplace, databaseType)
                ? source.Select.TopRecordsCount < 0 ? (ISqlExpression)SqlExtensions.One.Count(false, SqlExtensions.One.AsSqlExpression()) : new SqlConstant(source.Select.TopRecordsCount)
                : null;

            if (totalSelector != null)
            {
                source = source.AddTotalCount(totalSelector);
            }

            // An existing limit that already fits within one page, or a paginator with other than
            // one group, is left as it is apart from ordering.
            if (source.Select.TopRecordsCount >= 0 && source.Select.TopRecordsCount <= paging.Size ||
                source.GroupsCount != 1)
            {
                ApplyOrderBy(source);

                return source;
            }

            // The first page without a total needs only a top limit of the page size.
            if (paging.IsFirst && totalSelector == null) // use top or row_number()
            {
                source.Select.TopRecordsCount = paging.Size;
                ApplyOrderBy(source); // required

                return source;
            }

            var curOrderItems = cur(source).ToList();
            // With no order items, a constant subselect is used, so RowNumber always gets at least
            // one order item.
            var orderItems = curOrderItems.Count == 0 ? new[] { new SqlOrderBy(new SqlSelect((ISqlCode)null, new[] { SqlExtensions.One })) } : curOrderItems.AsEnumerable();

            var rowNumber = orderItems.RowNumber();

            // The row number is appended to the inner select, and that select is then wrapped so
            // the outer query can filter on it.
            source             = source.AddRowNumber(rowNumber);
            var paginatedQuery = source.Wrap();
            // Removes outer columns that are plain references to the row-number expression.
            paginatedQuery.Select.Columns.RemoveAll(item => item is SqlReference reference && ReferenceEquals(reference.Expression, rowNumber));

            var rowNumberReference = QueryExtensions.Reference(rowNumber, source.Select);

            // Page indices are zero-based and row numbers start at 1, so start 20 and end 29
            // become BETWEEN 21 AND 30.
            var startValue = new SqlConstant(paging.StartIndex + 1); var endValue = new SqlConstant(paging.EndIndex + 1);

            var between = SqlOperator.GetBetween(rowNumberReference, startValue, endValue).ToSqlMath();

            paginatedQuery.Select.AddWhere(between);
            // Ordering by the row number keeps the page in the inner sort order.
            paginatedQuery.Select.OrderItems.Add(new SqlOrderBy(rowNumberReference));

            return paginatedQuery;
        }

        /// <summary>
        /// Returns the paged select together with the column index of the total-count column, or
        /// null when none was added.
        /// </summary>
        public static (SqlSelect Select, int? TotalCount) Paginate(this SqlSelect source, PagingOptions paging, IEnumerable<SqlOrderBy> orderBy, EDatabaseType databaseType = EDatabaseType.Unknown_Database, bool needTotalCount = false)
        {
            var paginator = 
                new QueryPaginator.SimpleQueryPaginator(new QueryPaginator.SimplePaginableQuery(source), orderBy)
                .Paginate(paging,databaseType,needTotalCount);
            return (paginator.Select,paginator.Source.TotalCount?.Index);
        }
        private sealed class SimpleQueryPaginator : IQueryPaginator<SimplePaginableQuery>
        {
            public SimpleQueryPaginator(SimplePaginableQuery query, IEnumerable<SqlOrderBy> orderBy = null)
            {
                Source = query ?? throw new ArgumentNullException(nameof(query));
                OrderBy = orderBy.ToReadOnlyList();
            }

            IReadOnlyList<SqlOrderBy> OrderBy { get; }

            public SimplePaginableQuery Source { get; }

            public SqlSelect Select => Source.Query;

            /// <summary>
            /// There is always one group, so the row-number path in Paginate is open to this
            /// paginator.
            /// </summary>
            public int GroupsCount => 1;

            /// <summary>
            /// Appends value as the last column of the select, changing that select in place, and
            /// records its position; 3 existing columns give index 3.
            /// </summary>
            ExpressionIndex AppendValue(ISqlExpression value, MetadataType type)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                var columns = Source.Query.Columns;

                var index = columns.Count;
                columns.Insert(index, value);

                return new ExpressionIndex(value, type, index);
            }

            public IEnumerable<SqlOrderBy> GetOrderBy() => OrderBy;

            /// <summary>
            /// Each of the two Add methods may be applied once per query. The returned paginator
            /// shares the same select and the same order list.
            /// </summary>
            public IQueryPaginator<SimplePaginableQuery> AddRowNumber(ISqlExpression value)
            {
                if (Source.RowNumber != null)
                {
                    throw new InvalidOperationException($"{nameof(Source)}.{nameof(Source.RowNumber)} != null");
                }

                var rowNumber = AppendValue(value, MetadataType.Int);

                var query = new SimplePaginableQuery(Source.Query, rowNumber, Source.TotalCount, Source.Queries);

                return new SimpleQueryPaginator(query, OrderBy);
            }

            public IQueryPaginator<SimplePaginableQuery> AddTotalCount(ISqlExpression value)
            {
                if (Source.TotalCount != null)
                {
                    throw new InvalidOperationException($"{nameof(Source)}.{nameof(Source.TotalCount)} != null");
                }

                var totalCount = AppendValue(value, MetadataType.Int);

                var query = new SimplePaginableQuery(Source.Query, Source.RowNumber, totalCount, Source.Queries);

                return new SimpleQueryPaginator(query, OrderBy);
            }

            /// <summary>
            /// The wrapped paginator has no order items of its own; Paginate adds the outer ORDER
            /// BY directly.
            /// </summary>
            public IQueryPaginator<SimplePaginableQuery> Wrap() => new SimpleQueryPaginator(Source.Wrap(), orderBy: null);
        }
    }
}
