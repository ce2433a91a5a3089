using System;
using System.Linq;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.TestProject;

namespace WcfDataService.Code
{
    /// <summary>
    /// Query parameters of the test project views (test run sessions, test runs).
    /// </summary>
    internal sealed partial class ReaderParametersBuilder
    {
        /// <summary>
        /// The view's filter (its dimension values and conditions, by field name), paging and
        /// sorting, as the test project data access reads them.
        /// </summary>
        public TestProjectQueryParameters GetTestProjectQueryParameters(TestProjectViewConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            var parameters = new TestProjectQueryParameters
            {
                Paging = GetPagingOptions(configuration.StartResultIndex, configuration.PageSize),
                CalculateTotalCount = configuration.CalculateTotalCount
            };

            foreach (var item in GetDimensionIdFilters(configuration.Filter).Concat(GetDimensionValueFilters(configuration.Filter)))
            {
                parameters.Filters.Add(item.Key, item.Value);
            }

            // The first sort entry of a field wins.
            foreach (var item in configuration.Sorting.Where(item => !string.IsNullOrEmpty(item.Key)))
            {
                if (!parameters.Sorting.ContainsKey(item.Key))
                {
                    parameters.Sorting.Add(item.Key, new SortOptions(!item.IsDescending));
                }
            }

            return parameters;
        }
    }
}
