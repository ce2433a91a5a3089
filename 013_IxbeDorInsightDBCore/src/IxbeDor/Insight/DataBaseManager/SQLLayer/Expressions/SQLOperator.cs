/*
 * Represents one SQL operator token and renders it in two forms. GetSQL gives the SQL text and
 * GetCode gives a C#-style code token, and both choose their output with a switch on the stored
 * ESQLOperatorType. Shared static instances cover the common operators, and the implicit
 * conversion from the enum builds a new instance on each use. Static helpers build ordered operand
 * arrays for BETWEEN, IN / NOT IN and LIKE, and the Make… and GetINOperator / GetNOTINOperator
 * helpers wrap such sequences in a SQLMathExpression. For any type without a case in the switch,
 * the method logs the value and then throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;
using log4net;

namespace IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions
{
	using System.Diagnostics;

	/// <summary>
	/// SQLOperator - represent operator in SQL-query.
	/// </summary>
	[DebuggerDisplay("Operator: {Type, nq}")]
	public class SQLOperator : ISQLOperand, ISQLCodeContainer
	{
		/// <summary>
		/// Used only to record an unsupported operator type just before the exception is thrown.
		/// </summary>
		private static readonly ILog _logger = LogManager.GetLogger(typeof(SQLOperator));

		#region Static Memebers
		/// <summary>
		/// These instances are shared by every expression that references them, and Type has a
		/// public setter, so assigning Type on one of them changes it everywhere it is used.
		/// </summary>
		public static readonly SQLOperator Equal = new SQLOperator(ESQLOperatorType.Equal);
		public static readonly SQLOperator And = new SQLOperator(ESQLOperatorType.AND);
		public static readonly SQLOperator Or = new SQLOperator(ESQLOperatorType.OR);
		public static readonly SQLOperator Not = new SQLOperator(ESQLOperatorType.NOT);
		public static readonly SQLOperator IsNull = new SQLOperator(ESQLOperatorType.IsNull);
		public static readonly SQLOperator IsNotNull = new SQLOperator(ESQLOperatorType.IsNotNull);
		public static readonly SQLOperator Add = new SQLOperator(ESQLOperatorType.Add);
		public static readonly SQLOperator Substract = new SQLOperator(ESQLOperatorType.Subtract);
		public static readonly SQLOperator Multiply = new SQLOperator(ESQLOperatorType.Multiply);
		public static readonly SQLOperator Divide = new SQLOperator(ESQLOperatorType.Divide);
		public static readonly SQLOperator BitwiseAND = new SQLOperator(ESQLOperatorType.BitwiseAND);
		public static readonly SQLOperator BitwiseOR = new SQLOperator(ESQLOperatorType.BitwiseOR);
		public static readonly SQLOperator BitwiseExclusiveOR = new SQLOperator(ESQLOperatorType.BitwiseExclusiveOR);
		public static readonly SQLOperator Greater = new SQLOperator(ESQLOperatorType.Greater);
		public static readonly SQLOperator Less = new SQLOperator(ESQLOperatorType.Less);
		public static readonly SQLOperator GreaterOrEqual = new SQLOperator(ESQLOperatorType.GreaterOrEqual);
		public static readonly SQLOperator LessOrEqual = new SQLOperator(ESQLOperatorType.LessOrEqual);
		public static readonly SQLOperator NotEqual = new SQLOperator(ESQLOperatorType.NotEqual);
		public static readonly SQLOperator Positive = new SQLOperator(ESQLOperatorType.Positive);
		public static readonly SQLOperator Negative = new SQLOperator(ESQLOperatorType.Negative);
		public static readonly SQLOperator BitwiseNot = new SQLOperator(ESQLOperatorType.BitwiseNOT);
		public static readonly SQLOperator Between = new SQLOperator(ESQLOperatorType.BETWEEN);
		public static readonly SQLOperator Distinct = new SQLOperator(ESQLOperatorType.Distinct);
		public static readonly SQLOperator LeftBracket = new SQLOperator(ESQLOperatorType.LeftBracket);
		public static readonly SQLOperator RightBracket = new SQLOperator(ESQLOperatorType.RightBracket);
		public static readonly SQLOperator Like = new SQLOperator(ESQLOperatorType.LIKE);
		public static readonly SQLOperator Escape = new SQLOperator(ESQLOperatorType.Escape);
		public static readonly SQLOperator Concat = new SQLOperator(ESQLOperatorType.Concat);
		public static readonly SQLOperator In = new SQLOperator(ESQLOperatorType.IN);
		#endregion

		#region Member of ISQLOperand
		/// <summary>
		/// This is the only instance state, and it alone decides what GetSQL and GetCode return.
		/// </summary>
		private ESQLOperatorType _type;
		public ESQLOperatorType Type { [DebuggerStepThrough] get { return _type; } set { _type = value; } }
		#endregion

		public SQLOperator(ESQLOperatorType type)
		{
			_type = type;
		}

		/// <summary>
		/// Each conversion allocates a new object, so the result is never the same reference as the
		/// matching static field (for example SQLOperator.And).
		/// </summary>
		public static implicit operator SQLOperator(ESQLOperatorType operatorType)
		{
			return new SQLOperator(operatorType);
		}

		/// <summary>
		/// Gets the SQL representation of SQL operator
		/// </summary>
		/// <param name="environment"></param>
		/// <returns></returns>
		public string GetSQL(QueryEnvironment environment)
		{
			// Add and Positive both render as "+", and Subtract and Negative both render as "-".
			// The text alone does not say whether the operator is unary or binary.
			switch (_type)
			{
				case ESQLOperatorType.AND:
					return "AND";
				case ESQLOperatorType.IsNull:
					return "IS NULL";
				case ESQLOperatorType.IsNotNull:
					return "IS NOT NULL";
				case ESQLOperatorType.OR:
					return "OR";
				case ESQLOperatorType.Equal:
					return "=";
				case ESQLOperatorType.Add:
					return "+";
				case ESQLOperatorType.Subtract:
					return "-";
				case ESQLOperatorType.Multiply:
					return "*";
				case ESQLOperatorType.Divide:
					return "/";
				case ESQLOperatorType.BitwiseAND:
					return "&";
				case ESQLOperatorType.BitwiseOR:
					return "|";
				case ESQLOperatorType.BitwiseExclusiveOR:
					return "^";
				case ESQLOperatorType.Greater:
					return ">";
				case ESQLOperatorType.Less:
					return "<";
				case ESQLOperatorType.GreaterOrEqual:
					return ">=";
				case ESQLOperatorType.LessOrEqual:
					return "<=";
				case ESQLOperatorType.NotEqual:
					return "<>";
				case ESQLOperatorType.Positive:
					return "+";
				case ESQLOperatorType.Negative:
					return "-";
				case ESQLOperatorType.BitwiseNOT:
					return "~";
				case ESQLOperatorType.NOT:
					return "NOT";
				case ESQLOperatorType.IN:
					return "IN";
				case ESQLOperatorType.BETWEEN:
					return "BETWEEN";
				case ESQLOperatorType.Distinct:
					return "DISTINCT";
				case ESQLOperatorType.LeftBracket:
					return "(";
				case ESQLOperatorType.RightBracket:
					return ")";
				case ESQLOperatorType.LIKE:
					return "LIKE";
				case ESQLOperatorType.Concat:
					// Concat uses the SQL "||" operator here, while GetCode renders it as "+".
					return "||";
				case ESQLOperatorType.Escape:
					return "ESCAPE";
				// Reached by any enum value without a case above; the value is logged before the
				// exception.
				default:
					_logger.Error("Not implemented SQL Operator Type: " + _type);
					throw new NotImplementedException("Not implemented SQL Operator Type");
			}
		}

		/// <summary>
		/// Produces operators in C# syntax. IsNull becomes "==null", to be written after its
		/// operand, and IN becomes "==", so an IN test turns into an equality. BETWEEN, Distinct,
		/// LIKE and Escape have no case here, so GetCode throws for them even though GetSQL
		/// supports them.
		/// </summary>
		public string GetCode()
		{
			switch (_type)
			{
				case ESQLOperatorType.AND:
					return "&&";
				case ESQLOperatorType.IsNull:
					return "==null";
				case ESQLOperatorType.IsNotNull:
					return "!=null";
				case ESQLOperatorType.OR:
					return "||";
				case ESQLOperatorType.Equal:
					return "==";
				case ESQLOperatorType.Add:
					return "+";
				case ESQLOperatorType.Subtract:
					return "-";
				case ESQLOperatorType.Multiply:
					return "*";
				case ESQLOperatorType.Divide:
					return "/";
				case ESQLOperatorType.BitwiseAND:
					return "&";
				case ESQLOperatorType.BitwiseOR:
					return "|";
				case ESQLOperatorType.BitwiseExclusiveOR:
					return "^";
				case ESQLOperatorType.Greater:
					return ">";
				case ESQLOperatorType.Less:
					return "<";
				case ESQLOperatorType.GreaterOrEqual:
					return ">=";
				case ESQLOperatorType.LessOrEqual:
					return "<=";
				case ESQLOperatorType.NotEqual:
					return "!=";
				case ESQLOperatorType.Positive:
					return "+";
				case ESQLOperatorType.Negative:
					return "-";
				case ESQLOperatorType.BitwiseNOT:
					return "~";
				case ESQLOperatorType.NOT:
					return "!";
				case ESQLOperatorType.IN:
					return "==";
				case ESQLOperatorType.LeftBracket:
					return "(";
				case ESQLOperatorType.RightBracket:
					return ")";
				case ESQLOperatorType.Concat:
					return "+";
				default:
					_logger.Error("Not implemented SQL Operator Type: " + _type);
					throw new NotImplementedException("Not implemented SQL Operator Type");
			}
		}

		#region Helper Method
		// x between y and z
		public static ISQLOperand[] GetBetween(ISQLOperand operand, ISQLOperand left, ISQLOperand right)
		{
			// The five tokens come out in SQL order: operand BETWEEN left AND right. The separator
			// is the shared And instance, the same object used for logical AND.
			return new ISQLOperand[] { operand, Between, left, And, right };
		}

		// x in (y) 
		// x not in(y)
		public static ISQLOperand[] GetIn(ISQLOperand operand, ISQLExpression expression, bool inverse = false)
		{
			// Capacity 6 is the longest sequence this method builds: operand, NOT, IN, "(",
			// expression, ")".
			var list = new List<ISQLOperand>(6);
			// Appends the item only when the flag is set, so optional tokens keep their fixed
			// place in the order.
			Action<bool, ISQLOperand> conditionalAdd = (flag, item) =>
			{
				if (flag)
					list.Add(item);
			};
			list.Add(operand);
			conditionalAdd(inverse, Not);
			list.Add(In);
			// SQLList.GetSQL already wraps its items in "(…)", so it gets no bracket tokens, and
			// neither does a SQLMathExpression. For example, GetIn(col, constant, true) yields
			// [col, NOT, IN, "(", constant, ")"], while a two-item SQLList gives [col, IN, list],
			// and the list renders as "(a, b)".
			var needBrackets = (!(expression is SQLMathExpression)) && (!(expression is SQLList));
			conditionalAdd(needBrackets, LeftBracket);
			list.Add(expression);
			conditionalAdd(needBrackets, RightBracket);
			return list.ToArray();
		}

		// x not in (y)
		public static ISQLOperand[] GetNotIn(ISQLOperand operand, ISQLExpression expression)
		{
			// Identical to GetIn with inverse set to true.
			return GetIn(operand, expression, true);
		}

		public static SQLMathExpression MakeBetween(ISQLOperand operand, ISQLOperand left, ISQLOperand right)
		{
			var list = GetBetween(operand, left, right);
			// Same token sequence as GetBetween, wrapped so it can be used as a single expression.
			return new SQLMathExpression(list);
		}

		public static SQLMathExpression MakeIn(ISQLOperand operand, ISQLExpression expression, bool inverse = false)
		{
			var list = GetIn(operand, expression, inverse);
			return new SQLMathExpression(list);
		}

		public static SQLMathExpression MakeNotIn(ISQLOperand operand, ISQLExpression expression)
		{
			var list = GetIn(operand, expression, true);
			return new SQLMathExpression(list);
		}

		/// <summary>
		/// Unlike GetIn, no bracket tokens are added around the query; it is only wrapped in a
		/// SQLMathExpression. This helper also creates new operator objects instead of using the
		/// static fields.
		/// </summary>
		public static SQLMathExpression GetINOperator(ISQLOperand operand, Select selectQuery)
		{
			return new SQLMathExpression(operand, new SQLOperator(ESQLOperatorType.IN), new SQLMathExpression(selectQuery));
		}

		public static SQLMathExpression GetNOTINOperator(ISQLOperand operand, Select selectQuery)
		{
			// NOT comes before IN, so the order renders as "operand NOT IN (…)".
			return new SQLMathExpression(operand, new SQLOperator(ESQLOperatorType.NOT), new SQLOperator(ESQLOperatorType.IN), new SQLMathExpression(selectQuery));
		}

		public static SQLMathExpression GetINOperator(ISQLOperand operand, SQLList listOfValues)
		{
			// No brackets are added because SQLList.GetSQL emits its own parentheses.
			return new SQLMathExpression(operand, new SQLOperator(ESQLOperatorType.IN), listOfValues);
		}

		public static SQLMathExpression GetNOTINOperator(ISQLOperand operand, SQLList listOfValues)
		{
			return new SQLMathExpression(operand, new SQLOperator(ESQLOperatorType.NOT), new SQLOperator(ESQLOperatorType.IN), listOfValues);
		}

		/// <summary>
		/// Unlike the Make… helpers, this returns a raw array rather than a SQLMathExpression.
		/// ESCAPE and its operand are appended only when escape is non-null, which gives
		/// [expression, LIKE, pattern, ESCAPE, escape].
		/// </summary>
		public static ISQLOperand[] MakeLike(ISQLExpression expression, ISQLExpression pattern, ISQLExpression escape = null)
		{
			if (escape != null)
				return new ISQLOperand[] { expression, SQLOperator.Like, pattern, SQLOperator.Escape, escape };
			return new ISQLOperand[] { expression, SQLOperator.Like, pattern };
		}

		/// <summary>
		/// Uses the runtime type name, so an instance of a subclass reports the subclass name.
		/// </summary>
		public string AliasNamePrefix { get { return GetType().Name; } }
		#endregion
	}
}
