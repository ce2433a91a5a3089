/*
 * Combines several queries into one UNION or UNION ALL statement. GetSQL passes the query list and
 * a separator line to an SqlTextBuilder, and GetParameters collects the parameters of every query
 * through SQLHelper.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class Union : SQLBaseQuery, ISQLQuery
    {
        /// <summary>
        /// When true, the separator becomes "UNION ALL", which keeps duplicate rows.
        /// </summary>
        public bool All { get; set; }

        /// <summary>
        /// A public list: callers can add or remove queries after construction. It stays null when
        /// a constructor receives null.
        /// </summary>
        public readonly List<ISQLQuery> Queries;

        [System.Diagnostics.DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitUnionValue(this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitUnionValue(this, context);
        }

        /// <summary>
        /// Copies the array, so later changes to the caller's array do not affect the union.
        /// </summary>
        public Union(params ISQLQuery[] queries)
        {
            if (queries != null)
            {
                Queries = new List<ISQLQuery>(queries);
            }
        }

        public Union(IEnumerable<ISQLQuery> queries)
        {
            if (queries != null)
            {
                Queries = new List<ISQLQuery>(queries);
            }
        }

        public List<SQLParameter> GetParameters()
        {
            return SQLHelper.GetParameters(Queries);
        }

        public string GetSQL(QueryEnvironment environment)
        {
            var tmpl = new SqlTextBuilder(environment);

            // The separator string is newline, the builder's indent, "UNION" or "UNION ALL", then
            // another newline, so each keyword sits on its own indented line.
            var delimiter = "UNION" + (All ? " ALL" : string.Empty);
            var indentString = Environment.NewLine + tmpl.IndentText() + delimiter + Environment.NewLine;

            tmpl.Sql(Queries, indentString, false);

            return tmpl.ToString();
        }
    }
}
