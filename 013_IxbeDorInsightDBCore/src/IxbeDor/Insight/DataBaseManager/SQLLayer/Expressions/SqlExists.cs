/*
 * Wraps a Select as an EXISTS or NOT EXISTS predicate. Both the SQL and the parameters come from
 * the subquery.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;

namespace IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions
{
    [DebuggerDisplay("{Negative ? \"NOT EXISTS\" : \"EXISTS\", nq}")]
    public sealed class SqlExists : ISQLExpression
    {
        /// <summary>
        /// This constant has the same name as the interface property, which is why
        /// ISQLCodeContainer is implemented explicitly below.
        /// </summary>
        private const string AliasNamePrefix = "Exists";
        private const string ExistsFormat = "EXISTS({0})";
        private const string NotExistsFormat = "NOT EXISTS({0})";

        #region Properties

        public Select Select { get; private set; }
        public bool Negative { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// A null select is rejected here, so GetSql and GetParameters can use it without checks.
        /// </summary>
        public SqlExists(Select select, bool negative = false)
        {
            if (select == null)
            {
                throw new ArgumentNullException("select");
            }

            Select = select;
            Negative = negative;
        }

        #endregion

        #region Public Methods

        public string GetSql(QueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            // For example, with Negative set and the subquery text "SELECT 1 FROM t", the result
            // is "NOT EXISTS(SELECT 1 FROM t)".
            string format = Negative ? NotExistsFormat : ExistsFormat;
            string subQuerySql = Select.GetSQL(environment);

            return string.Format(format, subQuerySql);
        }

        public List<SQLParameter> GetParameters()
        {
            // Returns the subquery's own list rather than a new one.
            return Select.GetParameters();
        }

        #endregion

        #region Explicit Implementations

        string ISQLCodeContainer.GetSQL(QueryEnvironment environment)
        {
            return GetSql(environment);
        }

        string ISQLCodeContainer.AliasNamePrefix
        {
            [DebuggerStepThrough]
            get { return AliasNamePrefix; }
        }

        #endregion
    }
}
