using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    /// <summary>
    /// Generates SQL DROP TABLE query. 
    /// </summary>
    public sealed class SqlDropTable : SqlBaseQuery, ISqlQuery
    {
        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor"/>
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            visitor.VisitDropTableValue(this);
        }

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor{TContext}"/>
        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            return visitor.VisitDropTableValue(this, context);
        }

        /// <summary>
        /// Creates instance of <see cref="SqlDropTable"/> class.
        /// </summary>
        /// <param name="table">Table to drop.</param>
        public SqlDropTable(SqlTable table)
        {
            Table = table ?? throw new ArgumentNullException("table");
        }

        /// <summary>
        /// Creates instance of <see cref="SqlDropTable"/> class.
        /// </summary>
        /// <param name="table">Table to drop.</param>
        public SqlDropTable(string table)
        {
            Table = GetTable(table);
        }

        /// <summary>
        /// Gets table to drop.
        /// </summary>
        public SqlTable Table { get; }

        /// <summary>
        /// Gets parameters
        /// </summary>
        public List<SqlParam> GetParameters()
        {
            return new List<SqlParam>();
        }

        private void Verify()
        {
            if (Table == null)
            {
                throw new SqlLayerException("Table is not specified in SQL query (DROP TABLE)");
            }
        }

        /// <summary>
        /// Converts object to its SQL representation.
        /// </summary>
        /// <param name="environment"><see cref="SqlQueryEnvironment"/> for deferred SQL query generation.</param>
        /// <returns>SQL string.</returns>
        public string GetSql(SqlQueryEnvironment environment)
        {
            if (environment == null) throw new ArgumentNullException("environment");

            Verify();

            environment.QueryType = SqlQueryType.Drop;
            // The raw Name is used, not Table.GetSql. Engine-specific formatting is left to
            // GetDropTableQuery.
            string tableName      = Table.Name;

            if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server && Table.IsTemporary)
            {
                tableName = (this.Table.IsLocalTemporaryTable ? SqlLayerConstants.MsSqlLocalTempTablePrefix : SqlLayerConstants.MsSqlGlobalTempTablePrefix) + tableName;
            }

            string dropStatment = DBManager.GetDropTableQuery(tableName, environment.ConnectionInfo);
            if (this.Table.IsLocalTemporaryTable && environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
            {
                // The replace is case-sensitive and only takes effect if GetDropTableQuery writes
                // "drop table" in lower case.
                return dropStatment.Replace("drop table", "drop temporary table");
            }
            return dropStatment;
        }
    }
}
