namespace IxbeDor.Insight.DBCore.SqlLayer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Represents a query-batch.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Note that for Oracle queries containing any DDL statement will be put into 'execute immediate' block.
    /// </para>
    /// </remarks>
    public sealed class SqlQueryBatch : SqlBaseQuery, ISqlQuery, ICollection<ISqlQuery>
    {
        /// <summary>
        /// Gets a separator between queries.
        /// </summary>
        private const string QuerySeparator = ";";

        /// <summary>
        /// Keeps queries in insertion order, which is the order they appear in the generated batch.
        /// </summary>
        private List<ISqlQuery> Queries { get; } = new List<ISqlQuery>();

        #region Constructors.

        /// <summary>
        /// Creates an instance of <see cref="SqlQueryBatch"/>.
        /// </summary>
        public SqlQueryBatch()
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="SqlQueryBatch"/>.
        /// </summary>
        /// <param name="queries">Queries to add into batch.</param>
        public SqlQueryBatch(IEnumerable<ISqlQuery> queries)
        {
            // Each item passes through Add(ISqlQuery), so a null element throws partway through,
            // after the earlier items have been added.
            Add(queries);
        }

        #endregion

        #region ISqlLayerVisitable

        /// <summary>
        /// Accepts a visitor.
        /// </summary>
        /// <param name="visitor">Visitor object.</param>
        /// <exception cref="ArgumentNullException">Throws if <paramref name="visitor"/> is <b>null</b>.</exception>
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitQueryBatchValue(this);
        }

        /// <summary>
        /// Accepts a visitor.
        /// </summary>
        /// <typeparam name="TContext">Context type.</typeparam>
        /// <param name="visitor">Visitor object.</param>
        /// <param name="context">Visitor context.</param>
        /// <returns>Result of the visitor processing.</returns>
        /// <exception cref="ArgumentNullException">Throws if <paramref name="visitor"/> is <b>null</b>.</exception>
        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitQueryBatchValue(this, context);
        }

        #endregion

        #region Public API.

        /// <summary>
        /// Adds given queries into batch.
        /// </summary>
        /// <param name="queries">Queries to add.</param>
        public void Add(IEnumerable<ISqlQuery> queries)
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

        #endregion

        #region ISqlQuery.

        /// <summary>
        /// Returns a complete SQL query text.
        /// </summary>
        /// <param name="environment">SQL query generation environment.</param>
        /// <returns>Complete SQL query text.</returns>
        public string GetSql(SqlQueryEnvironment environment)
        {
            // An empty batch yields an empty string, with no Oracle begin/end wrapper.
            if (!Queries.Any())
            {
                return string.Empty;
            }

            var builder = new SqlTextBuilder(environment);
            var isOracle = environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle;
            // Oracle runs the batch as one anonymous block, so the statements are wrapped in begin
            // ... end; and indented.
            var addBeginEnd = isOracle;

            if (addBeginEnd)
            {
                builder
                    .Text("begin")
                    .NewLine();
            }

            using (builder.AddIndent(addBeginEnd))
            {
                foreach (var item in Queries)
                {
                    var sql = item.GetSql(environment);
                    // On Oracle, DDL is run through execute immediate with its text inside a
                    // string literal. Single quotes are doubled to keep that literal intact.
                    // Example: "a = 'x'" becomes 'a = ''x'''.
                    if (isOracle && item is IDdlQuery)
                    {
                        sql = "execute immediate ('" + sql.Replace("'", "''") + "')";
                    }

                    builder.Text(sql);

                    // The separator is appended only when the statement does not already end with
                    // one, ignoring trailing whitespace, so no ";;" is produced.
                    if (!sql.TrimEnd().EndsWith(QuerySeparator, StringComparison.Ordinal))
                    {
                        // Ensure that there is the required query separator in the sql text.
                        builder.Text(QuerySeparator);
                    }

                    builder.NewLine();
                }
            }

            if (addBeginEnd)
            {
                // Closes the Oracle block opened with "begin"; the final ";" is required after
                // end.
                builder.Text("end;");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns a list of batch parameters.
        /// </summary>
        /// <returns>List of batch parameters.</returns>
        public List<SqlParam> GetParameters()
            => Queries.SelectMany(item => item.GetParameters()).ToList();

        #endregion

        #region ICollection<ISqlQuery> : IReadOnlyCollection<ISqlQuery>.

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        public int Count => Queries.Count;

        /// <summary>
        /// The batch can be modified through the collection interface.
        /// </summary>
        bool ICollection<ISqlQuery>.IsReadOnly => false;

        /// <summary>
        /// Adds a query into batch.
        /// </summary>
        /// <param name="query">Query.</param>
        public void Add(ISqlQuery query)
        {
            // Null entries are refused, so GetSql and GetParameters can call every item without
            // null checks.
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            Queries.Add(query);
        }

        /// <summary>
        /// Clears the current batch.
        /// </summary>
        public void Clear() => Queries.Clear();

        /// <summary>
        /// Determines whether the batch contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the batch.</param>
        public bool Contains(ISqlQuery item) => Queries.Contains(item);

        void ICollection<ISqlQuery>.CopyTo(ISqlQuery[] array, int arrayIndex) => Queries.CopyTo(array, arrayIndex);

        /// <summary>
        /// Removes the first occurrence of a specific object from the batch.
        /// </summary>
        /// <param name="item">The object to remove from the list.</param>
        public bool Remove(ISqlQuery item) => Queries.Remove(item);

        /// <summary>
        /// Returns an enumerator that iterates through the queries.
        /// </summary>
        /// <returns>Enumerator of the queries collection items.</returns>
        IEnumerator<ISqlQuery> IEnumerable<ISqlQuery>.GetEnumerator() => Queries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => Queries.GetEnumerator();

        #endregion
    }
}
