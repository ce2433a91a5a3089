/*
 * Turns an OLAP metric key into an external query. It takes the effective filters, the metric's
 * connection and an optional token from the parameters, then builds the OLAP query text. It also
 * builds column descriptors whose expressions are copies of the SQL null literal. Drill-down
 * columns are numbered first, and metric result columns follow them.
 */
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class OlapExternalQuerySource : ExternalQuerySource
    {

        /// <summary>
        /// A single key is wrapped in a one-element list and passed on to the list-based
        /// constructor.
        /// </summary>
        public OlapExternalQuerySource(MetricResultKey key, ReaderParameters parameters, Project project) : this([key], parameters, project)
        {
        }
        Project Project { get; }
        public IReadOnlyList<OlapMetric> Metrics { get; }
        public IReadOnlyDictionary<OlapMetric, FilterValue> ResultFilters { get; }
        public bool CanUseSubset { get; }

        /// <summary>
        /// Returns true for any filters, including null.
        /// </summary>
        public override bool ShouldApply(ExternalQueryFilters? externalFilters = null)
        {
            return true;
        }
        public override ExternalQuery BuildQuery(ExternalQueryFilters? externalFilters = null)
        {
            var filters = EffectiveFilters(externalFilters);
            var olapMetric = (OlapMetric)Key.Metric;
            var document = Project.OlapDocuments[olapMetric.ParentId];
            var connection = olapMetric.OlapConnection.Document.Connection;
            // When the parameters carry a token, it is set as the certificate on the connection's
            // authorization before the query is built.
            if (Parameters.SapBwToken != null)
            {
                connection.AutorizationAdditionObject = new DBCore.DatabaseConnectionSettings.WSAutorization(null, null) { Certificate = Parameters.SapBwToken };
            }
            var queryBuilder = new OlapQueryBuilder(Project, Parameters, CanUseSubset);
            var query =
                queryBuilder.BuildOlapQuery(Key, Metrics, ResultFilters!, filters);

            // Each drill-down is paired with its position and with the metadata type of its key
            // among the key's dimensions, so drill-down columns take indexes 0 to n-1.
            var drillDowns = DrillDownCollections.ToDrillDownDictionary(Enumerable.Range(0, Key.DrillDowns.Count).Select(idx => new { idx, item = Key.DrillDowns[idx] }).Select(a => new { a, type = DrillDownTypes.GetMetadataType(a.item.Key, Key.ObjectMetadata.Dimensions) })
                .Select(a => Pair.Create(a.a.item, new ExpressionIndex(SqlShadowCopy.ShadowCopy((ISqlExpression)SqlExtensions.Null), a.type, a.a.idx))));
            // Result indexes continue after the drill-downs, so with 2 drill-downs and 3 metrics
            // the metrics get 2, 3 and 4.
            var resultIdx = Key.DrillDowns.Count;
            // Each metric's type comes from its measure field in the parent OLAP document.
            var results = Metrics.Select(item => new { item, measure = item.MeasureField(document) })
                .Select(a => new { a.item, type = a.measure.MetaType(true) })
                .Select(a => new ExpressionIndex(SqlShadowCopy.ShadowCopy((ISqlExpression)SqlExtensions.Null), a.type, resultIdx++));
            return new ExternalQuery(query, connection, results, null, null, drillDowns, null, null, true);
        }
    }
}
