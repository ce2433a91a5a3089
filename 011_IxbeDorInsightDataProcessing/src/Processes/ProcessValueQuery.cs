/*
 * Holds a SQL select together with the expression indexes that locate its instance id, its named
 * properties and its drill-down columns, plus any related queries. The constructor rejects a null
 * query or metadata and copies the optional collections into read-only forms. Drill-downs are
 * exposed twice: publicly with their raw ExpressionIndex values, and through the IDrillDownsQuery
 * interface with each index wrapped as a typed SQL expression.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal sealed class ProcessValueQuery : IDrillDownsQuery<SqlSelect>
    {
        public ProcessValueQuery(SqlSelect query, ProcessObjectMetadata metadata,
            ExpressionIndex instanceId = null,
            IEnumerable<KeyValuePair<string, ExpressionIndex>> properties = null,
            IEnumerable<KeyValuePair<ProcessDrillDownColumn, ExpressionIndex>> drilldowns = null,
            IEnumerable<IQueryResult<ISqlQuery>> queries = null)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            if (metadata == null)
                throw new ArgumentNullException(nameof(metadata));

            Metadata = metadata;
            InstanceId = instanceId;
            // Properties, drill-downs and queries are optional; their extension conversions run
            // even when the argument is null.
            Properties = properties.ToReadOnlyDictionary();
            DrillDowns = DrillDownReadOnlyDictionary<ExpressionIndex>.Create(drilldowns);
            // The typed view is built once here from the same entries as DrillDowns, with each
            // ExpressionIndex wrapped by TypedExpression.AsSimple. The entry count is passed
            // through as the size.
            DrillDownTypedExpressions = DrillDownCollections.AsReadOnly(
                DrillDownCollections.ToDrillDownDictionary(
                    Pair.ChangeValueType<ColumnDrillDown, ExpressionIndex, ITypedExpression<ISqlExpression>>(
                        DrillDowns, item => TypedExpression.AsSimple(item)),
                    DrillDowns.Count));
            Query = query;
            Queries = queries.ToReadOnlyList();
        }

        public ProcessObjectMetadata Metadata { get; }

        public ExpressionIndex InstanceId { get; }

        public ReadOnlyDictionary<string, ExpressionIndex> Properties { get; }

        public DrillDownReadOnlyDictionary<ExpressionIndex> DrillDowns { get; }

        private DrillDownReadOnlyDictionary<ITypedExpression<ISqlExpression>> DrillDownTypedExpressions { get; }

        /// <summary>
        /// The explicit implementation makes interface callers see the typed expressions, while
        /// code holding the concrete class sees the ExpressionIndex values.
        /// </summary>
        DrillDownReadOnlyDictionary<ITypedExpression<ISqlExpression>> IDrillDownsQuery<SqlSelect>.DrillDowns => DrillDownTypedExpressions;

        public SqlSelect Query { get; }

        public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }
    }
}
