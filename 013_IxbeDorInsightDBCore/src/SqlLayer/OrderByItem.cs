/*
 * Renders one ORDER BY term: either a column position or an expression, optionally followed by ASC
 * or DESC. The constructor used decides the mode: the index constructors leave the expression
 * null, and IsIndex then reports true. The direction and the index or expression are fixed once
 * constructed. DbType can still be changed, and GetSQL does not read it.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class OrderByItem: ISQLCodeContainer, ISqlLayerVisitable
    {
        #region static
        private const string Ascending = "ASC";
        private const string Descending = "DESC";
        #endregion
        #region ISQLCodeContainer
        [System.Diagnostics.DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            visitor.VisitOrderByItemValue(this);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            return visitor.VisitOrderByItemValue(this, context);
        }
        #endregion


        #region fields
        /// <summary>
        /// In index mode _expression is null; in expression mode _columnIndex stays at its default
        /// of 0.
        /// </summary>
        readonly EOrderByDirection _direction;
        readonly ISQLExpression _expression;
        readonly int _columnIndex;
        #endregion

        #region constructors
        public OrderByItem(int columnIndex)
            : this(columnIndex, EOrderByDirection.None)
        {
        }
        /// <summary>
        /// Stays Object unless a constructor that takes a type sets it.
        /// </summary>
        private DbType _dbType = DbType.Object;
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

        /// <summary>
        /// A null expression is not rejected; it makes IsIndex true, and the term then renders as
        /// column index 0.
        /// </summary>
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
        #endregion


        #region properties
        public ISQLExpression Expression
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _expression; }
        }

        public int ColumnIndex
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _columnIndex; }
        }

        /// <summary>
        /// The rendering mode is inferred from whether an expression is present, not from a
        /// separate flag.
        /// </summary>
        public bool IsIndex
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return Expression == null; }
        }

        public EOrderByDirection Direction
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _direction; }
        }

        public DbType DbType
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _dbType; }
            set { _dbType = value; }
        }

        /// <summary>
        /// Always returns "OrderByItem", and assignments are silently ignored.
        /// </summary>
        public string AliasNamePrefix
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return GetType().Name; }
            set { }
        }
        #endregion


        #region position checks
        /// <summary>
        /// Subquery expressions are wrapped in parentheses so the whole subquery acts as one sort
        /// key.
        /// </summary>
        static bool NeedBrackets(ISQLExpression expr)
        {
            return SqlShadowCopy.Is<ISQLQuery>(expr);
        }
        #endregion
        #region ISQLCodeContainer Members
        /// <summary>
        /// For example, index 2 with Descending gives "2 DESC", and an expression with direction
        /// None gives only the expression's text.
        /// </summary>
        public string GetSQL(QueryEnvironment environment)
        {
            StringBuilder sb = new StringBuilder();
            if (IsIndex)
                sb.Append(ColumnIndex);
            else
            {
                string s = Expression.GetSQL(environment);
                if (NeedBrackets(Expression))
                    sb.Append("(").Append(s).Append(")");
                else
                    sb.Append(s);
            }
            if (Direction != EOrderByDirection.None)
            {
                sb.Append(" ");
                // Any direction other than None and Ascending is written as DESC.
                string s = Direction == EOrderByDirection.Ascending ? Ascending : Descending;
                sb.Append(s);
            }
            return sb.ToString();
        }
        #endregion
    }
}
