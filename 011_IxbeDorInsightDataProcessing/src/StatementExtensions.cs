/*
 * Maps statement types, stored aggregation settings and SQL function names onto aggregation kinds.
 * It also decides whether a statement aggregates, is additive, supports "others" or is weighted.
 * For a MathExpression, GetMathAggregationKind first looks for a lone SQL function operand whose
 * name is a known aggregate. Failing that, it asks the nested visitor whether any aggregation
 * occurs anywhere, and returns null if one does and Sum if none does. The visitor walks the
 * statement tree, stops descending once its flag is set, and follows derived fields into their
 * transformation expressions with fresh visitors. Operator types convert to SQL operators, and
 * expression elements convert to object expressions through a converter.
 */
using System;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataProcessing.Expressions;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	public static class StatementExtensions
	{
		#region Public methods
		public static Boolean IsNullOrEmpty(this BaseStatement value)
		{
			// A null statement counts as empty here, whereas IsEmpty itself throws on null.
			return (value == null) || value.IsEmpty();
		}

		public static Boolean IsEmpty(this BaseStatement value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			// Only a MathExpression can be empty, and only when it holds no expression elements;
			// every other statement type returns false.
			MathExpression expression = value as MathExpression;
			if (expression != null)
				return !expression.ExpressionElements.Any();

			return false;
		}

		/// <summary>
		/// EmptyStatement is the only statement type treated as empty.
		/// </summary>
		public static Boolean IsEmpty(this EStatementType value)
		{
			return value == EStatementType.EmptyStatement;
		}

		/// <summary>
		/// Returns null for statement types that do not aggregate by themselves, such as
		/// MathExpression, Formula or the condition statements. Throws for values not listed, so a new statement type
		/// must be added here explicitly. The array, sub-process, process and process-state variants collapse onto the same kind as
		/// their plain counterparts.
		/// </summary>
		public static AggregationKind? AsAggregationKind(this EStatementType value)
		{
			switch (value)
			{
				case EStatementType.NumberFunctionForEvent:
				case EStatementType.NumberFunctionForSubprocesses:
				case EStatementType.NumberFunctionForArray:
				case EStatementType.NumberFunctionForProcesses:
				case EStatementType.NumberFunctionForProcessStates:
					return AggregationKind.Count;
				case EStatementType.CountDistinctFunctionForEvent:
				case EStatementType.CountDistinctFunctionForSubprocesses:
				case EStatementType.CountDistinctFunctionForProcesses:
				case EStatementType.CountDistinctFunctionForProcessStates:
					return AggregationKind.CountDistinct;
				case EStatementType.FirstFunctionForEvent:
				// SortByAndTake variants collapse onto First and Last, and MEANWeightedBy onto
				// Average, so the kind alone does not show whether sorting or weighting was
				// requested.
				case EStatementType.SortByAndTakeFirstFunctionForEvent:
				case EStatementType.FirstFunctionForSubprocesses:
				case EStatementType.FirstFunctionForArray:
				case EStatementType.FirstFunctionForProcesses:
				case EStatementType.FirstFunctionForProcessStates:
					return AggregationKind.First;
				case EStatementType.LASTFunctionForEvent:
				case EStatementType.SortByAndTakeLastFunctionForEvent:
				case EStatementType.LASTFunctionForSubprocesses:
				case EStatementType.LastFunctionForArray:
				case EStatementType.LASTFunctionForProcesses:
				case EStatementType.LASTFunctionForProcessStates:
					return AggregationKind.Last;
				case EStatementType.DisplayTextFunctionForEvent:
					return AggregationKind.Const;
				case EStatementType.MinimumFunctionForEvent:
					return AggregationKind.Min;
				case EStatementType.MaximumFunctionForEvent:
					return AggregationKind.Max;
				case EStatementType.DisplayRangeMinMaxFunctionForEvent:
					return AggregationKind.Range;
				case EStatementType.SUMFunctionForEvent:
				case EStatementType.SUMFunctionForSubprocesses:
				case EStatementType.SUMFunctionForArray:
				case EStatementType.SUMFunctionForProcesses:
				case EStatementType.SUMFunctionForProcessStates:
					return AggregationKind.Sum;
				case EStatementType.MEANFunctionForEvent:
				case EStatementType.MEANWeightedByFunctionForEvent:
				case EStatementType.MEANFunctionForSubprocesses:
				case EStatementType.MEANFunctionForArray:
				case EStatementType.MEANFunctionForProcesses:
				case EStatementType.MEANFunctionForProcessStates:
					return AggregationKind.Average;
				case EStatementType.OneStandartDiviationFunctionForEvent:
					return AggregationKind.StdDev;
				case EStatementType.MedianFunctionForEvent:
					return AggregationKind.Median;
				case EStatementType.SpreadFunctionForEvent:
					return AggregationKind.Spread;
				case EStatementType.EmptyStatement:
				case EStatementType.MathExpression:
				case EStatementType.Formula:
				case EStatementType.ConditionStatement:
				case EStatementType.CaseConditionStatement:
				case EStatementType.SupplyChainKPIFunction:
				// NumberOfDiviationsFunctionForEvent sits with the non-aggregating types and
				// yields null, unlike the standard deviation type, which yields StdDev.
				case EStatementType.NumberOfDiviationsFunctionForEvent:
					return null;
				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, String.Empty);
			}
		}

		/// <summary>
		/// Same mapping as AsAggregationKind, but types that yield null there, such as
		/// MathExpression or Formula, throw ArgumentOutOfRangeException here instead of returning
		/// null.
		/// </summary>
		public static AggregationKind ToAggregationKind(this EStatementType value)
		{
			AggregationKind? kind = value.AsAggregationKind();

			if (kind == null)
				throw new ArgumentOutOfRangeException(nameof(value), value, null);

			return kind.Value;
		}

		/// <summary>
		/// Requires a MathExpression; any other statement type, such as a Formula, throws
		/// InvalidOperationException. The document and mapping go on to the aggregation visitor,
		/// which accepts at most one of them.
		/// </summary>
		public static AggregationKind? GetAggregationKind(
			this BaseStatement statement,
			IDBMappingDocument document,
			DBMappingSourceBase mapping = null
		)
		{
			if (statement == null)
				throw new ArgumentNullException(nameof(statement));

			MathExpression expression = statement as MathExpression;

			if (expression == null)
				throw new InvalidOperationException(String.Format("Unexpected statement: {0}. MathExpression required.", statement));

			return expression.GetMathAggregationKind(document, mapping);
		}

		private static AggregationKind? GetMathAggregationKind(
			this MathExpression expression,
			IDBMappingDocument document,
			DBMappingSourceBase mapping = null)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			var elements = expression.ExpressionElements;

			// A fast path applies only when the whole expression is one SQL function. For example,
			// an expression holding only SUM(x) returns Sum straight from the name. A single
			// function whose name is not in the known list falls through to the visitor test
			// below.
			if (elements.Count == 1)
			{
				var function = elements[0] as SQLFunctionOperand;

				if (function != null)
				{
					AggregationKind? kind = GetAggregationKind(function.Name);

					if (kind != null)
						return kind;
				}
			}

			// The fallback applies to anything else. For example, SUM(x) / COUNT(y) has three
			// elements, so the visitor finds an aggregate and the result is null, meaning no
			// single kind. An expression of plain fields and operators has no aggregation, so it
			// defaults to Sum.
			return expression.HasAggregation(document, mapping) ? (AggregationKind?)null : AggregationKind.Sum;
		}

		/// <summary>
		/// The match is exact and case-sensitive, so "sum" returns null. COUNT(*) is a separate
		/// entry mapping to CountAll rather than Count. Null or unknown names return null.
		/// </summary>
		public static AggregationKind? GetAggregationKind(this String function)
		{
			switch (function)
			{
				case "SUM":
					return AggregationKind.Sum;
				case "AVG":
					return AggregationKind.Average;
				case "COUNT":
					return AggregationKind.Count;
				case "COUNT(*)":
					return AggregationKind.CountAll;
				case "COUNT_UNIQUE":
					return AggregationKind.CountDistinct;
				case "MIN":
					return AggregationKind.Min;
				case "MAX":
					return AggregationKind.Max;
				case "STDEV":
					return AggregationKind.StdDev;
				default:
					return null;
			}
		}

		/// <summary>
		/// These spellings differ from GetAggregationKind: "COUNT UNIQUE" has a space, "Median" and
		/// "Percentile" are mixed case, FIRST and LAST are added, and "COUNT(*)" is not recognised.
		/// Unknown names return null.
		/// </summary>
		public static AggregationKind? GetAggregationKindByTransformFunctionName(String function)
		{
			switch (function)
			{
				case "FIRST":
					return AggregationKind.First;
				case "LAST":
					return AggregationKind.Last;
				case "Median":
					return AggregationKind.Median;
				case "Percentile":
					return AggregationKind.Percentile;
				case "COUNT":
					return AggregationKind.Count;
				case "COUNT UNIQUE":
					return AggregationKind.CountDistinct;
				case "SUM":
					return AggregationKind.Sum;
				case "AVG":
					return AggregationKind.Average;
				case "STDEV":
					return AggregationKind.StdDev;
				case "MIN":
					return AggregationKind.Min;
				case "MAX":
					return AggregationKind.Max;
				default:
					return null;
			}

		}

		/// <summary>
		/// Each stored setting maps to the plain statement type, never to an array or process variant.
		/// Values not listed throw.
		/// </summary>
		public static EStatementType ToStatementType(this AggregationType value)
		{
			// For each listed value, ToAggregationType maps the result back to the same setting.
			// For example, Median goes to MedianFunctionForEvent and back to Median.
			switch (value)
			{
				case AggregationType.Sum:
					return EStatementType.SUMFunctionForEvent;
				case AggregationType.Average:
					return EStatementType.MEANFunctionForEvent;
				case AggregationType.Count:
					return EStatementType.NumberFunctionForEvent;
				case AggregationType.First:
					return EStatementType.FirstFunctionForEvent;
				case AggregationType.Last:
					return EStatementType.LASTFunctionForEvent;
				case AggregationType.Maximum:
					return EStatementType.MaximumFunctionForEvent;
				case AggregationType.Minimum:
					return EStatementType.MinimumFunctionForEvent;
				case AggregationType.CountDistinct:
					return EStatementType.CountDistinctFunctionForEvent;
				case AggregationType.OneStandardDeviation:
					return EStatementType.OneStandartDiviationFunctionForEvent;
				case AggregationType.Median:
					return EStatementType.MedianFunctionForEvent;
				case AggregationType.Spread:
					return EStatementType.SpreadFunctionForEvent;
				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, null);
			}
		}

		/// <summary>
		/// DisplayTextFunctionForEvent and DisplayRangeMinMaxFunctionForEvent, which
		/// AsAggregationKind maps to Const and Range, throw here. So do the non-aggregating types
		/// such as MathExpression.
		/// </summary>
		public static AggregationType ToAggregationType(this EStatementType value)
		{
			switch (value)
			{
				case EStatementType.NumberFunctionForEvent:
				case EStatementType.NumberFunctionForSubprocesses:
				case EStatementType.NumberFunctionForArray:
				case EStatementType.NumberFunctionForProcesses:
				case EStatementType.NumberFunctionForProcessStates:
					return AggregationType.Count;
				case EStatementType.CountDistinctFunctionForEvent:
				case EStatementType.CountDistinctFunctionForSubprocesses:
				case EStatementType.CountDistinctFunctionForProcesses:
				case EStatementType.CountDistinctFunctionForProcessStates:
					return AggregationType.CountDistinct;
				case EStatementType.FirstFunctionForEvent:
				case EStatementType.SortByAndTakeFirstFunctionForEvent:
				case EStatementType.FirstFunctionForSubprocesses:
				case EStatementType.FirstFunctionForArray:
				case EStatementType.FirstFunctionForProcesses:
				case EStatementType.FirstFunctionForProcessStates:
					return AggregationType.First;
				case EStatementType.LASTFunctionForEvent:
				case EStatementType.SortByAndTakeLastFunctionForEvent:
				case EStatementType.LASTFunctionForSubprocesses:
				case EStatementType.LastFunctionForArray:
				case EStatementType.LASTFunctionForProcesses:
				case EStatementType.LASTFunctionForProcessStates:
					return AggregationType.Last;
				case EStatementType.MinimumFunctionForEvent:
					return AggregationType.Minimum;
				case EStatementType.MaximumFunctionForEvent:
					return AggregationType.Maximum;
				case EStatementType.SUMFunctionForEvent:
				case EStatementType.SUMFunctionForSubprocesses:
				case EStatementType.SUMFunctionForArray:
				case EStatementType.SUMFunctionForProcesses:
				case EStatementType.SUMFunctionForProcessStates:
					return AggregationType.Sum;
				case EStatementType.MEANFunctionForEvent:
				case EStatementType.MEANWeightedByFunctionForEvent:
				case EStatementType.MEANFunctionForSubprocesses:
				case EStatementType.MEANFunctionForArray:
				case EStatementType.MEANFunctionForProcesses:
				case EStatementType.MEANFunctionForProcessStates:
					return AggregationType.Average;
				case EStatementType.OneStandartDiviationFunctionForEvent:
					return AggregationType.OneStandardDeviation;
				case EStatementType.MedianFunctionForEvent:
					return AggregationType.Median;
				case EStatementType.SpreadFunctionForEvent:
					return AggregationType.Spread;
				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, null);
			}
		}

		/// <summary>
		/// For every listed value this gives the same kind as ToStatementType followed by
		/// AsAggregationKind. For example, Maximum goes to MaximumFunctionForEvent and then to Max.
		/// </summary>
		public static AggregationKind ToAggregationKind(this AggregationType value)
		{
			switch (value)
			{
				case AggregationType.Sum:
					return AggregationKind.Sum;
				case AggregationType.Average:
					return AggregationKind.Average;
				case AggregationType.Count:
					return AggregationKind.Count;
				case AggregationType.First:
					return AggregationKind.First;
				case AggregationType.Last:
					return AggregationKind.Last;
				case AggregationType.Maximum:
					return AggregationKind.Max;
				case AggregationType.Minimum:
					return AggregationKind.Min;
				case AggregationType.CountDistinct:
					return AggregationKind.CountDistinct;
				case AggregationType.OneStandardDeviation:
					return AggregationKind.StdDev;
				case AggregationType.Median:
					return AggregationKind.Median;
				case AggregationType.Spread:
					return AggregationKind.Spread;
				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, null);
			}
		}

		/// <summary>
		/// Delegates to the nested visitor. Passing both a document and a mapping throws
		/// ArgumentException from the visitor's constructor.
		/// </summary>
		public static Boolean HasAggregation(
			this BaseStatement statement,
			IDBMappingDocument document,
			DBMappingSourceBase mapping = null)
		{
			if (statement == null)
				throw new ArgumentNullException(nameof(statement));

			return HasAggregationStatementVisitor.Test(statement, document, mapping);
		}

		/// <summary>
		/// The callback only records that a direct expression was met and ignores its argument; the
		/// result stays false if the visitor never invokes it.
		/// </summary>
		public static Boolean HasDirectExperssion(this BaseStatement statement)
		{
			if (statement == null)
				throw new ArgumentNullException(nameof(statement));

			var hasDirectExpression = false;
			new StatementVisitor
			{
				DirectExpressionAction = (direct => { hasDirectExpression = true; })
			}.Visit(statement);
			return hasDirectExpression;
		}

		/// <summary>
		/// Unlisted kinds throw, so a new AggregationKind must be classified both here and in
		/// IsOthersSupported.
		/// </summary>
		public static Boolean IsAdditive(this AggregationKind value)
		{
			switch (value)
			{
				case AggregationKind.Count:
				case AggregationKind.CountAll:
				case AggregationKind.Const:
				case AggregationKind.Min:
				case AggregationKind.Max:
				case AggregationKind.Sum:
				case AggregationKind.Average:
					return true;

				case AggregationKind.CountDistinct:
				case AggregationKind.First:
				case AggregationKind.Last:
				case AggregationKind.Range:
				case AggregationKind.Percentile:
				case AggregationKind.Spread:
				case AggregationKind.StdDev:
				case AggregationKind.Median:
					return false;
				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, String.Empty);
			}
		}

		/// <summary>
		/// This is narrower than IsAdditive: Min, Max, Average and Const are additive but return
		/// false here, leaving only Count, CountAll and Sum.
		/// </summary>
		public static Boolean IsOthersSupported(this AggregationKind value)
		{
			switch (value)
			{
				case AggregationKind.Count:
				case AggregationKind.CountAll:
				case AggregationKind.Sum:
					return true;

				case AggregationKind.CountDistinct:
				case AggregationKind.First:
				case AggregationKind.Last:
				case AggregationKind.Const:
				case AggregationKind.Range:
				case AggregationKind.Min:
				case AggregationKind.Max:
				case AggregationKind.Percentile:
				case AggregationKind.Spread:
				case AggregationKind.Average:
				case AggregationKind.StdDev:
				case AggregationKind.Median:
					return false;
				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, String.Empty);
			}
		}

		/// <summary>
		/// A non-MathExpression throws ArgumentException here, whereas IsOthersSupported and
		/// IsWeighted throw InvalidOperationException through GetAggregationKind. A null kind, such
		/// as an expression mixing aggregates with other elements, returns false. An expression
		/// without any aggregate defaults to Sum and so is additive.
		/// </summary>
		public static Boolean IsAdditive(
			this BaseStatement statement,
			IDBMappingDocument document,
			DBMappingSourceBase mapping = null)
		{
			if (statement == null)
				throw new ArgumentNullException(nameof(statement));

			MathExpression expression = statement as MathExpression;

			// The cast above is null exactly when this check fails, so expression is non-null past
			// this point.
			if (statement is MathExpression == false)
				throw new ArgumentException(String.Format("Unsupported statement: {0} : {1}", statement, statement.GetType()), nameof(statement));

			AggregationKind? aggregation = expression.GetMathAggregationKind(document, mapping);

			return aggregation != null && aggregation.Value.IsAdditive();
		}

		/// <summary>
		/// Example: an expression consisting only of COUNT(*) resolves to CountAll and returns
		/// true. An expression of plain fields defaults to Sum and also returns true.
		/// </summary>
		public static Boolean IsOthersSupported(
			this BaseStatement statement,
			IDBMappingDocument document,
			DBMappingSourceBase mapping = null)
		{
			if (statement == null)
				throw new ArgumentNullException(nameof(statement));

			AggregationKind? aggregation = statement.GetAggregationKind(document, mapping);

			return aggregation != null && aggregation.Value.IsOthersSupported();
		}

		/// <summary>
		/// True only for the Average kind, for example an expression consisting solely of AVG(x). A
		/// plain-field expression defaults to Sum and is not weighted.
		/// </summary>
		public static Boolean IsWeighted(
			this BaseStatement statement,
			IDBMappingDocument document,
			DBMappingSourceBase mapping = null)
		{
			if (statement == null)
				throw new ArgumentNullException(nameof(statement));

			AggregationKind? aggregation = statement.GetAggregationKind(document, mapping);

			return (aggregation != null && aggregation == AggregationKind.Average);
		}

		/// <summary>
		/// Each listed operator maps to exactly one SqlOperator; unlisted values throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static ISqlOperand ToSqlOperator(this EOperatorType value)
		{
			switch (value)
			{
				case EOperatorType.Addition:
					return SqlOperator.Add;
				case EOperatorType.Subtraction:
					return SqlOperator.Subtract;
				case EOperatorType.Multiplication:
					return SqlOperator.Multiply;
				case EOperatorType.Division:
					return SqlOperator.Divide;
				case EOperatorType.LeftBracket:
					return SqlOperator.LeftBracket;
				case EOperatorType.RightBracket:
					return SqlOperator.RightBracket;
				case EOperatorType.And:
					return SqlOperator.And;
				case EOperatorType.Or:
					return SqlOperator.Or;
				case EOperatorType.Not:
					return SqlOperator.Not;
				case EOperatorType.Equal:
					return SqlOperator.Equal;
				case EOperatorType.NotEqual:
					return SqlOperator.NotEqual;
				case EOperatorType.GreaterThan:
					return SqlOperator.Greater;
				case EOperatorType.LessThan:
					return SqlOperator.Less;
				case EOperatorType.IsNull:
					return SqlOperator.IsNull;
				case EOperatorType.IsNotNull:
					return SqlOperator.IsNotNull;
				case EOperatorType.GreaterOrEqual:
					return SqlOperator.GreaterOrEqual;
				case EOperatorType.LessOrEqual:
					return SqlOperator.LessOrEqual;
				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, "Unsupported EOperatopType value.");
			}
		}

		/// <summary>
		/// A null element returns null rather than throwing. A new converter is built on each call
		/// from the optional project and object id.
		/// </summary>
		public static ObjectExpression AsObjectExpression(
			this BaseExpressionElement expression,
			Project project = null,
			ObjectId? objectId = null)
		{
			if (expression == null)
				return null;

			var converter = new StatementToObjectExpressionConverter(project, objectId);

			return converter.Convert(expression);
		}
		#endregion

		#region HasAggregationVisitor

		/// <summary>
		/// Created only through Test, and holds either a mapping document or a fixed mapping
		/// source, never both. The HasAggregation flag accumulates over one walk of the tree.
		/// </summary>
		private sealed class HasAggregationStatementVisitor
			: StatementVisitorBase
		{
			private HasAggregationStatementVisitor(
				IDBMappingDocument document,
				DBMappingSourceBase mapping = null)
			{
				// With a document, each field's source is resolved by its table alias; with only a
				// mapping, that one source is used for every field.
				if (document != null && mapping != null)
					throw new ArgumentException("document != null && mapping != null", nameof(mapping));

				this.MappingDocument = document;
				this.MappingSource = mapping;
			}

			#region Private properties

			/// <summary>
			/// Once true, TestVisit skips every further check and descent, so the walk effectively
			/// ends at the first aggregate found.
			/// </summary>
			private Boolean HasAggregation { get; set; }

			private IDBMappingDocument MappingDocument { get; }

			private DBMappingSourceBase MappingSource { get; }
			#endregion
			#region Public methods

			/// <summary>
			/// A new visitor is made on each call, so the flag starts false and nothing is shared
			/// between calls, including the recursive calls made for derived fields.
			/// </summary>
			public static Boolean Test(
				BaseStatement statement,
				IDBMappingDocument document,
				DBMappingSourceBase mapping = null)
			{
				HasAggregationStatementVisitor visitor = new HasAggregationStatementVisitor(document, mapping);

				visitor.Visit(statement);

				return visitor.HasAggregation;
			}
			#endregion
			#region Private methods

			/// <summary>
			/// The check runs before any descent, and children are visited only when the check
			/// fails, so the arguments of an aggregate function are never inspected.
			/// </summary>
			private void TestVisit<T>(T argument, Predicate<T> check, Action<T> visit)
			{
				if (argument == null)
					throw new ArgumentNullException(nameof(argument));

				if (check == null)
					throw new ArgumentNullException(nameof(check));

				if (visit == null)
					throw new ArgumentNullException(nameof(visit));

				if (this.HasAggregation == false)
				{
					// The assignment stores the check result in the flag and tests it in one step.
					if ((this.HasAggregation = check(argument)) == false)
					{
						visit(argument);
					}
				}
			}

			/// <summary>
			/// With a document, a function counts as aggregating only when the query templates for
			/// the document's base connection define it with the GroupBy function type. Without a
			/// document, its name is matched against the known SQL aggregate names. Unknown names
			/// count as non-aggregating.
			/// </summary>
			private Boolean IsAggregate(SQLFunctionOperand operand)
			{
				if (operand == null)
					throw new ArgumentNullException(nameof(operand));

				// Without a document there is no connection, so aggregation is judged by name
				// through the same list GetAggregationKind uses.
				if (this.MappingDocument == null)
					return GetAggregationKind(operand.Name) != null;

				// Function definitions are looked up for the connection of the document's base
				// mapping. A name with no definition for that connection counts as
				// non-aggregating.
				ConnectionInformation connectionInformation = this.MappingDocument.DBMapping.GetBaseConnection().Connection;

				return (QueryTemplateLoader.Instance.TryGetSQLFunction(operand.Name, connectionInformation, out ISQLFunctionDefinition definition) &&
						(definition.FunctionType == EFunctionType.Aggregative));
			}
			#endregion
			#region Overrides of StatementVisitor

			public override void Visit(SQLFunctionOperand sqlFunction)
			{
				TestVisit<SQLFunctionOperand>
				(
					sqlFunction,
					item => IsAggregate(item),
					item => base.Visit(item)
				);
			}

			/// <summary>
			/// A special aggregation operand reports its own IsAggregate flag, and no name lookup
			/// is done.
			/// </summary>
			public override void Visit(SpecialAggregationFunctionOperand functionOperand)
			{
				TestVisit<SpecialAggregationFunctionOperand>
				(
					functionOperand,
					item => item.IsAggregate,
					item => base.Visit(item)
				);
			}

			public override void Visit(
				FieldOperand eventFieldOperand)
			{
				if (eventFieldOperand == null)
					throw new ArgumentNullException(nameof(eventFieldOperand));

				// A field counts as aggregating only if its resolved source defines it as a
				// derived field whose transformation expression itself contains an aggregate,
				// tested recursively. For example, a derived field defined as SUM(a) makes any
				// expression that references it aggregating, while a plain column never does.
				Predicate<FieldOperand> check = item =>
				{
					// If the document has no source for the alias, this falls back to
					// MappingSource. That is always null when a document is set, so the field then
					// counts as non-aggregating.
					DBMappingSourceBase mappingSource = MappingDocument?.DBMapping.FindMappingSourceById(item.TableAlias) ??
														 MappingSource;
					return ((mappingSource != null)
								&&
								mappingSource.DerivedFields.TryGetItem(item.FieldId, out DerivedField field)
								&&
								Test(field.TransformationExpression, MappingDocument, MappingSource));
				};

				// Descent into the field happens only when the check above found no aggregate.
				TestVisit(eventFieldOperand, check,
					item => base.Visit(item));
			}
			#endregion
		}
		#endregion
	}
}
