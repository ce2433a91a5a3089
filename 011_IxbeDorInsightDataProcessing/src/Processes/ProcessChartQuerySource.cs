/*
 * Base for the chart query descriptors: it holds the required select statement, an optional
 * drill-down column, an optional translation column and a read-only collection of extra query
 * results. Subclasses pass these through and add their own required column positions. Every value
 * is set once in the constructor and exposed only through getters.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public abstract class ProcessChartQuerySource : IQuerySource<SqlSelect>
    {
        protected ProcessChartQuerySource([NotNull] SqlSelect query, [CanBeNull] ExpressionIndex drilldown = null, [CanBeNull] ExpressionIndex translation = null, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
        {
            if(query == null) {
                throw new ArgumentNullException(nameof(query));
            }
            Query = query;
            DrillDown = drilldown;
            Translation = translation;
            Queries = queries.ToReadOnlyList();
        }

        [CanBeNull]
        public ExpressionIndex DrillDown { get; }

        [CanBeNull]
        public ExpressionIndex Translation { get; }

        [NotNull]
        public SqlSelect Query { get; }

        [NotNull]
        public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }
    }
}
