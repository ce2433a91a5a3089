/*
 * Turns grouped dimension filters into flat, sorted display rows, each pairing a group name, a
 * readable dimension label, one filter value and its operation. GetItemsToDisplay walks every
 * group's DimensionValues and DimensionConditions, builds one GlobalFilterItem per value, and
 * sorts the result. The constructor converts raw dimension ids into labels, and the properties
 * expose the stored values read-only.
 */
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using System.Collections.Generic;
using System.Windows;

namespace WcfDataService.Code.PdfHelpers
{
    public class GlobalFilterItem
    {
        #region const

        public const string GroupHeader = "Group";
        public const string DimensionHeader = "Dimension";
        public const string ValueHeader = "Value";

        #endregion

        #region parameters

        private readonly string _group;
        private readonly string _dimension;
        private readonly DimensionFilterValue _value;
        private readonly EFilterType _operation;
        private readonly bool _isDimensionFilter;
        private readonly Style _itemStyle;

        #endregion

        #region constructors

        /// <summary>
        /// The value is stored without a null check, so Id throws later if a null value is passed.
        /// </summary>
        public GlobalFilterItem(string group, string dimension, DimensionFilterValue value, EFilterType operation, bool isDimensionFilter, Style itemStyle)
        {
            _group = group;
            _value = value;

            _operation = operation;

            _isDimensionFilter = isDimensionFilter;
            _itemStyle = itemStyle;

            // The dimension label is chosen in order: the special id "Global DateTime" becomes
            // "Time Range"; an id that parses as an ETimeInterval name shows that enum's
            // description; any other id is kept as given.
            if (dimension == "Global DateTime")
            {
                _dimension = "Time Range";
            }
            else if (ETimeInterval.TryParse(dimension, out ETimeInterval interval))
            {
                _dimension = EnumHelper.GetEnumDescription(interval);
            }
            else
            {
                _dimension = dimension;
            }
        }

        #endregion

        #region properties

        public string Group => _group;
        public string Dimension => _dimension;
        public string Id => _value.Id;
        public DimensionFilterValue Value => _value;

        public Style ItemStyle => _itemStyle;
        public EFilterType Operation => _operation;
        /// <summary>
        /// The description is recomputed on each read; nothing is cached.
        /// </summary>
        public string OperationStr => EnumHelper.GetEnumDescription(_operation);

        public bool IsDimensionFilter => _isDimensionFilter;

        #endregion

        #region methods

        /// <summary>
        /// Returns a fully built, sorted List, so callers can enumerate it repeatedly without
        /// rebuilding. An empty input yields an empty list.
        /// </summary>
        public static IEnumerable<GlobalFilterItem> GetItemsToDisplay(IEnumerable<GroupFilter> allDimensionFilters, Style itemStyle)
        {
            List<GlobalFilterItem> items = new List<GlobalFilterItem>();
            foreach (GroupFilter filter in allDimensionFilters)
            {
                foreach (DimensionFilterValues dimensionFilterValue in filter.DimensionValues)
                {
                    // For dimension values, the negated operations are shown in their positive
                    // form: DoesNotHaveAny becomes HaveAny and DoesNotContain becomes Contains.
                    // Every other filter type passes through unchanged. Conditions below keep
                    // their own FilterType.
                    var value = dimensionFilterValue.FilterType == EFilterType.DoesNotHaveAny
                        ? EFilterType.HaveAny
                        : dimensionFilterValue.FilterType == EFilterType.DoesNotContain ? EFilterType.Contains : dimensionFilterValue.FilterType;

                    foreach (DimensionFilterValue dimensionValue in dimensionFilterValue.Values)
                    {
                        // Each value becomes its own row, so a dimension filtered by three values
                        // yields three rows sharing the same group and dimension.
                        items.Add(new GlobalFilterItem(filter.GroupName, dimensionFilterValue.DimensionId, dimensionValue, value, true, itemStyle));
                    }
                }

                foreach (DimensionFilterValues dimensionCondition in filter.DimensionConditions)
                {
                    foreach (DimensionFilterValue dimensionValue in dimensionCondition.Values)
                    {
                        // Conditions are flagged false for IsDimensionFilter, which is how
                        // consumers tell them apart from value filters.
                        items.Add(new GlobalFilterItem(filter.GroupName, dimensionCondition.DimensionId, dimensionValue, dimensionCondition.FilterType, false, itemStyle));
                    }
                }
            }

            // Rows are ordered by Group, then by the converted Dimension label, then by the
            // value's own comparison. For example, rows (B, X), (A, Y) and (A, X) sort as (A, X),
            // (A, Y), (B, X).
            items.Sort((filterItem1, filterItem2) =>
            {
                return filterItem1.Group != filterItem2.Group
                    ? filterItem1.Group.CompareTo(filterItem2.Group)
                    : filterItem1.Dimension != filterItem2.Dimension
                        ? filterItem1.Dimension.CompareTo(filterItem2.Dimension)
                        : filterItem1.Value.CompareTo(filterItem2.Value);
            });
            return items;
        }

        #endregion
    }
}
