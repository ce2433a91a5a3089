/*
 * Extends DimensionFilter with the Guid of the one series it filters, so a data request can carry
 * a separate filter per series; the constructors set the id alone or together with the dimension
 * values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// The dimension filter of one series of a data request (DataRequestConfiguration.SeriesFilters).
    /// </summary>
    [DataContract]
    [Serializable]
    public class SeriesFilter : DimensionFilter
    {
        /// <summary>
        /// SeriesId stays Guid.Empty until it is set or deserialized.
        /// </summary>
        public SeriesFilter()
        {
        }

        public SeriesFilter(Guid seriesId)
        {
            SeriesId = seriesId;
        }

        public SeriesFilter(List<DimensionFilterValues> dimensionValues, Guid seriesId)
        {
            DimensionValues = dimensionValues;
            SeriesId = seriesId;
        }

        [DataMember]
        public Guid SeriesId { get; set; }
    }
}
