using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace WcfDataService.Code
{
    /// <summary>
    /// Maps a process request's chart settings (bottlenecks, transition colouring, time
    /// statistics, metric by process) onto the process reader parameters.
    /// </summary>
    internal sealed partial class ReaderParametersBuilder
    {
        /// <summary>
        /// The metric a bottleneck reads: its metric when the option takes its value from the
        /// metric, null (instance count) otherwise.
        /// </summary>
        private static ObjectId? GetBottleneckSelection(ObjectId metricId, BottleneckOption option)
        {
            return (option.ValueSource == EBottleneckValueSource.Metric) ? metricId : (ObjectId?)null;
        }

        /// <summary>
        /// The option's colour conditions as filter values, in their order; empty conditions are skipped.
        /// </summary>
        private static IEnumerable<FilterValue> GetBottleneckConditions(BottleneckOption option)
        {
            return (option.ColorConditions ?? Enumerable.Empty<BottleneckColorCondition>())
                .Where(c => c?.FilterItem != null)
                .Select(c => c.FilterItem.GetFilterValue())
                .Where(v => v != null);
        }

        /// <summary>
        /// Transition colour conditions of the swimlane colouring: each paint condition compares
        /// the coloring statistic (in the coloring measure) with its value or parameter value.
        /// </summary>
        private static IEnumerable<TransitionColorCondition> GetColorConditions(SwimlaneTransitionColoring coloring, IReadOnlyDictionary<Guid, object> parameterValues, Project project)
        {
            TimeStatisticsKind? kind = (coloring == null) ? null : Convert(coloring.ColoringTime);
            if (kind == null) {
                yield break;
            }
            foreach (CellPaintingItem item in coloring.TransitionPaintConditions) {
                TimeSpan? value1 = ToTimeSpan(GetPaintValue(item.ParameterId, item.Value, parameterValues), coloring.ColoringMeasure);
                if (value1 == null) {
                    continue;
                }
                TimeSpan? value2 = ToTimeSpan(GetPaintValue(item.SecondParameterId, item.SecondValue, parameterValues), coloring.ColoringMeasure);
                yield return TransitionColorCondition.Create(item.FilterType, value1.Value, value2, kind.Value, item.BackgroundColor ?? item.Color);
            }
        }

        private static object GetPaintValue(Guid parameterId, object value, IReadOnlyDictionary<Guid, object> parameterValues)
        {
            object parameterValue;
            if (parameterId != Guid.Empty && parameterValues != null && parameterValues.TryGetValue(parameterId, out parameterValue)) {
                return parameterValue;
            }
            return value;
        }

        private static TimeSpan? ToTimeSpan(object value, ETimeType measure)
        {
            if (value == null || (value is string text && string.IsNullOrWhiteSpace(text))) {
                return null;
            }
            if (value is TimeSpan span) {
                return span;
            }
            double amount = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            switch (measure) {
                case ETimeType.Days:
                    return TimeSpan.FromDays(amount);
                case ETimeType.Hours:
                    return TimeSpan.FromHours(amount);
                case ETimeType.Minutes:
                    return TimeSpan.FromMinutes(amount);
                default:
                    return TimeSpan.FromSeconds(amount);
            }
        }

        /// <summary>
        /// The series of the metric shown per process step; null when the request shows none.
        /// </summary>
        private static QuerySeries GetMetricByProcessChart(DocumentReference<Metric> metric, ObjectId processId)
        {
            return (metric == null) ? null : new QuerySeries(ObjectId.Create(metric));
        }

        /// <summary>
        /// The transition statistics asked for, plus the colouring statistic when transitions are coloured.
        /// </summary>
        private static IEnumerable<TimeStatisticsKind> GetTransitionTimeStatistics(IEnumerable<ETransitionTimeData> statistics, SwimlaneTransitionColoring coloring)
        {
            var kinds = (statistics ?? Enumerable.Empty<ETransitionTimeData>()).Select(Convert);
            if (coloring != null && coloring.TransitionPaintConditions.Count > 0) {
                kinds = kinds.Append(Convert(coloring.ColoringTime));
            }
            return kinds.Where(k => k.HasValue).Select(k => k.Value).Distinct();
        }

        /// <summary>
        /// The swimlane statistics of the lane captions asked for.
        /// </summary>
        private static IEnumerable<TimeStatisticsKind> GetSwimlaneTimeStatistics(IEnumerable<ELaneCaptionType> captions)
        {
            return (captions ?? Enumerable.Empty<ELaneCaptionType>()).Select(GetTimeStatisticsKind).Where(k => k.HasValue).Select(k => k.Value).Distinct();
        }
    }
}
