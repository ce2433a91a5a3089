/*
 * Builds trellis process chart data from process instances. The instances are optionally split
 * into drill-down groups, either by the time interval of their changed date or by the value of a
 * dimension, and CalculateProcessChartValue turns each group into one chart value. The non-generic
 * overload wraps ProcessInstanceItem records as groupings of their steps and passes them, with the
 * default selectors, to the generic overload. GroupInstancesByDrillDown materializes the input
 * once, so the drill-down groups and the optional total group share the same list.
 * GetTransitionColor picks a color value from an ordered set of conditions.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DBCore;
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public static partial class ProcessChartCalculation
    {
        #region Public Methods
        public static TrellisProcessChartData CalculateProcessChart
            (
                ProcessReaderParameters parameters,
                DataDefs.Process.Process process,
                IEnumerable<ProcessInstanceItem> instanceItems,
                LogWriter log = null)
        {
            // Each instance becomes a grouping whose key is the instance and whose elements are
            // its steps, which is the shape the generic overload expects.
            IEnumerable<IGrouping<ProcessInstanceItem, ProcessStepItem>> instances = instanceItems
                .Select(instance => InstanceWithStepsGrouping.Create(instance));
            return CalculateProcessChart<ProcessInstanceItem, ProcessStepItem>(parameters, process, instances, ProcessDimensionSelectors.Default, log);
        }

        public static TrellisProcessChartData CalculateProcessChart<TInstanceModel, TStepModel>
            (
                ProcessReaderParameters parameters,
                DataDefs.Process.Process process,
                IEnumerable<IGrouping<TInstanceModel, TStepModel>> instances,
                IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors,
                LogWriter log = null)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // This query is lazy: no chart value is calculated until ToList runs below, so each
            // group is processed exactly once.
            var chartValues = GroupInstancesByDrillDown(instances, selectors, parameters.TrellisChartDrillDownKey, parameters.CalculateTrellisChartTotals, parameters.Calendar)
                .Select(instanceGroup => CalculateProcessChartValue(process, instanceGroup, selectors, log));

            // When the time interval has no right bound, LastAvailableDate falls back to
            // DateTimeInterval.InfinityTo.
            return new TrellisProcessChartData
            {
                TrellisData = chartValues.ToList(),
                LastAvailableDate = parameters.TimeInterval.Right ?? DateTimeInterval.InfinityTo
            };
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Conditions are checked in collection order, and the int Value that Indexed() pairs with
        /// the first satisfied condition is returned. The result is null when no condition matches.
        /// </summary>
        static int? GetTransitionColor(ItemCollection<TransitionColorCondition> conditions, TimeStatictics timeStatistics)
        { 
            if (conditions == null)
            {
                throw new ArgumentNullException(nameof(conditions));
            }

            // Missing statistics mean no color. Only a null conditions collection is treated as an
            // error.
            if (timeStatistics == null)
            {
                return null;
            }
            return conditions
                .Indexed()
                .Select(condition => new { condition, value = timeStatistics.GetValue(condition.Key.TimeStatisticsKind) })
                .Where(a => a.condition.Key.IsSatisfy(a.value))
                .Select(a => new int?(a.condition.Value))
                .FirstOrDefault();
        }

        #region Instance Grouping

        static IEnumerable<InstanceGroup<TInstanceModel, TStepModel>> GroupInstancesByDrillDown<TInstanceModel, TStepModel>
            (
                IEnumerable<IGrouping<TInstanceModel, TStepModel>> instances, 
                IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, 
                DrillDownKey? drilldownKey, 
                bool hasTotal, 
                CalendarOptions calendar = default)
        {
            if (instances == null)
            {
                throw new ArgumentNullException(nameof(instances));
            }

            if (selectors == null)
            {
                throw new ArgumentNullException(nameof(selectors));
            }

            // The input is materialized once so that the lazy queries below and the total group do
            // not enumerate the source again.
            var instancesCollection = instances.ToList().AsReadOnlyCollection();
            // This group holds every instance, with a null key and a null translation. It is the
            // only result when there is no drill-down, and it becomes the trailing total group
            // when hasTotal is set.
            var instanceGroup = CreateInstanceGroup<TInstanceModel, TStepModel>(null, null, instancesCollection);
            if (drilldownKey == null)
            {
                return Sequence.Single(instanceGroup);
            }

            IEnumerable<InstanceGroup<TInstanceModel, TStepModel>> instanceGroups;
            // For a timed drill-down, each instance is bucketed by the interval start that
            // IntervalStart computes from its changed date, using the frequency and the calendar.
            // That start serves as both the key and the translation, and the groups are ordered
            // chronologically by it.
            if (drilldownKey.Value.IsTimed)
            {
                var dateTimeInterval = drilldownKey.Value.Frequency;
                instanceGroups = instancesCollection
                    .Select(instance => new { instance, changed = selectors.GetChanged(instance.Key) })
                    .Select(a => new { a, intervalStart = a.changed.IntervalStart(dateTimeInterval, calendar) })
                    .GroupBy
                        (
                            a => a.intervalStart, 
                            ia => ia.a.instance
                        )
                    .Select(group => new { group, items = group.GetReadOnlyCollection() })
                    .Select(a => new { a, instanceGroup = CreateInstanceGroup<TInstanceModel, TStepModel>(a.group.Key, a.group.Key, a.items) })
                    .OrderBy( a => a.instanceGroup.Key )
                    .Select(a => a.instanceGroup);
            }
            else
            {
                // For a dimension drill-down, instances are grouped by the raw property value. The
                // label is taken from the group's first instance and falls back to the raw key
                // when no translation exists, and the groups are sorted by that label.
                instanceGroups = instancesCollection
                    .Select(instance => new { instance, value = selectors.GetPropertyOrDefault<TInstanceModel, TStepModel>(instance.Key, drilldownKey.Value.DimensionId) } )
                    .GroupBy
                        (
                            a => a.value,
                            ia => ia.instance
                        )
                    .Select(group => new { group, items = group.GetReadOnlyCollection() })
                    .Select(a => new { a, translation = selectors.GetTranslationOrDefault<TInstanceModel, TStepModel>(a.items.First().Key, drilldownKey.Value.DimensionId) ?? a.group.Key })
                    .Select(a => new { a, instanceGroup = CreateInstanceGroup<TInstanceModel, TStepModel>(a.a.group.Key, a.translation, a.a.items) })
                    .OrderBy(a => a.instanceGroup.Translation)
                    .Select(a => a.instanceGroup);
            }

            // The total group always comes last, after the ordered groups. The grouping itself
            // runs only when the caller enumerates the result.
            return hasTotal
                ? instanceGroups.Append(instanceGroup)
                : instanceGroups;
        }
        #endregion Instance Grouping
        #endregion Private Methods
    }
}
