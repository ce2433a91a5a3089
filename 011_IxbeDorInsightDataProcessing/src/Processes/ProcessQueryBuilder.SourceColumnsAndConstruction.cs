/*
 * Builds the SQL for process time statistics. GetSourceBuilderBase makes a base select over the
 * source query with drill-down, translation, path, transition, step, time and ordinal columns,
 * keeping only the requested aliases. Other helpers add statistic and percentile-index columns and
 * find columns again by alias. Columns are identified only by the AliasPrefix set on their
 * expression, so WithAliasPrefix must run before GetColumn or GetColumns can find them.
 * GetTimeStatisticColumns looks up percentile index columns by the same aliases that
 * GetPercentileIndexColumns assigns. The constructor binds the project, parameters and process;
 * Build pages the query when paging is requested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DBCore.SqlLayer;
using ETimeInterval = IxbeDor.Insight.Common.TypeUtils.ETimeInterval;

namespace IxbeDor.Insight.DataProcessing.Processes {
	internal sealed partial class ProcessQueryBuilder {
		/// <summary>
		/// Each candidate column gets its alias prefix, and a column is selected only when it is
		/// non-null and its alias is in columnAliases. WithAliasPrefix changes the expressions
		/// passed in, so expressions held by parameters keep the new alias afterwards. Source,
		/// joins and the base where come from the inner query.
		/// </summary>
		private static SqlSelectBuilder GetSourceBuilderBase(TimeStatisticsParameters parameters, ISet<string> columnAliases) {
			if (parameters == null) {
				throw new ArgumentNullException(nameof(parameters));
			}
			if (columnAliases == null) {
				throw new ArgumentNullException(nameof(columnAliases));
			}
			QueryBuilderContext context = parameters.BuilderContext;
			ProcessQuery innerQuery = parameters.SourceQuery;

			ITypedExpression<ISqlExpression> drillDown    = WithAliasPrefix(parameters.DrillDown, DrillDownAlias);
			SqlColumn                        drillDownColumn = drillDown?.Expression as SqlColumn;
			// A translation is looked up only when the drill-down is a plain column, keyed by its
			// name; otherwise it stays null and the filter below drops it.
			ITypedExpression<ISqlExpression> translation  = WithAliasPrefix(drillDownColumn != null ? innerQuery.Translations.GetValueOrDefault(drillDownColumn.Name) : null, TranslationAlias);
			// When steps are excluded, the path is rebuilt through FilterPath before aliasing, and
			// the same expression feeds the path filter further down.
			ITypedExpression<ISqlExpression> path         = WithAliasPrefix(parameters.ExcludeSteps.Any() ? FilterPath(parameters.Path, parameters.ExcludeSteps) : parameters.Path, PathAlias);
			ITypedExpression<ISqlExpression> transition   = WithAliasPrefix(parameters.TransitionNumber, TransitionNumberAlias);
			SqlColumn                              column = context.Steps.Ordinal.Expression;
			// A new SqlColumn is built from the ordinal's parts so that setting its alias prefix
			// leaves the shared context.Steps.Ordinal column unchanged.
			ITypedExpression<ISqlExpression> ordinal      = WithAliasPrefix(new SqlColumn(column.Table, column.Name, column.Type, column.IsNullable, column.DefaultValue).Typed(context.Steps.Ordinal.Type), OrdinalAlias);
			// Time is the DateDiff at ETimeInterval.Second1 between interval start and end,
			// converted to float so later statistics work on fractional values.
			ITypedExpression<ISqlExpression> time         = WithAliasPrefix(SqlExtensions.DateDiff(ETimeInterval.Second1, parameters.IntervalStart.Expression, parameters.IntervalEnd.Expression).ToFloat().Typed(MetadataType.Float), TimeAlias);
			ITypedExpression<ISqlExpression> fromStep     = WithAliasPrefix(parameters.FromStep, FromStepAlias);
			ITypedExpression<ISqlExpression> toStep       = WithAliasPrefix(parameters.ToStep, ToStepAlias);
			// The cast assumes every remaining expression implements ISqlCode; order here fixes
			// the select order.
			IEnumerable<ITypedExpression<ISqlExpression>> selectItems = new[] { drillDown, translation, path, transition, fromStep, toStep, time, ordinal }.Where(item => item != null && columnAliases.Contains(((ISqlCode)item.Expression).AliasPrefix));

			SqlMathExpression where = innerQuery.Query.Where;
			// Collapsing keeps a row only when its step differs from the previous step or there is
			// no previous step, so consecutive repeats of one step count once.
			if (context.HasSteps && parameters.CollapsePath) {
				var      step         = context.Steps.Step;
				var      previousStep = context.Steps.PreviousStep;
				SqlMathExpression hasStepsFilter = new SqlMathExpression(step.Expression, SqlOperator.NotEqual, previousStep.Expression, SqlOperator.Or, previousStep.Expression, SqlOperator.IsNull);
				where                        = where.AndAdd(hasStepsFilter);
			}
			if (parameters.ExcludeSteps.Any()) {
				// Uses the aliased, filtered path; path is dereferenced without a null check here.
				SqlMathExpression emptyPathsFilter = parameters.DataBaseContext.GetEmptyPathFilter(path.Expression);
				where                              = where.AndAdd(emptyPathsFilter);
			}
			ReadOnlyCollection<ISqlOperand> whereItems = where.Items.ToReadOnlyList<ISqlOperand>();

			var builder = new SqlSelectBuilder { Source = innerQuery.Query.Source };
			builder.Items.Add(selectItems);
			builder.Joins.Add(innerQuery.Query.JoinedTables);
			builder.Where.Add(whereItems);
			return builder;
		}

		/// <summary>
		/// For each requested kind, the StatisticFunctions entry is invoked with the time column,
		/// the row-number column and, for percentile kinds, the index column found by alias; other
		/// kinds get a null index. Each result is aliased with the statistic's own alias.
		/// </summary>
		private static IEnumerable<ITypedExpression<ISqlExpression>> GetTimeStatisticColumns(ISet<TimeStatisticsKind> timeStatistics, Func<string, ITypedExpression<ISqlExpression>> getColumn) {
			if (timeStatistics == null) {
				throw new ArgumentNullException(nameof(timeStatistics));
			}
			if (getColumn == null) {
				throw new ArgumentNullException(nameof(getColumn));
			}

			ITypedExpression<ISqlExpression> time      = getColumn(TimeAlias);
			ITypedExpression<ISqlExpression> rowNumber = getColumn(RowNumberAlias);
			return (from kind in timeStatistics
					let columnAlias = GetStatisticIndexColumnAlias(kind)
					let indexColumn = columnAlias != null ? getColumn(columnAlias) : null
					let expression = StatisticFunctions[kind].Invoke(time, rowNumber, indexColumn)
					select WithAliasPrefix(expression, GetStatisticColumnAlias(kind)));
		}

		private static IEnumerable<ITypedExpression<ISqlExpression>> GetPercentileIndexColumns(ISet<TimeStatisticsKind> timeStatistics, ITypedExpression<ISqlExpression> countColumn) {
			if (timeStatistics == null) {
				throw new ArgumentNullException(nameof(timeStatistics));
			}

			// The index is p * (count - 1) + 1. For a percentile value p of 0.5 and a count of 5,
			// this gives 0.5 * 4 + 1 = 3, the middle of row numbers 1 to 5. Kinds without a
			// percentile value are skipped.
			return from kind in timeStatistics
				   let percentile = PercentileValues.GetValueOrNull(kind)
				   where percentile != null
				   let expression = SqlExtensions.Math(new SqlConstant(percentile), SqlExtensions.OpMultiply, SqlExtensions.OpLeftBracket, countColumn.Expression, SqlExtensions.OpSubtract, SqlExtensions.One, SqlExtensions.OpRightBracket, SqlExtensions.OpAdd, SqlExtensions.One).Typed(MetadataType.Float)
				   let alias = GetStatisticIndexColumnAlias(kind)
				   select WithAliasPrefix(expression, alias);
		}

		private static ITypedExpression<ISqlExpression> GetColumn(SqlSelectBuilder builder, string columnAlias) {
			if (builder == null) {
				throw new ArgumentNullException(nameof(builder));
			}
			// Returns the first item whose alias matches, or null when none does.
			return builder.Items.FirstOrDefault(item => ((ISqlCode)item.Expression).AliasPrefix == columnAlias);
		}

		private static IEnumerable<ITypedExpression<ISqlExpression>> GetColumns(SqlSelectBuilder builder, IEnumerable<string> columnAliases) {
			if (columnAliases == null) {
				throw new ArgumentNullException(nameof(columnAliases));
			}
			// Aliases with no matching item are skipped silently, and the order of columnAliases
			// is kept.
			return columnAliases.Select(column => new { column, result = GetColumn(builder, column) }).Where(a => a.result != null).Select(a => a.result);
		}

		/// <summary>
		/// Sets the alias on the expression itself and returns the same instance. Null input passes
		/// through, so optional columns can be aliased without checks.
		/// </summary>
		private static ITypedExpression<ISqlExpression> WithAliasPrefix(ITypedExpression<ISqlExpression> expression, string aliasPrefix) {
			if (expression?.Expression != null) {
				((ISqlCode)expression.Expression).AliasPrefix = aliasPrefix;
			}
			return expression;
		}

		/// <summary>
		/// Kinds without a listed alias yield null.
		/// </summary>
		private static string GetStatisticColumnAlias(TimeStatisticsKind kind) {
			switch (kind) {
				case TimeStatisticsKind.Min:
					return MinAlias;
				case TimeStatisticsKind.Max:
					return MaxAlias;
				case TimeStatisticsKind.Average:
					return AverageAlias;
				case TimeStatisticsKind.StdDev:
					return StdDevAlias;
				case TimeStatisticsKind.Median:
					return MedianAlias;
				case TimeStatisticsKind.Percentile75:
					return Percentile75Alias;
				case TimeStatisticsKind.Percentile90:
					return Percentile90Alias;
				default:
					return null;
			}
		}

		/// <summary>
		/// Only the median and the 75th and 90th percentile kinds have index columns; every other
		/// kind yields null.
		/// </summary>
		private static string GetStatisticIndexColumnAlias(TimeStatisticsKind kind) {
			switch (kind) {
				case TimeStatisticsKind.Median:
					return PercentileIndex50Alias;
				case TimeStatisticsKind.Percentile75:
					return PercentileIndex75Alias;
				case TimeStatisticsKind.Percentile90:
					return PercentileIndex90Alias;
				default:
					return null;
			}
		}

		private static SqlMathExpression StringIsNotEmpty(ISqlOperand operand) {
			return new SqlMathExpression(operand, SqlExtensions.OpNotEqual, SqlExtensions.EmptyString);
		}

		private static SqlMathExpression StringIsNotNull(ISqlOperand operand) {
			return new SqlMathExpression(operand, SqlExtensions.OpIsNotNull);
		}
		#region Construction
		/// <summary>
		/// The process is resolved once, from the project's processes by parameters.ObjectId.
		/// </summary>
		public ProcessQueryBuilder(Project project, ProcessReaderParameters parameters) {
			if (project == null) {
				throw new ArgumentNullException(nameof(project));
			}
			if (parameters == null) {
				throw new ArgumentNullException(nameof(parameters));
			}
			Project    = project;
			Parameters = parameters;
			Process    = Project.Processes[parameters.ObjectId];
		}
		#endregion Construction

		#region Properties
		public Project Project { get; }

		public ProcessReaderParameters Parameters { get; }

		/// <summary>
		///   Information about process being read.
		/// </summary>
		private Process Process { get; }
		#endregion Properties
		#region InitialProcessing
		/// <summary>
		/// A filter counts as in place only when it targets the same object as the reader
		/// parameters.
		/// </summary>
		private static bool CanApplyProcessFilterInplace(ProcessReaderParameters parameters, ProcessReaderParameters processFilter) {
			if (parameters == null) {
				throw new ArgumentNullException(nameof(parameters));
			}
			if (processFilter == null) {
				throw new ArgumentNullException(nameof(processFilter));
			}
			return parameters.ObjectId == processFilter.ObjectId;
		}

		private static IReadOnlyCollection<ProcessReaderParameters> GetProcessFilters(ProcessReaderParameters parameters, bool inplace) {
			// The first predicate keeps filters whose same-object test equals inplace, so true and
			// false split the filters between the two groups.
			return parameters.GetProcessFilters(inplace, item => CanApplyProcessFilterInplace(parameters, item) == inplace, item => CanApplyProcessFilterInplace(parameters, item));
		}

		private static ExpressionIndex GetAttributeExpression(QueryBuilderContext context, bool steps, string key) {
			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}
			// Step attributes are searched only when steps is true; instance attributes are the
			// fallback. A found attribute is added to the context and its index returned.
			if ((steps && context.Steps.Attributes.TryGetValue(key, out var attribute)) ||
				(context.Instances.Attributes.TryGetValue(key, out attribute))) {
				return context.AddColumn(attribute);
			}
			// A key found in neither table is an error, unlike properties below.
			throw new InvalidOperationException($"Attribute {key} is not found.");
		}

		private static ExpressionIndex GetPropertyExpression(QueryBuilderContext context, bool steps, string key) {
			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}

			ProcessTable sourceTable = steps ? context.Steps : context.Instances;
			// A missing property does not throw: a shadow copy of the SQL NULL constant, typed as
			// nullable string, is added instead.
			ITypedExpression<ISqlExpression> expression = sourceTable.Properties.GetValueOrDefault(key) ?? SqlExtensions.Null.ShadowCopy().Typed(MetadataType.NullableString);
			return context.AddColumn(expression);
		}

		public ProcessQuery Build(ProcessItemKind itemKind, ProcessQueryTables tables = null) {
			var (query, context) = BuildCore(itemKind, tables, true);
			// With paging, the order items move from the query to the paginator, and the paginated
			// query's Source is returned; otherwise the query is returned as built.
			if (!context.Parameters.Paging.IsEmpty) {
				// ToList copies the order before Clear, so the list given to the paginator is not
				// emptied.
				List<SqlOrderBy> order = query.Query.OrderItems.ToList();
				query.Query.OrderItems.Clear();
				IQueryPaginator<ProcessQuery> paginator = new ProcessQueryPaginator(query, order);
				return QueryPaginator.Paginate(paginator, context.Parameters.Paging, context.DatabaseType, true).Source;
			}
			return query;
		}
		#endregion InitialProcessing
	}
}
