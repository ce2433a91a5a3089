/*
 * Joins the row sets loaded for a DB mapping, filters the joined rows and turns them into output
 * rows through extractors supplied by the caller. Join walks the plan's items and folds each
 * item's row sets pairwise through RowSetsJoiner. Each join condition is compiled into a two-row
 * predicate. When the configuration allows it and the condition is a single equality, a hash-join
 * plan with a key function for each side is built as well. Mapping filters are compiled from
 * statement trees into expression lambdas that read rows by field position, and the rows of all
 * root sources are concatenated and optionally deduplicated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.KPITypeData;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;

namespace Ixbedor.Insight.Node
{
	/// <summary>
	/// Holds only the project. Each Join call keeps its working state in locals.
	/// </summary>
	internal sealed class DbMappingSourcesJoiner
	{
		public DbMappingSourcesJoiner(Project project)
		{
			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			this.Project = project;
		}

		/// <summary>
		/// Passed to StatementExpressionVisitor and TreeOperandsBuilder whenever a condition is
		/// compiled.
		/// </summary>
		private Project Project
		{
			get;
			set;
		}

		/// <summary>
		/// rowSets is read by one running counter across all items, so it must list the row sets in
		/// the same order as the join items of plan.Items, item by item. Each tuple goes to
		/// RowSetsPart.Create unchanged. One joined part is produced per item, and part n is paired
		/// with RootSources[n]. The return holds the first root source's extractor, which is null
		/// if the plan has no items, and the rows of all root sources.
		/// </summary>
		public Tuple<NodeOnDemandRowExtractor, IList<ItemCollection<object>>> Join
		(
			DbMappingJoinPlan plan, 
			IList<Tuple<string, IList<string>, IList<ItemCollection<object>>>> rowSets, 
			Func<RowSetsMapping<string, string>, DBMappingSourceBase, NodeOnDemandRowExtractor> createExtractor, 
			LogWriter log)
		{
			if (plan == null)
			{
				throw new ArgumentNullException(nameof(plan));
			}

			if (rowSets == null)
			{
				throw new ArgumentNullException(nameof(rowSets));
			}

			var i = 0;
			var resultRowSetsPartList = new List<RowSetsPart<string, string>>();
			// Aliases joined so far in the current item. It is reset for each item, so filters are
			// matched only against one join chain.
			var sources = new HashSet<string>();
			foreach (var item in plan.Items)
			{
				RowSetsPart<string, string> currentPart = null;
				sources.Clear();
				foreach (var joinItem in item)
				{
					sources.Add(joinItem.Alias);
					var rowsParList = rowSets[i++];
					var joinWith = RowSetsPart<string, string>.Create(rowsParList.Item1, rowsParList.Item2, rowsParList.Item3);

					// The first row set of an item has nothing to join with and becomes the
					// accumulator.
					if (currentPart == null)
					{
						currentPart = joinWith;
						continue;
					}

					var joinCondition = joinItem.JoinCondition;
					if (plan.MappingFilters.Any())
					{
						// A filter over several sources is ANDed into the join condition once all
						// of its sources have been joined. With aliases A, B and C joined in turn
						// and a list holding only a filter on {A, C}, it matches at C's step, not
						// B's. Only the first matching filter in list order is used. Single-source
						// filters never match here.
						var matchFilter = plan.MappingFilters
							.FirstOrDefault(mappingFilter => mappingFilter.Sources.Count > 1 && sources.IsSupersetOf(mappingFilter.Sources));
						if (matchFilter != null)
						{
							var filter = new MathExpression(matchFilter.Operands);
							joinCondition = new MathExpression(
								new List<BaseExpressionElement>
								{
									joinCondition,
									new Operator(EOperatorType.And),
									filter
								});
						}
					}

					var joinConditionPlan = CreateJoinConditionPlan(plan.Document, joinCondition, currentPart, joinWith);
					currentPart = RowSetsJoiner.Join(currentPart, joinWith, joinConditionPlan, joinItem.JoinType, log);
				}

				resultRowSetsPartList.Add(currentPart);
			}

			var res = new List<ItemCollection<object>>();
			NodeOnDemandRowExtractor firstExtractor = null;
			for (var index = 0; index < resultRowSetsPartList.Count; index++)
			{
				var resultRowSetsPart = resultRowSetsPartList[index];
				// Parts were added in plan order, so index n relates to the nth root source.
				var rootSource = plan.Document.DBMapping.RootSources[index];

				var rawMapping = new RowSetsMapping<string, string>(resultRowSetsPart.Links);
				var names = rootSource
					.Sources(true)
					.Select(item => item.AliasOrName)
					.ToHashSet();
				// Every filter whose sources all lie among this root source's aliases or names is
				// combined with And operators into one expression.
				var expression = new MathExpression(plan.MappingFilters
					.Where(filterPart => names.IsSupersetOf(filterPart.Sources))
					.Select(filterPart => filterPart.Operands)
					.JoinMany(new Operator(EOperatorType.And)));

				var rows = new List<ItemCollection<object>>();
				// With no applicable filter, every joined row passes through unchanged.
				if (!expression.IsNullOrEmpty())
				{
					var filterRawMapping = new RowSetsMapping<string, string>(resultRowSetsPart.Links);
					var filterFunc = CreateFilter(plan.Document, expression, filterRawMapping);
					var filteredItems = resultRowSetsPart
						.GetRows()
						.Where(item => filterFunc(item));
					rows.AddRange(filteredItems);
				}
				else
				{
					rows.AddRange(resultRowSetsPart.GetRows());	
				}

				var extractor = createExtractor(rawMapping, rootSource);
				var newRowCollection = extractor.Extract(rows);
				// Every extractor processes its own rows, but only the first one is returned.
				firstExtractor = firstExtractor ?? extractor;
				res.AddRange(newRowCollection);
			}

			// Rows are compared element by element with the dimension equality comparer across all
			// root sources together. Distinct keeps the first occurrence.
			if (plan.Document.DBMapping.Distinct)
			{
				var rowsComparer = Comparers.Collection(DimensionComparers.GetEqualityComparer<object>());
				var itemCollectionComparer = Comparers.Create<ItemCollection<object>>(
					(f, s) => rowsComparer.Equals(f, s),
					item => rowsComparer.GetHashCode(item));

				res = res.Distinct(itemCollectionComparer).ToList();
			}

			var result = new Tuple<NodeOnDemandRowExtractor, IList<ItemCollection<object>>>(firstExtractor, res);

			return result;
		}

		/// <summary>
		/// The generic predicate is always built. The hash plan replaces it only when
		/// NodeConfiguration.UseHashJoin is set and the condition has a hashable shape. Otherwise
		/// the plan carries the predicate with no key functions.
		/// </summary>
		private JoinConditionPlan<RowSetsPartRow<string, string>> CreateJoinConditionPlan(
			IDBMappingDocument document,
			BaseStatement condition,
			RowSetsPart<string, string> first,
			RowSetsPart<string, string> second)
		{
			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			if (first == null)
			{
				throw new ArgumentNullException(nameof(first));
			}

			if (second == null)
			{
				throw new ArgumentNullException(nameof(second));
			}

			var predicate = this.CreatePredicat(document, condition, first, second);
			if (NodeConfiguration.UseHashJoin)
			{
				var plan = this.TryCreateHashJoinPlan(document, condition, first, second, predicate);
				if (plan != null)
				{
					return plan;
				}
			}

			return new JoinConditionPlan<RowSetsPartRow<string, string>>(predicate, null, null);
		}

		/// <summary>
		/// Compiles the condition into a delegate over one joined row. Each field operand becomes
		/// row[index], where index is mapping.Index for the operand's alias and field id. The value
		/// is cast to the runtime type of the field found in the DB mapping, so operators work on
		/// typed values. A field at position 3 therefore becomes (T)row[3].
		/// </summary>
		private Func<ItemCollection<object>, bool> CreateFilter(
			IDBMappingDocument document,
			BaseStatement condition,
			RowSetsMapping<string, string> mapping)
		{
			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			if (condition == null)
			{
				throw new ArgumentNullException(nameof(condition));
			}

			if (mapping == null)
			{
				throw new ArgumentNullException(nameof(mapping));
			}

			var rowType = typeof(ItemCollection<object>);
			var rowParameter = Expression.Parameter(rowType, "row");
			// Item is the default name of a C# indexer, and Expression.MakeIndex needs its
			// PropertyInfo.
			var indexProp = rowType.GetProperty("Item");

			Func<FieldOperand, Expression> visit = fieldOperand =>
			{
				var field = document.DBMapping.FindField(fieldOperand.TableAlias, fieldOperand.FieldId);
				var arrayIndex = mapping.Index(fieldOperand.TableAlias, fieldOperand.FieldId);
				var arrayAccess = Expression.MakeIndex(
					rowParameter,
					indexProp,
					new[] { Expression.Constant(arrayIndex, typeof(int)) });

				// A field whose type value is absent falls back to the default of that type.
				Type targetType = field.Item1.Type.GetValueOrDefault().GetRuntimeType(false);

				return Expression.Convert(arrayAccess, targetType);
			};

			var body = StatementExpressionVisitor.VisitStatement(this.Project, null, condition, visit);

			// The visitor's body is converted to bool to fit the delegate signature.
			var lambda = Expression.Lambda<Func<ItemCollection<object>, bool>>(
				Expression.Convert(body, typeof(bool)),
				rowParameter);

			return lambda.Compile();
		}

		/// <summary>
		/// Compiles the condition into a predicate over one row from each side. getValue reads a
		/// field from the first row if it holds the field's alias, otherwise from the second. This
		/// lets the condition name either side's fields in any order.
		/// </summary>
		private Func<RowSetsPartRow<string, string>, RowSetsPartRow<string, string>, bool> CreatePredicat(
			IDBMappingDocument document,
			BaseStatement condition,
			RowSetsPart<string, string> first,
			RowSetsPart<string, string> second)
		{
			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			if (condition == null)
			{
				throw new ArgumentNullException(nameof(condition));
			}

			if (first == null)
			{
				throw new ArgumentNullException(nameof(first));
			}

			if (second == null)
			{
				throw new ArgumentNullException(nameof(second));
			}

			var rowType = typeof(RowSetsPartRow<string, string>);
			var firstPart = Expression.Parameter(rowType, "firstPart");
			var secondPart = Expression.Parameter(rowType, "secondPart");

			Expression<Func<RowSetsPartRow<string, string>, RowSetsPartRow<string, string>, FieldOperand, object>> getValue =
			(f, s, field) => f.HasSource(field.TableAlias) ? f.GetField(field.TableAlias, field.FieldId) : s.GetField(field.TableAlias, field.FieldId);

			Func<FieldOperand, Expression> visit = fieldOperand =>
			{
				var field = document.DBMapping.FindField(fieldOperand.TableAlias, fieldOperand.FieldId);
				// The operand is embedded as a constant so getValue can read its alias and field
				// id when the predicate runs.
				var fieldExpression = Expression.Constant(fieldOperand);
				var invocation = Expression.Invoke(getValue, firstPart, secondPart, fieldExpression);

				Type targetType = field.Item1.Type.GetValueOrDefault().GetRuntimeType(false);

				return Expression.Convert(invocation, targetType);
			};

			var body = StatementExpressionVisitor.VisitStatement(this.Project, null, condition, visit);

			var lambda = Expression.Lambda<Func<RowSetsPartRow<string, string>, RowSetsPartRow<string, string>, bool>>(
				Expression.Convert(body, typeof(bool)),
				firstPart,
				secondPart);

			return lambda.Compile();
		}

		/// <summary>
		/// Returns null, which makes the caller use the predicate alone, unless the condition tree
		/// is one Equal whose children are all operands. Each part must also have exactly one of
		/// those operands referring to its fields. For A.x = B.y, with part1 holding A and part2
		/// holding B, the keys are A.x and B.y. For A.x = A.y, part2 gets none and null is
		/// returned.
		/// </summary>
		private JoinConditionPlan<RowSetsPartRow<string, string>> TryCreateHashJoinPlan(
			IDBMappingDocument document,
			BaseStatement condition,
			RowSetsPart<string, string> part1,
			RowSetsPart<string, string> part2,
			Func<RowSetsPartRow<string, string>, RowSetsPartRow<string, string>, bool> predicate)
		{
			var match = new StatementDivider.TreeOperandsBuilder(this.Project);
			var rootNode = match.Build(condition);

			if (rootNode.Operator.OperatorType != EOperatorType.Equal ||
				!rootNode.Child.All(ch => ch.IsOperand))
			{
				return null;
			}

			var keys = new Dictionary<RowSetsPart<string, string>, IReadOnlyList<BaseOperand>>();
			// An operand belongs to a part if any field it uses is present in that part's Links,
			// looked up first by alias and then by field id.
			foreach (var joinPart in new[] { part1, part2 })
			{
				var operands = rootNode
					.Child
					.Where(expressionNode =>
						FieldsUsedIn(expressionNode.Operand)
							.Any(fieldOperand =>
							{
								ReadOnlyDictionary<string, int> links;
								return joinPart.Links.TryGetValue(fieldOperand.TableAlias, out links) &&
									links.ContainsKey(fieldOperand.FieldId);
							}))
					.Select(operandNode => operandNode.Operand)
					.ToReadOnlyList();

				keys.Add(joinPart, operands);
			}

			if (keys.Values.Any(operands => operands.Count != 1))
			{
				return null;
			}

			Expression<Func<RowSetsPartRow<string, string>, FieldOperand, object>> getRowFieldValue =
			(row, field) => row.GetField(field.TableAlias, field.FieldId);

			var rowParam = Expression.Parameter(typeof(RowSetsPartRow<string, string>), "row");
			Func<FieldOperand, Expression> fieldOperandVisit = fieldOperand =>
			{
				var field = document.DBMapping.FindField(fieldOperand.TableAlias, fieldOperand.FieldId);
				var fieldExpression = Expression.Constant(fieldOperand);
				var body = Expression.Invoke(getRowFieldValue, rowParam, fieldExpression);

				Type targetType = field.Item1.Type.GetValueOrDefault().GetRuntimeType(false);

				return Expression.Convert(body, targetType);
			};

			// This lookup uses static and non-public flags. Renaming GetNullableHashCode or
			// changing its visibility or static modifier makes GetMethod return null.
			var getNullableHashCodeMethod = 
				typeof(DbMappingSourcesJoiner).GetMethod(nameof(GetNullableHashCode), BindingFlags.Static | BindingFlags.NonPublic);
			// For each part, the key operand becomes an expression that reads the row. That
			// expression is boxed to object, hashed through GetNullableHashCode and compiled into
			// a row-to-hash function.
			var getPartHashCode = keys.Select(part => new { part, operand = part.Value.First() })
				.Select(a => new
				{
					a,
					expr = StatementExpressionVisitor.VisitOperand(this.Project, null, a.operand, fieldOperandVisit)
				})
				.Select(a => new
				{
					a,
					boxed = Expression.Convert(a.expr, typeof(object))
				})
				.Select(a => new
				{
					a,
					hash = Expression.Call(getNullableHashCodeMethod, a.boxed)
				})
				.Select(a => Expression.Lambda<Func<RowSetsPartRow<string, string>, int?>>(a.hash, rowParam).Compile())
				.ToArray();

			// The predicate is kept alongside the key functions. Entry 0 comes from part1's key
			// and entry 1 from part2's, in the order the dictionary was filled.
			var plan = new JoinConditionPlan<RowSetsPartRow<string, string>>(
				predicate,
				part => getPartHashCode[0](part),
				part => getPartHashCode[1](part));

			return plan;
		}

		/// <summary>
		/// A null key value yields a null hash instead of a number.
		/// </summary>
		private static int? GetNullableHashCode(object keyValue)
		{
			return keyValue == null ? null : (int?)keyValue.GetHashCode();
		}

		/// <summary>
		/// Collects the field operands found anywhere in the operand's tree. TableFieldComparer
		/// makes a field that appears twice count once.
		/// </summary>
		private static IEnumerable<FieldOperand> FieldsUsedIn(BaseOperand expression)
		{
			var result = new HashSet<FieldOperand>(FieldOperand.TableFieldComparer);
			new StatementVisitor
			{
				EventOperandAction = fieldOperand =>
				{
					result.Add(fieldOperand);
				}
			}.Visit(expression);

			return result;
		}
	}
}
