/*
 * Wraps exactly one non-null expression and forwards SQL generation, parameters and alias prefix
 * to it, so the wrapper renders the same text as the expression it holds. The static Lookup and
 * Check helpers let callers test an expression's type through one layer of this wrapper.
 * OrderByItem uses the same unwrapping to decide whether a subquery needs brackets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;

namespace IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements
{
    public sealed class SqlExpressionCopy : ISQLExpression
    {
        #region === Constructor ==================================================================

        public SqlExpressionCopy(ISQLExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            Expression = expression;
        }

        #endregion // Constructor 

        public ISQLExpression Expression { get; private set; }
        #region === Public methods ===============================================================

        /// <summary>
        /// True when Lookup finds a match; for example, a wrapper around an ISQLQuery checked with
        /// TExpr set to ISQLQuery gives true, unless a supplied predicate rejects it.
        /// </summary>
        public static bool Check<TExpr>(ISQLExpression expression, Func<TExpr, bool> check = null)
            where TExpr : class, ISQLExpression
        {
            TExpr expr = Lookup(expression, check);
            return (expr != null);
        }

        public static TExpr Lookup<TExpr>(ISQLExpression expression, Func<TExpr, bool> check = null)
            where TExpr : class, ISQLExpression
        {
            // Only one level is unwrapped: a copy of a copy yields the inner copy, which matches
            // only when TExpr accepts SqlExpressionCopy.
            var sqlExpr = expression as SqlExpressionCopy;
            TExpr result = (sqlExpr != null ? sqlExpr.Expression : expression) as TExpr;

            // A type mismatch and a failed predicate both give null, and a null predicate accepts
            // any expression of type TExpr.
            return (result != null && (check == null || check(result))) ? result : default(TExpr);
        }

        #endregion // Public methods
        #region === ISQLOperand ==================================================================

        /// <summary>
        /// Gets query parameters.
        /// </summary>
        /// <returns>Query parameters of the wrapped expression.</returns>
        public List<SQLParameter> GetParameters()
        {
            return Expression.GetParameters();
        }

        #endregion // ISQLOperand
        #region === ISQLCodeContainer ============================================================
        /// <summary>
        /// Gets prefix using in alias for member.
        /// Now is used only for OrderByItem object and means that expression needs any alias for column
        /// </summary>
        public string AliasNamePrefix
        {
            // A null prefix from the wrapped expression is returned as an empty string.
            [DebuggerStepThrough]
            get { return Expression.AliasNamePrefix ?? string.Empty; }
        }

        /// <summary>
        /// Generate SQL code of the current instance
        /// </summary>
        /// <param name="environment">SQL generation evironment.</param>
        /// <returns>Returns generated SQL string.</returns>
        public string GetSQL(QueryEnvironment environment)
        {
            // A null environment is rejected here before the call is forwarded to the wrapped
            // expression.
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            return Expression.GetSQL(environment);
        }

        #endregion // ISQLCodeContainer
    }
}
