using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    /// <summary>
    /// Represents SQL JOIN operator.
    /// </summary>
    [DebuggerDisplay ("JoinType = {JoinType}")]
    public sealed class SqlJoin : ISqlCode
    {
        /// <summary>
        /// Join type that should be used when result of query produces cross join.
        /// </summary>
        public const SqlJoinType CrossJoinType = SqlJoinType.Inner;

        /// <summary>
        /// The prefix falls back to "Join" when unset, so inner aliases of a joined source always
        /// have a non-empty prefix.
        /// </summary>
        private string _aliasPrefix;

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor"/>
        [DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            visitor.VisitJoinValue(this);
        }

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor{TContext}"/>
        [DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            return visitor.VisitJoinValue(this, context);
        }

        /// <summary>
        /// Creates instance of <see cref="SqlJoin"/> class.
        /// </summary>
        /// <param name="type">Join type.</param>
        /// <param name="source">Source to join.</param>
        /// <param name="condition">Join condition.</param>
        /// <param name="isMySqlStraight">Whether STRAIGHT_JOIN should be used for MySql.</param>
        /// <exception cref="ArgumentNullException"><paramref name="source"/> is a null reference.</exception>
        public SqlJoin(SqlJoinType type, ISqlCode source, ISqlExpression condition, bool isMySqlStraight = false)
        {
            if (source == null) throw new ArgumentNullException("source");

            JoinType        = type;
            Source          = source;
            Condition       = condition;
            IsMySqlStraight = isMySqlStraight;
        }

        /// <summary>
        /// Gets join type.
        /// </summary>
        public SqlJoinType JoinType { get; }

        /// <summary>
        /// Gets source that should be joined with aggregation result.
        /// </summary>
        public ISqlCode Source { get; }

        /// <summary>
        /// Gets join condition.
        /// </summary>
        public ISqlExpression Condition { get; }

        /// <summary>
        /// Gets whether STRAIGHT_JOIN should be used when compiling to MySql queries.
        /// </summary>
        public bool IsMySqlStraight { get; }

        /// <summary>
        /// Converts object to its SQL representation.
        /// </summary>
        /// <param name="environment"><see cref="SqlQueryEnvironment"/> for deferred SQL query generation.</param>
        /// <returns>SQL string.</returns>
        public string GetSql(SqlQueryEnvironment environment)
        {
            if (environment == null) throw new ArgumentNullException("environment");

            var builder = new SqlTextBuilder(environment);

            // With no condition, or an empty one, the join is written as a comma: an implicit
            // cross join, whatever JoinType says.
            if (Condition == null || Condition is SqlMathExpression expression && SqlHelper.IsEmpty(expression))
            {
                // MySQL STRAIGHT_JOIN may be written without ON, so here it keeps the forced join
                // order even for a cross join.
                if (IsMySqlStraight && environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
                {
                    string joinString = GetJoinString(environment);
                    builder.Text(joinString)
                           .Space()
                           .SqlWithAlias(Source);
                }
                else
                {
                    builder.Text(", ").SqlWithAlias(Source);
                }
            }
            else
            {
                string joinString = GetJoinString(environment);

                builder.Text(joinString)
                       .Space()     
                       .SqlWithAlias(Source)
                       .Space()     
                       .Text("ON")  
                       .Space()
                       .Sql(Condition);

            }

            return builder.ToString();
        }

        private string GetJoinString(SqlQueryEnvironment environment)
        {
            if (environment == null) throw new ArgumentNullException("environment");

            switch (JoinType)
            {
                case SqlJoinType.Inner:
                    // STRAIGHT_JOIN fixes MySQL's table order. It applies only to inner joins, so
                    // outer joins ignore IsMySqlStraight.
                    if (IsMySqlStraight && environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
                    {
                        return "STRAIGHT_JOIN";
                    }

                    return "JOIN";
                case SqlJoinType.Left:
                case SqlJoinType.LeftOuter:
                    return "LEFT JOIN";
                case SqlJoinType.Right:
                case SqlJoinType.RightOuter:
                    return "RIGHT JOIN";
                case SqlJoinType.Full:
                    // MySQL has no FULL JOIN, so this fails when the SQL is generated rather than
                    // producing text the server would reject.
                    if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
                    {
                        throw new SqlLayerException("Full join is not supported for MySql");
                    }

                    return "FULL JOIN";
                default:
                    throw new SqlLayerException(string.Format("Join type {0} is not supported.", JoinType));
            }
        }

        /// <summary>
        /// Gets or sets prefix for inner alias.
        /// </summary>
        string ISqlCode.AliasPrefix
        {
            get
            {
                if (string.IsNullOrEmpty(_aliasPrefix))
                    return "Join";
                else
                    return _aliasPrefix;
            }
            set { _aliasPrefix = value; }
        }

        /// <summary>
        /// Constructs an equi-join condition on two expression of same type.
        /// </summary>
        /// <param name="left">Left expression to test.</param>
        /// <param name="right">Right expression to test.</param>
        /// <param name="nullable">Flag, indicating whether to use null-safe comparison. (NULL = NULL).</param>
        /// <returns>Newly constructed mathematical expression for join condition.</returns>
        private static ISqlExpression EquiJoin(ISqlExpression left, ISqlExpression right, bool nullable = false)
        {
            // A plain equality never matches NULL with NULL, so rows with NULL keys drop out of
            // the join.
            if (!nullable)
            {
                return new SqlMathExpression(left, SqlOperator.Equal, right);
            }

            // This builds "l = r OR l IS NULL AND r IS NULL". AND binds tighter than OR, so two
            // NULL keys count as equal.
            return new SqlMathExpression(
                left, SqlOperator.Equal, right, SqlOperator.Or, left, SqlOperator.IsNull, SqlOperator.And, right, SqlOperator.IsNull);
        }

        /// <summary>
        /// Constructs new inner join.
        /// </summary>
        /// <param name="source">Source to join.</param>
        /// <param name="condition">Join condition.</param>
        /// <returns>Newly constructed instance of <see cref="SqlJoin"/> class.</returns>
        public static SqlJoin Inner(ISqlCode source, ISqlExpression condition)
        {
            return new SqlJoin(SqlJoinType.Inner, source, condition);
        }

        /// <summary>
        /// Constructs new inner join.
        /// </summary>
        /// <param name="source">Source to join.</param>
        /// <param name="left">Left expression to test.</param>
        /// <param name="right">Right expression to test.</param>
        /// <param name="nullable">Flag, indicating whether to use null-safe comparison. (NULL = NULL).</param>
        /// <returns>Newly constructed instance of <see cref="SqlJoin"/> class.</returns>
        public static SqlJoin Inner(ISqlCode source, ISqlExpression left, ISqlExpression right, bool nullable = false)
        {
            return Inner(source, EquiJoin(left, right, nullable));
        }

        /// <summary>
        /// Constructs new left join.
        /// </summary>
        /// <param name="source">Source to join.</param>
        /// <param name="condition">Join condition.</param>
        /// <returns>Newly constructed instance of <see cref="SqlJoin"/> class.</returns>
        public static SqlJoin Left(ISqlCode source, ISqlExpression condition)
        {
            return new SqlJoin(SqlJoinType.Left, source, condition);
        }

        /// <summary>
        /// Constructs new left join.
        /// </summary>
        /// <param name="source">Source to join.</param>
        /// <param name="left">Left expression to test.</param>
        /// <param name="right">Right expression to test.</param>
        /// <param name="nullable">Flag, indicating whether to use null-safe comparison. (NULL = NULL).</param>
        /// <returns>Newly constructed instance of <see cref="SqlJoin"/> class.</returns>
        public static SqlJoin Left(ISqlCode source, ISqlExpression left, ISqlExpression right, bool nullable = false)
        {
            return Left(source, EquiJoin(left, right, nullable));
        }

        /// <summary>
        /// Constructs new right join.
        /// </summary>
        /// <param name="source">Source to join.</param>
        /// <param name="condition">Join condition.</param>
        /// <returns>Newly constructed instance of <see cref="SqlJoin"/> class.</returns>
        public static SqlJoin Right(ISqlCode source, ISqlExpression condition)
        {
            return new SqlJoin(SqlJoinType.Right, source, condition);
        }

        /// <summary>
        /// Constructs new right join.
        /// </summary>
        /// <param name="source">Source to join.</param>
        /// <param name="left">Left expression to test.</param>
        /// <param name="right">Right expression to test.</param>
        /// <param name="nullable">Flag, indicating whether to use null-safe comparison. (NULL = NULL).</param>
        /// <returns>Newly constructed instance of <see cref="SqlJoin"/> class.</returns>
        public static SqlJoin Right(ISqlCode source, ISqlExpression left, ISqlExpression right, bool nullable = false)
        {
            return Right(source, EquiJoin(left, right, nullable));
        }

        /// <summary>
        /// Constructs new full join.
        /// </summary>
        /// <param name="source">Source to join.</param>
        /// <param name="condition">Join condition.</param>
        /// <returns>Newly constructed instance of <see cref="SqlJoin"/> class.</returns>
        public static SqlJoin Full(ISqlCode source, ISqlExpression condition)
        {
            return new SqlJoin(SqlJoinType.Full, source, condition);
        }

        /// <summary>
        /// Constructs new full join.
        /// </summary>
        /// <param name="source">Source to join.</param>
        /// <param name="left">Left expression to test.</param>
        /// <param name="right">Right expression to test.</param>
        /// <param name="nullable">Flag, indicating whether to use null-safe comparison. (NULL = NULL).</param>
        /// <returns>Newly constructed instance of <see cref="SqlJoin"/> class.</returns>
        public static SqlJoin Full(ISqlCode source, ISqlExpression left, ISqlExpression right, bool nullable = false)
        {
            return Full(source, EquiJoin(left, right, nullable));
        }

        /// <summary>
        /// Constructs new cross join.
        /// </summary>
        /// <param name="source">Source to join.</param>
        /// <returns>Newly constructed instance of <see cref="SqlJoin"/> class.</returns>
        public static SqlJoin Cross(ISqlCode source)
        {
            // A cross join is a join with no condition. GetSql then writes it as ", source", and
            // CrossJoinType only sets the JoinType property.
            return new SqlJoin(CrossJoinType, source, null);
        }
    }
}
