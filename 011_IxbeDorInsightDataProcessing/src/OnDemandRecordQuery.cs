using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using static IxbeDor.Insight.Common.DictionaryExtensions;
using static IxbeDor.Insight.DataProcessing.MetricExtensions;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed class OnDemandRecordQuery : IQuerySource<SqlSelect>
    {
        public OnDemandRecordQuery(SqlSelect select, IDictionary<string, ITypedExpression<ISqlExpression>> columns, IEnumerable<OnDemandRecordQueryPart> parts = null, IEnumerable<IQueryResult<ISqlQuery>> queries = null)
        {
            if (select == null)
            {
                throw new ArgumentNullException(nameof(select));
            }

            if (columns == null)
            {
                throw new ArgumentNullException(nameof(columns));
            }

            Select = select;
            Columns = columns.AsReadOnly();
            // Null queries or parts are allowed here and passed to ToReadOnlyList, so both default
            // to null in the constructor.
            Queries = queries.ToReadOnlyList();
            Parts = parts.ToReadOnlyList();
        }

        public SqlSelect Select { get; }

        /// <summary>
        /// Represents a collection of Columns in a read-only dictionary, where the keys are column names and the values are expressions.
        /// </summary>
        public ReadOnlyDictionary<string, ITypedExpression<ISqlExpression>> Columns { get; }

        /// <summary>
        /// This represent a collection of parts of an OnDemandQuery.
        /// </summary>
        public ReadOnlyCollection<OnDemandRecordQueryPart> Parts { get; }

        /// <summary>
        /// Retrieves the connection information based on the query parts and sources.
        /// </summary>
        /// <param name="deploy">Connection information provided for deployment.</param>
        /// <returns>Connection information derived from the query parts and sources.</returns>
        public ConnectionInformation Connection(ConnectionInformation deploy)
        {
            if (deploy == null)
            {
                throw new ArgumentNullException(nameof(deploy));
            }

            // With no parts, the connection comes from the first custom record query only; its
            // external connection wins, and a null connection or no such query falls back to the
            // deployment connection.
            if (Parts.Count == 0)
            {
                return Queries.OfType<CustomRecordQuery>().FirstOrDefault()?.ExternalConnection ?? deploy;
            }

            // Only the first part's record decides whether a single source is used; the other
            // parts are not checked.
            var hasSingleSource = Parts.First().Record.HasSingleSource(deploy);

            // Although the selector is mapped over every part, only the first part's on-demand
            // connection is evaluated and returned.
            return hasSingleSource
                ? Parts.Select(item => ((IDBMappingDocument)item.Record).GetOnDemandConnection(deploy)).First()
                : deploy;
        }

        /// <summary>
        /// The explicit interface member exposes the same select instance as the public Select
        /// property.
        /// </summary>
        SqlSelect IQuerySource<SqlSelect>.Query => Select;

        /// <summary>
        /// Represents a collection of read-only query results.
        /// </summary>
        public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }
    }
}
