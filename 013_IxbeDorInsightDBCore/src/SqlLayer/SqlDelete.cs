using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    /// <summary>
    /// Represents SQL DELETE operator.
    /// </summary>
    public sealed class SqlDelete : SqlBaseQuery, ISqlQuery
    {

        private SqlMathExpression _where = new SqlMathExpression();

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor"/>
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            visitor.VisitDeleteValue(this);
        }

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor{TContext}"/>
        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            return visitor.VisitDeleteValue(this, context);
        }

        /// <summary>
        /// Creates instance of <see cref="SqlDelete"/> class.
        /// </summary>
        /// <param name="fromTable">Name of the table from which rows should be deleted.</param>
        public SqlDelete(string fromTable)
        {
            From = GetTable(fromTable);
        }

        /// <summary>
        /// Creates instance of <see cref="SqlDelete"/> class.
        /// </summary>
        /// <param name="from">Name of the table from which rows should be deleted.</param>
        /// <param name="where">Where expression. Use null to do not generate WHERE sentence in query.</param>
        /// <exception cref="ArgumentNullException"><paramref name="from"/> is specified as a null reference.</exception>
        public SqlDelete(SqlTable from, params ISqlOperand[] where)
        {
            From = from ?? throw new ArgumentNullException("from");

            if (where != null)
            {
                // The whole params array goes in as one item of Where. A call with no operands
                // therefore still adds an empty array, not nothing.
                Where.Items.Add(where);
            }
        }

        /// <summary>
        /// Gets or sets table from which rows should be deleted.
        /// </summary>
        public SqlTable From { get; set; }

        /// <summary>
        /// Gets or sets where expression.
        /// </summary>
        public SqlMathExpression Where
        {
            get => _where;
            // Where is never null: assigning null puts a new empty expression in its place, so
            // GetSql can test it with IsEmpty.
            set => _where = value ?? new SqlMathExpression();
        }

        ///<inheritdoc cref="ISqlQuery.GetParameters"/>
        public List<SqlParam> GetParameters()
        {
            // Parameters come only from Where. The table reference contributes none.
            return SqlHelper.GetParametersOrEmptyList(Where);
        }

        private void Verify()
        {
            if (From == null)
            {
                throw new SqlLayerException("FROM table is not specified in SQL query");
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

            environment.QueryType = SqlQueryType.Delete;
            var builder           = new StringBuilder();

            // The alias is passed to the engine's DELETE template, so a WHERE clause that refers
            // to the alias stays valid.
            string fromTable   = From.GetSql(environment);
            string @alias      = From.GetAlias(environment);
            builder.AppendLine(GetDeleteTemplate(environment, fromTable, @alias));
            // An empty Where produces a DELETE with no WHERE clause, which removes every row of
            // the table.
            if (!SqlHelper.IsEmpty(Where))
            {
                string whereString = Where.GetSql(environment);
                builder.AppendLine(string.Format("WHERE {0}", whereString));
            }

            return builder.ToString();
        }

        private string GetDeleteTemplate(SqlQueryEnvironment environment, string tableName, string @alias)
        {
            if (environment == null) throw new ArgumentNullException("environment");

            return environment.SQLQueryTemplate.GetFormattedDelete(new ExternalQueryTemplateValue(
                environment.ConnectionInfo, tableName, @alias, null, false));
        }

    }
}
