/*
 * Turns a DB mapping document into SQL: Build reads the solution's data source and flattens the
 * mapping's source tree into _dictionary. It then builds one select per root source through the
 * recursive BuildQuery. For each dimension item, BuildQuery emits a table column, a derived
 * expression or a NULL placeholder, then adds key fields, the data filter, joins and ORDER BY.
 * AppendOrderBy and FillKeyFields read _dictionary too, so they work only after Build has filled
 * it. With several roots, the selects are gathered into one union; insert-select documents wrap
 * each select in an INSERT.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Helper;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataDefs.RecordQuery
{
    public class RecordQueryBuilder
    {
	    /// <summary>
	    /// Maps the alias or name of every source in the mapping tree to its table document and
	    /// SqlTable. Each Build call replaces it, and ToDictionary throws on a duplicate alias.
	    /// Each SqlTable object is shared by FROM, JOIN and column references, so setting
	    /// DatabaseName on it affects all of them.
	    /// </summary>
	    private Dictionary<string, Pair<IDBTable, SqlTable>> _dictionary;
        /// <summary>
        /// Returns one part per root source. Throws ArgumentNullException when the solution
        /// configuration or its DataSource is null.
        /// </summary>
        public QueryDescription Build(IDBMappingDocument document, IDocumentStorage storage)
        {
            var solution_conf = storage.LoadOrCreateDocument<SolutionConfiguration>();

            if (solution_conf == null)
                throw new ArgumentNullException("SolutionConfiguration", "Can`t create solution configuration document");
            if (solution_conf.DataSource == null)
                throw new ArgumentNullException("DataSource", "Can`t read DataSource document");

            // Its Connection is compared with each source's connection to decide whether a table
            // name gets a database qualifier.
            var solution_source = solution_conf.DataSource.Document;

            var tree = document.DBMapping.RootSources.TreeAsEnumerable(@base => @base.JoinedSources);

            // Every source document must be an IDBTable; the cast result is dereferenced at once
            // for DBName.
            _dictionary = tree.ToDictionary(@base => @base.AliasOrName, @base => new Pair<IDBTable, SqlTable>(@base.SourceDocument.Document as IDBTable, new SqlTable((@base.SourceDocument.Document as IDBTable).DBName)));

            // Constants are loaded lazily, only if an expression needs them, and are keyed by
            // document Id.
            var builder = new SqlQueryConditionBuilder(_dictionary, Lazy.Create(() =>
            {
                return storage.GetAllDocuments<ConstantDocument>().ToDictionary(constantDocument => constantDocument.Id);
            })) { ConvertConstantsToParameters = false }; // we don`t need parameters in query preview and goal definition

            var queryDescriptor = new QueryDescription();
            SqlUnion unionQuery = null;
            // A union is made only for two or more roots; with a single root, its select or insert
            // stands alone.
            if (document.DBMapping.RootSources.Count > 1)
            {
                unionQuery = new SqlUnion();
            }

            DimensionItemCollection prev_columns = null;
            foreach (DBMappingSourceBase rootTable in document.DBMapping.RootSources)
            {
                var root_source_document = rootTable.GetDataSource();
                var original_table_select = new TableGroup(root_source_document);
                original_table_select.Select.From = _dictionary[rootTable.AliasOrName].Second;

                // In a direct query, a root stored on another connection than the solution's is
                // qualified with its own database name.
                if (document.IsDirectQuery && !root_source_document.Connection.Equals(solution_source.Connection))
                {
                    original_table_select.Select.From.DatabaseName = root_source_document.Connection.DatabaseName;
                }

                // The first root consumes a fresh copy built from document.Items. Every later root
                // processes the previous root's result, which lists items in column order, so
                // union columns line up. Example: with items A, B, C, where B comes from a join,
                // root one emits A, C, B, and root two then works in that same order.
                DimensionItemCollection to_process = prev_columns ?? (prev_columns = new DimensionItemCollection(document.Items));

                // Holds the aliases of this root and all its joined sources. BuildQuery uses it to
                // tell an item belonging to another root, which gets NULL, from one a joined
                // source will still supply.
                var tables = new HashSet<string>(new[] { rootTable }.TreeAsEnumerable(s => s.JoinedSources).Select(b => b.AliasOrName));
                prev_columns = BuildQuery(document, rootTable, original_table_select, to_process, builder, solution_source, tables);

                // The select gains a trailing "<BATCHID>" parameter to match the extra __BatchId
                // insert column.
                if (document.IsInsertSelectQuery)
                {
                    var insert = new SqlInsert(document.DBName, original_table_select.Select);                    
                    document.Items.ForEach(item => insert.Columns.Add(new SqlColumn(insert.Table, item.DBName, DbType.Object, true)));

                    insert.Columns.Add(new SqlColumn(insert.Table, "__BatchId", DbType.Object, true));
                    original_table_select.Select.AddColumn(new SqlParam("<BATCHID>", null));

                    original_table_select.ResultQuery = insert;
                }

                if (unionQuery != null)
                {
                    unionQuery.Queries.Add(original_table_select.Select);
                }

                // The union, when present, wins over the insert or select, so every part of a
                // multi-root mapping holds the same union object.
                var resultQuery = (ISqlQuery)original_table_select.Select;
                if (original_table_select.ResultQuery != null)
                {
                    resultQuery = original_table_select.ResultQuery;
                }

                if (unionQuery != null)
                {
                    resultQuery = unionQuery;   
                }
                queryDescriptor.PartDescriptions.Add(new QueryDescription.PartDescription() { Query = resultQuery });
            }

            return queryDescriptor;
        }

        /// <summary>
        /// Adds columns to sel for the items of collection that this source can resolve, removing
        /// each one it handles, then recurses into joined sources. It returns the handled items in
        /// the order their columns were added.
        /// </summary>
        private DimensionItemCollection BuildQuery(IDBMappingDocument mapping, DBMappingSourceBase table, TableGroup sel, DimensionItemCollection collection, SqlQueryConditionBuilder visitor, DataSource deploySource, HashSet<string> tableTree)
        {
            var result = new DimensionItemCollection();

            ISqlVisitor sql_visitor = visitor;
            var doc = table.SourceDocument.Document as IDBTable;
            var table_from = _dictionary[table.AliasOrName].Second;
            // After each RemoveAt, index-- makes the loop revisit the element that shifted into
            // the freed slot.
            for (int index = 0; index < collection.Count; index++)
            {
                DimensionItem dimension_item = collection[index];

                var mapped_elements = mapping.DBMapping.FindMappedElement(dimension_item.Id);
                if (mapped_elements.Count == 0)
                {
                    // An unmapped item still gets a NULL column, aliased by its Id, so column
                    // counts stay equal across roots.
                    var constant = sel.Select.AddColumn(new SqlConstant(DBNull.Value));

                    result.Add(dimension_item);
                    constant.AliasPrefix = dimension_item.Id;

                    collection.RemoveAt(index);
                    index--;
                }
                else
                {
                    // Item3 is the mapping's source and Item1 its field; only a mapping onto this
                    // exact source is taken here.
                    var mapping_element = mapped_elements.Find(tuple => tuple.Item3.Equals(table));

                    if (mapping_element != null && doc.ContainsField(mapping_element.Item1.Id))
                    {
                        IDBField found = doc.GetFieldById(mapping_element.Item1.Id);
                        var column = sel.Select.AddColumn(new SqlColumn(table_from, found.DBName, DbType.Object, true));

                        result.Add(dimension_item);

                        column.AliasPrefix = dimension_item.Id;

                        collection.RemoveAt(index);
                        index--;
                    }
                    else if (mapping_element != null && table.DerivedFields.Contains(mapping_element.Item1.Id))
                    {
                        // A derived field is emitted as its transformation expression, translated
                        // to SQL by the condition builder.
                        var sql_code = sql_visitor.GetSqlExpression(table.DerivedFields[mapping_element.Item1.Id].TransformationExpression);
                        ISqlCode column = sel.Select.AddColumn((ISqlExpression)sql_code);
                        column.AliasPrefix = dimension_item.Id;

                        result.Add(dimension_item);

                        collection.RemoveAt(index);
                        index--;
                    }
                    else if (mapped_elements.
                             Find(tuple => tableTree.Contains(tuple.Item3.AliasOrName)) == null)
                    {
                        // No mapping of this item points into the current root's tree, so it gets
                        // NULL. Otherwise the item stays in collection for a joined source's
                        // recursive call.
                        var constant = sel.Select.AddColumn(new SqlConstant(DBNull.Value));

                        result.Add(dimension_item);

                        constant.AliasPrefix = dimension_item.Id;

                        collection.RemoveAt(index);
                        index--;
                    }
                }
            }

            // Key fields come after the mapped columns and are aliased by field Id, not by item
            // Id.
            FillKeyFields(table, sel);

            // The filter is wrapped in brackets and AND-ed into WHERE. A math expression's items
            // are spliced in flat so that the brackets enclose the whole expression.
            if (!StatementHelper.IsEmpty(table.DataFilter))
            {
                var item = new List<ISqlOperand>();
                var ss = sql_visitor.GetSqlExpression(table.DataFilter);

                item.Add(SqlOperator.LeftBracket);
                if (ss is SqlMathExpression mathExpr)
                {
                    item.AddRange(mathExpr.Items.ToArray());
                }
                else
                {
                    item.Add((ISqlExpression)ss);
                }
                item.Add(SqlOperator.RightBracket);
                sel.Select.Where.AndAdd(item);
            }

            foreach (var joinedTable in table.JoinedSources)
            {
                var root_source_document = joinedTable.GetDataSource();

                var condition = sql_visitor.GetSqlExpression(joinedTable.JoinCondition);
                SqlTable joinTable = _dictionary[joinedTable.AliasOrName].Second;

                // Cross-connection joins get a database qualifier only for direct queries or the
                // JoinSingleQuery hint. This changes the shared SqlTable in _dictionary.
                if (mapping.IsDirectQuery || joinedTable.QueryHint == SqlQueryHint.JoinSingleQuery)
                {
                    if (!root_source_document.Connection.Equals(deploySource.Connection))
                    {
                        joinTable.DatabaseName = DBManager.GetBaseName(root_source_document.Connection);
                    }
                }

                sel.Select.AddJoin(joinedTable.JoiningType, joinTable, (ISqlExpression)condition);

                // The recursion shares collection, so an item taken by one joined source is no
                // longer offered to later siblings.
                result.AddRange(BuildQuery(mapping, joinedTable, sel, collection, visitor, deploySource, tableTree));
            }

            // This runs after the recursion, so a joined source's ORDER BY items come first.
            // Example: root R joining J yields J's order fields, then R's.
            AppendOrderBy(table, sel.Select, visitor);

            return result;
        }

        /// <summary>
        /// Fields are added in FieldIndex order. An id is first looked up among physical fields,
        /// then among derived fields; an id found in neither is skipped.
        /// </summary>
        private void AppendOrderBy(DBMappingSourceBase table, SqlSelect sel, SqlQueryConditionBuilder visitor)
        {
            var doc = table.SourceDocument.Document as IDBTable;

            foreach (var orderByField in table.OrderByFields.OrderBy(f => f.FieldIndex))
            {
                var field = doc.Fields.ToList().Find(dbField => dbField.Id.Equals(orderByField.FieldId));
                if (field != null)
                {
                    sel.OrderItems.Add(new SqlOrderBy(new SqlColumn(_dictionary[table.AliasOrName].Second, field.DBName, DbType.Object, true), GetOrderType(orderByField.QueryOrderType)));
                }
                else if (table.DerivedFields.Contains(orderByField.FieldId))
                {
                    var derivedField = table.DerivedFields[orderByField.FieldId];
                    var expression = derivedField.TransformationExpression;
                    var sql_code = visitor.GetSqlExpression(expression);
                    sel.OrderItems.Add(new SqlOrderBy((ISqlExpression)sql_code, GetOrderType(orderByField.QueryOrderType)));
                }
            }
        }

        /// <summary>
        /// Any value other than ASC or DESC gives None.
        /// </summary>
        private SqlOrderByDirection GetOrderType(EQueryOrder type)
        {
            switch (type)
            {
                case EQueryOrder.ASC:
                    return SqlOrderByDirection.Ascending;
                case EQueryOrder.DESC:
                    return SqlOrderByDirection.Descending;
                default:
                    return SqlOrderByDirection.None;
            }
        }	

        /// <summary>
        /// Looks up each key field id among the source's physical fields; an id with no match adds
        /// no column.
        /// </summary>
        protected void FillKeyFields(DBMappingSourceBase tableElement, TableGroup sel)
        {
            foreach (var field in tableElement.KeyFields)
            {
                var doc = (IDBTable)tableElement.SourceDocument.Document;
                var found = doc.Fields.ToList().Find(dbField => dbField.Id.Equals(field));
                if (found != null)
                {
                    var column = sel.Select.AddColumn(new SqlColumn(_dictionary[tableElement.AliasOrName].Second, found.DBName, DbType.Object, true));
                    column.AliasPrefix = found.Id;
                }
            }
        }
    }

    /// <summary>
    /// Groups a root's select with its data source. A ResultQuery, when set, replaces the select as
    /// the query Build reports.
    /// </summary>
    public class TableGroup
    {
        private readonly DataSource _connection;
        /// <summary>
        /// Created once per group and never replaced, so every caller edits the same select.
        /// </summary>
        private readonly SqlSelect _select = new SqlSelect();
        private ISqlQuery _resultQuery;
        private string _rootTablePath;

        public TableGroup(DataSource connection)
        {
            _connection = connection;
        }

        public DataSource Connection
        {
            get { return _connection; }
        }

        public SqlSelect Select
        {
            get { return _select; }
        }

        /// <summary>
        /// Stays null unless Build sets an insert for insert-select documents.
        /// </summary>
        public ISqlQuery ResultQuery
        {
            get { return _resultQuery; }
            set { _resultQuery = value; }
        }

        public string RootTablePath
        {
            get { return _rootTablePath; }
            set { _rootTablePath = value; }
        }
    }
}
