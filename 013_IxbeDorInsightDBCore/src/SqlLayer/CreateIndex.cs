/*
 * Builds a CREATE INDEX statement for one table and a list of its columns. It adds UNIQUE when
 * requested and adds CLUSTERED only on SQL Server. The constructor fixes the table and index name,
 * while columns may be passed there or added later. GetSQL checks that at least one column exists,
 * marks the environment as a Create query and assembles the text with SqlTextBuilder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class CreateIndex : SQLBaseQuery, ISQLQuery, IDDLQuery
    {
        /// <summary>
        /// The table name is wrapped in a new SQLTable directly. A null columns array is passed on
        /// as null, which the main constructor skips.
        /// </summary>
        public CreateIndex(string indexName, string tableName, params string[] columns)
            : this(indexName, new SQLTable(tableName), columns)
        {
        }

        public IList<SQLColumn> Columns { get; } = new List<SQLColumn>();

        public CreateIndex(string indexName, SQLTable table, IEnumerable<string> columns = null)
        {
            // Both of these checks throw at construction. An empty column list is only rejected
            // later, when GetSQL runs Verify.
            if (string.IsNullOrEmpty(indexName))
            {
                throw new ArgumentNullException("IndexName");
            }
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }
            Table = table;
            IndexName = indexName;
            if (columns != null)
            {
                foreach (var column in columns)
                {
                    AddColumn(column);
                }

            }
        }

        public SQLTable Table { get; }
        public string IndexName { get; }

        public bool IsUnique { get; set; }
        public bool IsClustered { get; set; }

        public string GetSQL(QueryEnvironment environment)
        {
            Verify();

            environment.QueryType = EQueryType.Create;

            SqlTextBuilder textBuilder = new SqlTextBuilder(environment);
            textBuilder.Text("CREATE");
            if (IsUnique)
            {
                textBuilder.Space().Text("UNIQUE");
            }
            // IsClustered is ignored on every other database type, so the same object renders a
            // plain index there.
            if (IsClustered && environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server)
            {
                textBuilder.Space().Text("CLUSTERED");
            }
            textBuilder.Space().Text("INDEX");
            // The index name goes through the same conversion and template formatting that table
            // names receive.
            var tableName = DBManager.ConvertTableName(environment.ConnectionInfo, IndexName);
            var value = new ExternalQueryTemplateValue(string.Empty, tableName, string.Empty, environment.ConnectionInfo, false);
            var indexName = environment.SQLQueryTemplate.GetFormattedTableName(value);
            textBuilder.Space().Text(indexName);
            textBuilder.Space().Text("ON");
            var tableTxt = Table.GetSQL(environment);
            textBuilder.Space().Text(tableTxt).Space().OpenParenthesis();
            // Columns are rendered comma-separated inside the parentheses, giving for example
            // CREATE UNIQUE INDEX name ON table (a, b).
            textBuilder.Sql(Columns, ", ", false);
            textBuilder.CloseParenthesis();
            return textBuilder.ToString();
        }

        public List<SQLParameter> GetParameters()
        {
            return new List<SQLParameter>();
        }

        public void AddColumn(string columnName)
        {
            Columns.Add(new SQLColumn(Table, columnName));
        }

        private void Verify()
        {
            var anyColumns = Columns.Any();
            if (!anyColumns)
            {
                throw new InvalidQueryException("At least one column have to be specified for CREATE INDEX query");
            }
        }

        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.VisitCreateIndexValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            return visitor.VisitCreateIndexValue(this, context);
        }
    }
}
