/*
 * Adapts a ProcessQuery for pagination by appending row-number and total-count expressions as
 * extra select columns. Each Add method appends to the columns of Source.Query and records the new
 * column's position in an ExpressionIndex. It then returns a new paginator over a ProcessQuery
 * that copies every other field of Source and keeps the same order-by list. The new query receives
 * the same Query object, so the appended column is visible through both the old and the new
 * paginator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using Enumerable = System.Linq.Enumerable;
using Debug = System.Diagnostics.Debug;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal sealed class ProcessQueryPaginator : IQueryPaginator<ProcessQuery>
    {
        public ProcessQueryPaginator(ProcessQuery query, IEnumerable<SqlOrderBy> orderBy = null)
        {
            Source = query ?? throw new ArgumentNullException("query");
            OrderBy = Sequence.ToReadOnlyList(orderBy);
        }

        public ProcessQuery Source { get; }

        public SqlSelect Select => Source.Query;

        public int GroupsCount => 1;

        private ReadOnlyCollection<SqlOrderBy> OrderBy { get; }

        private ExpressionIndex AppendValue(ISqlExpression value, MetadataType type)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            if (type == null)
                throw new ArgumentNullException("type");

            // The value goes at the end, so its index is the old count: with three columns it
            // lands at index 3.
            var columns = Source.Query.Columns;
            var index = columns.Count;
            columns.Insert(index, value);

            return new ExpressionIndex(value, type, index);
        }

        public IEnumerable<SqlOrderBy> GetOrderBy() => OrderBy;

        public IQueryPaginator<ProcessQuery> AddRowNumber(ISqlExpression value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // The row number and the total count can each be added only once per query; a second
            // call throws.
            if (Source.RowNumber != null)
                throw new InvalidOperationException(string.Format("{0}.{1} != null", "Source", "RowNumber"));

            var rowNumber = AppendValue(value, MetadataType.Int);

            return new ProcessQueryPaginator(
                new ProcessQuery(Source.Query, Source.Metadata, Source.InstanceId, Source.Properties, Source.Attributes,
                                 Source.Translations, Source.Queries, rowNumber, Source.TotalCount), OrderBy);
        }

        public IQueryPaginator<ProcessQuery> AddTotalCount(ISqlExpression value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            if (Source.TotalCount != null)
                throw new InvalidOperationException(string.Format("{0}.{1} != null", "Source", "TotalCount"));

            var totalCount = AppendValue(value, MetadataType.Int);

            return new ProcessQueryPaginator(
                new ProcessQuery(Source.Query, Source.Metadata, Source.InstanceId, Source.Properties, Source.Attributes,
                                 Source.Translations, Source.Queries, Source.RowNumber, totalCount), OrderBy);
        }

        /// <summary>
        /// The wrapped query gets a paginator built with no order-by argument.
        /// </summary>
        public IQueryPaginator<ProcessQuery> Wrap() => new ProcessQueryPaginator(Source.Wrap(0, true));
    }
}
