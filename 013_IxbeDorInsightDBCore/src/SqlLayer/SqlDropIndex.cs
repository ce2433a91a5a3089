using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    /// <summary>
    /// Generates 'DROP INDEX query'
    /// </summary>
    public sealed class SqlDropIndex : SqlBaseQuery, ISqlQuery, ISqlCode
    {

        private string _indexName;

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor"/>
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.VisitDropIndexValue(this);
        }

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor{TContext}"/>
        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            return visitor.VisitDropIndexValue(this, context);
        }

        /// <summary>
        /// Creates instance of <see cref="SqlDropIndex"/> class.
        /// </summary>
        /// <param name="indexName">Index name.</param>
        /// <param name="tableName">Table name.</param>
        /// <param name="localTemporaryTable">Whether the table is a local temporary table.</param>
        public SqlDropIndex(string indexName, string tableName, bool localTemporaryTable = false)
        {
            _indexName = indexName;
            Table      = GetTable(tableName);
            // This flag is set on the SqlTable instance that GetTable returns, and later rendering
            // of the table reads it.
            Table.IsLocalTemporaryTable = localTemporaryTable;
        }

        /// <summary>
        /// Gets table name.
        /// </summary>
        public SqlTable Table { get; }

        /// <summary>
        /// Gets table name.
        /// </summary>
        public string TableName => Table.Name;

        /// <summary>
        /// Gets index name.
        /// </summary>
        public string IndexName
        {
            // The getter never returns null. GetSql, however, reads the field itself, so a null
            // name is passed through to ConvertTableName.
            get => _indexName ?? string.Empty;
            set => _indexName = value;
        }

        /// <summary>
        /// Gets parameters
        /// </summary>
        public List<SqlParam> GetParameters()
        {
            return new List<SqlParam> ();
        }

        private void Verify()
        {
            if (Table == null)
            {
                throw new SqlLayerException("FROM table is not specified in SQL DROP INDEX query");
            }
        }

        /// <summary>
        /// Converts object to its SQL representation.
        /// </summary>
        /// <param name="environment"><see cref="SqlQueryEnvironment"/> for desired SQL query generation.</param>
        /// <returns>SQL string.</returns>
        public string GetSql(SqlQueryEnvironment environment)
        {
            if (environment == null) throw new ArgumentNullException("environment");

            Verify();

            // The environment records this statement as Create, not Drop.
            environment.QueryType = SqlQueryType.Create;
            string indexName      = DBManager.ConvertTableName(environment.ConnectionInfo, _indexName);
            ExternalQueryTemplateValue indexNameQueryTemplateValue = new ExternalQueryTemplateValue(environment.ConnectionInfo, indexName, null, null, false);
            string indexFormattedName = environment.SQLQueryTemplate.GetFormattedTableName(indexNameQueryTemplateValue);

            if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
            {
                // Oracle index names are unique within the schema, so the DROP statement names no
                // table. SQL Server and MySQL require the ON clause.
                return $"DROP INDEX {indexFormattedName}"; // In oracle drop index does not need a table name
            }
            else
            {
                string tableName = Table.GetSql(environment);
                return $"DROP INDEX {indexFormattedName} ON {tableName}";
            }
        }
    }
}
