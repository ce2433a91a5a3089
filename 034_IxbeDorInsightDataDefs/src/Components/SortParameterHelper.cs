using System;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// What a drill-down's sort parameter orders by.
    /// </summary>
    public static class SortParameterHelper
    {
        /// <summary>
        /// A direction is set (a missing parameter or None leaves the order as it comes).
        /// </summary>
        public static bool IsSorted(this SortParameter sortParameter)
        {
            return sortParameter != null && sortParameter.Direction != EOrderByDirection.None;
        }

        /// <summary>
        /// Sorted by the values of a series.
        /// </summary>
        public static bool IsSortedBySeries(this SortParameter sortParameter)
        {
            return IsSorted(sortParameter) && sortParameter.SeriesId != Guid.Empty;
        }

        /// <summary>
        /// Sorted by the drill-down's own values, by their translations.
        /// </summary>
        public static bool IsSortedByDrilldownTranslation(this SortParameter sortParameter)
        {
            return IsSorted(sortParameter) && sortParameter.SeriesId == Guid.Empty && sortParameter.SortByTranslation;
        }
    }
}
