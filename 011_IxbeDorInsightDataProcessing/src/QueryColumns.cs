/*
 * Groups the SQL expressions a query produces, keyed by purpose: result and weight aggregations in
 * insertion order, drill-downs, reader-column translations, and per-aggregation sub-aggregations
 * by kind. Wrap builds a new instance in which every expression is aliased against an optional
 * parent SQL code, so the columns can be referenced from an enclosing query. ShadowCopy builds new
 * containers that hold the same expression objects. Both return fresh instances and leave the
 * source unchanged.
 */
#region

using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;

#endregion

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed class QueryColumns
    {
        #region Constructor

        /// <summary>
        /// All five maps start empty; the setters are private, so other code fills these instances
        /// rather than replacing them.
        /// </summary>
        public QueryColumns()
        {
            Results = new OrderedDictionary<ColumnAggregation, ITypedExpression<ISqlExpression>>();
            Weights = new OrderedDictionary<ColumnAggregation, ITypedExpression<ISqlExpression>>();
            DrillDowns = new DrillDownDictionary<ITypedExpression<ISqlExpression>>();
            Translations = new Dictionary<ReaderColumn, ITypedExpression<ISqlExpression>>();
            SubAggregations =
                new Dictionary<ColumnAggregation, IDictionary<AggregationKind, ITypedExpression<ISqlExpression>>>();
        }

        #endregion

        #region Instance Members

        public IOrderedDictionary<ColumnAggregation, ITypedExpression<ISqlExpression>> Results { get; private set; }

        public IOrderedDictionary<ColumnAggregation, ITypedExpression<ISqlExpression>> Weights { get; private set; }

        public DrillDownDictionary<ITypedExpression<ISqlExpression>> DrillDowns { get; private set; }

        public IDictionary<ReaderColumn, ITypedExpression<ISqlExpression>> Translations { get; private set; }

        public IDictionary<ColumnAggregation, IDictionary<AggregationKind, ITypedExpression<ISqlExpression>>> SubAggregations
        {
            get;
            private set;
        }

        /// <summary>
        /// Each call builds its own memoized alias function, so an expression object that appears
        /// in several maps is aliased once and reused.
        /// </summary>
        public QueryColumns Wrap(ISqlCode parent = null)
        {
            Func<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>> alias =
                Lambda.Memoize<ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>>(
                    expr => TypedExpression.Alias(expr, parent));

            return new QueryColumns
			  {
				  Results = Results.ChangeValue(alias).ToOrderedDictionary(),
				  Weights = Weights.ChangeValue(alias).ToOrderedDictionary(),
				  DrillDowns = DrillDowns.ChangeValue(alias).ToDrillDownDictionary(DrillDowns.Count),
				  Translations = Translations.ChangeValue(alias).ToDictionary(),
				  SubAggregations = SubAggregations.ChangeValue(item => item.ChangeValue(alias).ToDictionary()).ToDictionary()
			  };
        }

        /// <summary>
        /// Copies only the containers: adding or removing entries on the copy, including inside a
        /// sub-aggregation map, does not affect the original, but the expression objects themselves
        /// are shared.
        /// </summary>
        public QueryColumns ShadowCopy()
        {
            return new QueryColumns
            {
                Results = Results.ToOrderedDictionary(),
                Weights = Weights.ToOrderedDictionary(),
                DrillDowns = DrillDowns.ToDrillDownDictionary(DrillDowns.Count),
                Translations = Translations.ToDictionary(),
                SubAggregations = SubAggregations.ChangeValue(item => item.ToDictionary()).ToDictionary()
            };
        }

        #endregion
    }
}
