using System;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code
{
    /// <summary>
    /// Drill-down keys of the filters a request carries (DimensionFilterValues.DimensionId).
    /// </summary>
    internal static class DrillDownHelper
    {
        private const string GlobalDateTimeDimensionId = "Global DateTime";

        /// <summary>
        /// The key a filter's drill-down id stands for: the swimlane group ("ProcessId_…") or
        /// process filter definition ("ProcessFilterDefinitionId_…") drill-down of a process, as
        /// InterfaceConvert.CreateDrillDownKey keys them, else a dimension. Null for time
        /// drill-downs (read as the time filter), for dimensions when onlyCustom is set, for a
        /// filter definition the project lacks, and, when processId is given, for the drill-downs
        /// of other processes.
        /// </summary>
        public static DrillDownKey? TryGetDrilldownKey(Project project, string drillDownId, bool onlyCustom, ObjectId? processId = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (string.IsNullOrEmpty(drillDownId))
            {
                return null;
            }

            if (SwimlaneGroupDrillDown.IsSwimlaneGroupDrilldown(drillDownId))
            {
                ObjectId process = ObjectId.Process(SwimlaneGroupDrillDown.GetProcessId(drillDownId));
                process = project.ResolveObject(process) ?? process;

                return IsOtherProcess(process, processId) ? (DrillDownKey?)null : DrillDownKey.SwimlaneGroup(process);
            }

            if (ProcessFilterDefinitionDrilldown.IsProcessFilterDefinitionDrilldown(drillDownId))
            {
                ObjectId filterId = ObjectId.ProcessFilterDefinition(ProcessFilterDefinitionDrilldown.GetProcessFilterDefinitionId(drillDownId));
                if (!project.ProcessFilterDefinitions.TryGet(filterId, out var definition) || definition.Process == null)
                {
                    return null;
                }

                ObjectId resolvedFilterId = project.ResolveObject(filterId) ?? filterId;
                ObjectId process = definition.Process.ObjectId();
                process = project.ResolveObject(process) ?? process;

                return IsOtherProcess(process, processId) ? (DrillDownKey?)null : DrillDownKey.ProcessFilterDefinition(process, resolvedFilterId);
            }

            if (onlyCustom || drillDownId == GlobalDateTimeDimensionId || ReaderParametersBuilder.TimeDrillDowns.ContainsKey(drillDownId))
            {
                return null;
            }

            return DrillDownKey.Dimension(drillDownId);
        }

        private static bool IsOtherProcess(ObjectId process, ObjectId? processId)
        {
            return processId.HasValue && processId.Value != process;
        }
    }
}
