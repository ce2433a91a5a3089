/*
 * Collects statements in add order and renders them as one SQL text, each statement ending in a
 * semicolon. On Oracle the text is wrapped in begin/end and DDL statements are quoted into execute
 * immediate. GetParameters walks the same list in the same order, so parameters follow the order
 * of the statements. Visitors are sent to the batch's own visit method. The collection members
 * hand off to the private list, and Add rejects null statements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Several statements run as one batch, in the order they were added. On Oracle the batch is
    /// one begin ... end block and DDL statements go through execute immediate.
    /// </summary>
    public sealed class SQLQueryBatch : SQLBaseQuery, ISQLQuery, ICollection<ISQLQuery>
    {
        /// <summary>
        /// Appended only when a statement's text, with trailing whitespace trimmed, doesn't already
        /// end in it, so "select 1;" stays "select 1;" while "select 1" becomes "select 1;".
        /// </summary>
        private const string QuerySeparator = ";";

        private readonly List<ISQLQuery> _queries = new List<ISQLQuery>();

        public SQLQueryBatch()
        {
        }

        public SQLQueryBatch(IEnumerable<ISQLQuery> queries)
        {
            // Goes through Add(IEnumerable), so a null sequence or any null item throws
            // ArgumentNullException.
            Add(queries);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitQueryBatchValue(this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitQueryBatchValue(this, context);
        }

        public void Add(IEnumerable<ISQLQuery> queries)
        {
            if (queries == null)
            {
                throw new ArgumentNullException(nameof(queries));
            }

            foreach (var item in queries)
            {
                Add(item);
            }
        }

        public string GetSQL(QueryEnvironment environment)
        {
            // An empty batch gives an empty string, not an empty "begin end;" block on Oracle.
            if (_queries.Count == 0)
            {
                return string.Empty;
            }

            var builder = new SqlTextBuilder(environment);
            var isOracle = environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle;
            if (isOracle)
            {
                builder.Text("begin").NewLine();
            }

            // The indent scope gets isOracle and is disposed before "end;" is written.
            using (builder.AddIndent(isOracle))
            {
                foreach (var item in _queries)
                {
                    var sql = item.GetSQL(environment);
                    if (isOracle && item is IDDLQuery)
                    {
                        // Single quotes are doubled so the statement can sit inside a string
                        // literal, e.g. x = 'a' becomes x = ''a''.
                        sql = "execute immediate ('" + sql.Replace("'", "''") + "')";
                    }

                    builder.Text(sql);
                    // For a wrapped DDL statement the text ends in ")", so a separator is always
                    // added after it.
                    if (!sql.TrimEnd().EndsWith(QuerySeparator, StringComparison.Ordinal))
                    {
                        builder.Text(QuerySeparator);
                    }

                    builder.NewLine();
                }
            }

            if (isOracle)
            {
                // No NewLine is needed before this, because each statement in the loop already
                // ended with one.
                builder.Text("end;");
            }

            return builder.ToString();
        }

        public List<SQLParameter> GetParameters()
        {
            return _queries.SelectMany(item => item.GetParameters()).ToList();
        }

        public int Count => _queries.Count;

        bool ICollection<ISQLQuery>.IsReadOnly => false;

        /// <summary>
        /// Duplicates are accepted, so the same statement added twice is rendered twice.
        /// </summary>
        public void Add(ISQLQuery query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            _queries.Add(query);
        }

        public void Clear() => _queries.Clear();

        public bool Contains(ISQLQuery item) => _queries.Contains(item);

        void ICollection<ISQLQuery>.CopyTo(ISQLQuery[] array, int arrayIndex) => _queries.CopyTo(array, arrayIndex);

        /// <summary>
        /// List.Remove takes out only the first occurrence of a statement added more than once.
        /// </summary>
        public bool Remove(ISQLQuery item) => _queries.Remove(item);

        IEnumerator<ISQLQuery> IEnumerable<ISQLQuery>.GetEnumerator() => _queries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _queries.GetEnumerator();
    }
}
