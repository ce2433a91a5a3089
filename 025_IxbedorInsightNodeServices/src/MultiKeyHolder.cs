/*
 * Decides whether a model row matches any filter row when the match must hold on several
 * dimensions at once, and returns the drill-down values of the matching filter rows. For each
 * dimension, the constructor builds an index that maps a dimension value to the positions of the
 * filter rows holding that value. At match time, each dimension's value is read from the model row
 * and the position sets are intersected. Positions refer to the order of the filter rows as given,
 * which the drill-down list shares.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Ixbedor.Insight.Node.Model;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Services
{
    internal sealed class MultiKeyHolder<TModel> : DrillDownHolder<TModel>
    {
        public MultiKeyHolder(IEnumerable<DimensionMetadata> dimensions, IEnumerable<ProcessFilterValues.RowView> values, ProcessFilterContext<TModel> processFilterContext)
        {
            if (dimensions == null) { throw new ArgumentNullException(nameof(dimensions)); }
            if (values == null) { throw new ArgumentNullException(nameof(values)); }
            if (processFilterContext == null) { throw new ArgumentNullException(nameof(processFilterContext)); }

            // Materialised once, because the rows are walked for the drill-down list and again by
            // every dimension index, and all of them must agree on row positions.
            var valueList = values.AsCollection();

            // Entry i belongs to filter row i, so position sets from the indexes address this list
            // directly.
            DrillDownValues = valueList.Select(item => (IReadOnlyList<object>)item.DrillDowns).ToReadOnlyList();
            // Each dimension's position in the sequence becomes the property index it is read
            // from, so RowView.Properties must follow the same order as the dimensions.
            Indexes = dimensions.Indexed()
                                .Select(item => CreateIndexHolder(item.Key, item.Value, valueList, processFilterContext))
                                .ToReadOnlyList();
        }

        private IReadOnlyList<IReadOnlyList<object>> DrillDownValues { get; }

        private IReadOnlyList<IndexHolder> Indexes { get; }

        private IndexHolder CreateIndexHolder(DimensionMetadata dimension, int dimensionIndex, ICollection<ProcessFilterValues.RowView> values, ProcessFilterContext<TModel> processFilterContext)
        {
            if (processFilterContext == null) { throw new ArgumentNullException(nameof(processFilterContext)); }

            // The nested IndexHolder<> is generic over TModel as well, so its definition takes two
            // type arguments; the context supplies the dimension's value type for TValue.
            var indexHolderType = typeof(IndexHolder<>);
            var modelType = typeof(TModel);
            var dimensionType = processFilterContext.GetDimensionType(dimension);
            var result = Activator.CreateInstance(indexHolderType.MakeGenericType(modelType, dimensionType), dimension, dimensionIndex, values, processFilterContext);

            return (IndexHolder)result;
        }

        protected override IEnumerable<IReadOnlyList<object>> GetDrillDownValuesCore(TModel row)
        {
            return GetIndexes(row).Select(rowIndex => DrillDownValues[rowIndex]);
        }

        protected override bool IsSatisfyCore(TModel row)
        {
            return GetIndexes(row).Any();
        }

        /// <summary>
        /// Intersects position sets dimension by dimension; for example, {0, 2, 5} from the first
        /// dimension and {2, 5, 7} from the second give {2, 5}.
        /// </summary>
        private IReadOnlyCollection<int> GetIndexes(TModel row)
        {
            IReadOnlyCollection<int> matchesIndexes = null;

            foreach (var indexHolder in Indexes)
            {
                var indexes = indexHolder.GetIndexes(row);
                // On the first dimension nothing has been gathered yet, so its set is taken as it
                // is.
                var intersect = matchesIndexes != null ? matchesIndexes.Intersect(indexes).ToList() : null;

                matchesIndexes = intersect ?? indexes;

                // Once the intersection is empty, no later dimension can add positions back, so
                // the loop stops early.
                if (!matchesIndexes.Any())
                {
                    break;
                }
            }

            // With no dimensions, the result is empty and the row never satisfies this holder.
            return matchesIndexes ?? Sequence.EmptyReadOnlyList<int>();
        }

        private abstract class IndexHolder
        {
            protected abstract IReadOnlyCollection<int> GetIndexesCore(TModel row);

            public IReadOnlyCollection<int> GetIndexes(TModel row)
            {
                return GetIndexesCore(row);
            }
        }

        private sealed class IndexHolder<TValue> : IndexHolder
        {
            public IndexHolder(DimensionMetadata dimension, int propertyIndex, ICollection<ProcessFilterValues.RowView> values, ProcessFilterContext<TModel> processFilterContext)
            {
                if (dimension == null) { throw new ArgumentNullException(nameof(dimension)); }
                if (values == null) { throw new ArgumentNullException(nameof(values)); }
                if (processFilterContext == null) { throw new ArgumentNullException(nameof(processFilterContext)); }

                Selector = processFilterContext.CreateSelector<TValue>(dimension);

                var comparer = DimensionComparers.GetEqualityComparer<TValue>();

                // Groups filter-row positions by this dimension's value, using the same comparer
                // for the groups and the lookup; for example, rows with values "a", "b", "a" give
                // a → {0, 2} and b → {1}.
                Indexes = values.Indexed()
                                .GroupBy(item => (TValue)item.Key.Properties[propertyIndex], item => item.Value, comparer)
                                .Select(item => Pair.Create(item.Key, item.ToReadOnlyList<int>() as IReadOnlyCollection<int>))
                                .ToDictionary(comparer)
                                .AsReadOnly();
            }

            private Func<TModel, TValue> Selector { get; }

            private ReadOnlyDictionary<TValue, IReadOnlyCollection<int>> Indexes { get; }

            protected override IReadOnlyCollection<int> GetIndexesCore(TModel row)
            {
                if (row == null) { throw new ArgumentNullException(nameof(row)); }
                var selected = Selector(row);
                // A null value from the row matches no filter row.
                if (selected != null && Indexes.TryGetValue(selected, out var result))
                {
                    return result;
                }

                var emptyIndexes = Sequence.EmptyReadOnlyList<int>();

                return emptyIndexes;
            }
        }
    }
}
