/*
 * Ranks operators by how tightly they bind, for two operator enumerations: report expression
 * operators and SQL operators. Both use one shared ladder of priority kinds. Each enumeration has
 * a read-only table from operator to kind. The public Compare overloads look up both operands in
 * their table and compare the kinds, so an operator that binds more tightly comes out as greater.
 */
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
		/// Members are declared from highest to lowest priority: a smaller value binds more
		/// tightly, so Nullability outranks everything and Brackets ranks last. Reordering the
		/// members changes every comparison result.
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
		/// Bitwise or and xor share the additive rank with addition and subtraction. IsNull and
		/// IsNotNull take the top Nullability rank, and Not sits between the relational operators
		/// and And.
		/// </summary>
		private static readonly ReadOnlyDictionary<EOperatorType, Kind> OperatorTypePriorities = new Dictionary<EOperatorType, Kind>
		{
			{ EOperatorType.Addition, Kind.AdditiveAndBitwiseExceptNot },
			{ EOperatorType.Subtraction, Kind.AdditiveAndBitwiseExceptNot },
			{ EOperatorType.Multiplication, Kind.Multiplicative },
			{ EOperatorType.Division, Kind.Multiplicative },
			{ EOperatorType.LeftBracket, Kind.Brackets },
			{ EOperatorType.RightBracket, Kind.Brackets },
			{ EOperatorType.And, Kind.And },
			{ EOperatorType.Or, Kind.LogicalExceptAnd },
			{ EOperatorType.Not, Kind.Not },
			{ EOperatorType.Equal, Kind.EqualityAndRelational },
			{ EOperatorType.GreaterOrEqual, Kind.EqualityAndRelational },
			{ EOperatorType.GreaterThan, Kind.EqualityAndRelational },
			{ EOperatorType.IsNull, Kind.Nullability },
			{ EOperatorType.IsNotNull, Kind.Nullability },
			{ EOperatorType.LessOrEqual, Kind.EqualityAndRelational },
			{ EOperatorType.LessThan, Kind.EqualityAndRelational },
			{ EOperatorType.NotEqual, Kind.EqualityAndRelational },
			{ EOperatorType.BitwiseOr, Kind.AdditiveAndBitwiseExceptNot },
			{ EOperatorType.BitwiseXor, Kind.AdditiveAndBitwiseExceptNot },
			{ EOperatorType.Modulo, Kind.Multiplicative },
		}.AsReadOnly();

		/// <summary>
		/// In, Between, Like and Escape share the LogicalExceptAnd rank with Or. Unary Negative and
		/// Positive, and Concat, share the additive rank. BitwiseNot alone holds the rank just
		/// below Nullability.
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
			{ SqlOperatorType.Equal, Kind.EqualityAndRelational },
			{ SqlOperatorType.GreaterOrEqual, Kind.EqualityAndRelational },
			{ SqlOperatorType.Greater, Kind.EqualityAndRelational },
			{ SqlOperatorType.LessOrEqual, Kind.EqualityAndRelational },
			{ SqlOperatorType.Less, Kind.EqualityAndRelational },
			{ SqlOperatorType.NotEqual, Kind.EqualityAndRelational },
			{ SqlOperatorType.And, Kind.And },
			{ SqlOperatorType.Or, Kind.LogicalExceptAnd },
			{ SqlOperatorType.In, Kind.LogicalExceptAnd },
			{ SqlOperatorType.Not, Kind.Not },
			{ SqlOperatorType.Between, Kind.LogicalExceptAnd },
			{ SqlOperatorType.Like, Kind.LogicalExceptAnd },
			{ SqlOperatorType.IsNull, Kind.Nullability },
			{ SqlOperatorType.IsNotNull, Kind.Nullability },
			{ SqlOperatorType.LeftBracket, Kind.Brackets },
			{ SqlOperatorType.RightBracket, Kind.Brackets },
			{ SqlOperatorType.Negative, Kind.AdditiveAndBitwiseExceptNot },
			{ SqlOperatorType.Positive, Kind.AdditiveAndBitwiseExceptNot },
			{ SqlOperatorType.BitwiseNot, Kind.BitwiseNot },
			{ SqlOperatorType.Concat, Kind.AdditiveAndBitwiseExceptNot },
			{ SqlOperatorType.Escape, Kind.LogicalExceptAnd },
		}.AsReadOnly();

		/// <summary>
		/// This compares y's kind against x's, which reverses the enum order. For x = Multiply
		/// (Multiplicative, 2) and y = Add (AdditiveAndBitwiseExceptNot, 3), it returns
		/// 3.CompareTo(2), a positive number, so the tighter-binding x counts as greater. Operators
		/// of equal rank give 0.
		/// </summary>
		private static int Compare<TOperator>(IDictionary<TOperator, Kind> dictionary, TOperator x, TOperator y) => dictionary.GetValue(y).CompareTo(dictionary.GetValue(x));

		/// <summary>
		/// Example: Compare(Not, And) is positive because Not has value 5 and And has value 6.
		/// </summary>
		public static int Compare(EOperatorType x, EOperatorType y) => OperatorPriority.Compare(OperatorPriority.OperatorTypePriorities, x, y);

		public static int Compare(SqlOperatorType x, SqlOperatorType y) => OperatorPriority.Compare(OperatorPriority.SqlOperatorTypePriorities, x, y);
	}
}
