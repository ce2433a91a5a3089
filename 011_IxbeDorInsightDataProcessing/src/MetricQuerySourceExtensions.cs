/*
 * Registers typed SQL column expressions on a metric query source, builds an outer select around
 * an existing one, and finds where a column sits in a select. The Add methods put each expression
 * into both SourceColumns and Columns. Wrap builds a new SqlSelect over the inner select and gets
 * outer expressions from QueryColumns.Wrap. It walks the inner select's columns in order, copies
 * across only those found in a known category, and retypes each with the inner column's type. The
 * result comes from a caller-supplied factory or from the private MetricQuerySource, and the index
 * methods look up a key's expression and its ordinal in the select.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    internal static class MetricQuerySourceExtensions
    {
        #region Query Columns Extensions

        /// <summary>
        /// Adds the expression under key to SourceColumns first and then to Columns. Only query and
        /// value are checked for null, not key.
        /// </summary>
        public static void AddResult(this IMetricQuerySource query, ColumnAggregation key, ITypedExpression<ISqlExpression> value)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            query.SourceColumns.Results.Add(key, value);
            query.Columns.Results.Add(key, value);
        }

        /// <summary>
        /// Same two-step registration as AddResult, but into the Weights dictionaries.
        /// </summary>
        public static void AddWeight(this IMetricQuerySource query, ColumnAggregation key, ITypedExpression<ISqlExpression> value)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            query.SourceColumns.Weights.Add(key, value);
            query.Columns.Weights.Add(key, value);
        }

        /// <summary>
        /// Same two-step registration, into the DrillDowns dictionaries.
        /// </summary>
        public static void AddDrillDown(this IMetricQuerySource query, ColumnDrillDown key, ITypedExpression<ISqlExpression> value)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            query.SourceColumns.DrillDowns.Add(key, value);
            query.Columns.DrillDowns.Add(key, value);
        }

        /// <summary>
        /// Same two-step registration, into the Translations dictionaries.
        /// </summary>
        public static void AddTranslation(this IMetricQuerySource query, ColumnDrillDown key, ITypedExpression<ISqlExpression> value)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            query.SourceColumns.Translations.Add(key, value);
            query.Columns.Translations.Add(key, value);
        }

        #endregion

        #region Infrastructure

        /// <summary>
        /// Holds the select, both column sets and the inner queries of a wrapped source. Each
        /// property is set only in the constructor.
        /// </summary>
        private sealed class MetricQuerySource : IMetricQuerySource, IQuerySource<SqlSelect>
        {
            public MetricQuerySource(SqlSelect select, QueryColumns sourceColumns, QueryColumns columns, IEnumerable<IQueryResult<ISqlQuery>> queries)
            {
                if (select == null)
                {
                    throw new ArgumentNullException("select");
                }

                if (sourceColumns == null)
                {
                    throw new ArgumentNullException("sourceColumns");
                }

                this.Query = select;
                this.SourceColumns = sourceColumns;
                // When no column set is passed, Columns starts as a ShadowCopy of SourceColumns,
                // and this is the case Wrap() relies on.
                this.Columns = columns ?? this.SourceColumns.ShadowCopy();
                // A ReadOnlyCollection is reused as is, and any other IList is wrapped without
                // copying. Other sequences are copied into a new List first, and null gives an
                // empty collection.
                this.Queries = (queries as ReadOnlyCollection<IQueryResult<ISqlQuery>>)
                                ?? new ReadOnlyCollection<IQueryResult<ISqlQuery>>(
                                    queries as IList<IQueryResult<ISqlQuery>>
                                    ?? new List<IQueryResult<ISqlQuery>>(queries ?? new IQueryResult<ISqlQuery>[0]));
            }

            #region IMetricQuerySource Members

            public QueryColumns SourceColumns { get; private set; }
            public QueryColumns Columns { get; private set; }

            #endregion

            #region IQuerySource<SqlSelect> Members

            public SqlSelect Query { get; private set; }
            public ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; private set; }

            #endregion
        }

        /// <summary>
        /// The outer columns become SourceColumns, and because null is passed for columns, Columns
        /// becomes a shadow copy of them.
        /// </summary>
        public static IMetricQuerySource Wrap(this IMetricQuerySource query)
        {
            return query.Wrap((q, select, columns, queries) => new MetricQuerySource(select, columns, null, queries));
        }

        /// <summary>
        /// The factory receives the original query, the new outer select, the outer columns and the
        /// inner query's Queries, and returns the wrapped result. The generic T lets callers keep
        /// their own source type.
        /// </summary>
        public static T Wrap<T>(this T query, Func<T, SqlSelect, QueryColumns, IList<IQueryResult<ISqlQuery>>, T> factory)
            where T : IMetricQuerySource
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }

            // The new select is built from the inner select, and columns.Wrap supplies for each
            // key an outer expression built against that inner select.
            var select = new SqlSelect(query.Query);
            var columns = query.Columns.Wrap(query.Query);

            // Each tuple pairs a lookup from inner expression to key with the outer dictionary, so
            // an inner select column can be traced to its outer counterpart.
            var resultsExpressions = MakeTuple(query.Columns.Results, columns.Results);
            var weightsExpressions = MakeTuple(query.Columns.Weights, columns.Weights);
            var drillDownsExpressions = MakeTuple(query.Columns.DrillDowns, columns.DrillDowns);
            var translationsExpressions = MakeTuple(query.Columns.Translations, columns.Translations);

            // Both sides must hold the same sub-aggregation groups, because every inner group key
            // is used below to index columns.SubAggregations. On a mismatch the message lists both
            // sets of entries.
            if (!query.Columns.SubAggregations.Keys.ToHashSet().SetEquals(columns.SubAggregations.Keys))
            {
                var queryKeys = string.Join(", ", query.Columns.SubAggregations);
                var sourceKeys = string.Join(", ", columns.SubAggregations);
                throw new InvalidOperationException(string.Format("SubAggregations in query columns ({0}) is not equals source columns ({1}).", queryKeys, sourceKeys));
            }

            var subAggregationsExpressions = DictionaryExtensions.ToDictionary(
                Pair.ChangeValueType(query.Columns.SubAggregations, item => MakeTuple(item.Value, columns.SubAggregations[item.Key])),
                (IEqualityComparer<ColumnAggregation>)null);

            // The inner columns are walked in order, so the outer select keeps the same column
            // order. Categories are tried as results, weights, drill-downs, translations, then
            // sub-aggregations, and a match in one category skips the later ones. Inner columns
            // that match nothing are left out of the outer select.
            foreach (var expression in query.Query.Columns)
            {
                ITypedExpression<ISqlExpression> columnExpression = null;
                ColumnAggregation resultKey;
                ColumnAggregation weightKey;
                ColumnDrillDown drillDownKey;
                ReaderColumn translationKey;
                if (resultsExpressions.Item1.TryGetValue(expression, out resultKey))
                {
                    columnExpression = resultsExpressions.Item2[resultKey];
                    // The outer expression is replaced by a copy typed with the inner column's
                    // type, so the wrapped column keeps the type declared on the inner side. The
                    // branches below do the same for their category.
                    columns.Results[resultKey] = columns.Results[resultKey].Expression.Typed(query.Columns.Results[resultKey].Type);
                }
                else if (weightsExpressions.Item1.TryGetValue(expression, out weightKey))
                {
                    columnExpression = weightsExpressions.Item2[weightKey];
                    columns.Weights[weightKey] = columns.Weights[weightKey].Expression.Typed(query.Columns.Weights[weightKey].Type);
                }
                else if (drillDownsExpressions.Item1.TryGetValue(expression, out drillDownKey))
                {
                    columnExpression = drillDownsExpressions.Item2[drillDownKey];
                    columns.DrillDowns[drillDownKey] = columns.DrillDowns[drillDownKey].Expression.Typed(query.Columns.DrillDowns[drillDownKey].Type);
                }
                else if (translationsExpressions.Item1.TryGetValue(expression, out translationKey))
                {
                    columnExpression = translationsExpressions.Item2[translationKey];
                    columns.Translations[translationKey] = columns.Translations[translationKey].Expression.Typed(query.Columns.Translations[translationKey].Type);
                }
                else
                {
                    AggregationKind aggregation;
                    // The loop stops at the first group whose inner expressions contain this
                    // column, and the aggregation kind found there picks the outer expression.
                    foreach (var subItem in subAggregationsExpressions)
                    {
                        if (subItem.Value.Item1.TryGetValue(expression, out aggregation))
                        {
                            columnExpression = subItem.Value.Item2[aggregation];
                            columns.SubAggregations[subItem.Key][aggregation] = columns.SubAggregations[subItem.Key][aggregation].Expression.Typed(query.Columns.SubAggregations[subItem.Key][aggregation].Type);
                            break;
                        }
                    }
                }

                // columnExpression stays null when no category matched, and then nothing is added.
                if (columnExpression != null)
                {
                    select.Columns.Add(columnExpression.Expression);
                }
            }

            return factory(query, select, columns, query.Queries);
        }

        /// <summary>
        /// Builds a reverse lookup from each expression in first to its key. When several keys
        /// share one expression, only the first key enumerated is kept. For example, first {A: x,
        /// B: x, C: y} enumerated in that order gives {x: A, y: C}. The second dictionary is
        /// returned unchanged as Item2.
        /// </summary>
        private static Tuple<IDictionary<ISqlExpression, TKey>, IDictionary<TKey, TValue>> MakeTuple<TKey, TValue>(IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second)
            where TValue : ITypedExpression<ISqlExpression>
        {
            if (first == null)
            {
                throw new ArgumentNullException("first");
            }

            if (second == null)
            {
                throw new ArgumentNullException("second");
            }

            IDictionary<ISqlExpression, TKey> keys = new Dictionary<ISqlExpression, TKey>(first.Count);
            // The filter runs lazily while keys is being filled, so each check sees the entries
            // added so far, and Add never receives a repeated expression.
            foreach (var item in first.Where(item => !keys.ContainsKey(item.Value.Expression)))
            {
                keys.Add(item.Value.Expression, item.Key);
            }

            return Tuple.Create(keys, second);
        }

        #endregion

        #region Query Columns Ordinal

        /// <summary>
        /// Returns the result column's expression with its position in query.Query.Columns, or null
        /// when key has no result expression.
        /// </summary>
        public static ExpressionIndex ResultIndex(this IMetricQuerySource query, ColumnAggregation key)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (query.Columns == null)
            {
                throw new ArgumentException("query.Columns == null", "query");
            }

            return query.GetExpressionIndex(key, query.Columns.Results);
        }

        /// <summary>
        /// Same lookup as ResultIndex, over the Weights dictionary.
        /// </summary>
        public static ExpressionIndex WeightIndex(this IMetricQuerySource query, ColumnAggregation key)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (query.Columns == null)
            {
                throw new ArgumentException("query.Columns == null", "query");
            }

            return query.GetExpressionIndex(key, query.Columns.Weights);
        }

        /// <summary>
        /// Same lookup as ResultIndex, over the DrillDowns dictionary.
        /// </summary>
        public static ExpressionIndex DrillDownIndex(this IMetricQuerySource query, ColumnDrillDown key)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (query.Columns == null)
            {
                throw new ArgumentException("query.Columns == null", "query");
            }

            return query.GetExpressionIndex(key, query.Columns.DrillDowns);
        }

        /// <summary>
        /// Same lookup over Translations, keyed by ReaderColumn.
        /// </summary>
        public static ExpressionIndex TranslationIndex(this IMetricQuerySource query, ReaderColumn key)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (query.Columns == null)
            {
                throw new ArgumentException("query.Columns == null", "query");
            }

            return query.GetExpressionIndex(key, query.Columns.Translations);
        }

        /// <summary>
        /// This is the lookup shared by the four index methods. It looks up the expression stored
        /// under key and finds its ordinal with IndexOf on the select's column list. A match
        /// therefore needs the stored expression to equal an entry of that list as IndexOf compares
        /// them.
        /// </summary>
        private static ExpressionIndex GetExpressionIndex<TKey>(this IMetricQuerySource query, TKey key, IDictionary<TKey, ITypedExpression<ISqlExpression>> expressions)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (query.Query == null)
            {
                throw new ArgumentException("query.Query == null", "query");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            
            if (expressions == null)
            {
                throw new ArgumentNullException("expressions");
            }

            // A missing key yields a null expression, so the caller gets null rather than an
            // index.
            var expression = expressions.GetValueOrDefault(key);

            if (expression == null)
            {
                return null;
            }

            var ordinal = query.Query.Columns.IndexOf(expression.Expression);
            return new ExpressionIndex(expression, ordinal);
        }

        #endregion
    }
}
