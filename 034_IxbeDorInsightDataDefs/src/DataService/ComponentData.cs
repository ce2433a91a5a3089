using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.ClusterAnalysis;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// Tabular response of a component: data rows, the total row, subtotal and sub-aggregation
    /// rows, and the time window the values were read for. Lists start empty, never null.
    /// </summary>
    [DataContract]
    [KnownType(typeof(DateTimeInterval))]
    public class ComponentData : IDataProcessingResponse
    {
        /// <summary>
        /// Serialized under the public name while the field stays read-only and always non-null.
        /// </summary>
        [DataMember(Name = "CalculationStatistics")]
        private readonly CalculationStatistics _calculationStatistics = new CalculationStatistics();

        [DataMember]
        public List<RowData> DataRows { get; set; } = new List<RowData>();

        [DataMember]
        public RowData TotalRow { get; set; }

        [DataMember]
        public List<RowData> SubTotalsRows { get; set; } = new List<RowData>();

        [DataMember]
        public List<RowData> SubAggregations { get; set; } = new List<RowData>();

        /// <summary>
        /// Count of all rows the query found; -1 when unknown.
        /// </summary>
        [DataMember]
        public int TotalAmount { get; set; }

        /// <summary>
        /// Row count before the rows were cut for paging or limits; null when nothing was cut.
        /// </summary>
        [DataMember]
        public int? OriginalRowCount { get; set; }

        [DataMember]
        public DateTimeInterval TimeInterval { get; set; }

        [DataMember]
        public DateTime? LastAvailableDate { get; set; }

        /// <summary>
        /// Time condition of each series, in series order.
        /// </summary>
        [DataMember]
        public List<DateTimeInterval> Durations { get; set; } = new List<DateTimeInterval>();

        [DataMember]
        public ClusterResult ClusterResult { get; set; }

        /// <summary>
        /// Regression of the last series on the others (one per input, then the intercept); set
        /// when the request asks for it.
        /// </summary>
        [DataMember]
        public List<IxbeDor.Insight.Common.DataService.RegressionCoefficient> RegressionCoefficients { get; set; }

        /// <summary>
        /// Fit statistics of that regression (R², F, error), set with RegressionCoefficients.
        /// </summary>
        [DataMember]
        public IxbeDor.Insight.Common.DataService.RegressionParameters RegressionParameter { get; set; }

        public CalculationStatistics CalculationStatistics => _calculationStatistics;
    }
}
