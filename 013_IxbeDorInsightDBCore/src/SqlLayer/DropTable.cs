/*
 * Produces a DROP TABLE statement through DBManager.GetDropTableQuery. It adds the SQL Server
 * temporary prefix to the name and switches MySQL local temporary tables to a DROP TEMPORARY TABLE
 * form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class DropTable : SQLBaseQuery, ISQLQuery
    {
        public SQLTable Table;

        public DropTable(SQLTable table)
        {
            Table = table;
        }

        public DropTable(string table)
        {
            Table = GetTable(table);
        }

        public string GetSQL(QueryEnvironment environment)
        {
            Verify();

            environment.QueryType = EQueryType.Drop;

            // The raw Name is passed to DBManager rather than the rendered Table.GetSQL text.
            string tableName = Table.Name;

            if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server && Table.IsTemporary)
            {
                // Local temporary tables get the local prefix, and other temporary tables get the
                // global one.
                tableName = (Table.IsLocalTemporaryTable ? DBConstants.MsSqlLocalTempTablePrefix : DBConstants.MsSqlGlobalTempTablePrefix) + tableName;
            }

            string query = DBManager.GetDropTableQuery(tableName, environment.ConnectionInfo);

            if (Table.IsLocalTemporaryTable && environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
            {
                // The replacement is case-sensitive. It only changes the query when DBManager's
                // text contains drop table in lower case.
                return query.Replace("drop table", "drop temporary table");
            }
            return query;
        }

        public List<SQLParameter> GetParameters()
        {
            return new List<SQLParameter>();
        }

        private void Verify()
        {
            // Table is a public field and can be set to null after construction, in which case
            // GetSQL throws here.
            if (Table == null)
            {
                throw new InvalidQueryException("Table is not specified in SQL query (DROP TABLE)");
            }
        }

        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.VisitDropTableValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            return visitor.VisitDropTableValue(this, context);
        }
    }
}
