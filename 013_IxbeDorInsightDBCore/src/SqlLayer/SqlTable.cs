namespace IxbeDor.Insight.DBCore.SqlLayer
{
    using System;
    using System.Data;
    using System.Diagnostics;

    using IxbeDor.Insight.Common;

    /// <summary>
    /// Represents data source for DML SQL queries.
    /// </summary>
    /// <remarks>
    /// In fact, this object represents any data source that is supported by the DMBS (oracle - https://docs.oracle.com/cd/E11882_01/server.112/e41084/statements_3001.htm#CJAGDIDF).
    /// </remarks>
    public sealed class SqlTable : ISqlCode
    {
        // Backing variable for the Name property.
        private string _name;

        // Backing variable for the DatabaseName property.
        private string _databaseName;

        // Backing variable for the IsLocalTemporaryTable property.
        private bool _isLocalTemporary;

        // Backing variable for the IsGlobalTemporaryTable property.
        private bool _isGlobalTemporary;

        private string _aliasPrefix;

        #region ISqlLayerVisitable

        [DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitTableValue(this);
        }

        [DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitTableValue(this, context);
        }

        #endregion

        #region Constructors.

        /// <summary>
        /// Creates an instance of <see cref="SqlTable"/>.
        /// </summary>
        /// <param name="name">Table name.</param>
        /// <param name="databaseName">Database name.</param>
        public SqlTable(string name, string databaseName = null)
        {
            // Null is stored as given; the getters then return an empty string.
            Name = name;
            DatabaseName = databaseName;
        }

        #endregion

        #region Public API.

        /// <summary>
        /// Gets the platform-independent name of the table.
        /// </summary>
        public string Name
        {
            get => _name ?? string.Empty;
            set => _name = value;
        }

        /// <summary>
        /// Gets the platform-independent name of the database containing the table.
        /// </summary>
        public string DatabaseName
        {
            get => _databaseName ?? string.Empty;
            set => _databaseName = value;
        }

        /// <summary>
        /// Gets or sets the logic value indicating whether the table should be used directly in generated SQL-queries or should be used as a field.
        /// </summary>
        public bool Directly { get; set; }

        /// <summary>
        /// Gets the logic value indicating whether the <see cref="SqlTable"/> represents the temporary table.
        /// </summary>
        public bool IsTemporary => IsLocalTemporaryTable || IsGlobalTemporaryTable;

        /// <summary>
        /// Gets or sets the logic value indicating whether the table represents the local temporary table.
        /// </summary>
        public bool IsLocalTemporaryTable
        {
            get => _isLocalTemporary;
            set
            {
                // Local and global temporary are mutually exclusive. Setting one to true while the
                // other is true throws, so the other flag must be cleared first.
                if (value && IsGlobalTemporaryTable)
                {
                    throw new InvalidOperationException($"{nameof(value)} && {nameof(IsGlobalTemporaryTable)}");
                }

                _isLocalTemporary = value;
            }
        }

        /// <summary>
        /// Gets or sets the logic value indicating whether the table represents the global temporary table.
        /// </summary>
        public bool IsGlobalTemporaryTable
        {
            get => _isGlobalTemporary;
            set
            {
                // Mirror of the check in IsLocalTemporaryTable.
                if (value && IsLocalTemporaryTable)
                {
                    throw new InvalidOperationException($"{nameof(value)} && {nameof(IsLocalTemporaryTable)}");
                }

                _isGlobalTemporary = value;
            }
        }

        #endregion

        #region ISqlCode

        /// <summary>
        /// Gets or sets prefix of aliases or compound names for the element.
        /// </summary>
        public string AliasPrefix
        {
            get
            {
                if (string.IsNullOrEmpty(_aliasPrefix))
                {
                    return Name;
                }

                return _aliasPrefix;
            }

            set => _aliasPrefix = value;
        }

        /// <summary>
        /// Gets a name of the table that should be used in SQL query.
        /// </summary>
        /// <param name="environment">SQL query generation environment.</param>
        /// <returns>Table name.</returns>
        public string GetTableName(SqlQueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            // The name is converted per connection before any temporary-table prefix is added.
            var tableName = DBManager.ConvertTableName(environment.ConnectionInfo, Name);

            // Only on SQL Server are temporary tables marked by a name prefix; other vendors use
            // the converted name unchanged.
            if ((environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server) && IsTemporary)
            {
                // Only MS SQL Server has temporary table names not directly supported in attributed providers.
                tableName = (IsLocalTemporaryTable ? SqlLayerConstants.MsSqlLocalTempTablePrefix : SqlLayerConstants.MsSqlGlobalTempTablePrefix) + tableName;
            }

            return tableName;
        }

        /// <summary>
        /// Gets a name of the column for the table to use in SQL queries.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <returns>Column.</returns>
        public SqlColumn CreateColumn(string columnName)
            => new SqlColumn(this, columnName, DbType.Object, true);

        /// <summary>
        /// Returns a text corresponding to current SQL item.
        /// </summary>
        /// <param name="environment">SQL query generation environment.</param>
        /// <returns>Corresponding text.</returns>
        public string GetSql(SqlQueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            var tableName = GetTableName(environment);

            var templateValue = new ExternalQueryTemplateValue(
                environment.ConnectionInfo,
                tableName,
                null,
                null,
                environment.UseSchema);

            string WithDatabaseName(string input)
            {
                // Add database name if possible/required.
                var connectionInfo = environment.ConnectionInfo;
                // A database qualifier is added only when a database name is set and differs from
                // the database the connection already uses.
                if (!string.IsNullOrEmpty(DatabaseName) && connectionInfo.DatabaseName != DatabaseName)
                {
                    // For Oracle database/schema are member delimited: databaseName.tableName.
                    // For other database type with more than two object naming components,
                    // we have to replace the middle components with the appropriate delimiter symbols.
                    var objectNamingDelimiter = connectionInfo.DatabaseType != EDatabaseType.Oracle ? environment.SQLQueryTemplate.DelimiterSymbol : string.Empty;
                    // On SQL Server without a schema, ".." leaves the schema part empty, as in
                    // "db..table". Oracle and schema-qualified names use a single dot.
                    var memberDelimiter = connectionInfo.DatabaseType != EDatabaseType.MS_SQL_Server || templateValue.HasSchema ? "." : "..";
                    input = $"{objectNamingDelimiter}{DatabaseName}{objectNamingDelimiter}{memberDelimiter}{input}";
                }

                return input;
            }

            var alias = this.GetAlias(environment);

            // Direct mode uses the raw Name. It skips name conversion, the temporary prefix and
            // template formatting, and always appends the alias.
            if (Directly)
            {
                return WithDatabaseName(Name) + " " + alias;
            }

            string sql;

            // Only SELECT queries append the alias after the table name.
            if (environment.QueryType == SqlQueryType.Select)
            {
                sql = environment.SQLQueryTemplate.GetFormattedTableName(templateValue);
                if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Excel)
                {
                    // For Excel the alias is dropped from the SELECT output.
                    alias = null;
                }

                return $"{WithDatabaseName(sql)} {alias}";
            }

            // Other query types receive the formatted name without an alias.
            sql = environment.SQLQueryTemplate.GetFormattedTableName(templateValue);
            return WithDatabaseName(sql);
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents this instance.
        /// </returns>
        public override string ToString() => Name;

        #endregion
    }
}
