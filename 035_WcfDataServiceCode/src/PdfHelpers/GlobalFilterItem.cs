/*
 * Turns group filters into flat, sorted display rows, one row per filter value. GetItemsToDisplay
 * walks each group's dimension filters and then its dimension conditions, builds an item per value
 * carrying the group name, dimension id, operation and a shared style, then sorts the rows by
 * group, dimension and value. The constructor turns dimension ids into readable labels, and the
 * read-only properties expose each row's fields.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using System.Windows;

namespace WcfDataService.Code.PdfHelpers
{

    public class GlobalFilterItem
    {
        public const string GroupHeader = "Group";
        public const string DimensionHeader = "Dimension";
        public const string ValueHeader = "Value";

        public GlobalFilterItem(string group, string dimension, DimensionFilterValue value, EFilterType operation,bool isDimensionFilter,Style itemStyle)
        {
            this._group = group;
            this._value = value;
            this._operation = operation;
            _isDimensionFilter = isDimensionFilter;
            _itemStyle = itemStyle;
            // The dimension id is relabelled: the global date-time id shows as "Time Range", an id
            // naming an ETimeInterval member shows that member's display name, and any other id is
            // kept unchanged.
            if (dimension == "Global DateTime")
            {
                this._dimension = "Time Range";
            }
            else
            {
                ETimeInterval interval;
                if (Enum.TryParse(dimension, out interval))
                {
                    _dimension = interval.GetEnumDisplayName();
                }
                else
                {
                    this._dimension = dimension;
                }
            }
         
        }

        public static IEnumerable<GlobalFilterItem> GetItemsToDisplay(
            IEnumerable<GroupFilter> allDimensionFilters, Style itemStyle)
        {
            List<GlobalFilterItem> items = new List<GlobalFilterItem>();

            foreach (var groupFilter in allDimensionFilters)
            {
                //add all dimension filters
                foreach (var dimensionFilterValue in groupFilter.DimensionValues)
                {
                    EFilterType operationType;
                    // IsBetween and IsNotBetween are mapped to Between and NotBetween; every other
                    // filter type passes through unchanged. Conditions below keep their filter
                    // type with no such mapping.
                    switch (dimensionFilterValue.FilterType)
                    {
                        case EFilterType.IsBetween:
                            operationType = EFilterType.Between;
                            break;
                        case EFilterType.IsNotBetween:
                            operationType = EFilterType.NotBetween;
                            break;

                        default:
                            operationType = dimensionFilterValue.FilterType;
                            break;
                       

                    }
                    // Each value becomes its own row, so a filter with three values yields three
                    // items sharing group, dimension and operation, while a filter with no values
                    // adds none; true marks these rows as coming from dimension filters.
                    foreach (var value in dimensionFilterValue.Values)
                    {
                        items.Add(new GlobalFilterItem(groupFilter.GroupName,
                            dimensionFilterValue.DimensionId, value, 
                            operationType,true,itemStyle));
                    }
                }

                //add all dimension conditions
                foreach (var dimensionConditionValue in groupFilter.DimensionConditions)
                {
                    foreach (var value in dimensionConditionValue.Values)
                    {
                        // Conditions are flagged false in IsDimensionFilter; the sort below can
                        // interleave them with the filter rows.
                        items.Add(new GlobalFilterItem(groupFilter.GroupName,
                            dimensionConditionValue.DimensionId, value,
                            dimensionConditionValue.FilterType,false,itemStyle));
                    }
                }
            }

            // Orders by group name, then by the relabelled dimension, then by the value's own
            // CompareTo; for example rows (B, Time Range) and (A, Region) put A first whatever
            // their dimensions. List.Sort is not stable, so fully equal rows may swap places.
            items.Sort((filterItem1, filterItem2) =>
                {
                    if (filterItem1.Group != filterItem2.Group)
                        return filterItem1.Group.CompareTo(filterItem2.Group);
                    if (filterItem1.Dimension != filterItem2.Dimension)
                        return filterItem1.Dimension.CompareTo(filterItem2.Dimension);
                    return filterItem1.Value.CompareTo(filterItem2.Value);
                });

            return items;
        }

        #region Props

        private readonly string _group, _dimension;
        private readonly DimensionFilterValue _value;
        private readonly EFilterType _operation;
        private readonly bool _isDimensionFilter;
        public string Group
        {
            get { return _group; }
        }

        public string Dimension
        {
            get { return _dimension; }
        }

        /// <summary>
        /// Reads through the stored value, so it requires a non-null value.
        /// </summary>
        public string Id
        {
            get { return _value.Id; }
        }

        public DimensionFilterValue Value
        {
            get { return _value; }
        }

        private readonly Style _itemStyle;
        public Style ItemStyle
        {
            get { return _itemStyle; }
        }

        public EFilterType Operation
        {
            get { return _operation; }
        }

        /// <summary>
        /// Display text of the operation, for example that of Between after the mapping in
        /// GetItemsToDisplay.
        /// </summary>
        public string OperationStr
        {
            get { return _operation.GetEnumDisplayName(); }
        }

        public bool IsDimensionFilter
        {
            get { return _isDimensionFilter; }
        }

 
        #endregion

     
    }
}
