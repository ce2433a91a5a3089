using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DataService;

namespace WcfDataService.Code.ProcessSimulation
{
    /// <summary>
    /// The intervals and settings of one simulation run (or of one statistics read, when Simulate
    /// is false).
    /// </summary>
    public class ProcessSimulationParameters
    {
        /// <summary>
        /// The history the throughput and transition statistics are read from.
        /// </summary>
        public DateTimeInterval HistoryInterval { get; set; }

        public DateTimeInterval SimulationInterval { get; set; }

        /// <summary>
        /// The last hour up to the current time.
        /// </summary>
        public DateTimeInterval CurrentInterval { get; set; }

        /// <summary>
        /// The history the metrics are read from, starting on a MetricBreakdown boundary.
        /// </summary>
        public DateTimeInterval HistoryMetricInterval { get; set; }

        public bool ApplyTolerance { get; set; }

        public int EventStepSeconds { get; set; }

        public ETimeInterval MetricBreakdown { get; set; }

        /// <summary>
        /// How long an instance may stay open before the metrics count it as not completed; null
        /// counts none.
        /// </summary>
        public DateTimeDuration NotComplitedInterval { get; set; }

        /// <summary>
        /// Manual adjustments by step number.
        /// </summary>
        public Dictionary<int, ProcessSimulationStepConfiguration> StepAdjustments { get; set; }

        public bool Simulate { get; set; }

        /// <summary>
        /// The time the simulation counts as now: the end of the current interval.
        /// </summary>
        public DateTime GetCurrentDateTime()
        {
            return CurrentInterval.To;
        }

        public string ToLogString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("HistoryInterval = {0}", HistoryInterval).AppendLine();
            sb.AppendFormat("SimulationInterval = {0}", SimulationInterval).AppendLine();
            sb.AppendFormat("CurrentInterval = {0}", CurrentInterval).AppendLine();
            sb.AppendFormat("HistoryMetricInterval = {0}", HistoryMetricInterval).AppendLine();
            sb.AppendFormat("ApplyTolerance = {0}, EventStepSeconds = {1}, MetricBreakdown = {2}, NotComplitedInterval = {3}, Simulate = {4}",
                ApplyTolerance, EventStepSeconds, MetricBreakdown, NotComplitedInterval, Simulate).AppendLine();
            if (StepAdjustments != null)
            {
                foreach (var pair in StepAdjustments.OrderBy(item => item.Key))
                {
                    sb.AppendFormat("Step {0}: {1} .. {2}, {3}% + {4}", pair.Key, pair.Value.FromTime, pair.Value.ToTime,
                        pair.Value.PercentValue, pair.Value.BaseValue).AppendLine();
                }
            }
            return sb.ToString();
        }
    }
}
