/*
 * Models one SQL operator token as an operand, so operators can sit in the same ISQLOperand
 * sequences as columns, parameters and nested expressions. The static fields give shared instances
 * of common operators. The stored ESQLOperatorType picks the text through two switches: one yields
 * SQL keywords and symbols, the other a C-style code form, and both throw for types they do not
 * map. The static helpers build ordered operand sequences for BETWEEN, IN / NOT IN and LIKE, and
 * some wrap them in a SQLMathExpression. Visitors reach the operator through the two AcceptVisitor
 * implementations.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Represents SQL Operator
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Operator: {Type, nq}")]
    public sealed class SQLOperator : ISQLOperand
    {
        /// <summary>
        /// Used only in the default branches of GetSQL and GetCode, to record an unmapped operator
        /// type before the exception is thrown.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SQLOperator));

        /// <summary>
        /// Backs Type and is the only state here. Both switches read it, so it alone decides the
        /// rendered text.
        /// </summary>
        private ESQLOperatorType _type;

        /// <summary>
        /// Double dispatch: the visitor learns the node is an operator by being called back on
        /// VisitOperatorValue with this instance.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            // A null visitor is rejected up front with ArgumentNullException, so the failure names
            // the argument instead of appearing as a null dereference on the callback.
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitOperatorValue(this);
        }

        /// <summary>
        /// Context-carrying form of the visit: the visitor's return value is passed straight back,
        /// so a caller can thread state through a traversal.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitOperatorValue(this, context);
        }

        #region Fields

        /// <summary>
        /// Common Operators
        /// </summary>
        public static readonly SQLOperator Equal = new SQLOperator(ESQLOperatorType.Equal);

        /// <summary>
        /// Besides logical AND, GetBetween reuses this instance as the keyword between the two
        /// bounds.
        /// </summary>
        public static readonly SQLOperator And = new SQLOperator(ESQLOperatorType.AND);
        public static readonly SQLOperator Or = new SQLOperator(ESQLOperatorType.OR);
        /// <summary>
        /// GetIn, GetNotIn and MakeLike insert this instance before IN or LIKE to negate them.
        /// </summary>
        public static readonly SQLOperator Not = new SQLOperator(ESQLOperatorType.NOT);
        public static readonly SQLOperator IsNull = new SQLOperator(ESQLOperatorType.IsNull);
        public static readonly SQLOperator IsNotNull = new SQLOperator(ESQLOperatorType.IsNotNull);

        /// <summary>
        /// Math Operators
        /// </summary>
        public static readonly SQLOperator Add = new SQLOperator(ESQLOperatorType.Add);
        /// <summary>
        /// The field name is spelled differently from the enum member it wraps,
        /// ESQLOperatorType.Subtract.
        /// </summary>
        public static readonly SQLOperator Substract = new SQLOperator(ESQLOperatorType.Subtract);
        public static readonly SQLOperator Multiply = new SQLOperator(ESQLOperatorType.Multiply);
        public static readonly SQLOperator Divide = new SQLOperator(ESQLOperatorType.Divide);

        /// <summary>
        /// Bitwise Operators
        /// </summary>
        public static readonly SQLOperator BitwiseAND = new SQLOperator(ESQLOperatorType.BitwiseAND);
        public static readonly SQLOperator BitwiseOR = new SQLOperator(ESQLOperatorType.BitwiseOR);
        public static readonly SQLOperator BitwiseExclusiveOR = new SQLOperator(ESQLOperatorType.BitwiseExclusiveOR);

        /// <summary>
        /// Comparison Operators
        /// </summary>
        public static readonly SQLOperator Greater = new SQLOperator(ESQLOperatorType.Greater);
        public static readonly SQLOperator Less = new SQLOperator(ESQLOperatorType.Less);
        public static readonly SQLOperator GreaterOrEqual = new SQLOperator(ESQLOperatorType.GreaterOrEqual);
        public static readonly SQLOperator LessOrEqual = new SQLOperator(ESQLOperatorType.LessOrEqual);
        /// <summary>
        /// GetSQL renders this as "&lt;&gt;" and GetCode as "!=".
        /// </summary>
        public static readonly SQLOperator NotEqual = new SQLOperator(ESQLOperatorType.NotEqual);

        /// <summary>
        /// Unary Operators
        /// </summary>
        public static readonly SQLOperator Positive = new SQLOperator(ESQLOperatorType.Positive);
        /// <summary>
        /// Renders as "-" in both switches, the same text as Subtract. Only the enum value tells
        /// the unary and binary forms apart.
        /// </summary>
        public static readonly SQLOperator Negative = new SQLOperator(ESQLOperatorType.Negative);
        /// <summary>
        /// GetSQL and GetCode both render this as "~".
        /// </summary>
        public static readonly SQLOperator BitwiseNot = new SQLOperator(ESQLOperatorType.BitwiseNOT);

        /// <summary>
        /// GetCode has no case for BETWEEN or DISTINCT, so either of them makes GetCode throw
        /// NotImplementedException.
        /// </summary>
        public static readonly SQLOperator Between = new SQLOperator(ESQLOperatorType.BETWEEN);
        public static readonly SQLOperator Distinct = new SQLOperator(ESQLOperatorType.Distinct);

        /// <summary>
        /// Used as a separate token by GetIn to wrap the IN target in brackets when it does not
        /// already render its own.
        /// </summary>
        public static readonly SQLOperator LeftBracket = new SQLOperator(ESQLOperatorType.LeftBracket);
        public static readonly SQLOperator RightBracket = new SQLOperator(ESQLOperatorType.RightBracket);
        public static readonly SQLOperator Like = new SQLOperator(ESQLOperatorType.LIKE);
        /// <summary>
        /// Appears only after a LIKE pattern in MakeLike. GetCode has no case for Escape or LIKE,
        /// so they render only as SQL.
        /// </summary>
        public static readonly SQLOperator Escape = new SQLOperator(ESQLOperatorType.Escape);
        /// <summary>
        /// Renders as "||" in SQL but "+" in code form.
        /// </summary>
        public static readonly SQLOperator Concat = new SQLOperator(ESQLOperatorType.Concat);        
        /// <summary>
        /// GetCode maps IN to "==", while GetSQL emits the IN keyword.
        /// </summary>
        public static readonly SQLOperator In = new SQLOperator(ESQLOperatorType.IN);

        #endregion

        #region Properties

        /// <summary>
        /// The statics above are shared, so setting Type on one of them changes every expression
        /// that uses that instance.
        /// </summary>
        public ESQLOperatorType Type
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        #endregion

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLOperator"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public SQLOperator(ESQLOperatorType type)
        {
            // No validation: any enum value is accepted, and an unmapped one fails only later,
            // when GetSQL or GetCode runs.
            _type = type;
        }

        #endregion ctor

        /// <summary>
        /// Implicit converting object ESQLOperatorType to SQLOperator 
        /// </summary>
        /// <param name="operatorType">Type of the operator.</param>
        /// <returns></returns>
        public static implicit operator SQLOperator(ESQLOperatorType operatorType)
        {
            // Each conversion creates a new instance, so the result is never the same reference as
            // the matching static field.
            return new SQLOperator(operatorType);
        }


        #region Methods

        /// <summary>
        /// Gets the SQL.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <returns></returns>
        public string GetSQL(QueryEnvironment environment)
        {
            // The environment argument is never read: the text depends only on _type. For example,
            // Equal yields "=" and IsNotNull yields "IS NOT NULL".
            switch (_type)
            {
                case ESQLOperatorType.AND: return "AND";
                case ESQLOperatorType.IsNull: return "IS NULL";
                case ESQLOperatorType.IsNotNull: return "IS NOT NULL";
                case ESQLOperatorType.OR: return "OR";
                case ESQLOperatorType.Equal: return "=";
                case ESQLOperatorType.Add: return "+";
                case ESQLOperatorType.Subtract: return "-";
                case ESQLOperatorType.Multiply: return "*";
                case ESQLOperatorType.Divide: return "/";
                case ESQLOperatorType.BitwiseAND: return "&";
                case ESQLOperatorType.BitwiseOR: return "|";
                case ESQLOperatorType.BitwiseExclusiveOR: return "^";
                case ESQLOperatorType.Greater: return ">";
                case ESQLOperatorType.Less: return "<";
                case ESQLOperatorType.GreaterOrEqual: return ">=";
                case ESQLOperatorType.LessOrEqual: return "<=";
                case ESQLOperatorType.NotEqual: return "<>";
                // Same "+" as Add. Whether it is unary depends on where the operand sequence
                // places it.
                case ESQLOperatorType.Positive: return "+";
                case ESQLOperatorType.Negative: return "-";
                case ESQLOperatorType.BitwiseNOT: return "~";
                case ESQLOperatorType.NOT: return "NOT";
                case ESQLOperatorType.IN: return "IN";
                case ESQLOperatorType.BETWEEN: return "BETWEEN";
                case ESQLOperatorType.Distinct: return "DISTINCT";
                // Brackets are emitted as plain tokens, so a caller that adds LeftBracket must
                // also add RightBracket to keep the SQL balanced.
                case ESQLOperatorType.LeftBracket: return "(";
                case ESQLOperatorType.RightBracket: return ")";
                case ESQLOperatorType.LIKE: return "LIKE";
                case ESQLOperatorType.Concat: return "||";
                case ESQLOperatorType.Escape: return "ESCAPE";
                // This branch is reached by any enum value without a case above. The value is
                // logged, then NotImplementedException is thrown.
                default:
                    _logger.Error("Not implemented SQL Operator Type: " + _type);
                    throw new NotImplementedException("Not implemented SQL Operator Type");
            }
        }

        /// <summary>
        /// Gets the value for the code
        /// </summary>
        /// <returns></returns>
        public string GetCode()
        {
            // C-style counterpart of GetSQL. For example, AND gives "&&", IsNull gives "==null"
            // and NOT gives "!".
            switch (_type)
            {
                case ESQLOperatorType.AND: return "&&";
                // IsNull and IsNotNull include the null literal themselves, so the operand
                // sequence supplies only the left side.
                case ESQLOperatorType.IsNull: return "==null";
                case ESQLOperatorType.IsNotNull: return "!=null";
                case ESQLOperatorType.OR: return "||";
                case ESQLOperatorType.Equal: return "==";
                case ESQLOperatorType.Add: return "+";
                case ESQLOperatorType.Subtract: return "-";
                case ESQLOperatorType.Multiply: return "*";
                case ESQLOperatorType.Divide: return "/";
                case ESQLOperatorType.BitwiseAND: return "&";
                case ESQLOperatorType.BitwiseOR: return "|";
                case ESQLOperatorType.BitwiseExclusiveOR: return "^";
                case ESQLOperatorType.Greater: return ">";
                case ESQLOperatorType.Less: return "<";
                case ESQLOperatorType.GreaterOrEqual: return ">=";
                case ESQLOperatorType.LessOrEqual: return "<=";
                // NotEqual maps to "!=", matching the "==" used for Equal.
                case ESQLOperatorType.NotEqual: return "!=";
                case ESQLOperatorType.Positive: return "+";
                case ESQLOperatorType.Negative: return "-";
                case ESQLOperatorType.BitwiseNOT: return "~";
                case ESQLOperatorType.NOT: return "!";
                // IN renders as an equality in code form, so a list or subquery target has no
                // direct equivalent here.
                case ESQLOperatorType.IN: return "==";
                case ESQLOperatorType.LeftBracket: return "(";
                case ESQLOperatorType.RightBracket: return ")";
                case ESQLOperatorType.Concat: return "+";
                // Types handled by GetSQL but missing above (BETWEEN, DISTINCT, LIKE, ESCAPE) end
                // up here and throw.
                default:
                    _logger.Error("Not implemented SQL Operator Type: " + _type);
                    throw new NotImplementedException("Not implemented SQL Operator Type");
            }
        }

        /// <summary>
        /// Gets between.
        /// </summary>
        /// <param name="operand">The operand.</param>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static ISQLOperand[] GetBetween(ISQLOperand operand, ISQLOperand left, ISQLOperand right)
        {
            // Fixed five-item order: for columns x, a, b the sequence is x, BETWEEN, a, AND, b.
            // The bounds are not checked or reordered.
            return new[] { operand, SQLOperator.Between, left, SQLOperator.And, right };
        }

        /// <summary>
        /// Gets the in.
        /// </summary>
        /// <param name="operand">The operand.</param>
        /// <param name="expression">The expression.</param>
        /// <param name="inverse">if set to <c>true</c> [inverse].</param>
        /// <returns></returns>
        public static ISQLOperand[] GetIn(ISQLOperand operand, ISQLExpression expression, bool inverse = false)
        {
            // A capacity of 6 fits the longest case: operand, NOT, IN, "(", expression, ")".
            var operands = new List<ISQLOperand>(6);
            // Appends the item only when the flag is true, so the optional NOT and brackets stay
            // in sequence without separate if blocks.
            Action<bool, ISQLOperand> add = (include, item) =>
            {
                if (include)
                {
                    operands.Add(item);
                }
            };

            operands.Add(operand);
            // NOT goes after the operand and before IN, which gives "x NOT IN (...)" rather than a
            // leading NOT.
            add(inverse, SQLOperator.Not);
            operands.Add(SQLOperator.In);
            // SQLMathExpression and SQLList targets are treated as rendering their own brackets.
            // Any other expression, such as a plain subquery, gets explicit bracket tokens.
            var shouldAddBrackets =
                !(expression is SQLMathExpression || expression is SQLList);
            add(shouldAddBrackets, SQLOperator.LeftBracket);
            operands.Add(expression);
            add(shouldAddBrackets, SQLOperator.RightBracket);

            // Trace: inverse true and a non-list expression give operand, NOT, IN, "(",
            // expression, ")". An SQLList target gives operand, NOT, IN, list.
            return operands.ToArray();
        }

        /// <summary>
        /// Gets the not in.
        /// </summary>
        /// <param name="operand">The operand.</param>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        public static ISQLOperand[] GetNotIn(ISQLOperand operand, ISQLExpression expression)
        {
            // Same result as GetIn with inverse set to true.
            return GetIn(operand, expression, true);
        }

        /// <summary>
        /// Makes the between.
        /// </summary>
        /// <param name="operand">The operand.</param>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns></returns>
        public static SQLMathExpression MakeBetween(ISQLOperand operand, ISQLOperand left, ISQLOperand right)
        {
            // Wraps the GetBetween sequence in one SQLMathExpression so the whole range test can
            // be used as a single operand.
            return new SQLMathExpression(GetBetween(operand, left, right));
        }

        /// <summary>
        /// Makes the in.
        /// </summary>
        /// <param name="operand">The operand.</param>
        /// <param name="expression">The expression.</param>
        /// <param name="inverse">if set to <c>true</c> [inverse].</param>
        /// <returns></returns>
        public static SQLMathExpression MakeIn(ISQLOperand operand, ISQLExpression expression, bool inverse = false)
        {
            return new SQLMathExpression(GetIn(operand, expression, inverse));
        }

        /// <summary>
        /// Makes the in.
        /// </summary>
        /// <param name="operand">The operand.</param>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        public static SQLMathExpression MakeNotIn(ISQLOperand operand, ISQLExpression expression)
        {
            // Calls GetIn directly with inverse true, matching GetNotIn but returning the wrapped
            // expression.
            return new SQLMathExpression(GetIn(operand, expression, true));
        }

        /// <summary>
        /// Makes the like.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="pattern">The pattern.</param>
        /// <param name="escape">The escape.</param>
        /// <param name="negative">if set to <c>true</c> [negative].</param>
        /// <returns></returns>
        public static ISQLOperand[] MakeLike(ISQLExpression expression, ISQLExpression pattern, ISQLExpression escape = null, bool negative = false)
        {
            // Holds up to six items when both NOT and ESCAPE are used. The list grows past the
            // initial capacity of 5 as needed.
            var result = new List<ISQLOperand>(5) { expression };
            // Setting negative puts NOT between the expression and LIKE, giving "expr NOT LIKE
            // pattern".
            if (negative)
            {
                result.Add(SQLOperator.Not);
            }
            result.Add(SQLOperator.Like);
            result.Add(pattern);
            // A null escape leaves out both the ESCAPE keyword and its value, so they are always
            // added as a pair.
            if (escape != null)
            {
                result.Add(SQLOperator.Escape);
                result.Add(escape);
            }
            // Trace: negative true with an escape gives expression, NOT, LIKE, pattern, ESCAPE,
            // escape.
            return result.ToArray();
        }

        /// <summary>
        /// Gets the in operator.
        /// </summary>
        /// <param name="operand">The operand.</param>
        /// <param name="selectQuery">The select query.</param>
        /// <returns>SQLMathExpression with IN operator.</returns>
        public static SQLMathExpression GetINOperator(ISQLOperand operand, Select selectQuery)
        {
            // Unlike GetIn, this version adds no bracket tokens. It wraps the query in its own
            // SQLMathExpression and creates a new IN operator instead of using the shared static.
            return new SQLMathExpression(operand, new SQLOperator(ESQLOperatorType.IN), new SQLMathExpression(selectQuery));
        }

        /// <summary>
        /// Gets the NOTIN operator.
        /// </summary>
        /// <param name="operand">The operand.</param>
        /// <param name="selectQuery">The select query.</param>
        /// <returns>SQLMathExpression with NOT IN operator.</returns>
        public static SQLMathExpression GetNOTINOperator(ISQLOperand operand, Select selectQuery)
        {
            // Operand, NOT, IN and the wrapped query are passed in that order, giving "x NOT IN
            // subquery".
            return new SQLMathExpression(operand, new SQLOperator(ESQLOperatorType.NOT), new SQLOperator(ESQLOperatorType.IN), new SQLMathExpression(selectQuery));
        }

        /// <summary>
        /// Gets the in operator.
        /// </summary>
        /// <param name="operand">The operand.</param>
        /// <param name="listOfValues">The list of values.</param>
        /// <returns>SQLMathExpression with IN operator.</returns>
        public static SQLMathExpression GetINOperator(ISQLOperand operand, SQLList listOfValues)
        {
            // The SQLList is passed without bracket tokens, the same as GetIn does for SQLList
            // targets.
            return new SQLMathExpression(operand, new SQLOperator(ESQLOperatorType.IN), listOfValues);
        }

        /// <summary>
        /// Gets the NOTIN operator.
        /// </summary>
        /// <param name="operand">The operand.</param>
        /// <param name="listOfValues">The list of values.</param>
        /// <returns>SQLMathExpression with NOT IN operator.</returns>
        public static SQLMathExpression GetNOTINOperator(ISQLOperand operand, SQLList listOfValues)
        {
            // NOT comes before IN, following the same token order as GetIn with inverse true.
            return new SQLMathExpression(operand, new SQLOperator(ESQLOperatorType.NOT), new SQLOperator(ESQLOperatorType.IN), listOfValues);
        }

        #endregion
        /// <summary>
        /// The setter discards its value. The prefix is always the runtime type name,
        /// "SQLOperator".
        /// </summary>
        public string AliasNamePrefix { get { return GetType().Name; } set { } }
    }
}
