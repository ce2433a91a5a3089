/*
 * Models a TRUNCATE TABLE statement for a single table. Visitors are dispatched to
 * VisitTruncateTableValue. GetSql renders the table while the environment's query type is set to
 * Drop and prefixes it with the keyword. The statement carries no parameters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    public sealed class SqlTruncateTable : SqlBaseQuery, ISqlQuery, ISqlExpression, ISqlOperand, ISqlCode, ISqlLayerVisitable
    {
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitTruncateTableValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitTruncateTableValue(this, context);
        }

        /// <summary>
        /// Rejects a null table, unlike the string constructor.
        /// </summary>
        public SqlTruncateTable(SqlTable table)
        {
            if(table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            Table = table;
        }

        /// <summary>
        /// Resolves the name through GetTable, so it is recorded in this query's table registry; a
        /// null name gives an unnamed table instead of throwing.
        /// </summary>
        public SqlTruncateTable(string table)
        {
            Table = GetTable(table);
        }

        public SqlTable Table { get; }

        public string GetSql(SqlQueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            // Drop is the query type in effect while the table SQL is produced; the returned
            // object is disposed when the using block ends.
            using(environment.ChangeQueryType(SqlQueryType.Drop))
            {
                string tableSql = Table.GetSql(environment);

                return $"TRUNCATE TABLE {tableSql}";
            }
        }

        /// <summary>
        /// Returns a new empty list on every call, so callers may modify it.
        /// </summary>
        public List<SqlParam> GetParameters()
        {
            return new List<SqlParam>();
        }
    }
}
