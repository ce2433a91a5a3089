/*
 * Matches model rows against process filter values through one dimension value. The constructor
 * groups the filter rows by their first property and keys the groups with the dimension type's
 * equality comparer. Each key maps to every drill-down value list that shares it. A selector from
 * the filter context reads the same dimension from a row so that it can be looked up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Services
{
    internal sealed class SingleKeyHolder<TModel, TValue> : DrillDownHolder<TModel>
    {
        public SingleKeyHolder(DimensionMetadata dimension, IEnumerable<ProcessFilterValues.RowView> values, ProcessFilterContext<TModel> processFilterContext)
        {
            if (dimension == null)
            {
                throw new ArgumentNullException("dimension");
            }
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            if (processFilterContext == null)
            {
                throw new ArgumentNullException("processFilterContext");
            }
            // Gives the function that reads this dimension's value from a model row; both
            // overrides depend on it.
            this.Selector = processFilterContext.CreateSelector<TValue>(dimension);

            var comparer = DimensionComparers.GetEqualityComparer<TValue>();
            // Grouping first means duplicate property values collapse into one key holding several
            // drill-down lists, so ToDictionary never sees a repeated key.
            DrillDownValues = values.GroupBy(item => (TValue)item.Properties[0], item => (IReadOnlyList<object>)item.DrillDowns, comparer)
                                    .Select(item => Pair.Create(item.Key, item.ToReadOnlyList()))
                                    .ToDictionary(comparer).AsReadOnly();
        }

        private ReadOnlyDictionary<TValue, ReadOnlyCollection<IReadOnlyList<object>>> DrillDownValues { get; }

        private Func<TModel, TValue> Selector { get; }

        protected override IEnumerable<IReadOnlyList<object>> GetDrillDownValuesCore(TModel row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            var propertyValue = Selector(row);
            ReadOnlyCollection<IReadOnlyList<object>> drillDownValues;
            // A null value or one with no matching group yields an empty sequence rather than
            // throwing.
            return propertyValue == null || !this.DrillDownValues.TryGetValue(propertyValue, out drillDownValues) ? Enumerable.Empty<IReadOnlyList<object>>() : drillDownValues;
        }

        protected override bool IsSatisfyCore(TModel row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }
            var value = Selector(row);
            // A row satisfies this holder only when its non-null dimension value is one of the
            // grouped keys, which is the same test GetDrillDownValuesCore uses.
            return value != null && this.DrillDownValues.ContainsKey(value);
        }
    }
}
