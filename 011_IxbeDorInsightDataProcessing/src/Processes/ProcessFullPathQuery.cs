/*
 * Describes a full-path chart query: the base select statement plus required column positions for
 * the full path and its count. After the base constructor validates the query, a null path or
 * count index throws ArgumentNullException, so both properties are non-null once built.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.SqlLayer;
using JetBrains.Annotations;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public sealed class ProcessFullPathQuery : ProcessChartQuerySource
    {
        public ProcessFullPathQuery([NotNull] SqlSelect query, [NotNull] ExpressionIndex fullPath, [NotNull] ExpressionIndex count, [CanBeNull] ExpressionIndex drilldown = null, [CanBeNull] ExpressionIndex translation = null, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
            : base(query, drilldown, translation, queries)
        {
            if(fullPath == null) {
                throw new ArgumentNullException(nameof(fullPath));
            }
            if(count == null) {
                throw new ArgumentNullException(nameof(count));
            }
            FullPath = fullPath;
            Count = count;
        }

        [NotNull]
        public ExpressionIndex FullPath { get; }

        [NotNull]
        public ExpressionIndex Count { get; }
    }
}
