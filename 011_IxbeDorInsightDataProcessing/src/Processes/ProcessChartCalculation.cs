/*
 * Builds trellis swimlane chart data for a process. Raw instance items are wrapped as step
 * groupings, then split into drill-down groups, and each group becomes one chart value. The last
 * available date comes from the end of the requested time interval.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components.Process;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    public static partial class ProcessChartCalculation
    {
        /// <summary>
        /// Wraps each item with InstanceWithStepsGrouping.Create and uses
        /// ProcessDimensionSelectors.Default, so callers holding plain ProcessInstanceItem values
        /// need no selectors.
        /// </summary>
        public static TrellisSwimlaneChartData CalculateSwimlane(ProcessReaderParameters parameters, DataDefs.Process.Process process, IEnumerable<ProcessInstanceItem> instanceItems, LogWriter log = null)
        {
            var instances = instanceItems.Select(instance => InstanceWithStepsGrouping.Create(instance)).ToList();
            return CalculateSwimlane(parameters, process, instances, ProcessDimensionSelectors.Default, log);
        }

        public static TrellisSwimlaneChartData CalculateSwimlane<TInstanceModel, TStepModel>(ProcessReaderParameters parameters, DataDefs.Process.Process process, IEnumerable<IGrouping<TInstanceModel, TStepModel>> instances, IProcessDimensionSelectors<TInstanceModel, TStepModel> selectors, LogWriter log = null)
        {
            if (parameters == null)
            {
            throw new ArgumentNullException(nameof(parameters));
            }

            var instanceGroups = GroupInstancesByDrillDown(instances, selectors, parameters.TrellisChartDrillDownKey, parameters.CalculateTrellisChartTotals, parameters.Calendar);

            // This projection is lazy. It runs only at the ToList call below, which yields one
            // chart value per group, in group order.
            var trellisChartValues = instanceGroups.Select(instanceGroup => CalculateSwimlaneChartValue(parameters, process, instanceGroup, selectors, log));

            return new TrellisSwimlaneChartData
            {
                TrellisData = trellisChartValues.ToList(),
                LastAvailableDate = parameters.TimeInterval.Right == null ? DateTimeInterval.InfinityTo : (DateTime)parameters.TimeInterval.Right
            };
        }
    }
}
