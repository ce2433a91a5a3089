/*
 * Builds a DROP INDEX statement for a named index on one table. DBManager converts the index name
 * and the query template formats it the same way as a table name. Oracle gets the index name
 * alone, and every other database gets the name followed by ON and the rendered table.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class DropIndex : SQLBaseQuery, ISQLQuery
    {
        private readonly SQLTable _table;
        private string _name;

        /// <summary>
        /// The flag is stored on the SQLTable that GetTable returns, before any SQL is rendered.
        /// </summary>
        public DropIndex(string indexName, string tableName, bool localTemporaryTable = false)
        {
            _name = indexName;
            _table = GetTable(tableName);
            _table.IsLocalTemporaryTable = localTemporaryTable;
        }

        public string TableName
        {
            get { return _table.Name; }
        }

        public SQLTable Table
        {
            get { return _table; }
        }

        public string IndexName
        {
            get { return _name; }
            set { _name = value; }
        }

        public string GetSQL(QueryEnvironment environment)
        {
            Verify();

            // The environment is marked as a Create query, the same type CreateIndex uses.
            environment.QueryType = EQueryType.Create;

            StringBuilder sqlBuilder = new StringBuilder();

            // Oracle's DROP INDEX syntax has no ON clause, so the table is not written there.
            if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
            {
                sqlBuilder.AppendLine(string.Format("DROP INDEX {0}", environment.SQLQueryTemplate.GetFormattedTableName(new ExternalQueryTemplateValue(string.Empty, DBManager.ConvertTableName(environment.ConnectionInfo, _name), string.Empty, environment.ConnectionInfo))));
            }
            else
            {
                // For index ix on table t the text is DROP INDEX ix ON t with a trailing space,
                // with both names passed through their formatting first.
                sqlBuilder.AppendLine(string.Format("DROP INDEX {0} ON {1} ", environment.SQLQueryTemplate.GetFormattedTableName(new ExternalQueryTemplateValue(string.Empty, DBManager.ConvertTableName(environment.ConnectionInfo, _name), string.Empty, environment.ConnectionInfo)), _table.GetSQL(environment)));
            }

            return sqlBuilder.ToString();
        }

        public List<SQLParameter> GetParameters()
        {
            return new List<SQLParameter>();
        }

        private void Verify()
        {
            if (_table == null)
            {
                throw new InvalidQueryException("FROM table is not specified in SQL DROP INDEX query");
            }
        }

        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.VisitDropIndexValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            return visitor.VisitDropIndexValue(this, context);
        }
    }
}
