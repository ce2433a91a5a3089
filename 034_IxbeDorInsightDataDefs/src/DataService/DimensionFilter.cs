/*
 * Holds a request's filter values in three lists keyed by dimension id, plus an entity filter and
 * process filters. Setters turn a null into an empty list or a new EntityFilter, so none of these
 * is ever null, and Merge and MergeValues rely on that. The copy constructor and Merge always
 * build new lists and a new EntityFilter, while the filter value objects stay shared between the
 * source and the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// Filter values of dimensions, parameters and dimension conditions applied to a request.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DimensionFilter
    {
        private List<DimensionFilterValues> _dimensionValues = new List<DimensionFilterValues>();
        private List<DimensionFilterValues> _parameterValues = new List<DimensionFilterValues>();
        private List<DimensionFilterValues> _dimensionConditions = new List<DimensionFilterValues>();
        private EntityFilter _entityFilter = new EntityFilter();
        private List<RequestConfigurations.ProcessConfiguration> _processFilters = new List<RequestConfigurations.ProcessConfiguration>();

        public DimensionFilter()
        {
        }

        /// <summary>
        /// A copy of the filter's lists (the values themselves are shared).
        /// </summary>
        public DimensionFilter(DimensionFilter source)
        {
            // A null source gives an empty filter, which Merge relies on when its first argument
            // is null.
            if (source != null)
            {
                _dimensionValues.AddRange(source.DimensionValues);
                _parameterValues.AddRange(source.ParameterValues);
                _dimensionConditions.AddRange(source.DimensionConditions);
                // Merging with a null second returns a new EntityFilter holding the source's ids,
                // so the copy does not share that object with the source.
                _entityFilter = EntityFilter.Merge(source.EntityFilter, null);
                _processFilters.AddRange(source.ProcessFilters);
            }
        }

        [DataMember]
        public List<DimensionFilterValues> DimensionValues
        {
            get { return _dimensionValues; }
            set { _dimensionValues = value ?? new List<DimensionFilterValues>(); }
        }

        [DataMember]
        public List<DimensionFilterValues> ParameterValues
        {
            get { return _parameterValues; }
            set { _parameterValues = value ?? new List<DimensionFilterValues>(); }
        }

        [DataMember]
        public List<DimensionFilterValues> DimensionConditions
        {
            get { return _dimensionConditions; }
            set { _dimensionConditions = value ?? new List<DimensionFilterValues>(); }
        }

        /// <summary>
        /// Processes whose instances limit the request (only data of matching instances is read).
        /// </summary>
        [DataMember]
        public List<RequestConfigurations.ProcessConfiguration> ProcessFilters
        {
            get { return _processFilters; }
            set { _processFilters = value ?? new List<RequestConfigurations.ProcessConfiguration>(); }
        }

        /// <summary>
        /// The first filter's values with the second's added; for a dimension both filter, the
        /// second's values are used.
        /// </summary>
        /// <summary>
        /// The metric/record an entity driver selected for this filter's driver group.
        /// </summary>
        [DataMember]
        public EntityFilter EntityFilter
        {
            get { return _entityFilter; }
            set { _entityFilter = value ?? new EntityFilter(); }
        }

        public static DimensionFilter Merge(DimensionFilter first, DimensionFilter second)
        {
            // Starting from a copy of first means neither argument's lists are changed by the
            // merge.
            var result = new DimensionFilter(first);
            if (second != null)
            {
                // E.g. first has values for A and B, second for B and C: the result holds first's
                // A, then second's B and C.
                result.DimensionValues = MergeValues(result.DimensionValues, second.DimensionValues);
                result.ParameterValues = MergeValues(result.ParameterValues, second.ParameterValues);
                result.DimensionConditions = MergeValues(result.DimensionConditions, second.DimensionConditions);
                // Any non-empty metric or record id of second overrides first's.
                result.EntityFilter = EntityFilter.Merge(result.EntityFilter, second.EntityFilter);
                // Except adds only process filters not already in the result, by the type's own
                // equality, and also drops repeats within second's list.
                result.ProcessFilters.AddRange(second.ProcessFilters.Except(result.ProcessFilters));
            }
            return result;
        }

        /// <summary>
        /// Entries of first whose DimensionId appears in second are dropped. Then all of second's
        /// entries follow in their order, including any repeated ids within second.
        /// </summary>
        private static List<DimensionFilterValues> MergeValues(IEnumerable<DimensionFilterValues> first, IEnumerable<DimensionFilterValues> second)
        {
            var secondList = second.ToList();
            var ids = new HashSet<string>(secondList.Select(values => values.DimensionId));
            return first.Where(values => !ids.Contains(values.DimensionId)).Concat(secondList).ToList();
        }
    }
}
