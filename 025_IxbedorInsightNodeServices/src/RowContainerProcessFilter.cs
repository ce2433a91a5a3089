/*
 * Builds a row filter for a process from filter values, and reports which drill-down values each
 * model row falls under. Create maps each dimension of the context to a field name in the target
 * process. It then makes one holder per filtered property set: a SingleKeyHolder for one
 * dimension, or a MultiKeyHolder otherwise. A row passes if any holder accepts it, and its
 * drill-down values are the union of all holders' values, without duplicates. With no holders,
 * every row passes and gets a single drill-down row of nulls.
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
    internal sealed class RowContainerProcessFilter<TModel>
    {
        private RowContainerProcessFilter(IEnumerable<DrillDownHolder<TModel>> drillDownHolders, IEnumerable<DrillDownKey> drillDownKeys)
        {
            if (drillDownHolders == null) { throw new ArgumentNullException(nameof(drillDownHolders)); }
            if (drillDownKeys == null) { throw new ArgumentNullException(nameof(drillDownKeys)); }

            DrillDownHolders = drillDownHolders.ToReadOnlyList();
            DrillDownKeys = drillDownKeys.ToReadOnlyList();
            // Without holders there is nothing to filter on, which IsSatisfy and
            // GetDrillDownValues treat as accepting every row.
            IsEmpty = !DrillDownHolders.Any();
            // One drill-down row of nulls, one per key; for example, three keys give a single list
            // [null, null, null].
            EmptyValues = Sequence.Single(Enumerable.Repeat((object)null, DrillDownKeys.Count)
                                                    .ToReadOnlyList())
                                  .ToReadOnlyList();
        }

        private ReadOnlyCollection<DrillDownHolder<TModel>> DrillDownHolders { get; }

        public IReadOnlyList<DrillDownKey> DrillDownKeys { get; }

        public bool IsEmpty { get; }

        private ReadOnlyCollection<ReadOnlyCollection<object>> EmptyValues { get; }

        public static RowContainerProcessFilter<TModel> Create(ProcessFilterContext<TModel> processFilterContext, ObjectId processId, ProcessFilterValues filterValues, IDictionary<string, string> fieldLinks = null)
        {
            if (processFilterContext == null) { throw new ArgumentNullException(nameof(processFilterContext)); }
            if (filterValues == null) { throw new ArgumentNullException(nameof(filterValues)); }

            // Same process: the dimension key is the field name. Otherwise a non-empty fieldLinks
            // decides alone, and a key it lacks yields null. Otherwise the dimension's process
            // property for processId is used, and it gives null when it has no name.
            Func<DimensionMetadata, string> getProcessFieldName = dimension =>
            {
                if (processFilterContext.ObjectId == processId)
                {
                    return dimension.Key;
                }

                if (fieldLinks != null && fieldLinks.Any())
                {
                    return fieldLinks.GetValueOrDefault(dimension.Key);
                }

                var processProperty = dimension.ProcessProperties.FirstOrDefault(property => property.ObjectId == processId);

                return processProperty.HasName ? processProperty.Name : null;
            };

            // Dimensions without a field name in the target process are dropped; the rest are
            // keyed by field name so that filtered sets can look them up.
            var dimensions = processFilterContext.Dimensions
                                                 .Select(dimension => new { dimension, fieldName = getProcessFieldName(dimension) })
                                                 .Where(b => b.fieldName != null)
                                                 .Select(b => Pair.Create(b.fieldName, b.dimension))
                                                 .ToDictionary();

            // Each set returned by FilterSets yields one holder, built from the view's rows for
            // that set and from the dimensions named by its field names.
            var drillDownHolders = ProcessFilterValues.FilterSets(filterValues.PropertiesSets, dimensions.Keys)
                                                              .Select(filteredSet => new { filteredSet, values = filterValues.CreateView().GetPropertiesAndDrillDowns(filteredSet.ToReadOnlyList()) })
                                                              .Select(b => new { b, holder = CreateHolder(b.filteredSet.Select(key => dimensions[key]), b.values, processFilterContext) })
                                                              .Select(b => b.holder)
                                                              .ToList();

            return new RowContainerProcessFilter<TModel>(drillDownHolders, filterValues.DrillDowns);
        }

        /// <summary>
        /// A filter with no holders, so every row passes with the all-null drill-down row.
        /// </summary>
        public static RowContainerProcessFilter<TModel> Create(IEnumerable<DrillDownKey> drillDownKeys)
        {
            return new RowContainerProcessFilter<TModel>(Enumerable.Empty<DrillDownHolder<TModel>>(), drillDownKeys);
        }

        private static DrillDownHolder<TModel> CreateHolder(IEnumerable<DimensionMetadata> dimensions, IEnumerable<ProcessFilterValues.RowView> values, ProcessFilterContext<TModel> processFilterContext)
        {
            if (dimensions == null) { throw new ArgumentNullException(nameof(dimensions)); }
            if (processFilterContext == null) { throw new ArgumentNullException(nameof(processFilterContext)); }

            var dimensionList = dimensions.AsCollection();

            // One dimension goes to SingleKeyHolder, made through reflection so that its second
            // type argument is the dimension's value type; any other count, zero included, goes to
            // MultiKeyHolder.
            if (dimensionList.Count == 1)
            {
                var dimension = dimensionList.Single();

                var holderType = typeof(SingleKeyHolder<,>);
                var modelType = typeof(TModel);
                var dimensionType = processFilterContext.GetDimensionType(dimension);

                return (DrillDownHolder<TModel>)Activator.CreateInstance(holderType.MakeGenericType(modelType, dimensionType), dimension, values, processFilterContext);
            }

            return new MultiKeyHolder<TModel>(dimensionList, values, processFilterContext);
        }

        public IEnumerable<IReadOnlyList<object>> GetDrillDownValues(TModel row)
        {
            // Holders can share drill-down rows, so the combined lists are de-duplicated by
            // comparing them element by element.
            return IsEmpty ? EmptyValues : DrillDownHolders.SelectMany(res => res.GetDrillDownValues(row)).Distinct(DrillDownsComparer);
        }

        /// <summary>
        /// Holders are alternatives: the first one that accepts the row ends the search.
        /// </summary>
        public bool IsSatisfy(TModel row)
        {
            if (IsEmpty) { return true; }

            for (int i = 0; i < DrillDownHolders.Count; i++)
            {
                if (DrillDownHolders[i].IsSatisfy(row))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares drill-down lists element by element through Comparers.CollectionReadOnly; the
        /// element comparer is passed as null.
        /// </summary>
        private static IEqualityComparer<IReadOnlyList<object>> DrillDownsComparer { get; } = Comparers.CollectionReadOnly((IEqualityComparer<object>)null);
    }
}
