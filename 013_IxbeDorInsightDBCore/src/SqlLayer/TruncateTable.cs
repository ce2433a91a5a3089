/*
 * Builds a TRUNCATE TABLE statement for one table. GetSQL sets the environment's query type to
 * Drop before rendering the table, so the table is rendered without an alias. The statement takes
 * no parameters, so GetParameters always returns an empty list.
 */
using System;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Represents TRUNCATE TABLE SQL query
    /// </summary>
    public sealed class TruncateTable : SQLBaseQuery, ISQLQuery
    {
        /// <summary>
        /// Readonly and set only by a constructor, so the target table cannot change after
        /// construction.
        /// </summary>
        private readonly SQLTable _table;

        #region Properties

        /// <summary>
        /// Table, where data will be truncated
        /// </summary>
        public SQLTable Table
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _table; }
        }

        #endregion

        [System.Diagnostics.DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitTruncateTableValue(this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitTruncateTableValue(this, context);
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TruncateTable"/> class.
        /// </summary>
        /// <param name="table">The table.</param>
        public TruncateTable(SQLTable table)
        {
            if (table == null)
            {
                // Rejecting null here means Verify can fail only when the string constructor's
                // GetTable returns null.
                throw new ArgumentNullException("table");
            }
            _table = table;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TruncateTable"/> class.
        /// </summary>
        /// <param name="table">The table.</param>
        public TruncateTable(string table)
        {
            // The name is resolved to an SQLTable by GetTable from the base class, and no null
            // check is made here.
            _table = GetTable(table);
        }

        #endregion

        #region Methods

        public string GetSQL(QueryEnvironment environment)
        {
            Verify();
            // Changes the caller's environment: its QueryType stays Drop after this call. This
            // must come before Table.GetSQL, or a select-typed environment would add an alias
            // after the table name.
            environment.QueryType = EQueryType.Drop;
            var table = Table.GetSQL(environment);
            return String.Format("TRUNCATE TABLE {0}", table);
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.List<SQLParameter> GetParameters()
        {
            // A new empty list is returned on each call, so callers can add to it without
            // affecting other calls.
            return new System.Collections.Generic.List<SQLParameter>();
        }

        private void Verify()
        {
            if (Table == null)
            {
                throw new InvalidQueryException("Table is not specified in TRUNCATE TABLE SQL query");
            }
        }
        #endregion
    }
}
