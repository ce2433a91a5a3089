/*
 * Builds CREATE TABLE text for one table and its column definitions. The text is adjusted for
 * temporary tables, MySQL storage engines, no-logging mode and the conditional create or drop
 * wrappers that DBManager supplies. GetMultiSQL serves callers that can run several commands: when
 * an auto-increment column is present, it may place a DBManager setup statement before the CREATE
 * TABLE that GetSQL produces. GetSQL verifies the table and columns, marks the environment as a
 * Create query and writes the body and column list. It then lets DBManager wrap the text for
 * NoLogging, DropIfExists or CreateIfNotExists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class CreateTable : SQLBaseQuery, ISQLQuery, IMultiCommandQuery
    {
        #region Private & Protected Members
        private readonly SQLTable _table;
        private bool _dropIfExists;
        private bool _createIfNotExists;
        /// <summary>
        /// Defaults to DEFAULT, which adds no Engine clause. GetSQL may set it to HEAP for MySQL
        /// temporary tables, and that value stays on the object for later calls.
        /// </summary>
        private EMySqlTableType _mySQLTableType;
        #endregion

        public List<SQLColumn> Columns = new List<SQLColumn>();

        public CreateTable(string tableName, bool dropIfExists, params SQLColumn[] columns)
        {
            _table = GetTable(tableName);
            _dropIfExists = dropIfExists;
            Columns.AddRange(columns);
        }

        public CreateTable(SQLTable table, bool dropIfExists, params SQLColumn[] columns)
        {
            _table = table;
            _dropIfExists = dropIfExists;
            Columns.AddRange(columns);
        }

        public bool DropIfExists
        {
            get { return _dropIfExists; }
            set { _dropIfExists = value; }
        }

        public string TableName
        {
            get { return _table.Name; }
        }

        public SQLTable Table
        {
            get { return _table; }
        }

        /// <summary>
        /// At most one setup statement is added. The scan stops at the first
        /// AutoIncrementSQLColumn, and a null or empty result from BeforeCreateTable leaves just
        /// the single CREATE statement.
        /// </summary>
        public string[] GetMultiSQL(QueryEnvironment environment)
        {
            string prependSQL = null;
            foreach (var column in Columns)
            {
                if (column is AutoIncrementSQLColumn)
                {
                    prependSQL = DBManager.BeforeCreateTable(TableName, environment.ConnectionInfo);
                    break;
                }
            }

            if (!string.IsNullOrEmpty(prependSQL))
            {
                return new[] { prependSQL, GetSQL(environment) };
            }

            return new[] { GetSQL(environment) };
        }

        public string GetSQL(QueryEnvironment environment)
        {
            Verify();

            environment.QueryType = EQueryType.Create;

            StringBuilder sqlBuilder = new StringBuilder();

            var tableString = "CREATE TABLE ";

            // tableName is the rendered table text used in the CREATE line. newTableName below is
            // the converted raw name handed to the DBManager wrappers.
            var tableName = _table.GetSQL(environment);

            if (Table.IsTemporary)
            {
                // MySQL uses TEMPORARY only for local temporary tables. A temporary table with no
                // Binary column is switched to HEAP, which is later written as Engine=MEMORY.
                if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
                {
                    if (Table.IsLocalTemporaryTable)
                    {
                        tableString = "CREATE TEMPORARY TABLE ";
                    }
                    if (Columns.All(c => c.Type != System.Data.DbType.Binary))
                    {
                        MySqlTableType = EMySqlTableType.HEAP;
                    }
                }
                else if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
                {
                    // Oracle temporary tables are always created as global temporary tables.
                    // Further down they also get ON COMMIT PRESERVE ROWS after the column list.
                    tableString = "CREATE GLOBAL TEMPORARY TABLE ";
                }
            }

            sqlBuilder.AppendLine(tableString + tableName);

            sqlBuilder.AppendLine("(");

            SQLHelper.AddColumnsDefinition(sqlBuilder, environment, Columns, null);

            sqlBuilder.AppendLine(")");

            if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5 && MySqlTableType != EMySqlTableType.DEFAULT)
            {
                // HEAP is written as Engine=MEMORY, and any other non-default type is written by
                // its enum name.
                sqlBuilder.AppendLine(string.Format("Engine={0}", MySqlTableType == EMySqlTableType.HEAP ? "MEMORY" : MySqlTableType.ToString()));
            }

            var newTableName = DBManager.ConvertTableName(environment.ConnectionInfo, _table.Name);

            if (Table.IsTemporary)
            {
                if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server)
                {
                    // This prefixing changes only the name passed to the DBManager wrappers. The
                    // CREATE text was already built from Table.GetSQL.
                    newTableName = (Table.IsLocalTemporaryTable ? DBConstants.MsSqlLocalTempTablePrefix : DBConstants.MsSqlGlobalTempTablePrefix) + newTableName;
                }
                else if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
                {
                    sqlBuilder.AppendLine(" ON COMMIT PRESERVE ROWS "); 
                }
            }

            // No-logging is applied to the finished text before any wrapper, so the drop or
            // create-if-not-exists wrapper receives the modified statement.
            if (environment.NoLogging)
            {
                sqlBuilder = new StringBuilder(DBManager.CreateNoLoggingOptionForTable(environment.ConnectionInfo, sqlBuilder.ToString()));
            }

            // DropIfExists is checked first, so when both flags are set CreateIfNotExists has no
            // effect.
            if (_dropIfExists)
            {
                return DBManager.DropTableIfExistsQuery(environment.ConnectionInfo, newTableName, sqlBuilder.ToString());
            }

            if (CreateIfNotExists)
            {
                return DBManager.CreateTableIfNotExistsQuery(environment.ConnectionInfo, newTableName, sqlBuilder.ToString());
            }

            return sqlBuilder.ToString();
        }

        public List<SQLParameter> GetParameters()
        {
            return new List<SQLParameter>();
        }

        public SQLColumn AddColumn(string columnName, System.Data.DbType type)
        {
            return AddColumn(new SQLColumn(_table, columnName, type, true));
        }

        public SQLColumn AddColumn(string columnName, System.Data.DbType type, bool canBeNull)
        {
            return AddColumn(new SQLColumn(_table, columnName, type, canBeNull));
        }

        public SQLColumn AddColumn(string columnName, System.Data.DbType type, bool canBeNull, object defaultValue)
        {
            return AddColumn(new SQLColumn(_table, columnName, type, canBeNull, defaultValue));
        }

        /// <summary>
        /// A null length leaves the column's Length as the constructor set it. The optional
        /// arguments give a nullable column with no default.
        /// </summary>
        public SQLColumn AddColumn(string columnName, System.Data.DbType type, int? length, bool canBeNull = true, object defaultValue = null)
        {
            var col = new SQLColumn(_table, columnName, type, canBeNull, defaultValue);
            if (length != null)
            {
                col.Length = length.Value;
            }

            return AddColumn(col);
        }

        private SQLColumn AddColumn(SQLColumn column)
        {
            Columns.Add(column);
            return column;
        }

        /// <summary>
        /// Runs at the start of GetSQL, where an empty column list throws InvalidQueryException.
        /// </summary>
        private void Verify()
        {
            if (_table == null)
            {
                throw new InvalidQueryException("FROM table is not specified in SQL CREATE TABLE query");
            }
            if (Columns == null || Columns.Count == 0)
            {
                throw new InvalidQueryException("At least one column have to be specified for CREATE TABLE query");
            }
        }

        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.VisitCreateTableValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            return visitor.VisitCreateTableValue(this, context);
        }

        public bool CreateIfNotExists
        {
            get { return _createIfNotExists; }
            set { _createIfNotExists = value; }
        }

        public EMySqlTableType MySqlTableType
        {
            get { return _mySQLTableType; }
            set { _mySQLTableType = value; }
        }
    }
}
