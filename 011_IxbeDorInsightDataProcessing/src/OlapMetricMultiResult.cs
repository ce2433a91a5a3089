/*
 * Describes a local temporary SQL table that holds the output of an external OLAP query: one
 * column per drill-down followed by one column per metric. The constructor creates all columns on
 * the table. The drill-down map, the metric list and the flat column list are all views of those
 * same columns. Query builds the SQL from the external source again on every read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed class OlapMetricMultiResult : IQueryResult<ISqlQuery>
    {
        public OlapMetricMultiResult(String tableName, OlapExternalQuerySource querySource)
        {
            {
                if (tableName == null) throw new System.ArgumentNullException("tableName");
                if (querySource == null) throw new System.ArgumentNullException("querySource");
                // One generator names both drill-down and metric columns, so all names come from a
                // single sequence.
                var namer = QueryExtensions.ColumnNameGenerator();
                Table = new SqlTable(tableName) { IsLocalTemporaryTable = true };
                DrillDowns = querySource.Key.DrillDowns.ToOrderedDictionary(item => item, item =>
                {
                    // The column type comes from the dimension metadata of the source object that
                    // matches the drill-down key.
                    var type = DrillDownTypes.GetMetadataType(item.Key, querySource.Key.ObjectMetadata.Dimensions);
                    if (type.IsStringOrText())
                    {
                        // String or text drill-down columns are widened to length 2000 whatever
                        // their declared length.
                        type = type.WithLength(2000);
                    }
                    return Table.CreateColumn(namer.GetName(item.Name), type);
                });
                Results = querySource.Metrics.Select(item => new { item, name = namer.GetName(item.Name) })
                .Select(a => new { a.item, type = MetadataType.Get(a.item.ResultType(), true), a.name })
                .Select(a => Table.CreateColumn(a.name, a.type)).ToReadOnlyList();

                // Drill-down columns come first, then metric columns, each group in its source
                // order.
                Columns = DrillDowns.Values.Concat(Results).Select(item => item.Expression).ToReadOnlyList();
            }
            this.ExternalQuery= querySource;
        }

        /// <summary>
        /// List of result metric columns
        /// </summary>
        public IReadOnlyList<ITypedExpression<SqlColumn>> Results { get; }

        public IOrderedDictionary<ColumnDrillDown, ITypedExpression<SqlColumn>> DrillDowns { get; }

        /// <summary>
        /// The table with result
        /// </summary>
        public SqlTable Table { get; }

        public ReadOnlyCollection<SqlColumn> Columns { get; }

        /// <summary>
        /// Each read calls BuildQuery anew; nothing is cached.
        /// </summary>
        public IQuerySource<ISqlQuery> Query => ExternalQuery.BuildQuery();

        public OlapExternalQuerySource ExternalQuery { get; }

    }
}
