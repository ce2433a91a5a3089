/*
 * Holds a fixed description of a SQL query to run on a given connection. It also holds where the
 * result, weight and drill-down expressions sit in each output row. The two constructors differ
 * only in taking one result or many, and both replace null drill-downs and dimensions with empty
 * read-only collections. From builds an instance from a MetricQuery: it computes each column
 * position from the result-first flag and whether a weight exists, then picks the connection.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed class ExternalQuery :
        IQuerySource<ISqlQuery>
    {
        internal ExternalQuery(
            ISqlQuery query,
            ConnectionInformation externalConnection,
            ExpressionIndex result,
            ExpressionIndex weight = null,
            ITypedExpression<ISqlExpression> time = null,
            DrillDownDictionary<ExpressionIndex> drilldowns = null,
            IEnumerable<KeyValuePair<string, ITypedExpression<ISqlExpression>>> dimensions = null,
            IList<IQueryResult<ISqlQuery>> queries = null,
            bool isDirect = false)
        {
            Query = query;
            ExternalConnection = externalConnection;
            // Results always holds exactly one entry when this constructor is used.
            Results = Sequence.Single(result).ToReadOnlyList();
            Weight = weight;
            Time = time;
            // A null argument becomes the shared Empty dictionary, so DrillDowns is never null.
            DrillDowns = drilldowns != null ? new DrillDownReadOnlyDictionary<ExpressionIndex>(drilldowns) : DrillDownReadOnlyDictionary<ExpressionIndex>.Empty;
            Dimensions = dimensions != null ? dimensions.ToDictionary().AsReadOnly() : Sequence.EmptyReadOnlyDictionary<string, ITypedExpression<ISqlExpression>>();
            Queries = Sequence.ToReadOnlyList(queries);
            IsDirect = isDirect;
        }

        internal ExternalQuery(
            ISqlQuery query,
            ConnectionInformation externalConnection,
            IEnumerable<ExpressionIndex> results,
            ExpressionIndex weight = null,
            ITypedExpression<ISqlExpression> time = null,
            DrillDownDictionary<ExpressionIndex> drilldowns = null,
            IEnumerable<KeyValuePair<string, ITypedExpression<ISqlExpression>>> dimensions = null,
            IList<IQueryResult<ISqlQuery>> queries = null,
            bool isDirect = false)
        {
            Query = query;
            ExternalConnection = externalConnection;
            Results = results.ToReadOnlyList();
            Weight = weight;
            Time = time;
            DrillDowns = drilldowns != null ? new DrillDownReadOnlyDictionary<ExpressionIndex>(drilldowns) : DrillDownReadOnlyDictionary<ExpressionIndex>.Empty;
            Dimensions = dimensions != null ? dimensions.ToDictionary().AsReadOnly() : Sequence.EmptyReadOnlyDictionary<string, ITypedExpression<ISqlExpression>>();
            Queries = Sequence.ToReadOnlyList(queries);
            IsDirect = isDirect;
        }

        public IReadOnlyList<ExpressionIndex> Results { get; }
        public ExpressionIndex Weight { get; }
        public ITypedExpression<ISqlExpression> Time { get; }
        public DrillDownReadOnlyDictionary<ExpressionIndex> DrillDowns { get; }
        public ReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> Dimensions { get; }
        public ConnectionInformation ExternalConnection { get; }
        public ISqlQuery Query { get; }
        public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }
        public bool IsDirect { get; }

        /// <summary>
        /// The result-first flag decides whether the result and weight come before the drill-downs
        /// or after them.
        /// </summary>
        public static ExternalQuery From(MetricQuery query, ConnectionInformation externalConnection,
            ConnectionInformation currentDeploy, bool resultFirst = true)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (externalConnection == null)
                throw new ArgumentNullException(nameof(externalConnection));

            var resultValue = query.Result;
            // With resultFirst false and 3 drill-downs, the offset is 3. The drill-downs then take
            // positions 0 to 2, the result 3 and the weight 4.
            var offset = resultFirst ? 0 : query.DrillDowns.Count;
            var result = new ExpressionIndex(resultValue, offset);

            var weightValue = query.Weight;
            ExpressionIndex weight = null;
            if (weightValue != null)
            {
                // The weight always sits in the position right after the result.
                weight = new ExpressionIndex(weightValue, offset + 1);
            }

            var time = query.Time;
            // With resultFirst and a weight, drill-downs start at 2: three drill-downs take 2, 3
            // and 4. Without a weight they start at 1.
            var firstDetailIndex = resultFirst ? (weight != null ? 2 : 1) : 0;
            // Each drill-down's position is its index in query.DrillDowns plus firstDetailIndex.
            // The key and its expression come from the indexed pair's Key.
            var drilldowns = Sequence.Indexed(query.DrillDowns)
                .Select(item => new { item, index = new ExpressionIndex(item.Key.Value, item.Value + firstDetailIndex) })
                .Select(a => Pair.Create(a.item.Key.Key, a.index))
                .ToDrillDownDictionary();
            // If the metric has any sub-queries, the current deployment's connection is used
            // instead of the external one.
            var connection = query.Queries.Any() ? currentDeploy : externalConnection;
            // IsDirect is not passed here, so it keeps its default of false.
            return new ExternalQuery(query.Select, connection, result, weight, time, drilldowns, query.Dimensions, query.Queries);
        }
    }
}
