/*
 * Renders one ORDER BY entry, either a numeric column position or an expression, followed by an
 * optional ASC or DESC keyword. The constructor used decides the mode: the index constructors
 * leave the expression null, and GetSQL reads IsIndex, which tests that null, to choose the
 * position branch. The bracket check unwraps a SqlExpressionCopy one level, so a subquery wrapped
 * that way is parenthesised just like a bare one. DbType is stored here but not read while the SQL
 * is built.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Data;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Queries;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements
{
    /// <summary>
    /// Represents a single sorting item of the SQL SelectStatement.
    /// </summary>
    public sealed class OrderByItem : ISQLCodeContainer
    {
        private const string Ascending = "ASC";
        private const string Descending = "DESC";
        private readonly int _columnIndex;
        private readonly EOrderByDirection _direction;
        private readonly ISQLExpression _expression;
        /// <summary>
        /// Stays Object unless one of the three-argument constructors assigns a type.
        /// </summary>
        private DbType _dbType = DbType.Object;

        public OrderByItem(int columnIndex)
            : this(columnIndex, EOrderByDirection.None)
        {
        }

        /// <summary>
        /// The expression stays null here, so IsIndex is true and GetSQL prints this position
        /// number.
        /// </summary>
        public OrderByItem(int columnIndex, EOrderByDirection direction)
        {
            _columnIndex = columnIndex;
            _direction = direction;
        }

        public OrderByItem(int columnIndex, EOrderByDirection direction, DbType type)
            : this(columnIndex, direction)
        {
            DbType = type;
        }

        public OrderByItem(ISQLExpression expression)
            : this(expression, EOrderByDirection.None)
        {
        }

        public OrderByItem(ISQLExpression expression, EOrderByDirection aDirection)
        {
            _expression = expression;
            _direction = aDirection;
        }

        public OrderByItem(ISQLExpression expression, EOrderByDirection direction, DbType type)
            : this(expression, direction)
        {
            DbType = type;
        }

        public ISQLExpression Expression
        {
            [DebuggerStepThrough]
            get { return _expression; }
        }

        /// <summary>
        /// Gets union column index sorted by
        /// </summary>
        public int ColumnIndex
        {
            [DebuggerStepThrough]
            get { return _columnIndex; }
        }

        /// <summary>
        /// Check whether it use column index to sorting
        /// </summary>
        public bool IsIndex
        {
            [DebuggerStepThrough]
            get { return Expression == null; }
        }

        /// <summary>
        /// Gets sorting direction.
        /// </summary>
        public EOrderByDirection Direction
        {
            [DebuggerStepThrough]
            get { return _direction; }
        }

        /// <summary>
        /// This property uses only for oracle case sensitive sorting
        /// </summary>
        public DbType DbType
        {
            [DebuggerStepThrough]
            get { return _dbType; }
            set { _dbType = value; }
        }

        /// <summary>
        /// Gets prefix using in alias for member.
        /// Now is used only for OrderByItem object and means that expression needs any alias for column
        /// </summary>
        public string AliasNamePrefix
        {
            // Returns the runtime type name, "OrderByItem", so the prefix is never empty; a
            // non-empty prefix signals that the expression needs a column alias.
            [DebuggerStepThrough]
            get { return GetType().Name; }
        }

        #region === ISQLCodeContainer ============================================================

        /// <summary>
        /// True when the expression is a query, either directly or as the inner expression of a
        /// SqlExpressionCopy, so a subquery is wrapped in parentheses inside the ORDER BY list.
        /// </summary>
        private bool NeedBrackets(ISQLExpression expr)
        {
            if (Expression is ISQLQuery)
            {
                return true;
            }

            var sqlExpr = Expression as SqlExpressionCopy;
            return (sqlExpr != null && sqlExpr.Expression is ISQLQuery);
        }

        /// <summary>
        /// Example: column index 3 with direction None yields "3"; an expression that is a query
        /// yields its generated SQL in parentheses, then a space and a direction keyword when a
        /// direction is set.
        /// </summary>
        public string GetSQL(QueryEnvironment environment)
        {
            var sqlBuilder = new StringBuilder();

            if (IsIndex)
            {
                sqlBuilder.Append(ColumnIndex);
            }
            else
            {
                string exprSql = Expression.GetSQL(environment);

                if (NeedBrackets(Expression))
                {
                    sqlBuilder.Append("(").Append(exprSql).Append(")");
                }
                else
                {
                    sqlBuilder.Append(exprSql);
                }
            }

            if (Direction != EOrderByDirection.None)
            {
                sqlBuilder.Append(" ");
                // The enum member with numeric value 0 maps to ASC, and every other value except
                // None maps to DESC.
                string direction = (int)Direction == 0 ? Ascending : Descending;
                sqlBuilder.Append(direction);
            }

            return sqlBuilder.ToString();
        }

        #endregion // ISQLCodeContainer       
    }
}
