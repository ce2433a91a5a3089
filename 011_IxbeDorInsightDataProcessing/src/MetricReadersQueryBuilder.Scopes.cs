/*
 * Small nested classes that each hold the context one step of building a metric reader query
 * needs, so their methods can be passed to LINQ queries and callbacks. The join scopes build
 * inner-join ON clauses by equating each requested drill-down column to the first column already
 * seen for it. The operand scope turns derived-metric operand ids into SQL, recursing through
 * derived statements. The translation join scope joins translation tables into a result query and
 * adds translated columns, group-by entries and filters. The remaining scopes choose and copy
 * results for filters and supply context for time grouping, translation filters and reuse of a
 * join's translation. Callers set the public fields before calling the methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing {
    internal sealed partial class MetricReadersQueryBuilder {

        private sealed partial class JoinConditionScope {
            /// <summary>
            /// Shared across joins: the first column recorded for a drill-down becomes the origin
            /// that every later table's column for it is equated to.
            /// </summary>
            public DrillDownDictionary<ITypedExpression<SqlColumn>> columns;
            public JoinDrillDownsScope drillDownsScope;

            /// <summary>
            /// Returns the equality between this column and the earlier column for the same
            /// drill-down. When none exists yet, the pair is recorded and null is returned, so the
            /// first table to supply a drill-down adds no condition. Example: tables A then B both
            /// carry drill-down D; A's column is stored, and B yields B.D = A.D.
            /// </summary>
            internal ISqlOperand[] GetJoinedCondition(KeyValuePair<ColumnDrillDown, ITypedExpression<SqlColumn>> pair) {
                if (columns.TryGetValue(pair.Key, out var origin)) {
                    return drillDownsScope.builder.GetEqualsCondition(pair.Key.Key, pair.Value.Expression, origin.Expression);
                }

                // Adding here is a side effect of evaluating GetJoinPart's query, so the map
                // changes only when that query is enumerated.
                columns.Add(pair);
                return null;
            }

            /// <summary>
            /// Walks the requested drill-downs in order, skips those the joined result lacks, and
            /// ANDs the remaining conditions into an inner join on result.Table. The query is lazy
            /// and runs at ToArray, and each run records new columns that later joins will match
            /// against.
            /// </summary>
            internal SqlJoin GetJoinPart(MetricResult result, DrillDownDictionary<ITypedExpression<SqlColumn>> joinColumns) {
                var onPart = from column in drillDownsScope.queryDrillDowns
                    let condition = (origin: column, column: joinColumns.GetValueOrDefault(column))
                    where condition.column != null
                    let joinCondition = GetJoinedCondition(Pair.Create(condition.origin, condition.column))
                    where joinCondition != null
                    select joinCondition;

                return new SqlJoin(
                    SqlJoinType.Inner, result.Table,
                    SqlExtensions.Math(Sequence.JoinMany(onPart, SqlOperator.And).ToArray()), false);
            }
        }

        /// <summary>
        /// The builder and the requested drill-downs shared by the join conditions of one join.
        /// </summary>
        private sealed class JoinDrillDownsScope {
            public MetricReadersQueryBuilder builder;
            public IEnumerable<ColumnDrillDown> queryDrillDowns;
        }

        private sealed class MetricOperandScope {
            /// <summary>
            /// Expressions for non-derived metrics; a key missing here yields null rather than an
            /// error.
            /// </summary>
            public Dictionary<MetricResultKey, ITypedExpression<ISqlExpression>> results;
            public MetricReadersQueryBuilder builder;
            /// <summary>
            /// Maps operand ids found in derived statements to the result keys they refer to.
            /// </summary>
            public Dictionary<Guid, MetricResultKey> operandKeys;

            /// <summary>
            /// The cast assumes a derived metric, which GetMetricExpression ensures by calling this
            /// only for MetricKind.Derived. Operands are resolved through GetMetricOperandValue,
            /// which re-enters here when an operand is itself derived. The result is typed as the
            /// nullable form of the metric's result type.
            /// </summary>
            internal ITypedExpression<ISqlExpression> GetDerivedMetricExpression(MetricResultKey key)
            {
                var derivedStatement = DerivedStatementPreparer.Prepare(((IxbeDor.Insight.DataDefs.DocumentModels.DerivedMetric)key.Metric).Statement);
                var expression = QueryStatementVisitor.VisitDerivedMetricStatement(builder.Project, builder.Parameters.Locale,
                    derivedStatement, GetMetricOperandValue, builder.Parameters.ParameterValues);

                return expression.Typed(MetadataType.Nullable(MetricExtensions.ResultType(key.Metric), null));
            }

            internal ITypedExpression<ISqlExpression> GetMetricExpression(MetricResultKey key) {
                return key.Kind != MetricKind.Derived
                    ? results.GetValueOrDefault(key)
                    : GetDerivedMetricExpression(key);
            }

            /// <summary>
            /// An unknown operand id throws. A known non-derived key without a stored expression
            /// returns null.
            /// </summary>
            internal ISqlCode GetMetricOperandValue(Guid operandId) {
                var key = operandKeys.GetValueOrDefault(operandId);
                if (key == null) {
                    throw new ArgumentException($"{nameof(MetricResultKey)} for operand '{operandId}' is not found.", nameof(operandId));
                }

                return GetMetricExpression(key)?.Expression;
            }
        }

        private sealed class TranslationJoinScope {
            public MetricMultiQuery resultQuery;
            /// <summary>
            /// Set once GetJoinedQuery actually appends a translation join.
            /// </summary>
            public bool applied;
            public MetricReadersQueryBuilder builder;
            /// <summary>
            /// Together with IsShowAllDimensionValues this chooses a left join with coalescing. It
            /// also stops AddColumn from adding translated values to GROUP BY.
            /// </summary>
            public bool nulls;
            /// <summary>
            /// Called by AddColumn(ReaderColumn) to obtain the translation query and drill-down
            /// expression. Null means nothing is added.
            /// </summary>
            public Func<ReaderColumn, Tuple<ITranslationQuery<ISqlQuery>, ITypedExpression<ISqlExpression>>> join;
            public bool hasGroupBy;
            /// <summary>
            /// Called by AddColumn(column, action); its result is passed to the action only when it
            /// is not null.
            /// </summary>
            public Func<ReaderColumn, ITypedExpression<ISqlExpression>> add;

            /// <summary>
            /// A drill-down column maps to itself. A named aggregation over a translation table
            /// maps to the dimension drill-down whose DimensionId equals its name. Any other column
            /// maps to the first drill-down with the same translation source and object id, and two
            /// missing translations count as equal. The result is null when nothing matches.
            /// </summary>
            internal ColumnDrillDown GetColumnDrillDown(ReaderColumn column) {
                if (column is ColumnDrillDown static_ColumnDrillDown)
                {
                    return static_ColumnDrillDown;
                }

                var drillDowns = resultQuery.Source.DrillDowns.Keys;
                if (!string.IsNullOrEmpty(column.Name)) {
                    if (column is ColumnAggregation aggregation && QueryExtensions.IsTranslationTable(aggregation)) {
                        return drillDowns.FirstOrDefault(item => item.Key.IsDimension && item.Key.DimensionId == aggregation.Name);
                    }
                }

                return drillDowns.FirstOrDefault(item => item.Translation?.Source == column.Translation?.Source &&
                    item.Translation?.ObjectId == column.Translation?.ObjectId);
            }

            internal Tuple<DrillDownKey, ObjectId?> GetColumnKey(ReaderColumn column) {
                var columnDrillDown = GetColumnDrillDown(column);
                // When no drill-down is found, the key part falls back to the default
                // DrillDownKey.
                return Tuple.Create(columnDrillDown?.Key ?? default, column.Translation?.ObjectId);
            }

            /// <summary>
            /// Returns null when the column has no drill-down, no translation, or no source
            /// expression for that drill-down. Otherwise it joins the translation table on
            /// drill-down expression = translation value.
            /// </summary>
            internal Tuple<ITranslationQuery<ISqlQuery>, ITypedExpression<ISqlExpression>> GetJoinedQuery(ReaderColumn column) {
                var columnDrillDown = GetColumnDrillDown(column);
                if (columnDrillDown == null || !QueryExtensions.HasTranslation(column) ||
                    !resultQuery.Source.DrillDowns.TryGetValue(columnDrillDown, out var expression)) {
                    return null;
                }

                applied = true;

                var scope = builder.GetTranslationTableQuery(column, null);

                var join = SqlExtensions.Math(new ISqlOperand[] { expression.Expression, SqlExtensions.OpEqual, scope.Value.Expression });

                // A left join is used only when nulls are wanted and the dimension shows all
                // values, so rows without a translation survive the join.
                var nullable = nulls && builder.IsShowAllDimensionValues(column);
                var joinMode = nullable ? SqlJoinType.Left : SqlJoinType.Inner;
                resultQuery.Select.AppendJoin(scope.Source, joinMode, join);
                if (nullable) {
                    // Each select column that is the drill-down expression itself is replaced by
                    // COALESCE(translation value, original), so unmatched rows keep the raw value.
                    // The column map is updated to match, and the source map is updated only if it
                    // still holds the original expression.
                    for (int i = 0; i < resultQuery.Select.Columns.Count; i++) {
                        var value = resultQuery.Select.Columns[i];

                        if (value != expression.Expression)continue;

                        var valueType = MetadataType.ResultOf(scope.Value.Type, expression.Type);
                        var typedExpression = SqlExtensions.Coalesce(new[] { scope.Value.Expression, value }).Typed(valueType);
                        resultQuery.Select.Columns[i] = typedExpression.Expression;
                        resultQuery.Columns.DrillDowns[columnDrillDown] = typedExpression;
                        if (resultQuery.Source.DrillDowns[columnDrillDown].Expression == value) {
                            resultQuery.Source.DrillDowns[columnDrillDown] = typedExpression;
                        }
                    }
                }

                return Tuple.Create(scope, expression);
            }

            internal Tuple<DrillDownKey, TranslationOptions> GetColumnTranslationKey(ReaderColumn column) {
                var columnDrillDown = GetColumnDrillDown(column);
                return Tuple.Create(columnDrillDown?.Key ?? default, column.Translation);
            }

            internal ITypedExpression<ISqlExpression> AddColumn(ReaderColumn column) {
                var join = this.join(column);
                if (join == null)
                {
                    return null;
                }

                ITypedExpression<ISqlExpression> value;
                // Without a field name, the translated value comes from the query and drill-down
                // expression. OLAP sources always read the "Name" field, whatever FieldName says.
                if (string.IsNullOrEmpty(column.Translation.FieldName))
                {
                    value = QueryExtensions.GetTranslatedValue(join.Item1, join.Item2);
                }
                else
                {
                    value = (column.Translation.Source == TranslationSource.Olap ? join.Item1.Fields["Name"] : join.Item1.Fields[column.Translation.FieldName]);
                }

                resultQuery.Select.Columns.Add(value.Expression);

                if (hasGroupBy && !nulls) {
                    resultQuery.Select.GroupBy.Add(value.Expression);
                }

                // Only the aggregation's filters on its own dimension are applied, and each filter
                // is built against the translated value, whatever key it gives.
                if (column is ColumnAggregation aggregation && aggregation.Filters.Any()) {
                    var databaseType = builder.Parameters.ConnectionInformation.DatabaseType;

                    var filters = aggregation.Filters.Where(item => item.Key.IsDimension && item.Key.DimensionId == aggregation.Name)
                        .Select(item => Pair.Create(aggregation.Name, item.Value));

                    var operands = FilterValueExtensions.BuildOperands(key => value, databaseType, filters).ToArray();

                    SqlExtensions.AddFilter(resultQuery.Select, operands, hasGroupBy);
                }

                return value;
            }

            internal void AddColumn(ReaderColumn column, Action<ITypedExpression<ISqlExpression>> action) {
                var value = add(column);
                if (value != null) {
                    action(value);
                }
            }

            internal void AddAggregation(ColumnAggregation column) {
                AddColumn(column, value => MetricQuerySourceExtensions.AddResult(resultQuery, column, value));
            }

            internal void AddDrillDown(ColumnDrillDown column) {
                AddColumn(column, value => MetricQuerySourceExtensions.AddTranslation(resultQuery, column, value));
            }
        }

        /// <summary>
        /// Spreads a dimension filter over the results it can apply to, creating extra copies of
        /// one result as needed.
        /// </summary>
        private sealed class FilterCopyScope {
            public MetricResult result;
            public MetricReadersQueryBuilder builder;
            public string filterDimensionId;
            public List<MetricResult> results;

            internal bool IsOtherResult(MetricResult item) {
                return item != result;
            }

            /// <summary>
            /// All three checks must pass: drill-down filtering is applicable, the query has the
            /// filter dimension, and the connection supports a join filter for the key.
            /// </summary>
            internal bool CanApplyFilter(MetricResult item) {
                return builder.IsDrillDownFilterApplicable(item.Key)
                    && item.Query.Dimensions.ContainsKey(filterDimensionId)
                    && ExternalQueryFiltersExtensions.CanApplyJoinFilter(item.Key, builder.Parameters.ConnectionInformation);
            }

            /// <summary>
            /// Appends copies of result until index exists, adding each copy to currentResult's
            /// query list as well. Example: Count 1 and index 2 give missing 2, so two copies are
            /// added and results[2] is returned. An index already in range creates nothing.
            /// </summary>
            internal MetricResult GetOrCreateResult(int index, MetricResult currentResult) {
                var missing = index + 1 - results.Count;
                while (missing-- > 0) {
                    var copy = builder.CreateCopy(result);
                    currentResult.Query.Queries.Add(copy);
                    results.Add(copy);
                }

                return results[index];
            }
        }

        private sealed class TimeDrilldownScope {
            public MetricObjectMetadata metric;

            /// <summary>
            /// Process drill-downs never qualify; any other drill-down qualifies when the metric
            /// should be grouped by it.
            /// </summary>
            internal bool IsGroupedByTimeDrilldown(KeyValuePair<ColumnDrillDown, ITypedExpression<ISqlExpression>> item) {
                return !item.Key.Key.IsProcess && IsShouldGroupMetricByTimeDrilldown(metric, item.Key.Key);
            }
        }

        private sealed class TranslationFilterScope {
            public ColumnAggregation column;
            public TranslationTableQuery scope;
            public EDatabaseType databaseType;

            /// <summary>
            /// Produces one operand array per filter value, for filters keyed by the column name or
            /// by a field of the translation table; other keys are dropped. The column-name key
            /// targets the raw value when applyToId is set and the translated value otherwise, and
            /// field keys target that field.
            /// </summary>
            internal IEnumerable<ISqlOperand[]> BuildFilterOperands(IReadOnlyDictionary<string, IList<FilterValue>> filters, bool applyToId) {
                ITypedExpression<ISqlExpression> GetExpression(string key) {
                    if (key != column.Name) {
                        return scope.Fields[key];
                    }

                    return applyToId ? scope.Value : QueryExtensions.GetTranslatedValue(scope, null);
                }

                return from item in filters
                    where item.Key == column.Name || scope.Fields.ContainsKey(item.Key)
                    let expr = GetExpression(item.Key)
                    from filterItem in item.Value
                    select FilterValueExtensions.ToSqlOperands(filterItem, expr, databaseType, null);
            }

            internal ISqlExpression GetDimensionExpression(DimensionMetadata item) {
                return scope[item.Key].Expression;
            }
        }

        private sealed partial class TranslationQueryScope {
            public JoinResult joinResult;
            public MetricReadersQueryBuilder builder;

            /// <summary>
            /// Returns null when the column has no translation. A join result whose translation key
            /// equals the column's is reused; otherwise a new translation table query is built.
            /// </summary>
            internal ITranslationQuery<ISqlQuery> GetTranslationQuery(ReaderColumn column) {
                if (!QueryExtensions.HasTranslation(column)) {
                    return null;
                }

                var translation = joinResult?.Translation;
                if (translation != null && Equals(translation.Key, column.Translation.Key)) {
                    return joinResult.Translation;
                }

                return builder.GetTranslationTableQuery(column, null);
            }
        }
    }
}
