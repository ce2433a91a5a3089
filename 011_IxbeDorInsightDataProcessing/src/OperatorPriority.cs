using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DBCore.SqlLayer;


namespace IxbeDor.Insight.DataProcessing
{
	public static class OperatorPriority
	{
		/// <summary>
		/// Declaration order is the ranking: the first member binds tightest and Brackets binds
		/// loosest. Reordering the members changes every comparison.
		/// </summary>
		private enum Kind
		{
			Nullability,
			BitwiseNot,
			Multiplicative,
			AdditiveAndBitwiseExceptNot,
			EqualityAndRelational,
			Not,
			And,
			LogicalExceptAnd,
			Brackets,
		}

		/// <summary>
		/// Operators that share a member have equal priority, so Compare returns zero for them, for
		/// example Add and Subtract.
		/// </summary>
		private static readonly ReadOnlyDictionary<EOperatorType, Kind> OperatorTypePriorities = new Dictionary<EOperatorType, Kind>
		{
			{ EOperatorType.Add, Kind.AdditiveAndBitwiseExceptNot },
			{ EOperatorType.Subtract, Kind.AdditiveAndBitwiseExceptNot },
			{ EOperatorType.Multiply, Kind.Multiplicative },
			{ EOperatorType.Divide, Kind.Multiplicative },
			{ EOperatorType.LeftParenthesis, Kind.Brackets },
			{ EOperatorType.RightParenthesis, Kind.Brackets },
			{ EOperatorType.And, Kind.And },
			{ EOperatorType.AndAnd, Kind.LogicalExceptAnd },
			{ EOperatorType.BitwiseNot, Kind.Not },
			{ EOperatorType.EqualTo, Kind.EqualityAndRelational },
			{ EOperatorType.GreaterEqual, Kind.EqualityAndRelational },
			{ EOperatorType.GreaterThan, Kind.EqualityAndRelational },
			{ EOperatorType.Is, Kind.Nullability },
			{ EOperatorType.IsNot, Kind.Nullability },
			{ EOperatorType.LessEqual, Kind.EqualityAndRelational },
			{ EOperatorType.LessThan, Kind.EqualityAndRelational },
			{ EOperatorType.NotEqual, Kind.EqualityAndRelational },
			{ EOperatorType.OR, Kind.AdditiveAndBitwiseExceptNot },
			{ EOperatorType.XOR, Kind.AdditiveAndBitwiseExceptNot },
			{ EOperatorType.MOD, Kind.Multiplicative },
		}.AsReadOnly();

		/// <summary>
		/// The SQL table places BitwiseNot in its own tier, above the multiplicative operators.
		/// LogicalNot has the Not tier, below comparisons.
		/// </summary>
		private static readonly ReadOnlyDictionary<SqlOperatorType, Kind> SqlOperatorTypePriorities = new Dictionary<SqlOperatorType, Kind>
		{
			{ SqlOperatorType.Add, Kind.AdditiveAndBitwiseExceptNot },
			{ SqlOperatorType.Subtract, Kind.AdditiveAndBitwiseExceptNot },
			{ SqlOperatorType.Multiply, Kind.Multiplicative },
			{ SqlOperatorType.Divide, Kind.Multiplicative },
			{ SqlOperatorType.Modulo, Kind.Multiplicative },
			{ SqlOperatorType.BitwiseAnd, Kind.AdditiveAndBitwiseExceptNot },
			{ SqlOperatorType.BitwiseOr, Kind.AdditiveAndBitwiseExceptNot },
			{ SqlOperatorType.BitwiseXor, Kind.AdditiveAndBitwiseExceptNot },
			{ SqlOperatorType.EqualTo, Kind.EqualityAndRelational },
			{ SqlOperatorType.GreaterEqual, Kind.EqualityAndRelational },
			{ SqlOperatorType.GreaterThan, Kind.EqualityAndRelational },
			{ SqlOperatorType.LessEqual, Kind.EqualityAndRelational },
			{ SqlOperatorType.LessThan, Kind.EqualityAndRelational },
			{ SqlOperatorType.NotEqual, Kind.EqualityAndRelational },
			{ SqlOperatorType.LogicalAnd, Kind.And },
			{ SqlOperatorType.LogicalOr, Kind.LogicalExceptAnd },
			{ SqlOperatorType.LogicalXor, Kind.LogicalExceptAnd },
			{ SqlOperatorType.LogicalNot, Kind.Not },
			{ SqlOperatorType.LogicalNor, Kind.LogicalExceptAnd },
			{ SqlOperatorType.LogicalNand, Kind.LogicalExceptAnd },
			{ SqlOperatorType.IsNull, Kind.Nullability },
			{ SqlOperatorType.IsNotNull, Kind.Nullability },
			{ SqlOperatorType.Parenthesis, Kind.Brackets },
			{ SqlOperatorType.Brackets, Kind.Brackets },
			{ SqlOperatorType.Negative, Kind.AdditiveAndBitwiseExceptNot },
			{ SqlOperatorType.Positive, Kind.AdditiveAndBitwiseExceptNot },
			{ SqlOperatorType.BitwiseNot, Kind.BitwiseNot },
			{ SqlOperatorType.Power, Kind.AdditiveAndBitwiseExceptNot },
			{ SqlOperatorType.Exceptional, Kind.LogicalExceptAnd },
		}.AsReadOnly();

		/// <summary>
		/// Arguments are compared as y against x because a lower Kind means a tighter binding. The
		/// result is positive when x binds tighter than y; Multiply against Add gives
		/// Multiplicative (2) against AdditiveAndBitwiseExceptNot (3), a positive result.
		/// </summary>
		private static int Compare<TOperator>(IDictionary<TOperator, Kind> dictionary, TOperator x, TOperator y) => dictionary.GetValue(y).CompareTo(dictionary.GetValue(x));

		public static int Compare(EOperatorType x, EOperatorType y) => OperatorPriority.Compare(OperatorPriority.OperatorTypePriorities, x, y);

		public static int Compare(SqlOperatorType x, SqlOperatorType y) => OperatorPriority.Compare(OperatorPriority.SqlOperatorTypePriorities, x, y);
	}
}
