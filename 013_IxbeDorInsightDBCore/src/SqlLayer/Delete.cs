/*
 * Builds a DELETE statement for one table with an optional WHERE condition. The environment's
 * query template produces the DELETE line, given the rendered table name and its alias. The WHERE
 * clause is appended only when the condition holds something. Bind parameters are taken from the
 * same Where expression, so GetSQL and GetParameters must see the same condition.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class Delete : SQLBaseQuery, ISQLQuery
    {
        private SQLTable _from;
        /// <summary>
        /// Starts as an empty expression rather than null. A Delete built from a table name alone
        /// therefore renders with no WHERE clause and removes every row.
        /// </summary>
        private SQLMathExpression _where = new SQLMathExpression();

        public Delete(string fromTable)
        {
            From = GetTable(fromTable);
        }

        public Delete(SQLTable from, params ISQLOperand[] where)
        {
            if (from == null) throw new ArgumentNullException("from");
            From = from;
            // A null where array is skipped. Otherwise the operands go into the existing Where
            // expression.
            if (where != null)
            {
                Where.AddOperands(where);
            }
        }

        public string GetSQL(QueryEnvironment environment)
        {
            Verify();

            environment.QueryType = EQueryType.Delete;

            StringBuilder sqlBuilder = new StringBuilder();

            string tableName = From.GetSQL(environment);
            string alias = From.GetAlias(environment);

            sqlBuilder.AppendLine(GetDeleteTemplate(environment, tableName, alias));
            // An empty condition produces no WHERE line at all.
            if (SQLHelper.IsNotEmpty(this.Where))
            {
                sqlBuilder.AppendLine(string.Format("WHERE {0}", Where.GetSQL(environment)));
            }

            return sqlBuilder.ToString();
        }

        private string GetDeleteTemplate(QueryEnvironment environment, string tableName, string alias)
        {
            return environment.SQLQueryTemplate.GetFormattedDelete(new ExternalQueryTemplateValue(string.Empty, tableName, alias, environment.ConnectionInfo));
        }

        public List<SQLParameter> GetParameters()
        {
            // Parameters come from Where, with an empty list when it has none.
            return SQLHelper.GetParametersOrEmptyList(Where);
        }

        private void Verify()
        {
            if (From == null)
            {
                throw new InvalidQueryException("FROM table is not specified in SQL query");
            }
        }

        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.VisitDeleteValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            return visitor.VisitDeleteValue(this, context);
        }

        public SQLTable From
        {
            get { return _from; }
            set { _from = value; }
        }

        public SQLMathExpression Where
        {
            get { return _where; }
            set { _where = value; }
        }
    }
}
