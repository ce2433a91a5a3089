/*
 * Describes a table reference and renders its name for a query. GetSQL gets the name from
 * GetTableName, which applies provider name conversion and, on SQL Server, a temporary-table
 * prefix. The name then goes through the environment's query template. A database name that
 * differs from the connection's is placed in front, and an alias is added only for select queries.
 * With Directly set, the raw Name is used and the conversion and formatting are skipped. The local
 * and global temporary flags cannot both be true.
 */
using System;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Contains SQL table
    /// </summary>
    public sealed class SQLTable : ISQLCodeContainer
    {
        /// <summary>
        /// Double dispatch into the visitor's table callback. A null visitor is rejected before the
        /// call.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitTableValue(this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitTableValue(this, context);
        }

        #region Fields

        private string _name;
        private string _alias;
        /// <summary>
        /// When true, GetSQL outputs Name as given plus the alias, with no provider conversion,
        /// temp prefix or template formatting.
        /// </summary>
        private bool _directly;
        private bool _isLocalTemporary;
        private bool _isGlobalTemporary;

        #endregion

        #region Properties

        /// <summary>
        /// Name of database
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            // Never returns null: an unset or null name reads as an empty string.
            [System.Diagnostics.DebuggerStepThrough]
            get { return _name ?? string.Empty; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the alias.
        /// </summary>
        /// <value>The alias.</value>
        public string Alias
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _alias ?? string.Empty; }
            set { _alias = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SQLTable"/> is directly.
        /// </summary>
        /// <value><c>true</c> if directly; otherwise, <c>false</c>.</value>
        public bool Directly
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _directly; }
            set { _directly = value; }
        }

        /// <summary>
        /// The setter ignores its value, and the prefix is always "t".
        /// </summary>
        public string AliasNamePrefix { [System.Diagnostics.DebuggerStepThrough] get { return "t"; } set { } }

        public bool IsTemporary
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return IsLocalTemporaryTable || IsGlobalTemporaryTable; }
        }

        public bool IsLocalTemporaryTable
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _isLocalTemporary; }
            // Setting this to true while the global flag is set throws InvalidOperationException.
            // Setting it to false is always allowed, so the flags must be cleared before
            // switching.
            set { if (value && IsGlobalTemporaryTable) throw new InvalidOperationException("value && IsGlobalTemporaryTable"); _isLocalTemporary = value; }
        }

        public bool IsGlobalTemporaryTable
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _isGlobalTemporary; }
            // Mirrors the check on IsLocalTemporaryTable, so at most one temporary flag can be
            // true.
            set { if (value && IsLocalTemporaryTable) throw new InvalidOperationException("value && IsLocalTemporaryTable"); _isGlobalTemporary = value; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLTable"/> class.
        /// </summary>
        /// <param name="aName">A name.</param>
        /// <param name="databaseName">Name of the database.</param>
        public SQLTable(string aName, string databaseName = null)
        {
            // Null arguments become empty strings. An empty DatabaseName makes adaptDbName leave
            // the name unchanged.
            Name = aName ?? string.Empty;
            DatabaseName = databaseName ?? string.Empty;
        }

        #region Methods

        /// <summary>
        /// Gets the SQL.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <returns></returns>
        public string GetSQL(QueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            // The alias is computed here for every path but used only in the Directly and Select
            // branches.
            var alias = this.GetAlias(environment);
            var tablename = GetTableName(environment);
            // Built once from the converted name. It is used both for template formatting and for
            // the HasSchema check inside adaptDbName.
            ExternalQueryTemplateValue queryTemplateValue = new ExternalQueryTemplateValue(string.Empty, tablename, string.Empty, environment.ConnectionInfo, environment.UseSchema);

            Func<string, string> adaptDbName = input =>
            {
                ConnectionInformation connInfo = environment.ConnectionInfo;
                // Adds the database prefix only when DatabaseName is set and differs from the
                // connection's database name, so a table in the current database stays
                // unqualified.
                if (!string.IsNullOrEmpty(DatabaseName) && connInfo.DatabaseName != DatabaseName)
                {
                    // The database name is wrapped on both sides in the template's delimiter
                    // symbol. SQL Server without a schema gets "..", which skips the schema part.
                    // Every other case uses a single ".".
                    input = environment.SQLQueryTemplate.DelimiterSymbol + DatabaseName + environment.SQLQueryTemplate.DelimiterSymbol +
                        ((connInfo.DatabaseType != EDatabaseType.MS_SQL_Server || queryTemplateValue.HasSchema) ? "." : "..") +
                        input;
                }

                return input;
            };

            if (Directly)
            {
                return adaptDbName(Name) + " " + alias;
            }
            string result;
            // Only select queries get an alias. Other query types, such as the Drop type set by
            // TruncateTable, take the unaliased branch below.
            if (environment.QueryType == EQueryType.Select)
            {
                result = environment.SQLQueryTemplate.GetFormattedTableName(queryTemplateValue);
                // For Excel the alias is dropped, so the format yields the name followed by a
                // single space.
                if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Excel)
                    alias = null;
                return String.Format("{0} {1}", adaptDbName(result), alias);
            }
            var selectSql = environment.SQLQueryTemplate.GetFormattedTableName(queryTemplateValue);
            return adaptDbName(selectSql);
        }

        internal string GetTableName(QueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            var tableName = DBManager.ConvertTableName(environment.ConnectionInfo, Name);
            // The temporary prefix is added only for SQL Server. Other database types get the
            // converted name alone, even when a temporary flag is set.
            if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server && IsTemporary)
            {
                tableName = (IsLocalTemporaryTable ? DBConstants.MsSqlLocalTempTablePrefix : DBConstants.MsSqlGlobalTempTablePrefix) + tableName;
            }

            return tableName;
        }

        /// <summary>
        /// Gets the SQLColumn object.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>SQLColumn</returns>
        public SQLColumn GetColumn(string columnName)
        {
            // Creates a new SQLColumn bound to this table on every call. Columns are not cached.
            return new SQLColumn(this, columnName);
        }

        #endregion

        /// <summary>
        /// Converts contents of SQLTable to string
        /// </summary>
        /// <returns>table name string</returns>
        public override string ToString()
        {
            // Returns the raw Name, without conversion, database prefix or alias.
            return Name;
        }
    }

}
