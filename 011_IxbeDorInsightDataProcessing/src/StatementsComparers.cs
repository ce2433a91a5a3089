/*
 * Builds shared equality comparers for the statement object graph: statements, math expressions
 * and the operators, constants and operands inside them. The graph is recursive: a statement is
 * compared as a MathExpression, whose elements may be function or variable operands that hold
 * statements again. The recursive comparers sit behind lazy wrappers, so each factory runs on the
 * first Equals or GetHashCode call, after the static constructor has set every property. The flat
 * comparers are built eagerly, and their order in the static constructor matters where one
 * comparer is passed into another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

namespace IxbeDor.Insight.DataProcessing
{
	internal static class StatementsComparers
	{
		#region EqualityComparerLazy
		/// <summary>
		/// Delegates to a comparer that is built on first use, so properties can refer to one
		/// another before any of them is built. Lazy with a bare factory uses the
		/// ExecutionAndPublication mode, so under concurrent first use the factory runs once.
		/// </summary>
		private sealed class EqualityComparerLazy<T> : EqualityComparer<T>
		{
			private Lazy<IEqualityComparer<T>> _comparer;

			public EqualityComparerLazy(Func<IEqualityComparer<T>> getComparer)
			{
				if (getComparer == null)
				{
					throw new ArgumentNullException("getComparer");
				}

				// Building is deferred here: running getComparer now could read properties that
				// are still null.
				_comparer = new Lazy<IEqualityComparer<T>>(getComparer);
			}

			public override bool Equals(T x, T y)
			{
				return _comparer.Value.Equals(x, y);
			}

			public override int GetHashCode(T obj)
			{
				return _comparer.Value.GetHashCode(obj);
			}
		} 
		#endregion

		/// <summary>
		/// Building the wrappers first means the factories for IExpressionElement, MathExpression
		/// and IStatement each see the finished property values when they finally run.
		/// </summary>
		static StatementsComparers()
		{
			ExpressionFunctionOperand = new EqualityComparerLazy<ExpressionFunctionOperand>(() => CreateExpressionFunctionOperand());
			SQLFunctionOperand = new EqualityComparerLazy<SQLFunctionOperand>(() => CreateSQLFunctionOperand());
			SpecialAggregationFunctionOperand = new EqualityComparerLazy<SpecialAggregationFunctionOperand>(() => CreateSpecialAggregationFunctionOperand());
			NewVariableOperand = new EqualityComparerLazy<NewVariableOperand>(() => CreateNewVariableOperand());
			IExpressionElement = new EqualityComparerLazy<BaseExpressionElement>(() => CreateIExpressionElement());
			MathExpression = new EqualityComparerLazy<MathExpression>(() => CreateMathExpression());
			IStatement = new EqualityComparerLazy<BaseStatement>(() => CreateIStatement());
			// This must follow the IStatement assignment, because CreatePairIStatement passes in
			// the current IStatement reference.
			PairIStatement = CreatePairIStatement();
			Operator = CreateOperator();
			Constant = CreateConstant();
			StoredConstant = CreateStoredConstant();
			EventFieldOperand = CreateEventFieldOperand();
			// This must precede CustomQueryParameterOperand, whose factory reads this property at
			// once; swapping the two lines would pass null into that builder.
			CustomQueryParameter = CreateCustomQueryParameter();
			CustomQueryParameterOperand = CreateCustomQueryParameterOperand();
		}

		public static EqualityComparer<Operator> Operator
		{
			get;
			private set;
		}
		public static EqualityComparer<Constant> Constant
		{
			get;
			private set;
		}
		public static EqualityComparer<StoredConstant> StoredConstant
		{
			get;
			private set;
		}
		public static EqualityComparer<FieldOperand> EventFieldOperand
		{
			get;
			private set;
		}
		public static EqualityComparer<CustomQueryParameter> CustomQueryParameter
		{
			get;
			private set;
		}
		public static EqualityComparer<CustomQueryParameterOperand> CustomQueryParameterOperand
		{
			get;
			private set;
		}
		public static EqualityComparer<ExpressionFunctionOperand> ExpressionFunctionOperand
		{
			get;
			private set;
		}
		public static EqualityComparer<SQLFunctionOperand> SQLFunctionOperand
		{
			get;
			private set;
		}
		public static EqualityComparer<SpecialAggregationFunctionOperand> SpecialAggregationFunctionOperand
		{
			get;
			private set;
		}
		public static EqualityComparer<NewVariableOperand> NewVariableOperand
		{
			get;
			private set;
		}
		public static EqualityComparer<BaseExpressionElement> IExpressionElement
		{
			get;
			private set;
		}
		public static EqualityComparer<MathExpression> MathExpression
		{
			get;
			private set;
		}
		public static EqualityComparer<BaseStatement> IStatement
		{
			get;
			private set;
		}
		public static EqualityComparer<Pair<BaseStatement, BaseStatement>> PairIStatement
		{
			get;
			private set;
		}

		/// <summary>
		/// Operators are equal when their OperatorType matches; nothing else is compared.
		/// </summary>
		private static EqualityComparer<Operator> CreateOperator()
		{
			var builder = new ComparerBuilder<Operator>();

			builder.AddEquality(item => item.OperatorType);

			return builder.ToEqualityComparer();
		}

		private static EqualityComparer<Constant> CreateConstant()
		{
			var builder = new ComparerBuilder<Constant>();

			builder.AddEquality(item => item.Name);
			builder.AddEquality(item => item.Defined);
			builder.AddEquality(item => item.DirectValue);
			builder.AddEquality(item => item.ValueType);

			return builder.ToEqualityComparer();
		}

		/// <summary>
		/// Unlike Constant, this compares ConstantId and IsUnknown and skips DirectValue.
		/// </summary>
		private static EqualityComparer<StoredConstant> CreateStoredConstant()
		{
			var builder = new ComparerBuilder<StoredConstant>();

			builder.AddEquality(item => item.ConstantId);
			builder.AddEquality(item => item.Defined);
			builder.AddEquality(item => item.IsUnknown);
            builder.AddEquality(item => item.Name);
			builder.AddEquality(item => item.ValueType);

			return builder.ToEqualityComparer();
		}

		private static EqualityComparer<FieldOperand> CreateEventFieldOperand()
		{
			var builder = new ComparerBuilder<FieldOperand>();

			builder.AddEquality(item => item.Name);
			builder.AddEquality(item => item.EventName);
			builder.AddEquality(item => item.Defined);
			builder.AddEquality(item => item.ValueType);

			return builder.ToEqualityComparer();
		}

		private static EqualityComparer<CustomQueryParameter> CreateCustomQueryParameter()
		{
			var builder = new ComparerBuilder<CustomQueryParameter>();

			// Two parameters are equal by the Id of their inner Parameter alone, so differing
			// other fields do not matter.
			builder.AddEquality(item => item.Parameter.Id);
		
			return builder.ToEqualityComparer();
		}

		private static EqualityComparer<CustomQueryParameterOperand> CreateCustomQueryParameterOperand()
		{
			var builder = new ComparerBuilder<CustomQueryParameterOperand>();

			builder.AddEquality(item => item.Name);
			// The nested parameter is compared with the comparer from CustomQueryParameter, not by
			// reference.
			builder.AddEquality(item => item.Parameter, CustomQueryParameter);
			builder.AddEquality(item => item.Defined);
			builder.AddEquality(item => item.ValueType);

			return builder.ToEqualityComparer();
		}

		private static EqualityComparer<ExpressionFunctionOperand> CreateExpressionFunctionOperand()
		{
			var builder = new ComparerBuilder<ExpressionFunctionOperand>();

			builder.AddEquality(item => item.Name);
			// The arguments are compared as a collection using the IStatement comparer. This is
			// the step where the definitions turn recursive, since each argument is itself a
			// statement.
			builder.AddEquality(item => item.ArgumentsStatements, Comparers.Collection(IStatement));

			return builder.ToEqualityComparer();
		}

		private static EqualityComparer<SQLFunctionOperand> CreateSQLFunctionOperand()
		{
			var builder = new ComparerBuilder<SQLFunctionOperand>();

			builder.AddEquality(item => item.Name);
			builder.AddEquality(item => item.ArgumentsStatements, Comparers.Collection(IStatement));

			return builder.ToEqualityComparer();
		}

		private static EqualityComparer<SpecialAggregationFunctionOperand> CreateSpecialAggregationFunctionOperand()
		{
			var builder = new ComparerBuilder<SpecialAggregationFunctionOperand>();

			builder.AddEquality(item => item.Name);
			builder.AddEquality(item => item.ArgumentsStatements, Comparers.Collection(IStatement));

			return builder.ToEqualityComparer();
		}

		private static EqualityComparer<NewVariableOperand> CreateNewVariableOperand()
		{
			var builder = new ComparerBuilder<NewVariableOperand>();

			builder.AddEquality(item => item.Name);
			// The determinant is compared with the full statement comparer, including its rule
			// that null and empty statements are equal.
			builder.AddEquality(item => item.DeterminantStatement, IStatement);

			return builder.ToEqualityComparer();
		}

		/// <summary>
		/// This maps each concrete element type to its comparer, so a mixed list of elements can be
		/// compared item by item. The entries read the eager properties, which are already set when
		/// this lazy factory runs.
		/// </summary>
		private static EqualityComparer<BaseExpressionElement> CreateIExpressionElement()
		{
			return Comparers.Dynamic<BaseExpressionElement>
			(
				new Dictionary<Type, IEqualityComparer>
				{
					{typeof (Operator), Operator},
					{typeof (Constant), Constant},
					{typeof (StoredConstant), StoredConstant},
					{typeof (FieldOperand), EventFieldOperand},
					{typeof (ExpressionFunctionOperand), ExpressionFunctionOperand},
					{typeof (SQLFunctionOperand), SQLFunctionOperand},
					{typeof (SpecialAggregationFunctionOperand), SpecialAggregationFunctionOperand},
					{typeof (NewVariableOperand), NewVariableOperand},
					{typeof (CustomQueryParameterOperand), CustomQueryParameterOperand},
				}
			);
		}

		/// <summary>
		/// Statements are compared through the MathExpression comparer, which is the only type
		/// registered here. An extra rule makes null and empty statements equal to each other.
		/// </summary>
		private static EqualityComparer<BaseStatement> CreateIStatement()
		{
			Dictionary<Type, IEqualityComparer> temp = new Dictionary<Type, IEqualityComparer>
			{
				{typeof (MathExpression), MathExpression}
			};

			// Serves as a fixed reference value, so every null-or-empty statement gets one shared
			// hash code.
			MathExpression emptyStatement = new MathExpression();

			var result = Comparers.Dynamic<BaseStatement>(temp);

			// Two statements that are both null or empty are equal before any type-based
			// comparison runs. Otherwise the check falls back to the dynamic comparer.
			Func<BaseStatement, BaseStatement, bool> equals = (first, second) => (first.IsNullOrEmpty() && second.IsNullOrEmpty()) || result.Equals(first, second);
			// The hash runs through the same equality test against null. Any item treated as equal
			// to null hashes like the empty expression, which keeps hashes consistent with equals.
			// For example, null and an empty MathExpression compare equal and get the same hash.
			Func<BaseStatement, int> getHashCode = item => equals(item, null) ? MathExpression.GetHashCode(emptyStatement) : result.GetHashCode(item);

			return Comparers.Create<BaseStatement>(
				(first, second) => equals(first, second),
				item => getHashCode(item)
			);
		}

		private static EqualityComparer<Pair<BaseStatement, BaseStatement>> CreatePairIStatement()
		{
			var builder = new ComparerBuilder<Pair<BaseStatement, BaseStatement>>();

			// Pairs are equal only when both First and Second match under the statement comparer.
			builder.AddEquality(item => item.First, IStatement);
			builder.AddEquality(item => item.Second, IStatement);

			return builder.ToEqualityComparer();
		}

		private static EqualityComparer<MathExpression> CreateMathExpression()
		{
			ComparerBuilder<MathExpression> builder = new ComparerBuilder<MathExpression>();

			// Expressions are equal when their element collections match, with each element
			// compared through the type-dispatching IExpressionElement comparer.
			builder.AddEquality(item => item.ExpressionElements, Comparers.Collection(IExpressionElement));

			return builder.ToEqualityComparer();
		}
	}
}
