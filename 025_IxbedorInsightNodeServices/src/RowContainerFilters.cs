using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services
{
    internal sealed class RowContainerFilters<TModel>
    {
	    public static RowContainerFilters<TModel> Empty { get; }

	    static RowContainerFilters()
	    {
		    // EmptyProcessFilters must be assigned before Empty, because Create falls back to it
		    // when no process filters are given; in the reverse order Empty would hold a null
		    // collection.
		    EmptyProcessFilters = new RowContainerProcessFilterCollection<TModel>(new List<RowContainerProcessFilter<TModel>>());
		    Empty = Create(System.Linq.Enumerable.Empty<KeyValuePair<string, FilterValue>>());
	    }

		private static RowContainerProcessFilterCollection<TModel> EmptyProcessFilters { get; }

		private RowContainerFilters(IEnumerable<KeyValuePair<string, FilterValue>> filters,
			RowContainerProcessFilterCollection<TModel> processFilters)
        {
            // A null filter sequence counts as empty. Duplicate keys are merged into one entry
            // whose values keep their input order, so ("a",1),("a",2) becomes "a" -> [1,2].
            SimpleFilters = (filters ?? Enumerable.Empty<KeyValuePair<string, FilterValue>>())
                .GroupBy(item => item.Key, item => item.Value).Select(group => Pair.Create(group.Key, group.ToReadOnlyList() as ICollection<FilterValue>))
                .ToDictionary();

			ProcessFilters = processFilters;
        }

        public IReadOnlyDictionary<string, ICollection<FilterValue>> SimpleFilters { get; }

		public RowContainerProcessFilterCollection<TModel> ProcessFilters { get; }

		public static RowContainerFilters<TModel> Create(
			IEnumerable<KeyValuePair<string, FilterValue>> filters,
			IEnumerable<RowContainerProcessFilter<TModel>> processFilters = null)
		{
			// Without process filters, all instances share one empty collection.
			var pf = processFilters != null
				? new RowContainerProcessFilterCollection<TModel>(processFilters.ToList())
				: EmptyProcessFilters;

			return new RowContainerFilters<TModel>(filters, pf);
		}
	}
}
