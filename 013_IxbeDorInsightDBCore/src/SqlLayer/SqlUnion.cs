/*
 * Combines several queries into one UNION or UNION ALL statement. The queries render in list
 * order, and a separator line holding the keyword sits between each pair. For Oracle, an ORDER BY
 * from the last query is moved outside: the whole union is wrapped in SELECT * FROM ( ... ) and
 * the ordering is applied to the wrapper. Parameters are gathered from every member query through
 * SqlHelper, and visitors are dispatched to VisitUnionValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    public sealed class SqlUnion : SqlBaseQuery, ISqlQuery, ISqlExpression, ISqlOperand, ISqlCode, ISqlLayerVisitable
    {
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitUnionValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitUnionValue(this, context);
        }

        public List<ISqlQuery> Queries { get; } = new List<ISqlQuery>();

        /// <summary>
        /// A null array is ignored, so new SqlUnion() starts with an empty query list.
        /// </summary>
        public SqlUnion(params ISqlQuery[] queries)
        {
            if (queries != null)
            {
                Queries.AddRange(queries);
            }
        }

        public SqlUnion(IEnumerable<ISqlQuery> queries)
        {
            if (queries != null)
            {
                Queries.AddRange(queries);
            }
        }

        /// <summary>
        /// When true, the separator keyword becomes UNION ALL.
        /// </summary>
        public bool All { get; set; }

        protected override string DefaultAliasPrefix => "Union";

        public List<SqlParam> GetParameters()
        {
            return SqlHelper.GetParameters(Queries);
        }

        public string GetSql(SqlQueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            using (environment.ChangeQueryType(SqlQueryType.Union))
            {
                SqlTextBuilder builder = new SqlTextBuilder(environment);

                string all = "UNION" + (All ? " ALL" : string.Empty);

                // Example: with an empty indent and All set, each pair of queries is joined by a
                // newline, "UNION ALL", and another newline.
                string expressionSeparator = Environment.NewLine + builder.IndentText() + all + Environment.NewLine;
                builder.Sql(Queries, expressionSeparator);

                // Only Oracle gets the wrapping treatment; every other database returns the plain
                // joined text.
                if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
                {
                    SqlSelect lastSqlSelect = Queries.LastOrDefault() as SqlSelect;

                    // Only applies when the last query is a non-null SqlSelect with order items.
                    if (lastSqlSelect is { } s && s.OrderItems.Any())
                    {
                        // This second check is needed because GetOrderBy can return an empty
                        // collection even when order items exist.
                        IReadOnlyCollection<SqlOrderBy> orderBy = s.GetOrderBy(environment);

                        if (orderBy.Any())
                        {
                            SqlTextBuilder b = new SqlTextBuilder(environment);

                            b.Text("SELECT * FROM (").NewLine();

                            using (b.AddIndent())
                            {
                                string indentString = SqlQueryEnvironment.IndentText(environment.IndentValue, 1);

                                // Adds one indent level after every line break in the already
                                // built union text, so it nests inside the parentheses.
                                string resultText = builder.ToString().Replace(Environment.NewLine, Environment.NewLine + indentString);

                                b.Text(resultText);
                            }

                            // Emits ") ORDER BY " followed by the order items separated by ", ".
                            b.NewLine().SqlSentence(") ORDER BY ", orderBy, ", ");
                            return b.ToString();
                        }

                        return builder.ToString();

                    }
                }

                return builder.ToString();
            }
        }
    }
}
