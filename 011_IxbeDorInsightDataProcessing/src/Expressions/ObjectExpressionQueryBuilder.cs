/*
 * Translates an object-expression tree into a flat array of SQL operands that filters rows of a
 * process instances table. The class is a visitor over a shared Stack. Composite nodes open a
 * block, let the base visitor push one operand array per child, close the block to collect those
 * arrays, and then combine them around an SQL operator, inserting brackets where operator priority
 * needs them. Leaf nodes push a single constant, column, parameter or metadata column. Process
 * filters become LIKE patterns over path attributes or an EXISTS subquery. Instance filters either
 * recurse into a nested builder or delegate to the process query builders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataProcessing.Processes;
	
namespace IxbeDor.Insight.DataProcessing.Expressions
{
	/// <summary>
	/// Each visited node leaves one ISqlOperand[] on the Stack. Build returns the array left for
	/// the root.
	/// </summary>
	internal sealed class ObjectExpressionQueryBuilder : ObjectExpressionVisitor<ISqlOperand[]>
	{
		/// <summary>
		/// Looked up with the indexer by VisitBinary and the unary visitors. A kind routed there
		/// without an entry throws KeyNotFoundException.
		/// </summary>
		private static readonly IReadOnlyDictionary<ObjectExpressionKind, SqlOperator> SqlOperands = new Dictionary<ObjectExpressionKind, SqlOperator>
		{
			{ ObjectExpressionKind.Not, SqlOperator.Not },
			{ ObjectExpressionKind.IsNull, SqlOperator.IsNull },
			{ ObjectExpressionKind.IsNotNull, SqlOperator.IsNotNull },
			{ ObjectExpressionKind.BitwiseNot, SqlOperator.BitwiseNot },
			{ ObjectExpressionKind.Plus, SqlOperator.Positive },
			{ ObjectExpressionKind.Minus, SqlOperator.Negative },
			{ ObjectExpressionKind.And, SqlOperator.And },
			{ ObjectExpressionKind.Or, SqlOperator.Or },
			{ ObjectExpressionKind.Equal, SqlOperator.Equal },
			{ ObjectExpressionKind.NotEqual, SqlOperator.NotEqual },
			{ ObjectExpressionKind.LessThan, SqlOperator.Less },
			{ ObjectExpressionKind.LessThanOrEqual, SqlOperator.LessOrEqual },
			{ ObjectExpressionKind.GreaterThan, SqlOperator.Greater },
			{ ObjectExpressionKind.GreaterThanOrEqual, SqlOperator.GreaterOrEqual },
			{ ObjectExpressionKind.Add, SqlOperator.Add },
			{ ObjectExpressionKind.Subtract, SqlOperator.Subtract },
			{ ObjectExpressionKind.Multiply, SqlOperator.Multiply },
			{ ObjectExpressionKind.Divide, SqlOperator.Divide },
			{ ObjectExpressionKind.Modulo, SqlOperator.Modulo },
			{ ObjectExpressionKind.BitwiseAnd, SqlOperator.BitwiseAnd },
			{ ObjectExpressionKind.BitwiseOr, SqlOperator.BitwiseOr },
			{ ObjectExpressionKind.BitwiseXor, SqlOperator.BitwiseXor },
			{ ObjectExpressionKind.Between, SqlOperator.Between },
			{ ObjectExpressionKind.Like, SqlOperator.Like },
			{ ObjectExpressionKind.In, SqlOperator.In }
		}.AsReadOnly();

		/// <summary>
		/// The constructor throws InvalidOperationException unless the parameters carry an
		/// InstancesTable. With parameters left null, VisitorState sets InstancesTable to null, so
		/// that call also throws.
		/// </summary>
		public ObjectExpressionQueryBuilder(Parameters parameters = null)
			: base(new VisitorState(parameters))
		{
			if (State.InstancesTable == null)
				throw new InvalidOperationException($"{nameof(Parameters.InstancesTable)} is not specified.");
		}

		/// <summary>
		/// Hides the base State with the derived type. The cast holds because the constructor
		/// always passes a VisitorState to the base.
		/// </summary>
		private new VisitorState State => (VisitorState)base.State;

		public ISqlOperand[] Build(ObjectExpression expression)
		{
			return this.Visit<ISqlOperand[]>(expression);
		}

		/// <summary>
		/// When translate is true, the TranslateProperty callback is tried first. A missing
		/// callback or a null result falls back to the instances table's Properties entry for the
		/// key.
		/// </summary>
		private ITypedExpression<ISqlExpression> GetPropertyExpression(string key, bool translate = false)
		{
			return (translate ? State.TranslateProperty?.Invoke(key) : null) ?? State.InstancesTable.Properties[key];
		}

		private ITypedExpression<ISqlExpression> GetAttributeExpression(string key)
		{
			return State.InstancesTable.Attributes[key];
		}

		/// <summary>
		/// Evaluates a constant subexpression with a contextual visitor whose parameters are copied
		/// from this state. The (T) cast unboxes, so the boxed value must be exactly T; a boxed
		/// long read as int throws InvalidCastException.
		/// </summary>
		private T GetConstantValue<T>(ObjectExpression expression)
		{
			var parameters = new ObjectExpressionContextualVisitor<Optional<object>>.Parameters();

			parameters.CopyFrom(State);

			return (T)expression.GetConstantValue(parameters).Value;
		}

		/// <summary>
		/// All Add overloads funnel into AddAll, so each call pushes exactly one array, which is
		/// one stack entry for the current node.
		/// </summary>
		private void Add(ISqlOperand value)
		{
			AddAll(value);
		}

		private void Add(ISqlOperand value0, ISqlOperand value1)
		{
			AddAll(value0, value1);
		}

		private void Add(ISqlOperand value0, ISqlOperand value1, ISqlOperand value2)
		{
			AddAll(value0, value1, value2);
		}

		private void Add(ISqlOperand value0, ISqlOperand value1, ISqlOperand value2, ISqlOperand value3)
		{
			AddAll(value0, value1, value2, value3);
		}

		/// <summary>
		/// A null params array becomes an empty array, so one empty entry is still pushed and the
		/// parent's child count stays correct.
		/// </summary>
		private void Add(params ISqlOperand[] values)
		{
			AddAll(values ?? Array.Empty<ISqlOperand>());
		}

		/// <summary>
		/// The whole array goes onto the Stack as a single entry. It is the unit that EndBlock
		/// later returns per child.
		/// </summary>
		private void AddAll(params ISqlOperand[] values)
		{
			Stack.Add(values);
		}

		/// <summary>
		/// A lone operand that is already an ISqlExpression is used as it is; anything else is
		/// wrapped in a SqlMathExpression. For example, [col] yields col, while [col, =, 0] yields
		/// one math expression holding the three operands.
		/// </summary>
		private static ISqlExpression SingleOrMath(ISqlOperand[] items)
		{
			return items?.Length == 1 && items[0] is ISqlExpression result
				? result
				: new SqlMathExpression(items) as ISqlExpression;
		}

		/// <summary>
		/// Applies the single-array rule to each child. A null sequence becomes empty.
		/// </summary>
		private static IEnumerable<ISqlExpression> SingleOrMath(IEnumerable<ISqlOperand[]> items)
		{
			return items?.Select(item => SingleOrMath(item)) ?? Enumerable.Empty<ISqlExpression>();
		}

		/// <summary>
		/// Booleans become the comparisons 0 = 0 and 0 &lt;&gt; 0, so they can stand wherever a
		/// condition operand array is expected. A fresh array is built on each call.
		/// </summary>
		public static ISqlOperand[] TrueOperands()
		{
			return new ISqlOperand[] { SqlExtensions.Zero, SqlExtensions.OpEqual, SqlExtensions.Zero };
		}

		public static ISqlOperand[] FalseOperands()
		{
			return new ISqlOperand[] { SqlExtensions.Zero, SqlExtensions.OpNotEqual, SqlExtensions.Zero };
		}

		/// <summary>
		/// Only SqlOperator instances at the top level of the flat array are checked. A nested
		/// SqlFunction or math expression counts as an atom. A null array yields false.
		/// </summary>
		private static bool HasLessPriority(ISqlOperand[] items, SqlOperatorType priority)
		{
			return items?.OfType<SqlOperator>().Any(item => OperatorPriority.Compare(item.Type, priority) < 0) == true;
		}

		/// <summary>
		/// Wraps a child in brackets when it holds an operator ranking below the parent's operator.
		/// For example, if Add ranks below Multiply, the child [a, +, b] under a multiply is
		/// appended as ( a + b ); otherwise it is appended bare.
		/// </summary>
		private static void AddWithTestPriority(ICollection<ISqlOperand> collection, ISqlOperand[] items, SqlOperatorType priority)
		{
			if (collection == null)
				throw new ArgumentNullException(nameof(collection));

			if (items == null)
				throw new ArgumentNullException(nameof(items));

			if (HasLessPriority(items, priority))
			{
				collection.Add(SqlOperator.LeftBracket);
				collection.Add(items);
				collection.Add(SqlOperator.RightBracket);
			}
			else
			{
				collection.Add(items);
			}
		}

		/// <summary>
		/// The base visit method pushes both children inside the block, so EndBlock returns exactly
		/// their two arrays in left-to-right order.
		/// </summary>
		private void VisitBinary<TExpression>(TExpression expression, Action<TExpression> visit)
			where TExpression : BinaryExpression
		{
			if (visit == null)
				throw new ArgumentNullException(nameof(visit));

			Stack.BeginBlock();

			visit(expression);

			var items = Stack.EndBlock();

			VerifyChildrenCount(items, 2, expression);

			var sqlInstruction = SqlOperands[expression.Kind];
			// The capacity covers left, operator and right without brackets; the list grows if
			// brackets are added.
			var sqlExpression = new List<ISqlOperand>(items[0].Length + 1 + items[1].Length);

			AddWithTestPriority(sqlExpression, items[0], sqlInstruction.Type);
			sqlExpression.Add(sqlInstruction);
			// Subtract and Divide also bracket a right child of equal priority, because a - (b -
			// c) differs from a - b - c. For the other operators only strictly lower priority is
			// bracketed.
			if ((expression.Kind == ObjectExpressionKind.Subtract || expression.Kind == ObjectExpressionKind.Divide)
				&& items[1].OfType<SqlOperator>().Any(item => OperatorPriority.Compare(item.Type, sqlInstruction.Type) <= 0))
			{
				sqlExpression.Add(SqlOperator.LeftBracket);
				sqlExpression.Add(items[1]);
				sqlExpression.Add(SqlOperator.RightBracket);
			}
			else
			{
				AddWithTestPriority(sqlExpression, items[1], sqlInstruction.Type);
			}

			Add(sqlExpression.ToArray());
		}

		/// <summary>
		/// Guards every fixed-arity visitor. The exception text includes the expression rendered
		/// with the query's object id and the format provider.
		/// </summary>
		private void VerifyChildrenCount(ISqlOperand[][] items, int count, ObjectExpression expression)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			if (items.Length != count)
				throw new InvalidOperationException($"Expression {expression} has an unexpected count of children expressions: {items.Length} instead of {count}. {Environment.NewLine}Expression is:{Environment.NewLine}{expression.ToExpressionString(State.QueryParameters?.ObjectId, State.FormatProvider)}");
		}

		/// <summary>
		/// Any expression kind without an override below ends here and throws the state's
		/// unexpected-expression exception.
		/// </summary>
		protected override void VisitDefault(ObjectExpression expression)
		{
			throw State.UnexpectedExpression(expression);
		}

		protected override void VisitNull(NullExpression expression)
		{
			// Pushes a shadow copy of the shared SQL NULL operand rather than the instance itself.
			Add(SqlExtensions.Null.ShadowCopy());
		}

		protected override void VisitTrue(TrueExpression expression)
		{
			Add(TrueOperands());
		}

		protected override void VisitFalse(FalseExpression expression)
		{
			Add(FalseOperands());
		}

		protected override void VisitConstant(ConstantExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// A null value becomes SQL NULL. A typed constant takes its DbType from the type kind;
			// an untyped one is passed to SqlConstant with the value alone.
			var item = expression.Value != null
				? expression.Type != null
					? new SqlConstant(expression.Type.Kind.ToDbType(), expression.Value)
					: new SqlConstant(expression.Value)
				: SqlExtensions.Null.ShadowCopy();

			Add(item);
		}

		protected override void VisitDirect(DirectExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// Every value and the default value are turned into strings with the state's format
			// provider before being placed in a SqlDirectExpression.
			var values = expression.Values.ChangeValueType((object item) => Convert.ToString(item, State.FormatProvider));
			var defaultValue = Convert.ToString(expression.DefaultValue, State.FormatProvider);
			var item = new SqlDirectExpression(values, defaultValue);

			Add(item);
		}

		protected override void VisitDatabaseColumn(DatabaseColumnExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// The table is resolved by name from the Tables map that the caller filled in
			// Parameters. An untyped column is emitted as a nullable DbType.Object.
			var table = State.Tables.GetValue(expression.TableName);
			var item = expression.Type != null
				? new SqlColumn(table, expression.ColumnName, expression.Type.Kind.ToDbType(), expression.Type.IsNullable)
				: new SqlColumn(table, expression.ColumnName, System.Data.DbType.Object, true);

			Add(item);
		}

		protected override void VisitExternalParameter(ExternalParameterExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// The value is referenced by name as a SqlParam rather than inlined.
			var item = new SqlParam(expression.Name);

			Add(item);
		}

		protected override void VisitStoredConstant(StoredConstantExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// The stored constant's document is loaded and its text localized. A document marked
			// Directly inserts that text as a direct SQL expression. Otherwise the text is
			// converted to a typed constant, using the expression's type when present and the
			// document's type when not.
			var document = State.GetDocument<IxbeDor.Insight.DataDefs.DocumentModels.ConstantDocument>(expression.Id, expression.Name, expression);
			var localizedText = State.Localize(document);
			var item = document.Directly
				? new SqlDirectExpression(localizedText).AsSqlExpression()
				: expression.Type != null
					? new SqlConstant(expression.Type.Kind.ToDbType(), ValueConverter.ConvertValue(localizedText, expression.Type.Kind, State.FormatProvider))
					: new SqlConstant(document.Type.ToDbType(), ValueConverter.ConvertValue(localizedText, document.Type, State.FormatProvider)) as ISqlExpression;

			Add(item);
		}

		protected override void VisitStoredParameter(StoredParameterExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// The stored parameter's value is resolved now and inlined as a constant; a null value
			// becomes SQL NULL.
			var value = State.GetParameterValue(expression.Id, expression.Name, expression);
			var item = value != null
				? expression.Type != null
					? new SqlConstant(expression.Type.Kind.ToDbType(), value)
					: new SqlConstant(value)
				: SqlExtensions.Null.ShadowCopy() as ISqlExpression;

			Add(item);
		}

		protected override void OnMetadataItemVisiting(MetadataItemExpression expression, out bool continueVisiting)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// Setting continueVisiting to false stops the base from visiting the item's children,
			// so exactly one operand array is pushed for it.
			continueVisiting = false;

			// ProcessAttribute keys read the instances table's Attributes. Every other metadata
			// kind reads Properties, with translation when ApplyTranslation is set.
			var item = expression.Kind == ObjectExpressionKind.ProcessAttribute
				? GetAttributeExpression(expression.Key)
				: GetPropertyExpression(expression.Key, expression.ApplyTranslation);

			Add(item.Expression);
		}

		protected override void VisitProcessFilterMissingSteps(ProcessFilterMissingStepsExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// Tests the collapsed-path attribute. Each step number becomes a pattern %item%, where
			// item is the step's ToPathStepItem text. The resulting LIKE operands are joined with
			// AND, so steps 3 and 7 produce two LIKE conditions on that path.
			var path = GetAttributeExpression(ProcessMetadata.CollapsedPath.Key);

			var result = expression.Steps
				.Select(step => new { step, number = GetConstantValue<int>(step) })
				.Select(a => new { a, pattern = $"%{a.number.ToPathStepItem()}%" })
				.Select(a => path.Expression.CreateLike(a.pattern, '\0', true))
				.JoinMany(SqlExtensions.OpAnd)
				.ToArray();

			Add(result);
		}

		protected override void VisitProcessFilterStepRepetition(ProcessFilterStepRepetitionExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// The step's path item is repeated Count + 1 times, joined and wrapped by %. With
			// Count = 2 and item s the pattern is %s%s%s%, which needs three occurrences of s in
			// FullPath. Count = 0 gives %s%. A Count below -1 makes Enumerable.Repeat throw
			// ArgumentOutOfRangeException.
			var pathItemPart = GetConstantValue<int>(expression.Step).ToPathStepItem();
			var repeatCount = GetConstantValue<int>(expression.Count);
			var repeat = Enumerable.Repeat(pathItemPart, repeatCount + 1);
			var pattern = $"%{string.Join("%", repeat)}%";
			var result = GetAttributeExpression(ProcessMetadata.FullPath.Key).Expression.CreateLike(pattern);

			Add(result);
		}

		protected override void VisitProcessFilterTransitionBetweenSteps(ProcessFilterTransitionBetweenStepsExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// QueryParameters supplies the interval matching and time interval used to limit the
			// first subquery, so it must be present.
			if (State.QueryParameters == null)
				throw new InvalidOperationException($"{nameof(State)}.{nameof(State.QueryParameters)} is not specified.");

			// From, To, the interval unit and the interval length must all evaluate to constant
			// ints. The unit is cast to ETimeInterval for DateAdd.
			var from = GetConstantValue<int>(expression.From);
			var to = GetConstantValue<int>(expression.To);
			var intervalFrequency = ((Common.TypeUtils.ETimeInterval)GetConstantValue<int>(expression.IntervalFrequency));
			var intervalLength = GetConstantValue<int>(expression.IntervalLength);
			// The process is looked up by the expression's ProcessId. Its instances and steps
			// tables are then built from its DbName and StepsDbName.
			var process = MetadataService.GetProcess(State.Project.Processes[expression.ProcessId]);
			var instanceTable = new ProcessInstancesTable(new SqlTable(process.DbName, null), process);
			var stepsTable = new ProcessStepsTable(new SqlTable(process.StepsDbName, null), process);
			// The first subquery gives, for each instance of the process inside the query's time
			// interval, the earliest Changed time at which it reached step From.
			var changedMin = SqlExtensions.Min(stepsTable.Changed.Expression).Typed(stepsTable.Changed.Type);
			var flowTransitionSelect = new SqlSelectBuilder
			{
				Source = instanceTable.Table,
				Items = { stepsTable.InstanceId, changedMin },
				Joins =
				{
					SqlJoin.Inner(stepsTable.Table, instanceTable.InstanceId.Expression, stepsTable.InstanceId.Expression),
				},
				GroupBy = { stepsTable.InstanceId },
				Where =
				{
					ProcessQueryBuilder.GetIntervalFilter(instanceTable, State.QueryParameters.IntervalMatching, State.QueryParameters.TimeInterval, null),
					new ISqlOperand[] { stepsTable.Step.Expression, SqlExtensions.OpEqual, new SqlConstant(from) }
				}
			}
			.ToSqlSelect();
			// Exposes that minimum as a column of the derived table so that the outer query can
			// join, group and compare on it.
			var flowTransitionFrom = changedMin.Alias(flowTransitionSelect);
			// A second steps table over the same physical table is kept apart from the first one,
			// which is referenced through the derived table.
			var stepsTable2 = new ProcessStepsTable(new SqlTable(process.StepsDbName, null), process);
			// EXISTS over the derived table joined to the steps of the same instance changed after
			// the first From time. The outer Where keeps step To and correlates the instance with
			// this builder's instances table. Having compares From time plus the interval with the
			// earliest To time: with UseAtMostCalculation the condition is greater-than, so To
			// must come before the interval ends; without it the condition is less-than, so To
			// must come after it ends.
			var query = new SqlExists(new SqlSelectBuilder
			{
				Source = flowTransitionSelect,
				Items = { SqlExtensions.One.Typed(MetadataType.Int) },
				GroupBy = { stepsTable2.InstanceId, flowTransitionFrom },
				Joins =
				{
					SqlJoin.Inner(stepsTable2.Table, SqlExtensions.Math(new ISqlOperand[]
					{
						stepsTable.InstanceId.Expression.Reference(flowTransitionSelect), SqlExtensions.OpEqual, stepsTable2.InstanceId.Expression,
						SqlExtensions.OpAnd,
						flowTransitionFrom.Expression, SqlExtensions.OpLessThan, stepsTable2.Changed.Expression
					})),
				},
				Where =
				{
					new ISqlOperand[]
					{
						stepsTable2.Step.Expression, SqlExtensions.OpEqual, new SqlConstant(to),
						SqlExtensions.OpAnd,
						stepsTable2.InstanceId.Expression, SqlExtensions.OpEqual, State.InstancesTable.InstanceId.Expression,
					}
				},
				Having =
				{
					new ISqlOperand[]
					{
						flowTransitionFrom.Expression.DateAdd(intervalFrequency, intervalLength),
						expression.UseAtMostCalculation ? SqlExtensions.OpGreaterThan : SqlExtensions.OpLessThan,
						SqlExtensions.Min(stepsTable2.Changed.Expression)
					}
				},
			}
			.ToSqlSelect(), false);

			Add(query.AsSqlOperand());
		}

		protected override void VisitProcessFilterPattern(ProcessFilterPatternExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// An empty step list places no restriction and becomes the true condition.
			if (!expression.Steps.Any())
			{
				VisitTrue(ObjectExpression.True);
			}
			else
			{
				// Each step expression is resolved to a step, and the steps are joined into a
				// pattern with % as separator. The pattern is matched against the full-path
				// attribute.
				var pattern = expression.Steps.Select(ProcessExtensions.GetStepFromExpression).ToPatternString("%");
				var result = GetAttributeExpression(ProcessMetadata.FullPath.Key).Expression.CreateLike(pattern);

				Stack.Add(result);
			}
		}

		protected override void VisitSwimlaneGroups(SwimlaneGroupsExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// Swimlane groups come from the query parameters when any are given. Otherwise they
			// are built from the project's groups under the expression's process.
			var swimlaneGroups = State.QueryParameters != null && State.QueryParameters.SwimlaneGroups.Any()
				? State.QueryParameters.SwimlaneGroups
				: new QuerySwimlaneGroupCollection(State.Project.SwimlaneGroups.GetAllByParent(expression.ProcessId).Select(QuerySwimlaneGroup.Create));

			var allowedItems = swimlaneGroups.Keys();
			// The positive selection is resolved against the allowed group keys, with the
			// other-group id as an extra member. Selecting all becomes true and selecting none
			// becomes false. Otherwise every path of every selected group is collected into an IN
			// over FullPath, or NOT IN when the resolved set is negative.
			var items = expression.Items.Positive().Resolve(allowedItems, ProcessMetadata.OtherSwimlaneGroupObjectId);

			if (items.IsAll)
			{
				VisitTrue(ObjectExpression.True);
			}
			else if (items.IsNone)
			{
				VisitFalse(ObjectExpression.False);
			}
			else
			{
				var paths = items.Values.Select(item => new { item, swimlaneGroup = swimlaneGroups[item] }).SelectMany(a => a.swimlaneGroup.Paths, (a, path) => path);
				var query = SqlOperator.GetIn(State.InstancesTable.FullPath.Expression, paths, EDatabaseType.Unknown_Database, items.IsNegative);

				Add(query);
			}
		}

		protected override void VisitInstanceFilter(InstanceFilterExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// The filter definition is taken from the query parameters by ObjectId when present;
			// otherwise it is built from the loaded document. A definition without an expression
			// becomes true.
			var processFilter = State.QueryParameters?.ProcessFilterDefinitions.GetItemOrDefault(expression.ObjectId) ?? QueryProcessFilterDefinition.Create(State.GetDocument<IxbeDor.Insight.DataDefs.Components.Process.ProcessFilterDefinition>(expression.ObjectId, expression), State.Project);
			var innerExpression = processFilter.Expression;

			if (innerExpression == null)
			{
				VisitTrue(ObjectExpression.True);
			}
			else if (processFilter.ProcessId != State.InstancesTable.Metadata.ObjectId)
			{
				var processFilterParameters = State.QueryParameters.CreateInstanceFilterParameters(expression, State.Project);
				var query = new ProcessQueryBuilder(State.Project, processFilterParameters).Build(ProcessItemKind.Instances);
				var item = new ProcessValueQueryBuilder(State.Project, processFilterParameters).BuildFilter(query.Query, query.Properties, State.InstancesTable.Properties, State.InstancesTable.Metadata.Dimensions);

				Add(item);
			}
			else
			{
				// A filter on the same process is translated by a nested builder that shares this
				// table, the query parameters and the translation callback.
				var parameters = new Parameters
				{
					InstancesTable = State.InstancesTable,
					QueryParameters = State.QueryParameters,
					TranslateProperty = State.TranslateProperty,
				};

				State.CopyTo(parameters);

				// After the state is copied across, the nested builder starts with no known
				// variables.
				parameters.KnownVariables.Clear();

				var queryBuilder = new ObjectExpressionQueryBuilder(parameters);
				var item = queryBuilder.Build(innerExpression);

				Add(item);
			}
		}

		protected override void VisitDatabaseFunction(DatabaseFunctionExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			// Each argument's operand array becomes one SQL expression, and the function is
			// emitted under the expression's name with those arguments.
			Stack.BeginBlock();
			
			base.VisitDatabaseFunction(expression);

			var arguments = SingleOrMath(Stack.EndBlock()).ToArray();
			var item = new SqlFunction(expression.Name, arguments);

			Add(item);
		}

		protected override void VisitLike(LikeExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			Stack.BeginBlock();

			base.VisitLike(expression);

			var items = Stack.EndBlock();

			VerifyChildrenCount(items, 1, expression);

			// The only child is the tested value. The pattern comes from the expression itself,
			// not from a child.
			var item = SingleOrMath(items[0]).CreateLike(expression.Pattern);

			Add(item);
		}

		protected override void VisitBetween(BetweenExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			Stack.BeginBlock();

			base.VisitBetween(expression);

			var items = Stack.EndBlock();

			VerifyChildrenCount(items, 3, expression);

			// The three children are passed to GetBetween in the order the base visitor pushed
			// them.
			var item = SqlOperator.GetBetween(SingleOrMath(items[0]), SingleOrMath(items[1]), SingleOrMath(items[2]));

			Add(item);
		}

		protected override void VisitCase(CaseExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			Stack.BeginBlock();

			base.VisitCase(expression);

			var items = Stack.EndBlock();
			// Children alternate condition and result. When a default section exists, its array is
			// the last entry and is kept out of the pairs.
			var casePart = expression.DefaultSection == null ? new ArraySegment<ISqlOperand[]>(items) : new ArraySegment<ISqlOperand[]>(items, 0, items.Length - 1);
			var defaultSectionPart = expression.DefaultSection == null ? null : items[items.Length - 1];
			// Builds Count / 2 pairs and drops a trailing odd entry. For example, five children
			// with a default leave four entries, which form two condition/result pairs.
			var pairsPart = new Func<IReadOnlyList<ISqlOperand[]>, KeyValuePair<ISqlExpression, ISqlExpression>[]>(input => {
				var result = new KeyValuePair<ISqlExpression, ISqlExpression>[input.Count / 2];

				for (var i = 0; i < input.Count - 1; i += 2)
				{
					result[i / 2] = new KeyValuePair<ISqlExpression, ISqlExpression>(SingleOrMath(input[i]), SingleOrMath(input[i + 1]));
				}

				return result;
			});
			var item = new SqlCase(null, SingleOrMath(defaultSectionPart), pairsPart(casePart));

			Add(item.AsSqlOperand());
		}

		protected override void VisitIn(InExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			Stack.BeginBlock();

			base.VisitIn(expression);

			var queryArguments = Stack.EndBlock();
			// The first child is the tested value and the rest are the list members; no children
			// at all makes First throw InvalidOperationException. IsNot selects NOT IN.
			var baseOutput = SingleOrMath(queryArguments.First());
			var itemOutput = SingleOrMath(queryArguments.Skip(1));
			var item = SqlOperator.GetIn(baseOutput, itemOutput, EDatabaseType.Unknown_Database, expression.IsNot);

			Add(item);
		}

		protected override void VisitNot(NotExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			Stack.BeginBlock();

			base.VisitNot(expression);

			var items = Stack.EndBlock();

			VerifyChildrenCount(items, 1, expression);

			// NOT is emitted before its operand, and the operand is bracketed when it holds a
			// lower-priority operator. For example, a child [a, OR, b] becomes NOT ( a OR b ) if
			// Or ranks below Not.
			var sqlOperator = SqlOperands[expression.Kind];
			List<ISqlOperand> sqlExpression = new List<ISqlOperand>() { sqlOperator };

			AddWithTestPriority(sqlExpression, items[0], sqlOperator.Type);

			Add(sqlExpression.ToArray());
		}

		protected override void VisitIsNull(IsNullExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			Stack.BeginBlock();

			base.VisitIsNull(expression);

			var items = Stack.EndBlock();

			VerifyChildrenCount(items, 1, expression);

			// IS NULL is postfix, so the operand, bracketed if needed, comes before the operator.
			var sqlExpression = new List<ISqlOperand>();
			var sqlInstruction = SqlOperands[expression.Kind];

			AddWithTestPriority(sqlExpression, items[0], sqlInstruction.Type);
			sqlExpression.Add(sqlInstruction);

			Add(sqlExpression.ToArray());
		}

		protected override void VisitIsNotNull(IsNotNullExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			Stack.BeginBlock();

			base.VisitIsNotNull(expression);

			var items = Stack.EndBlock();

			VerifyChildrenCount(items, 1, expression);

			// Same postfix layout as IS NULL, with IS NOT NULL as the operator.
			var sqlExpression = new List<ISqlOperand>();
			var sqlInstruction = SqlOperands[expression.Kind];

			AddWithTestPriority(sqlExpression, items[0], sqlInstruction.Type);
			sqlExpression.Add(sqlInstruction);

			Add(sqlExpression.ToArray());
		}

		protected override void VisitBitwiseNot(BitwiseNotExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			Stack.BeginBlock();

			base.VisitBitwiseNot(expression);

			var items = Stack.EndBlock();

			VerifyChildrenCount(items, 1, expression);

			// Bitwise NOT is placed before the operand, and the operand is appended with no
			// priority check.
			var sqlInstruction = SqlOperands[expression.Kind];
			List<ISqlOperand> sqlExpression = new List<ISqlOperand>(items[0].Length + 1) { sqlInstruction };

			sqlExpression.Add(items[0]);
			Add(sqlExpression.ToArray());
		}

		protected override void VisitPlus(PlusExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			Stack.BeginBlock();

			base.VisitPlus(expression);

			var items = Stack.EndBlock();

			VerifyChildrenCount(items, 1, expression);

			// Unary plus is likewise placed before the operand without any bracketing.
			var sqlInstruction = SqlOperands[expression.Kind];
			List<ISqlOperand> sqlExpression = new List<ISqlOperand>(items[0].Length + 1) { sqlInstruction };

			sqlExpression.Add(items[0]);
			Add(sqlExpression.ToArray());
		}

		protected override void VisitMinus(MinusExpression expression)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			Stack.BeginBlock();

			base.VisitMinus(expression);

			var items = Stack.EndBlock();

			VerifyChildrenCount(items, 1, expression);

			var sqlInstruction = SqlOperands[expression.Kind];
			List<ISqlOperand> sqlExpression = new List<ISqlOperand>(items[0].Length + 1) { sqlInstruction };

			// Equal priority is bracketed as well. For example, the child [a, -, b] is emitted as
			// - ( a - b ) whenever Subtract compares at or below Negative, so the minus is not
			// merged into the operand.
			if (items[0].OfType<SqlOperator>().Any(item => OperatorPriority.Compare(item.Type, sqlInstruction.Type) <= 0))
			{
				sqlExpression.Add(SqlOperator.LeftBracket);
				sqlExpression.Add(items[0]);
				sqlExpression.Add(SqlOperator.RightBracket);
			}
			else
			{
				sqlExpression.Add(items[0]);
			}
			Add(sqlExpression.ToArray());
		}

		protected override void VisitAnd(AndExpression expression)
		{
			// Each binary override passes the matching base method, so the base pushes both
			// children inside the block that VisitBinary opened.
			VisitBinary(expression, base.VisitAnd);
		}

		protected override void VisitOr(OrExpression expression)
		{
			VisitBinary(expression, base.VisitOr);
		}

		protected override void VisitEqual(EqualExpression expression)
		{
			VisitBinary(expression, base.VisitEqual);
		}

		protected override void VisitNotEqual(NotEqualExpression expression)
		{
			VisitBinary(expression, base.VisitNotEqual);
		}

		protected override void VisitLessThan(LessThanExpression expression)
		{
			VisitBinary(expression, base.VisitLessThan);
		}

		protected override void VisitLessThanOrEqual(LessThanOrEqualExpression expression)
		{
			VisitBinary(expression, base.VisitLessThanOrEqual);
		}

		protected override void VisitGreaterThan(GreaterThanExpression expression)
		{
			VisitBinary(expression, base.VisitGreaterThan);
		}

		protected override void VisitGreaterThanOrEqual(GreaterThanOrEqualExpression expression)
		{
			VisitBinary(expression, base.VisitGreaterThanOrEqual);
		}

		protected override void VisitAdd(AddExpression expression)
		{
			VisitBinary(expression, base.VisitAdd);
		}

		protected override void VisitSubtract(SubtractExpression expression)
		{
			VisitBinary(expression, base.VisitSubtract);
		}

		protected override void VisitMultiply(MultiplyExpression expression)
		{
			VisitBinary(expression, base.VisitMultiply);
		}

		protected override void VisitDivide(DivideExpression expression)
		{
			VisitBinary(expression, base.VisitDivide);
		}

		protected override void VisitModulo(ModuloExpression expression)
		{
			VisitBinary(expression, base.VisitModulo);
		}

		protected override void VisitBitwiseAnd(BitwiseAndExpression expression)
		{
			VisitBinary(expression, base.VisitBitwiseAnd);
		}

		protected override void VisitBitwiseOr(BitwiseOrExpression expression)
		{
			VisitBinary(expression, base.VisitBitwiseOr);
		}

		protected override void VisitBitwiseXor(BitwiseXorExpression expression)
		{
			VisitBinary(expression, base.VisitBitwiseXor);
		}

		/// <summary>
		/// Caller-side inputs. Tables is filled by the caller before construction so that database
		/// column expressions can resolve their tables by name.
		/// </summary>
		public class Parameters : ObjectExpressionVisitor<ISqlOperand[]>.Parameters
		{
			public ProcessReaderParameters QueryParameters { get; set; }

			public ProcessInstancesTable InstancesTable { get; set; }

			public Func<string, ITypedExpression<ISqlExpression>> TranslateProperty { get; set; }

			public IDictionary<string, SqlTable> Tables { get; } = new Dictionary<string, SqlTable>();
		}

		/// <summary>
		/// A snapshot of the parameters taken when the builder is created. Tables is exposed
		/// read-only, and null parameters give an empty table map.
		/// </summary>
		private class VisitorState : ObjectExpressionVisitor<ISqlOperand[]>.VisitorState
		{
			public VisitorState(Parameters parameters = null)
				: base(parameters)
			{
				QueryParameters = parameters?.QueryParameters;
				InstancesTable = parameters?.InstancesTable;
				TranslateProperty = parameters?.TranslateProperty;
				Tables = parameters?.Tables.AsReadOnly() ?? Sequence.EmptyReadOnlyDictionary<string, SqlTable>();
			}

			public ProcessReaderParameters QueryParameters { get; }

			public ProcessInstancesTable InstancesTable { get; }

			public Func<string, ITypedExpression<ISqlExpression>> TranslateProperty { get; }

			public System.Collections.ObjectModel.ReadOnlyDictionary<string, SqlTable> Tables { get; }
		}
	}
}
