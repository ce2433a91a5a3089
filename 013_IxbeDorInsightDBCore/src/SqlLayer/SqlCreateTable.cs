using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    /// <summary>
    /// Specifies a table engine for MySql server
    /// </summary>
    public enum MySqlTableType
    {
        /// <summary>
        /// HEAP is the first member and so the default value of MySqlTableType. GetSql treats it as
        /// "no explicit engine".
        /// </summary>
        HEAP
        , MyISAM
        , InnoDB
        , BDB
        , BLACKHOLE
        , ARCHIVE
        , NDBCLUSTER
        , FEDERATED
        , CSV
    }

    /// <summary>
    /// Represents SQL expression instructing DBMS to create new table.
    /// </summary>
    public sealed class SqlCreateTable : SqlBaseQuery, ISqlQuery, IMultiCommandQuery
    {

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor"/>
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.VisitCreateTableValue(this);
        }

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor{TContext}"/>
        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            return visitor.VisitCreateTableValue(this, context);
        }

        /// <summary>
        /// Gets columns used in query.
        /// </summary>
        public IList<SqlColumn> Columns { get; } = new List<SqlColumn>();

        /// <summary>
        /// Creates instance of <see cref="SqlCreateTable"/> class.
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <param name="dropIfExists">Whether generate query to drop table if it exists.</param>
        /// <param name="columns">Columns for resulting table.</param>
        public SqlCreateTable(string tableName, bool dropIfExists = false, params SqlColumn[] columns)
        {
            Table        = GetTable(tableName);
            DropIfExists = dropIfExists;
            // Columns.Add with an array relies on an extension method that is not shown. Whether
            // it accepts a null array is decided there.
            Columns.Add(columns);
        }

        /// <summary>
        /// Creates instance of <see cref="SqlCreateTable"/> class.
        /// </summary>
        /// <param name="table">Table description.</param>
        /// <param name="dropIfExists">Whether generate query to drop table if it exists.</param>
        /// <param name="columns">Columns for resulting table.</param>
        public SqlCreateTable(SqlTable table, bool dropIfExists, params SqlColumn[] columns)
        {
            Table        = table ?? throw new ArgumentNullException("table");
            DropIfExists = dropIfExists;
            Columns.Add(columns);
        }

        /// <summary>
        /// Gets table description.
        /// </summary>
        public SqlTable Table { get; }

        /// <summary>
        /// Gets table name.
        /// </summary>
        public string TableName => Table.Name;

        /// <summary>
        /// Gets or sets whether to add "IF EXISTS" clause.
        /// </summary>
        public bool DropIfExists { get; set; }

        /// <summary>
        /// Gets or sets whether to add "IF NOT EXISTS" clause
        /// </summary>
        public bool CreateIfNotExists { get; set; }

        /// <summary>
        /// Gets or sets the table engine used for MySql server.
        /// </summary>
        public MySqlTableType MySqlTableType { get; set; }

        /// <summary>
        /// Adds next column, that should be created
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="type">Column type.</param>
        /// <returns>Created <see cref="SqlColumn"/> instance.</returns>
        public SqlColumn AddColumn(string columnName, DbType type)
        {
            return AddColumn(new SqlColumn(Table, columnName, type, true));
        }
        /// <summary>
        /// Adds next column, that should be created
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="type">Column type.</param>
        /// <param name="nullable">Whether column is nullable.</param>
        /// <returns>Created <see cref="SqlColumn"/> instance.</returns>
        public SqlColumn AddColumn(string columnName, DbType type, bool nullable)
        {
            return AddColumn(new SqlColumn(Table, columnName, type, nullable));
        }

        /// <summary>
        /// Adds next column, that should be created
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="type">Column type.</param>
        /// <param name="nullable">Whether column is nullable.</param>
        /// <param name="defaultValue">Default column value.</param>
        /// <returns>Created <see cref="SqlColumn"/> instance.</returns>
        public SqlColumn AddColumn(string columnName, DbType type, bool nullable, object defaultValue)
        {
            return AddColumn(new SqlColumn(Table, columnName, type, nullable, defaultValue));
        }

        /// <summary>
        /// Adds next column, that should be created.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="type">Column type.</param>
        /// <param name="length">Column length.</param>
        /// <param name="nullable">Whether column is nullable.</param>
        /// <param name="defaultValue">Default column value.</param>
        /// <returns>Created <see cref="SqlColumn"/> instance.</returns>
        public SqlColumn AddColumn(string columnName, DbType type, int? length, bool nullable = true, object defaultValue = null)
        {
            var column = new SqlColumn(Table, columnName, type, nullable, defaultValue);
            if (length.HasValue)
            {
                column.Length = length.Value;
            }
            return AddColumn(column);
        }

        private SqlColumn AddColumn(SqlColumn column)
        {
            // Unlike SqlAlterTable, this private AddColumn checks for null, so the public
            // overloads can never add a null column.
            if (column == null) throw new ArgumentNullException("column");

            Columns.Add(column);

            return column;
        }

        private void Verify()
        {
            if (Table == null)
            {
                throw new SqlLayerException("FROM table is not specified in SQL CREATE TABLE query");
            }

            if (!Columns.Any())
            {
                throw new SqlLayerException("At least one column have to be specified for CREATE TABLE query");
            }
        }

        /// <summary>
        /// Converts object to its SQL representation.
        /// </summary>
        /// <param name="environment"><see cref="SqlQueryEnvironment"/> for deferred SQL query generation.</param>
        /// <returns>SQL string.</returns>
        public string GetSql(SqlQueryEnvironment environment)
        {
            Verify();

            environment.QueryType = SqlQueryType.Create;
            var    builder        = new StringBuilder();
            string createQuery    = "CREATE TABLE ";
            var    tableName      = this.Table.GetSql(environment);

            // Temporary tables need engine-specific syntax. SQL Server marks them only by the
            // prefix added to the name further down.
            if (this.Table.IsTemporary)
            {
                // MySql temp tables cannot be inspected with "INFORMATION_SCHEMA".
                // Temp tables does not even use the current schema, they use the default schema (whatever is that).
                // Must use a "select" statement to verify such table exists
                if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
                {
                    if (this.Table.IsLocalTemporaryTable)
                    {
                        createQuery = "CREATE TEMPORARY TABLE ";
                    }

                    // Imrpove performance by using MEMORY engine if the results are considered not too large
                    if (Columns.All(c => c.Type != DbType.Binary && (c.Type != DbType.String && c.Type != DbType.AnsiString || c.Length > 0)))
                        this.MySqlTableType = MySqlTableType.HEAP;

                }
                else if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
                {
                    // Oracle doesn't care about temp tables being local or not because temp tables are all local to the session.
                    createQuery = "CREATE GLOBAL TEMPORARY TABLE ";
                }
            }

            builder.AppendLine(createQuery + tableName);
            builder.AppendLine("(");

            SqlHelper.AddColumnsDefinition(builder, environment, Columns, null);

            builder.AppendLine(")");

            // Because HEAP is skipped here, the MEMORY branch of the ternary is never reached.
            // HEAP tables take no Engine clause, and other engines are written by name, for
            // example "Engine=InnoDB".
            if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5 && this.MySqlTableType != MySqlTableType.HEAP) // 'HEAP' is the default setting
                builder.AppendLine(string.Format("Engine={0}", (this.MySqlTableType == MySqlTableType.HEAP ? "MEMORY" : this.MySqlTableType.ToString())));

            string tableNameString = DBManager.ConvertTableName(environment.ConnectionInfo, Table.Name);
            if (Table.IsTemporary && environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server)
            {
                // SQL Server temp tables are addressed by prefixed name. The drop or exists check
                // must use that name, or it would look for a permanent table.
                tableNameString = (this.Table.IsLocalTemporaryTable ? SqlLayerConstants.MsSqlLocalTempTablePrefix : SqlLayerConstants.MsSqlGlobalTempTablePrefix) + tableNameString;
            }
            else if (Table.IsTemporary && environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
            {
                // Without PRESERVE ROWS, Oracle global temp tables are emptied at every commit,
                // which would lose data between statements.
                builder.AppendLine(" ON COMMIT PRESERVE ROWS ");
            }

            // The no-logging rewrite runs on the finished CREATE text, so it must come after every
            // clause above it.
            if (environment.NoLogging)
            {
                builder = new StringBuilder(DBManager.CreateNoLoggingOptionForTable(environment.ConnectionInfo, builder.ToString()));
            }

            // When both flags are set, DropIfExists wins and CreateIfNotExists is ignored.
            if (DropIfExists)
            {
                return DBManager.DropTableIfExistsQuery(environment.ConnectionInfo, tableNameString, builder.ToString());
            }
            if (CreateIfNotExists)
            {
                return DBManager.CreateTableIfNotExistsQuery(environment.ConnectionInfo, tableNameString, builder.ToString());
            }
            return builder.ToString();
        }

        ///  <inheritdoc cref="IMultiCommandQuery.GetMultiSql(IxbeDor.Insight.DBCore.SqlLayer.SqlQueryEnvironment)"/>
        public string[] GetMultiSql(SqlQueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            // Only tables with an auto-increment column get the preliminary statement. A null or
            // empty result means one command is returned.
            string dropSequenceString = Columns.OfType<SqlAutoIncrementColumn>().Any() ? DBManager.BeforeCreateTable(TableName, environment.ConnectionInfo) : null;
            string createString       = GetSql(environment);

            if (!string.IsNullOrEmpty(dropSequenceString))
            {
                return new[] {
                                 dropSequenceString,
                                 createString
                             };
            }

            return new[] {
                             createString
                         };
        }

        /// <summary>
        /// Gets parameters.
        /// </summary>
        public List<SqlParam> GetParameters()
        {
            return new List<SqlParam>();
        }
    }
}
