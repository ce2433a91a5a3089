namespace IxbeDor.Insight.DBCore.SqlLayer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using IxbeDor.Insight.Common;

    /// <summary>
    /// Represents an SQL operator.
    /// </summary>
    [DebuggerDisplay("{" + nameof(Type) + ", nq}")]
    public sealed partial class SqlOperator : ISqlOperand
    {
        #region Well-known instances.

        /// <summary>
        /// Gets an operator +.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Add"/>
        public static SqlOperator Add { get; } = new SqlOperator(SqlOperatorType.Add);

        /// <summary>
        /// Gets an operator -.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Subtract"/>
        public static SqlOperator Subtract { get; } = new SqlOperator(SqlOperatorType.Subtract);

        /// <summary>
        /// Gets an operator *.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Multiply"/>
        public static SqlOperator Multiply { get; } = new SqlOperator(SqlOperatorType.Multiply);

        /// <summary>
        /// Gets an operator /.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Divide"/>
        public static SqlOperator Divide { get; } = new SqlOperator(SqlOperatorType.Divide);

        /// <summary>
        /// Gets an operator %.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Modulo"/>
        public static SqlOperator Modulo { get; } = new SqlOperator(SqlOperatorType.Modulo);

        /// <summary>
        /// Gets an operator &amp;.
        /// </summary>
        /// <seealso cref="SqlOperatorType.BitwiseAnd"/>
        public static SqlOperator BitwiseAnd { get; } = new SqlOperator(SqlOperatorType.BitwiseAnd);

        /// <summary>
        /// Gets an operator |.
        /// </summary>
        /// <seealso cref="SqlOperatorType.BitwiseOr"/>
        public static SqlOperator BitwiseOr { get; } = new SqlOperator(SqlOperatorType.BitwiseOr);

        /// <summary>
        /// Gets an operator ^.
        /// </summary>
        /// <seealso cref="SqlOperatorType.BitwiseXor"/>
        public static SqlOperator BitwiseXor { get; } = new SqlOperator(SqlOperatorType.BitwiseXor);

        /// <summary>
        /// Gets an operator =.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Equal"/>
        public static SqlOperator Equal { get; } = new SqlOperator(SqlOperatorType.Equal);

        /// <summary>
        /// Gets an operator >.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Greater"/>
        public static SqlOperator Greater { get; } = new SqlOperator(SqlOperatorType.Greater);

        /// <summary>
        /// Gets an operator &lt;.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Less"/>
        public static SqlOperator Less { get; } = new SqlOperator(SqlOperatorType.Less);

        /// <summary>
        /// Gets an operator &gt;=.
        /// </summary>
        /// <seealso cref="SqlOperatorType.GreaterOrEqual"/>
        public static SqlOperator GreaterOrEqual { get; } = new SqlOperator(SqlOperatorType.GreaterOrEqual);

        /// <summary>
        /// Gets an operator &lt;=.
        /// </summary>
        /// <seealso cref="SqlOperatorType.LessOrEqual"/>
        public static SqlOperator LessOrEqual { get; } = new SqlOperator(SqlOperatorType.LessOrEqual);

        /// <summary>
        /// Gets an operator &lt;&gt;.
        /// </summary>
        /// <seealso cref="SqlOperatorType.NotEqual"/>
        public static SqlOperator NotEqual { get; } = new SqlOperator(SqlOperatorType.NotEqual);

        /// <summary>
        /// Gets an operator AND.
        /// </summary>
        /// <seealso cref="SqlOperatorType.And"/>
        public static SqlOperator And { get; } = new SqlOperator(SqlOperatorType.And);

        /// <summary>
        /// Gets an operator OR.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Or"/>
        public static SqlOperator Or { get; } = new SqlOperator(SqlOperatorType.Or);

        /// <summary>
        /// Gets an operator IN.
        /// </summary>
        /// <seealso cref="SqlOperatorType.In"/>
        public static SqlOperator In { get; } = new SqlOperator(SqlOperatorType.In);

        /// <summary>
        /// Gets an operator NOT.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Not"/>
        public static SqlOperator Not { get; } = new SqlOperator(SqlOperatorType.Not);

        /// <summary>
        /// Gets an operator BETWEEN.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Between"/>
        public static SqlOperator Between { get; } = new SqlOperator(SqlOperatorType.Between);

        /// <summary>
        /// Gets an operator LIKE.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Like"/>
        public static SqlOperator Like { get; } = new SqlOperator(SqlOperatorType.Like);

        /// <summary>
        /// Gets an operator IS NULL.
        /// </summary>
        /// <seealso cref="SqlOperatorType.IsNull"/>
        public static SqlOperator IsNull { get; } = new SqlOperator(SqlOperatorType.IsNull);

        /// <summary>
        /// Gets an operator IS NOT NULL.
        /// </summary>
        /// <seealso cref="SqlOperatorType.IsNotNull"/>
        public static SqlOperator IsNotNull { get; } = new SqlOperator(SqlOperatorType.IsNotNull);

        /// <summary>
        /// Gets an operator (.
        /// </summary>
        /// <seealso cref="SqlOperatorType.LeftBracket"/>
        public static SqlOperator LeftBracket { get; } = new SqlOperator(SqlOperatorType.LeftBracket);

        /// <summary>
        /// Gets an operator ).
        /// </summary>
        /// <seealso cref="SqlOperatorType.RightBracket"/>
        public static SqlOperator RightBracket { get; } = new SqlOperator(SqlOperatorType.RightBracket);

        /// <summary>
        /// Gets an operator +.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Positive"/>
        public static SqlOperator Positive { get; } = new SqlOperator(SqlOperatorType.Positive);

        /// <summary>
        /// Gets an operator -.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Negative"/>
        public static SqlOperator Negative { get; } = new SqlOperator(SqlOperatorType.Negative);

        /// <summary>
        /// Gets an operator ~.
        /// </summary>
        /// <seealso cref="SqlOperatorType.BitwiseNot"/>
        public static SqlOperator BitwiseNot { get; } = new SqlOperator(SqlOperatorType.BitwiseNot);

        /// <summary>
        /// Gets an operator +.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Concat"/>
        public static SqlOperator Concat { get; } = new SqlOperator(SqlOperatorType.Concat);

        /// <summary>
        /// Gets an operator Escape.
        /// </summary>
        /// <seealso cref="SqlOperatorType.Escape"/>
        public static SqlOperator Escape { get; } = new SqlOperator(SqlOperatorType.Escape);

        #endregion

        #region ISqlOperand

        /// <summary>
        /// Double dispatch: the visitor picks its handler from the static type of this operand, so
        /// each visitable class calls its own Visit method.
        /// </summary>
        [DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitOperatorValue(this);
        }

        [DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitOperatorValue(this, context);
        }

        #endregion

        private SqlOperator(SqlOperatorType type)
        {
            Type = type;
        }

        /// <summary>
        /// Gets the type of the operator.
        /// </summary>
        public SqlOperatorType Type { get; }

        /// <summary>
        /// Gets an instance of the <see cref="SqlOperator"/>.
        /// </summary>
        /// <param name="type">Operator type.</param>
        /// <returns>Operator instance.</returns>
        public static SqlOperator Get(SqlOperatorType type)
        {
            // Returns the shared static instance for each operator type, so repeated calls for the
            // same type give back the same object.
            switch (type)
            {
                case SqlOperatorType.Add:
                    return Add;

                case SqlOperatorType.Subtract:
                    return Subtract;

                case SqlOperatorType.Multiply:
                    return Multiply;

                case SqlOperatorType.Divide:
                    return Divide;

                case SqlOperatorType.Modulo:
                    return Modulo;

                case SqlOperatorType.BitwiseAnd:
                    return BitwiseAnd;

                case SqlOperatorType.BitwiseOr:
                    return BitwiseOr;

                case SqlOperatorType.BitwiseXor:
                    return BitwiseXor;

                case SqlOperatorType.Equal:
                    return Equal;

                case SqlOperatorType.Greater:
                    return Greater;

                case SqlOperatorType.Less:
                    return Less;

                case SqlOperatorType.GreaterOrEqual:
                    return GreaterOrEqual;

                case SqlOperatorType.LessOrEqual:
                    return LessOrEqual;

                case SqlOperatorType.NotEqual:
                    return NotEqual;

                case SqlOperatorType.And:
                    return And;

                case SqlOperatorType.Or:
                    return Or;

                case SqlOperatorType.In:
                    return In;

                case SqlOperatorType.Not:
                    return Not;

                case SqlOperatorType.Between:
                    return Between;

                case SqlOperatorType.Like:
                    return Like;

                case SqlOperatorType.IsNull:
                    return IsNull;

                case SqlOperatorType.IsNotNull:
                    return IsNotNull;

                case SqlOperatorType.LeftBracket:
                    return LeftBracket;

                case SqlOperatorType.RightBracket:
                    return RightBracket;

                case SqlOperatorType.Positive:
                    return Positive;

                case SqlOperatorType.Negative:
                    return Negative;

                case SqlOperatorType.BitwiseNot:
                    return BitwiseNot;

                case SqlOperatorType.Concat:
                    return Concat;

                case SqlOperatorType.Escape:
                    return Escape;
            }

            // Reached for any value not listed above, including an integer cast to SqlOperatorType
            // that has no named member.
            throw UnsupportedType(type);
        }

        /// <summary>
        /// Create IN expression with empty.
        /// </summary>
        /// <param name="negative">
        /// True if generated expression should be negative (return false instead of true), otherwise returns the positive expression.
        /// </param>
        /// <returns>IN expression with empty.</returns>
        private static ISqlOperand[] GetEmptyIn(bool negative = false)
        {
            // An empty IN list is replaced by a constant predicate. The negative form gives 1 = 1,
            // which is always true because nothing is in an empty set. The positive form gives 1
            // <> 1, which is always false.
            if (negative)
            {
                return new ISqlOperand[] { new SqlConstant(1), Equal, new SqlConstant(1) };
            }

            return new ISqlOperand[] { new SqlConstant(1), NotEqual, new SqlConstant(1) };
        }

        /// <summary>
        /// Creates expression for 'IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="expression">Expression. Cannot be partitioned.</param>
        /// <param name="negative">
        /// True if generated expression should be negative (return false instead of true), otherwise returns the positive expression.
        /// </param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetIn(ISqlOperand operand, ISqlExpression expression, bool negative = false)
        {
            if (operand == null)
            {
                throw new ArgumentNullException(nameof(operand));
            }

            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // Lists and subqueries print their own brackets. A math expression prints them only
            // when NeedParenthesis is set, and anything else must be wrapped here. Only a list or
            // math expression with no items counts as empty; a query never does.
            var (hasBrackets, isEmpty) = expression switch
            {
                SqlList list => (true, list.Count == 0),
                SqlMathExpression math => (math.NeedParenthesis, math.Items.Count == 0),
                ISqlQuery _ => (true, false),
                _ => (false, false),
            };

            if (isEmpty)
            {
                return GetEmptyIn(negative);
            }

            // Packs the two flags into 0..3, where 2 means negative and 1 means brackets are
            // already present. Example: negative with no own brackets gives 2, which becomes "x
            // NOT IN ( e )".
            switch ((negative ? 2 : 0) + (hasBrackets ? 1 : 0))
            {
                case 0:
                    return new ISqlOperand[] { operand, In, LeftBracket, expression, RightBracket };

                case 1:
                    return new ISqlOperand[] { operand, In, expression };

                case 2:
                    return new ISqlOperand[] { operand, Not, In, LeftBracket, expression, RightBracket };
            }

            // Case 3 is negative with own brackets, giving "x NOT IN e".
            return new ISqlOperand[] { operand, Not, In, expression };
        }

        /// <summary>
        /// Creates expression for 'NOT IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="expression">Expression. Cannot be partitioned.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetNotIn(ISqlOperand operand, ISqlExpression expression)
            => GetIn(operand, expression, true);

        /// <summary>
        /// Creates expression for 'IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="partitions">Partitions.</param>
        /// <param name="negative">
        /// True if generated expression should be negative (return false instead of true), otherwise returns the positive expression.
        /// </param>
        /// <returns>IN expression.</returns>
        public static ISqlOperand[] GetIn(ISqlOperand operand, IEnumerable<SqlList> partitions, bool negative = false)
        {
            if (operand == null)
            {
                throw new ArgumentNullException(nameof(operand));
            }

            if (partitions == null)
            {
                throw new ArgumentNullException(nameof(partitions));
            }

            // The input is materialized once, so Any and Count do not enumerate a lazy sequence
            // twice.
            var partitionsList = partitions as IReadOnlyCollection<SqlList> ?? partitions.ToList();
            if (partitionsList.Any() == false)
            {
                return GetEmptyIn(negative);
            }

            // Each partition becomes its own IN predicate. Positive parts are joined by OR,
            // because the value may be in any chunk. Negative parts are joined by AND, because the
            // value must be absent from every chunk. Example with three chunks: "x IN (a) OR x IN
            // (b) OR x IN (c)".
            var expression = partitionsList
                .Select(partition => GetIn(operand, (ISqlExpression)partition, negative))
                .JoinMany((ISqlOperand)(!negative ? Or : And));

            // Braces are added only around a multi-part OR chain, so that a surrounding AND cannot
            // bind to one of its terms. The AND chain and a single part are returned without
            // braces.
            if (!negative && partitionsList.Count > 1)
            {
                expression = expression.WithBraces();
            }

            return expression.ToArray();
        }

        /// <summary>
        /// Creates expression for 'IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="expressions">Expressions.</param>
        /// <param name="databaseType">Database type.</param>
        /// <param name="negative">
        /// True if generated expression should be negative (return false instead of true), otherwise returns the positive expression.
        /// </param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetIn(ISqlOperand operand, IEnumerable<ISqlExpression> expressions, EDatabaseType databaseType = EDatabaseType.Unknown_Database, bool negative = false)
            => GetIn(operand, SqlList.Partitions(expressions, databaseType).ToList(), negative);

        /// <summary>
        /// Creates expression for 'IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="values">Values.</param>
        /// <param name="databaseType">Database type.</param>
        /// <param name="negative">
        /// True if generated expression should be negative (return false instead of true), otherwise returns the positive expression.
        /// </param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetIn(ISqlOperand operand, IEnumerable<Guid> values, EDatabaseType databaseType = EDatabaseType.Unknown_Database, bool negative = false)
            => GetIn(operand, SqlList.Partitions(values, databaseType).ToList(), negative);

        /// <summary>
        /// Creates expression for 'IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="values">Values.</param>
        /// <param name="databaseType">Database type.</param>
        /// <param name="negative">
        /// True if generated expression should be negative (return false instead of true), otherwise returns the positive expression.
        /// </param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetIn(ISqlOperand operand, IEnumerable<int> values, EDatabaseType databaseType = EDatabaseType.Unknown_Database, bool negative = false)
            => GetIn(operand, SqlList.Partitions(values, databaseType).ToList(), negative);

        /// <summary>
        /// Creates expression for 'IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="values">Values.</param>
        /// <param name="databaseType">Database type.</param>
        /// <param name="negative">
        /// True if generated expression should be negative (return false instead of true), otherwise returns the positive expression.
        /// </param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetIn(ISqlOperand operand, IEnumerable<long> values, EDatabaseType databaseType = EDatabaseType.Unknown_Database, bool negative = false)
            => GetIn(operand, SqlList.Partitions(values, databaseType).ToList(), negative);

        /// <summary>
        /// Creates expression for 'IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="values">Values.</param>
        /// <param name="databaseType">Database type.</param>
        /// <param name="negative">
        /// True if generated expression should be negative (return false instead of true), otherwise returns the positive expression.
        /// </param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetIn(ISqlOperand operand, IEnumerable<string> values, EDatabaseType databaseType = EDatabaseType.Unknown_Database, bool negative = false)
            => GetIn(operand, SqlList.Partitions(values, databaseType).ToList(), negative);

        /// <summary>
        /// Creates expression for 'NOT IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="expressions">Expressions.</param>
        /// <param name="databaseType">Database type.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetNotIn(ISqlOperand operand, IEnumerable<ISqlExpression> expressions, EDatabaseType databaseType = EDatabaseType.Unknown_Database)
            => GetIn(operand, expressions, databaseType, true);

        /// <summary>
        /// Creates expression for 'NOT IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="values">Values.</param>
        /// <param name="databaseType">Database type.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetNotIn(ISqlOperand operand, IEnumerable<Guid> values, EDatabaseType databaseType = EDatabaseType.Unknown_Database)
            => GetIn(operand, values, databaseType, true);

        /// <summary>
        /// Creates expression for 'NOT IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="values">Values.</param>
        /// <param name="databaseType">Database type.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetNotIn(ISqlOperand operand, IEnumerable<int> values, EDatabaseType databaseType = EDatabaseType.Unknown_Database)
            => GetIn(operand, values, databaseType, true);

        /// <summary>
        /// Creates expression for 'NOT IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="values">Values.</param>
        /// <param name="databaseType">Database type.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetNotIn(ISqlOperand operand, IEnumerable<long> values, EDatabaseType databaseType = EDatabaseType.Unknown_Database)
            => GetIn(operand, values, databaseType, true);

        /// <summary>
        /// Creates expression for 'NOT IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="values">Values.</param>
        /// <param name="databaseType">Database type.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetNotIn(ISqlOperand operand, IEnumerable<string> values, EDatabaseType databaseType = EDatabaseType.Unknown_Database)
            => GetIn(operand, values, databaseType, true);

        /// <summary>
        /// Creates expression for 'IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="expressions">Expressions.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetIn(ISqlOperand operand, params ISqlExpression[] expressions)
            => GetIn(operand, expressions.AsEnumerable());

        /// <summary>
        /// Creates expression for 'NOT IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="expressions">Expressions.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetNotIn(ISqlOperand operand, params ISqlExpression[] expressions)
            => GetIn(operand, expressions, EDatabaseType.Unknown_Database, true);

        /// <summary>
        /// Creates expression for 'IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="values">Values.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetIn(ISqlOperand operand, params string[] values)
            => GetIn(operand, values.AsEnumerable());

        /// <summary>
        /// Creates expression for 'NOT IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="values">Values.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetNotIn(ISqlOperand operand, params string[] values)
            => GetIn(operand, values, EDatabaseType.Unknown_Database, true);

        /// <summary>
        /// Creates expression for 'IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="values">Values.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetIn(ISqlOperand operand, params int[] values)
            => GetIn(operand, values.AsEnumerable());

        /// <summary>
        /// Creates expression for 'NOT IN' clause.
        /// </summary>
        /// <param name="operand">Field.</param>
        /// <param name="values">Values.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetNotIn(ISqlOperand operand, params int[] values)
            => GetIn(operand, values, EDatabaseType.Unknown_Database, true);

        /// <summary>
        /// Creates expression for 'BETWEEN' clause.
        /// </summary>
        /// <remarks>
        /// Note that <paramref name="left"/> expression can be greater than <paramref name="right"/> expression.
        /// </remarks>
        /// <param name="operand">Field.</param>
        /// <param name="left">From.</param>
        /// <param name="right">To.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetBetween(ISqlOperand operand, ISqlOperand left, ISqlOperand right)
        {
            if (operand == null)
            {
                throw new ArgumentNullException(nameof(operand));
            }

            if (left == null)
            {
                throw new ArgumentNullException(nameof(left));
            }

            if (right == null)
            {
                throw new ArgumentNullException(nameof(right));
            }

            // The And operator serves here as the BETWEEN range separator, giving "x BETWEEN l AND
            // r". The order of the bounds is not checked.
            return new ISqlOperand[] { operand, Between, left, And, right };
        }

        /// <summary>
        /// Creates expression for 'LIKE' clause.
        /// </summary>
        /// <param name="expression">Expression.</param>
        /// <param name="pattern">Pattern.</param>
        /// <param name="escape">Optional escape expression.</param>
        /// <param name="negative">True if 'NOT LIKE' should be generated, otherwise - 'LIKE'.</param>
        /// <returns>Expression.</returns>
        public static ISqlOperand[] GetLike(ISqlExpression expression, ISqlExpression pattern, ISqlExpression escape = null, bool negative = false)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (pattern == null)
            {
                throw new ArgumentNullException(nameof(pattern));
            }

            var result = new List<ISqlOperand>(5) { expression };

            // NOT goes between the expression and LIKE, producing "e NOT LIKE p".
            if (negative)
            {
                result.Add(Not);
            }

            result.Add(Like);
            result.Add(pattern);

            // The ESCAPE clause is emitted only when an escape expression is given; null means no
            // clause.
            if (escape != null)
            {
                result.Add(Escape);
                result.Add(escape);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Creates an exception for unsupported type.
        /// </summary>
        /// <param name="value">Operand value to throw exception for.</param>
        /// <returns>Exception.</returns>
        public static Exception UnsupportedType(SqlOperatorType value)
            => new InvalidOperationException($"Unsupported type of operator: {value}.");

        #region ISqlCode

        /// <summary>
        /// Gets a platform-independent piece of code corresponding to given element.
        /// </summary>
        /// <returns>Code.</returns>
        public string GetCode()
        {
            // These are code-style tokens, separate from the SQL text that GetSql returns.
            // Example: Equal gives "==" here but "=" in GetSql, and Concat gives "+" here but "||"
            // there.
            switch (Type)
            {
                case SqlOperatorType.Add:
                    return "+";

                case SqlOperatorType.Subtract:
                    return "-";

                case SqlOperatorType.Multiply:
                    return "*";

                case SqlOperatorType.Divide:
                    return "/";

                case SqlOperatorType.Modulo:
                    return "%";

                case SqlOperatorType.BitwiseAnd:
                    return "&";

                case SqlOperatorType.BitwiseOr:
                    return "|";

                case SqlOperatorType.BitwiseXor:
                    return "^";

                case SqlOperatorType.Equal:
                    return "==";

                case SqlOperatorType.Greater:
                    return ">";

                case SqlOperatorType.Less:
                    return "<";

                case SqlOperatorType.GreaterOrEqual:
                    return ">=";

                case SqlOperatorType.LessOrEqual:
                    return "<=";

                case SqlOperatorType.NotEqual:
                    return "!=";

                case SqlOperatorType.And:
                    return "&&";

                case SqlOperatorType.Or:
                    return "||";

                case SqlOperatorType.In:
                    return "==";

                case SqlOperatorType.Not:
                    return "!";

                case SqlOperatorType.Between:
                    return "Between";

                case SqlOperatorType.Like:
                    return "Like";

                case SqlOperatorType.IsNull:
                    return "==null";

                case SqlOperatorType.IsNotNull:
                    return "!=null";

                case SqlOperatorType.LeftBracket:
                    return "(";

                case SqlOperatorType.RightBracket:
                    return ")";

                case SqlOperatorType.Positive:
                    return "+";

                case SqlOperatorType.Negative:
                    return "-";

                case SqlOperatorType.BitwiseNot:
                    return "~";

                case SqlOperatorType.Concat:
                    return "+";

                case SqlOperatorType.Escape:
                    return "Escape";
            }

            throw UnsupportedType(Type);
        }

        /// <summary>
        /// Returns a text corresponding to current SQL item.
        /// </summary>
        /// <param name="environment">SQL query generation environment.</param>
        /// <returns>Corresponding text.</returns>
        public string GetSql(SqlQueryEnvironment environment)
        {
            // The output depends only on Type; the environment is not consulted, so every vendor
            // receives the same operator text.
            switch (Type)
            {
                case SqlOperatorType.Add:
                    return "+";

                case SqlOperatorType.Subtract:
                    return "-";

                case SqlOperatorType.Multiply:
                    return "*";

                case SqlOperatorType.Divide:
                    return "/";

                case SqlOperatorType.Modulo:
                    return "%";

                case SqlOperatorType.BitwiseAnd:
                    return "&";

                case SqlOperatorType.BitwiseOr:
                    return "|";

                case SqlOperatorType.BitwiseXor:
                    return "^";

                case SqlOperatorType.Equal:
                    return "=";

                case SqlOperatorType.Greater:
                    return ">";

                case SqlOperatorType.Less:
                    return "<";

                case SqlOperatorType.GreaterOrEqual:
                    return ">=";

                case SqlOperatorType.LessOrEqual:
                    return "<=";

                case SqlOperatorType.NotEqual:
                    return "<>";

                case SqlOperatorType.And:
                    return "AND";

                case SqlOperatorType.Or:
                    return "OR";

                case SqlOperatorType.In:
                    return "IN";

                case SqlOperatorType.Not:
                    return "NOT";

                case SqlOperatorType.Between:
                    return "BETWEEN";

                case SqlOperatorType.Like:
                    return "LIKE";

                case SqlOperatorType.IsNull:
                    return "IS NULL";

                case SqlOperatorType.IsNotNull:
                    return "IS NOT NULL";

                case SqlOperatorType.LeftBracket:
                    return "(";

                case SqlOperatorType.RightBracket:
                    return ")";

                case SqlOperatorType.Positive:
                    return "+";

                case SqlOperatorType.Negative:
                    return "-";

                case SqlOperatorType.BitwiseNot:
                    return "~";

                case SqlOperatorType.Concat:
                    // Concat renders as "||", the standard SQL string concatenation operator, not
                    // as "+".
                    return "||";

                case SqlOperatorType.Escape:
                    return "ESCAPE";
            }

            throw UnsupportedType(Type);
        }

        /// <summary>
        /// Stored only to satisfy ISqlCode; the operator's own text never uses it.
        /// </summary>
        string ISqlCode.AliasPrefix { get; set; }

        #endregion
    }
}
