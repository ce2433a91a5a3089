using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	/// <summary>
	/// Helps to build SQL statements for process query including process time analysis.
	/// </summary>
	internal sealed partial class ProcessQueryBuilder
	{
		#region SubQuery

		/// <summary>
		/// Represents subquery with typed resultset.
		/// </summary>
		private sealed partial class SubQuery
		{
			#region Constructors (1)

			/// <summary>
			/// Initializes a new instance of the <see cref="SubQuery"/> class with specify values.
			/// </summary>
			/// <param name="source">The source expression of subquery.</param>
			/// <param name="columns">The columns of subquery.</param>
			/// <param name="indexes">The column indexes of subquery.</param>
			/// <exception cref="T:System.ArgumentNullException">
			/// <para><paramref name="source"/> is <c>null</c>.</para>
			/// </exception>
			private SubQuery(SqlSelect source, IEnumerable<KeyValuePair<string, ITypedExpression<ISqlExpression>>> columns,
				IEnumerable<KeyValuePair<string, ExpressionIndex>> indexes)
			{
				// Columns and indexes are copied into read-only dictionaries here, so later
				// changes to the passed sequences do not affect this subquery.
				if (source == null)
					throw new ArgumentNullException("source");

				Source = source;
				Columns = columns.ToReadOnlyDictionary();
				Indexes = indexes.ToReadOnlyDictionary();
			}

			#endregion Constructors (1)
		}

		#endregion SubQuery

		#region MySqlContext

		/// <summary>
		/// Represents database context for build process query.
		/// </summary>
		private sealed class MySqlContext : IDataBaseContext
		{
			#region Constructors (1)

			/// <summary>
			/// A single generator per context keeps variable names unique across all subqueries
			/// built for one query.
			/// </summary>
			public MySqlContext(DBCore.NameGenerator variableNameGenerator)
			{
				if (variableNameGenerator == null)
					throw new ArgumentNullException(nameof(variableNameGenerator));

				VariableNameGenerator = variableNameGenerator;
			}

			#endregion Constructors (1)

			#region Properties (1)

			public DBCore.NameGenerator VariableNameGenerator { get; }

			#endregion Properties (1)

			#region Methods (5)

			public SubQuery BuildPercentileIndexQuery(TimeStatisticsParameters parameters)
			{
				if (parameters == null)
					throw new ArgumentNullException(nameof(parameters));

				// The source includes the time column because rows are numbered within each key
				// group in ascending time order; percentile positions are compared against this
				// number.
				var sourceBuilder = GetSourceBuilder(parameters, ProcessQueryBuilder.KeyColumnAliases.Append(TimeAlias).ToHashSet());
				// subquery counts row number of group of columns with equal values or transition path collapsed
				var keyColumns = GetColumns(sourceBuilder, ProcessQueryBuilder.KeyColumnAliases).ToList();
				var timeColumn = GetColumn(sourceBuilder, TimeAlias);
				var builder = WrapWithMySqlRowNumberColumn(sourceBuilder, keyColumns, new[] { timeColumn }, RowNumberAlias, VariableNameGenerator);
				
				// To get a query to obtaining percentiles we need the partition count and row number with the specific column set
				var partitionCountQuery = BuildPartitionCountQuery(parameters);
				var condition = new SqlMathExpression();

				// The join condition matches each key column with its partition count column by
				// alias prefix, null-safe, so a null key still finds its count row.
				foreach (var group in keyColumns.Select(item => TypedExpression.Alias(item, builder.Source)))
				{
					var otherColumn = partitionCountQuery.GetColumn(group.Expression.AliasPrefix);
					condition.AndAdd(SqlExtensions.Math(group.Expression, ProcessQueryBuilder.MySqlNullSafeEqual, otherColumn.Expression));
				}
				// Attention! perform cross join because we need this join cancel the restriction of where condition
				var percentileColumns = GetPercentileIndexColumns(parameters.TimeStatistics, partitionCountQuery.GetColumn(ProcessQueryBuilder.CountAlias));
				builder.Items.Add(percentileColumns);
				builder.Joins.Add(new SqlJoin(SqlJoin.CrossJoinType, partitionCountQuery.Source, condition));

				return SubQuery.Create(builder);
			}

			/// <summary>
			/// Builds the subquery with the row count of each group of key columns.
			/// </summary>
			/// <param name="parameters">The parameters of time statistics.</param>
			/// <returns>The <see cref="SubQuery"/> with key columns and count column.</returns>
			/// <exception cref="ArgumentNullException">
			/// <para><paramref name="parameters"/> is <c>null</c>.</para>
			/// </exception>
			private static SubQuery BuildPartitionCountQuery(TimeStatisticsParameters parameters)
			{
				if (parameters == null)
					throw new ArgumentNullException(nameof(parameters));

				var builder = GetSourceBuilder(parameters, ProcessQueryBuilder.KeyColumnAliases);
				var keyColumns = GetColumns(builder, ProcessQueryBuilder.KeyColumnAliases).ToList();
				var countColumn = ProcessQueryBuilder.WithAliasPrefix(TypedExpression.Typed<SqlFunction>(SqlExtensions.CountAll(), MetadataType.Int), ProcessQueryBuilder.CountAlias);

				builder.Items.Add(countColumn);
				builder.GroupBy.Add(keyColumns);

				return SubQuery.Create(builder);
			}

			public SqlSelectBuilder GetSourceBuilderFiltered(TimeStatisticsParameters parameters,
				ISet<string> columnAliases)
			{
				if (parameters == null)
					throw new ArgumentNullException(nameof(parameters));

				if (columnAliases == null)
					throw new ArgumentNullException(nameof(columnAliases));

				// Transition number is calculated by the row number over the ordinal of steps
				var sourceAliases = columnAliases.Except(new[] { TransitionNumberAlias }).ToList();
				var sourceBuilder = GetSourceBuilderBase(parameters, sourceAliases.Append(OrdinalAlias).ToHashSet());
				// Only requested aliases that are also key aliases partition the numbering; with
				// none of them, all rows are numbered in one sequence.
				var groupByColumns = GetColumns(sourceBuilder, sourceAliases.Where(item => ProcessQueryBuilder.KeyColumnAliases.Contains(item)));
				var ordinalColumn = GetColumn(sourceBuilder, OrdinalAlias);
				var subQuery = SubQuery.Create(WrapWithMySqlRowNumberColumn(sourceBuilder, groupByColumns, new[] { ordinalColumn }, TransitionNumberAlias, VariableNameGenerator));
				var resultBuilder = new SqlSelectBuilder { Source = subQuery.Source };

				// Distinct avoids selecting the same alias twice when a requested alias is also a
				// source alias.
				resultBuilder.Items.Add(subQuery.GetColumns(columnAliases.Concat(sourceAliases).Distinct()));

				return resultBuilder;
			}

			/// <summary>
			/// Builds and wraps the ROW_NUMBER window function with columns when the database where column not supported it.
			/// </summary>
			/// <param name="sourceBuilder">The source select builder.</param>
			/// <param name="groupByColumns">The columns group the result.</param>
			/// <param name="orderByColumns">The columns sort the result.</param>
			/// <param name="rowNumberColumnAlias">The alias of a row number column to append to result.</param>
			/// <param name="variableNameGenerator">The name generator to generate names of session variables.</param>
			/// <returns>The <see cref="SqlSelectBuilder"/> of result.</returns>
			/// <exception cref="ArgumentNullException">
			/// <para><paramref name="sourceBuilder"/> is <c>null</c>.</para>
			/// <para><paramref name="groupByColumns"/> is <c>null</c>.</para>
			/// <para><paramref name="orderByColumns"/> is <c>null</c>.</para>
			/// <para><paramref name="rowNumberColumnAlias"/> is <c>null</c> or empty.</para>
			/// <para><paramref name="variableNameGenerator"/> is <c>null</c>.</para>
			/// </exception>
			/// <remarks>
			/// <para>Original query:
			///	<code>
			///	-- group by columns: key_a, key_b, key_c
			///	-- order by columns: order_a, order_b
			///	SELECT key_a, key_b, key_c,
			///			order_a, order_b, row_number()over(partition by key_a, key_b, key_c order by order_a, order_b) as row_number
			///	FROM sourceTable
			///	</code>
			///	will be
			///	<code>
			///	SELECT key_a, key_b, key_c, order_a, order_b,
			///		@key_a:=key_a, @key_b:=key_b, @key_c:=key_c, @row as row_number
			///	FROM (
			///		SELECT key_a, key_b, key_c, order_a, order_b
			///		FROM sourceTable
			///		ORDER BY key_a, key_b, key_c, order_a, order_b
			///	) as [t]
			///	CROSS JOIN (SELECT @row:=0)
			///	WHERE (@row:=CASE WHEN @key_a <=> key_a and @key_b <=> key_b and @key_c <=> key_c THEN @row+1 ELSE 1 END) is not null
			///	</code>
			/// </para>
			/// </remarks>
			private static SqlSelectBuilder WrapWithMySqlRowNumberColumn(SqlSelectBuilder sourceBuilder,
				IEnumerable<ITypedExpression<ISqlExpression>> groupByColumns,
				IEnumerable<ITypedExpression<ISqlExpression>> orderByColumns, string rowNumberColumnAlias, DBCore.NameGenerator variableNameGenerator)
			{
				if (sourceBuilder == null)
					throw new ArgumentNullException(nameof(sourceBuilder));

				if (groupByColumns == null)
					throw new ArgumentNullException(nameof(groupByColumns));

				if (orderByColumns == null)
					throw new ArgumentNullException(nameof(orderByColumns));

				if (string.IsNullOrEmpty(rowNumberColumnAlias))
					throw new ArgumentNullException(nameof(rowNumberColumnAlias));

				if (variableNameGenerator == null)
					throw new ArgumentNullException(nameof(variableNameGenerator));

				// Variable for row number
				var rowVar = new SqlVariable(variableNameGenerator.GetName("row", false, false));
				var groupByColumnsCollection = groupByColumns.AsCollection();
				// the source builder to object to subquery: we will set the new order by items
				var orderByItems = groupByColumnsCollection
					.Concat(orderByColumns)
					.Select(item => new SqlOrderBy(item.Expression, SqlOrderByDirection.Ascending));

				// The order by items go on the inner select, not the outer one, because the
				// variables are evaluated in the order the outer query reads rows; without this
				// ordering, rows of one group would not be adjacent and numbering would restart at
				// random.
				sourceBuilder.OrderBy.Add(orderByItems);

				var subSelect = sourceBuilder.ToSqlSelect();
				var groupByVars = new List<ITypedExpression<SqlMathExpression>>();
				var groupByCondition = new SqlMathExpression();
				// Creates variables for each group by column
				var groupByVarInit = groupByColumnsCollection.Select(item => TypedExpression.Alias(item, subSelect));

				foreach (var item in groupByVarInit)
				{
					var groupByVar = new SqlVariable(variableNameGenerator.GetName(item.Expression.AliasPrefix, false, false));
					// The group variables are assigned in the select list, after the WHERE has
					// compared them, so each row compares against the previous row's values and
					// then overwrites them for the next row.
					groupByVars.Add(TypedExpression.Typed(SqlExtensions.Math(groupByVar, ProcessQueryBuilder.AssignOp, item.Expression), item.Type));
					// In case of the next group the variable don't be null and won't be changed
					groupByCondition.AndAdd(new SqlMathExpression(groupByVar, ProcessQueryBuilder.MySqlNullSafeEqual, item.Expression));
				}
				// Increment of row number variable
				var incrementCondition = SqlExtensions.Math(rowVar, SqlOperator.Add, SqlExtensions.One);
				// If conditions of row reset is false then increment else reset
				var incrementCase = new SqlCase(SqlExtensions.One, Pair.Create<ISqlExpression, ISqlExpression>(groupByCondition, incrementCondition));
				// Assignment inside CASE: if every group variable null-safe equals the current
				// value, the counter becomes @row+1, otherwise 1. Example: groups A,A,B give
				// 1,2,1.
				var rowVarAssign = SqlExtensions.Math(rowVar, ProcessQueryBuilder.AssignOp, incrementCase);
				// We have to update value returned by assignment
				var whereExp = new ISqlOperand[] { rowVarAssign, SqlOperator.IsNotNull };
				// To have value to split the group to the right number
				var rowNumber = ProcessQueryBuilder.WithAliasPrefix(TypedExpression.Typed(SqlExtensions.Math(rowVar), MetadataType.Int), rowNumberColumnAlias);
				// Sql query to reset row variable.
				// WARNING: each step of query requires a variable reset because MySql - is MySql and reuse variables is strictly forbidden.
				// SqlSelect object can create a plain SQL SELECT statement, SqlSelect return a SELECT statement only!
				var rowVarInitSql = new SqlSelect(null, new[] { SqlExtensions.Math(rowVar, ProcessQueryBuilder.AssignOp, SqlExtensions.Zero) });
				var resultBuilder = new SqlSelectBuilder { Source = subSelect };

				// Output is the source columns re-aliased to the subselect, then the group
				// variable assignments, then the row number, so the row number alias is always the
				// last column.
				resultBuilder.Items.Add(sourceBuilder.Items.Select(item => TypedExpression.Alias(item, subSelect)).Concat(groupByVars).Append(rowNumber));
				// Attention! perform Cross join instead of where condition because we need the query execut the reset immediatly before the resultset
				resultBuilder.Joins.Add(new SqlJoin(SqlJoin.CrossJoinType, rowVarInitSql, null, true));
				resultBuilder.Where.Add(whereExp);

				return resultBuilder;
			}

			public SqlMathExpression GetEmptyPathFilter(ISqlOperand path)
			{
				return ProcessQueryBuilder.StringIsNotEmpty(path);
			}

			#endregion Methods (5)
		}

		#endregion MySqlContext

		#region CommonContext

		/// <summary>
		/// Avoids MySql database context for build process query.
		/// </summary>
		private sealed partial class CommonContext : IDataBaseContext
		{
			#region Properties (1)

			private EDatabaseType DatabaseType { get; }

			#endregion Properties (1)

			#region Methods (3)

			public SubQuery BuildPercentileIndexQuery(TimeStatisticsParameters parameters)
			{
				if (parameters == null)
					throw new ArgumentNullException(nameof(parameters));

				var builder = GetSourceBuilder(parameters, ProcessQueryBuilder.KeyColumnAliases.Append(TimeAlias).ToHashSet());
				var groupColumns = GetColumns(builder, ProcessQueryBuilder.KeyColumnAliases).Select(item => item.Expression).ToArray();
				// The count is partitioned by the group columns, so every row carries the size of
				// its own key group, which the percentile index columns are derived from.
				var partitionCountColumn = TypedExpression.Typed(SqlExtensions.CountAll(groupColumns), MetadataType.Int);
				// If query calculates only a number of item the common query with group by will be enough
				var percentileIndexColumns = GetPercentileIndexColumns(parameters.TimeStatistics, partitionCountColumn).ToList();

				// Row number column required to find an interval of percentile
				if (percentileIndexColumns.Any())
				{
					// Row number is ordered by time ascending within each key group, so position n
					// matches the n-th shortest time.
					var timeColumn = TypedExpression.Typed<SqlFunction>(SqlExtensions.RowNumber(new SqlOrderBy(GetColumn(builder, TimeAlias).Expression, SqlOrderByDirection.Ascending), groupColumns), MetadataType.Int);
					var rowNumberColumn = ProcessQueryBuilder.WithAliasPrefix(timeColumn, RowNumberAlias);

					builder.Items.Add(rowNumberColumn);
					builder.Items.Add(percentileIndexColumns);
				}

				return SubQuery.Create(builder);
			}

			public SqlSelectBuilder GetSourceBuilderFiltered(TimeStatisticsParameters parameters,
				ISet<string> columnAliases)
			{
				if (parameters == null)
					throw new ArgumentNullException(nameof(parameters));

				if (columnAliases == null)
					throw new ArgumentNullException(nameof(columnAliases));

				// Building new source for builder from parameters
				var subQuery = SubQuery.Create(GetSourceBuilderBase(parameters, columnAliases));
				var resultBuilder = new SqlSelectBuilder { Source = subQuery.Source };

				resultBuilder.Items.Add(subQuery.GetColumns(columnAliases));

				return resultBuilder;
			}

			public SqlMathExpression GetEmptyPathFilter(ISqlOperand path)
			{
				// SQLite gets a null check on the path instead of the non-empty string check used
				// by the other databases.
				return DatabaseType == EDatabaseType.SQLite
					? StringIsNotNull(path)
					: StringIsNotEmpty(path);
			}

			#endregion Methods (3)
		}

		#endregion CommonContext

		#region TimeStatisticsParameters

		/// <summary>
		/// Represents inner data about time statistics.
		/// </summary>
		private sealed class TimeStatisticsParameters
		{
			#region Constructors (1)

			public TimeStatisticsParameters(QueryBuilderContext builderContext)
			{
				if (builderContext == null)
					throw new ArgumentNullException(nameof(builderContext));

				BuilderContext = builderContext;
				ExcludeSteps = new HashSet<int>();
				TimeStatistics = new HashSet<TimeStatisticsKind>();
				// Only MySQL gets the session variable context; every other database type uses
				// window functions via the common context.
				DataBaseContext = BuilderContext.DatabaseType == EDatabaseType.MySql5
					? new MySqlContext(new DBCore.NameGenerator(null, null, null, 0, 0, 1, false, null, null, null))
					: (IDataBaseContext)new CommonContext(BuilderContext.DatabaseType);
			}

			#endregion Constructors (1)

			#region Properties (10)

			/// <summary>
			/// Gets or sets a value indicating whether a source query will analysed as joint transition steps
			/// </summary>
			public bool CollapsePath { get; set; }

			/// <summary>
			/// Gets list of ordinal of steps to exclude from query.
			/// </summary>
			public HashSet<int> ExcludeSteps { get; }

			/// <summary>
			/// Gets parameters context of query builder.
			/// </summary>
			public QueryBuilderContext BuilderContext { get; }

			/// <summary>
			/// Gets or sets source process query to time statistics.
			/// </summary>
			public ProcessQuery SourceQuery { get; set; }

			/// <summary>
			/// Gets or sets source DrillDown.
			/// </summary>
			public ITypedExpression<ISqlExpression> DrillDown { get; set; }

			/// <summary>
			/// Gets or sets source Path.
			/// </summary>
			public ITypedExpression<ISqlExpression> Path { get; set; }
			/// <summary>
			/// Gets or sets source TransitionNumber.
			/// </summary>
			public ITypedExpression<ISqlExpression> TransitionNumber { get; set; }

			/// <summary>
			/// Gets or sets source FromStep.
			/// </summary>
			public ITypedExpression<ISqlExpression> FromStep { get; set; }

			/// <summary>
			/// Gets or sets source ToStep.
			/// </summary>
			public ITypedExpression<ISqlExpression> ToStep { get; set; }

			/// <summary>
			/// Gets or sets interval start time.
			/// </summary>
			public ITypedExpression<ISqlExpression> IntervalStart { get; set; }

			/// <summary>
			/// Gets or sets interval end time.
			/// </summary>
			public ITypedExpression<ISqlExpression> IntervalEnd { get; set; }

			/// <summary>
			/// Gets flags of statistics kinds that requeried to build query.
			/// </summary>
			public HashSet<TimeStatisticsKind> TimeStatistics { get; }

			#endregion Properties (10)

			/// <summary>
			/// Gets a value indicating whether a source query will analysed with subquery.
			/// </summary>
			public bool IsNeedSubquery => PercentileValues.Keys.Any(key => TimeStatistics.Contains(key)) || ExcludeSteps.Any() || CollapsePath;

			/// <summary>
			/// Gets database context to provide filtering and grouping in sub query.
			/// </summary>
			/// <remarks>
			/// MySql does not have window function so sub query uses simple aggregation functions and filtering in subquery.
			/// </remarks>
			public IDataBaseContext DataBaseContext { get; }
		}

		#endregion TimeStatisticsParameters

		#region TimeStatisticsQuery

		/// <summary>
		/// Represents inner prepated data for process time statitics query.
		/// </summary>
		private sealed class TimeStatisticsQuery
		{
			#region Indexes (7)

			/// <summary>
			/// Gets or sets index of DrillDown column.
			/// </summary>
			public ExpressionIndex DrillDownIndex { get; set; }

			/// <summary>
			/// Gets or sets index of translation column.
			/// </summary>
			public ExpressionIndex TranslationIndex { get; set; }

			/// <summary>
			/// Gets or sets index of Path column.
			/// </summary>
			public ExpressionIndex PathIndex { get; set; }

			/// <summary>
			/// Gets or sets index of TransitionNumber column.
			/// </summary>
			public ExpressionIndex TransitionIndex { get; set; }

			/// <summary>
			/// Gets or sets index of FromStep column.
			/// </summary>
			public ExpressionIndex FromStepIndex { get; set; }

			/// <summary>
			/// Gets or sets index of ToStep column.
			/// </summary>
			public ExpressionIndex ToStepIndex { get; set; }

			/// <summary>
			/// Gets or sets index of AbsoluteFrequency indicator.
			/// </summary>
			public ExpressionIndex CountAllIndex { get; set; }

			#endregion Indexes (7)

			#region Constructors (1)

			public TimeStatisticsQuery()
			{
				StatisticIndexes = new Dictionary<TimeStatisticsKind, ExpressionIndex>();
			}

			#endregion Constructors (1)

			#region Properties (2)

			/// <summary>
			/// Gets or sets SqlSelect to execute SQL.
			/// </summary>
			public SqlSelect Select { get; set; }

			/// <summary>
			/// Gets indexes of statistic indicators.
			/// </summary>
			public Dictionary<TimeStatisticsKind, ExpressionIndex> StatisticIndexes { get; }

			#endregion Properties (2)
		}

		#endregion TimeStatisticsQuery
	}
}
