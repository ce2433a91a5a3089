/*
 * Describes a local temporary table that holds a process value query's output, with one column per
 * selected property, per drill-down and, when the query has one, for the instance id, plus
 * create-index statements for requested key combinations. The constructor creates every column,
 * then maps each query expression to its column so that Columns follows the query's own select
 * list. Column names come from one name generator, seeded with the instance id name, filled with
 * property names and then handed on to the drill-down builder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    internal sealed class ProcessValueResult : IDrillDownsResult<SqlSelect>, IQueryResult<SqlSelect>, IIndexedQueryResult<SqlSelect>
    {
        private const string IndexPrefix = "IX_";
        private const string IndexFieldDelimeter = "_";

        public ProcessValueResult(string tableName, ProcessValueQuery query, IEnumerable<IEnumerable<string>> keys = null)
        {
            if (string.IsNullOrEmpty(tableName)) throw new ArgumentNullException("tableName");
            if (query == null) throw new ArgumentNullException("query");
            
            Metadata = query.Metadata;
            Table = new SqlTable(tableName) { IsLocalTemporaryTable = true };
            Query = query;
            var namer = QueryExtensions.ColumnNameGenerator();

            // The instance id column exists only when the query selects an instance id; its name
            // is added to the generator before any property is named.
            InstanceId = Query.InstanceId != null ? Table.CreateColumn(ProcessMetadata.InstanceId, null) : (ITypedExpression<SqlColumn>)null;
            namer.AddNames(InstanceId == null ? null : InstanceId.Expression.Name);

            // Properties keep the order of Query.Properties; each column name is drawn from the
            // dimension's DbName through the shared generator, and its type comes from the
            // property value.
            Properties = Query.Properties.Select(property => new { property, dimension = Query.Metadata.Dimensions[property.Key] })
                .Select(a => new { a, dbname = namer.GetName(a.dimension.DbName) })
                .Select(a => new { a, column = Table.CreateColumn(a.dbname, a.a.property.Value.Type) })
                .Select(a => Pair.Create(a.a.a.property.Key, a.column))
                .ToOrderedDictionary()
                .AsReadOnly();

            // Drill-down columns are named by the same generator after the properties, so they
            // follow on from the names already taken.
            this.DrillDowns = DrillDownsResult.GetDrillDowns<SqlSelect>(Table, Query, namer);

            // Capacity is properties plus drill-downs, plus one when there is an instance id.
            var expressionsMap = new Dictionary<ISqlExpression, SqlColumn>(Query.Properties.Count + Query.DrillDowns.Count + (Query.InstanceId == null ? 0 : 1));
            expressionsMap.Add(Query.Properties.Select(item => Pair.Create<ISqlExpression, SqlColumn>(item.Value.Expression, this.Properties[item.Key].Expression)));
            expressionsMap.Add(Query.DrillDowns.Select(item => Pair.Create<ISqlExpression, SqlColumn>(item.Value.Expression, this.DrillDowns[item.Key].Expression)));
            if (Query.InstanceId != null)
            {
                expressionsMap.Add(Query.InstanceId.Expression, InstanceId.Expression);
            }

            // A select-list expression that is not a property, drill-down or instance id
            // expression makes the Dictionary indexer throw KeyNotFoundException.
            Columns = Query.Query.Columns.Select(item => expressionsMap[item]).ToReadOnlyList();

            var indexes = DbStringName.CreateNameGenerator(IndexPrefix);

            // Each key lists property keys, and the instance id key resolves to the instance id
            // column when one exists; for columns Region and Year the base name is "Region_Year",
            // which goes to the generator created with "IX_". A null keys argument yields no
            // indexes.
            this.Indexes = (keys ?? Enumerable.Empty<IEnumerable<string>>())
                .Select(key => new { key, columnNames = key.Select(item => this.InstanceId != null && item == ProcessMetadata.InstanceId.Key ? this.InstanceId.Expression.Name : Properties[item].Expression.Name).ToList() })
                .Select(a => new { a, name = string.Join(IndexFieldDelimeter, a.columnNames) })
                .Select(a => new { a, indexName = indexes.GetName(a.name) })
                .Select(a => new SqlCreateIndex(a.indexName, Table, a.a.a.columnNames))
                .ToReadOnlyList();
        }

        public ProcessObjectMetadata Metadata { get; private set; }
        public ProcessValueQuery Query { get; private set; }

        public ITypedExpression<SqlColumn> InstanceId { get; private set; }
        public ReadOnlyOrderedDictionary<string, ITypedExpression<SqlColumn>> Properties { get; private set; }

        public override string ToString()
        {
            return string.Format("Process Value Result {0}", Query.Metadata.ObjectId);
        }

        /// <summary>
        /// Both explicit Query members return the same ProcessValueQuery as the public property.
        /// </summary>
        IDrillDownsQuery<SqlSelect> IDrillDownsResult<SqlSelect>.Query { get { return this.Query; } }
        public DrillDownReadOnlyDictionary<ITypedExpression<SqlColumn>> DrillDowns { get; private set; }

        public SqlTable Table { get; private set; }
        IQuerySource<SqlSelect> IQueryResult<SqlSelect>.Query { get { return this.Query; } }
        public ReadOnlyCollection<SqlColumn> Columns { get; private set; }

        public IReadOnlyCollection<SqlCreateIndex> Indexes { get; private set; }
    }
}
