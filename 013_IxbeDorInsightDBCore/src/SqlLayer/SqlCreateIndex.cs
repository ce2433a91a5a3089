using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    /// <summary>
    /// Represents SQL expression instructing DBMS to create new index.
    /// </summary>
    public sealed class SqlCreateIndex : SqlBaseQuery, ISqlQuery, IDdlQuery
    {

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor"/>
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.VisitCreateIndexValue(this);
        }

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor{TContext}"/>
        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            return visitor.VisitCreateIndexValue(this, context);
        }

        /// <summary>
        /// Creates instance of <see cref="SqlCreateIndex"/> class.
        /// </summary>
        /// <param name="indexName">Index name.</param>
        /// <param name="tableName">Table name.</param>
        /// <param name="columns">Columns to index.</param>
        public SqlCreateIndex(string indexName, string tableName, params string[] columns) : this(indexName, new SqlTable(tableName, null), columns)
        {
        }



        /// <summary>
        /// Gets columns used in index.
        /// </summary>
        public List<ISqlExpression> Columns { get; } = new List<ISqlExpression>();

        /// <summary>
        /// Creates instance of <see cref="SqlCreateIndex"/> class.
        /// </summary>
        /// <param name="indexName">Index name.</param>
        /// <param name="table">Table.</param>
        /// <param name="columns">Columns to index.</param>
        /// <exception cref="ArgumentNullException">Output is a null reference.</exception>
        public SqlCreateIndex(string indexName, SqlTable table, IEnumerable<string> columns = null)
        {
            // An empty index name is rejected the same way as null, with ArgumentNullException.
            if (string.IsNullOrEmpty(indexName)) throw new ArgumentNullException("IndexName");
            if (table == null) throw new ArgumentNullException("table");

            Table     = table;
            IndexName = indexName;

            if (columns != null)
            {
                foreach (string column in columns)
                {
                    AddColumn(column);
                }
            }
        }

        /// <summary>
        /// Gets table to index.
        /// </summary>
        public SqlTable Table { get; }

        /// <summary>
        /// Gets index name.
        /// </summary>
        public string IndexName { get; }

        /// <summary>
        /// Gets or sets whether to create unique index.
        /// </summary>
        public bool IsUnique { get; set; }

        /// <summary>
        /// Gets or sets whether to create clustered index.
        /// </summary>
        public bool IsClustered { get; set; }

        /// <summary>
        /// Gets or sets expression specifying where the resulting index is used.
        /// </summary>
        public SqlMathExpression Where { get; set; }

        /// <summary>
        /// Adds next column to index.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        public void AddColumn(string columnName)
        {
            // Index columns need only their names, so their type is left as DbType.Object.
            Columns.Add(new SqlColumn(Table, columnName, DbType.Object, true));
        }

        private void Verify()
        {
            if (!Columns.Any())
            {
                throw new SqlLayerException("At least one column have to be specified for CREATE INDEX query");
            }
        }

        /// <summary>
        /// Converts object to its SQL representation.
        /// </summary>
        /// <param name="environment"><see cref="SqlQueryEnvironment"/> for desired SQL query generation.</param>
        /// <returns>SQL string.</returns>
        public string GetSql(SqlQueryEnvironment environment)
        {
            Verify();

            environment.QueryType = SqlQueryType.Create;
            var builder           = new SqlTextBuilder(environment);
            builder.Text("CREATE");
            if (IsUnique)
            {
                builder.Space().Text("UNIQUE");
            }
            //clustered option for index is applicable only for MS SQL
            if (IsClustered && (environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server))
            {
                builder.Space().Text("CLUSTERED");
            }
            builder.Space().Text("INDEX");
            // The index name goes through the same conversion and formatting as a table name, so
            // it follows the engine's quoting and case rules.
            string       indexName = DBManager.ConvertTableName(environment.ConnectionInfo, IndexName);
            ExternalQueryTemplateValue indexNameQueryTemplateValue = new ExternalQueryTemplateValue(environment.ConnectionInfo, indexName, null, null, false);
            string       indexFormattedName = environment.SQLQueryTemplate.GetFormattedTableName(indexNameQueryTemplateValue);
            builder.Space().Text(indexFormattedName);
            builder.Space().Text("ON");
            string tableName = Table.GetSql(environment);
            builder.Space().Text(tableName).Space().OpenParenthesis();
            builder.Sql(Columns, ", ", false, false);
            builder.CloseParenthesis();
            // A WHERE clause is appended only when Where holds items, which makes this a filtered
            // index.
            if (!SqlHelper.IsEmpty(Where))
            {
                builder.Space().SqlSentence("WHERE ", Where, null);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets parameters
        /// </summary>
        public List<SqlParam> GetParameters()
        {
            return new List<SqlParam>();
        }
    }
}
