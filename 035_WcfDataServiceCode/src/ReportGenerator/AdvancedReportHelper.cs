/*
 * Helpers that report generators share for turning report views into grid export input.
 * PrepareFilters replaces a schedule's report filters with the request's single group filter when
 * the request names a driver group. GetGridComponentsData walks each view's grid, metric grid,
 * record grid and chart components and makes sure each one has a GridAppearance. It then wraps
 * each component, with the filters and print settings, into GridComponentData, which
 * GridExportHelper passes to the Excel export. GetDrillDownDisplayName supplies the series caption
 * when a 3D bar chart is converted to a grid.
 */
namespace WcfDataService.Code.ReportGenerator
{
    using System.Collections.Generic;
    using System.Linq;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.Components;
    using IxbeDor.Insight.DataDefs.Components.Appearances;
    using IxbeDor.Insight.DataDefs.Components.Helpers;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.Project;
    using IxbeDor.Insight.DataDefs.Reports;
    using WcfDataService.Code.GridComponentData;
    using WcfDataService.Code.PdfHelpers;

    internal static class AdvancedReportHelper
    {
        #region Methods

        internal static void PrepareFilters(this ReportSchedule reportSchedule, RequestRecordsData requestData)
        {
            // With no driver group, the schedule's existing filters are left as they are.
            if (!string.IsNullOrEmpty(requestData.DriverGroup))
            {
                reportSchedule.Report.Filters = new List<GroupFilter> { requestData.GetReportFilters() };
            }
        }

        internal static IList<GridComponentData> GetGridComponentsData(IList<ViewComponent> views,
                                                                          List<GroupFilter> filters,
                                                                          GridPrintSettings gridPrintSettings,
                                                                          ProjectStorageHolder project)
        {
            var ret = new List<GridComponentData>();

            foreach (ViewComponent viewComponent in views)
            {
                // Only direct children that are Component instances are considered, and only
                // grid-type or chart components among them. A view with none contributes nothing,
                // so the returned list can be empty.
                List<Component> components = viewComponent.Children.OfType<Component>().
                                                            Where(
                                                                el =>
                                                                el.ComponentAppearance.ComponentType == EComponentType.Grid ||
                                                                el.ComponentAppearance.ComponentType ==
                                                                EComponentType.MetricGrid ||
                                                                el.ComponentAppearance.ComponentType ==
                                                                EComponentType.RecordGrid ||
                                                                ComponentDescriptor.IsChartComponent(
                                                                    el.ComponentAppearance.ComponentType)).ToList();

                foreach (Component component in components)
                {
                    // The appearance is resolved in up to three steps: the helper's lookup, then a
                    // scan of the component's other appearances, then a newly created grid
                    // appearance.
                    GridAppearance componentAppearance = ComponentAppearanceHelper.TryGetGridAppearance(component);

                    if (componentAppearance == null)
                    {
                        // The loop stops at the first GridAppearance in Appearances and records
                        // its index in OriginalComponentTypeIndex.
                        for (int i = 0; componentAppearance == null && i < component.Appearances.Length; i++)
                        {
                            componentAppearance = component.Appearances[i] as GridAppearance;
                            if (componentAppearance != null)
                            {
                                component.OriginalComponentTypeIndex = i;
                            }
                        }
                    }

                    if (componentAppearance == null)
                    {
                        BaseComponentAppearance oldComponentAppearance = component.ComponentAppearance;

                        // Record components get a RecordGridAppearance and all others a
                        // MetricGridAppearance. Base properties are copied from the old
                        // appearance, which the new one then replaces on the component.
                        componentAppearance = !ComponentDescriptor.IsRecordComponent(component) ? (GridAppearance)new MetricGridAppearance() : new RecordGridAppearance();

                        ComponentsHelper.CopyBaseProperties(oldComponentAppearance, componentAppearance);
                        component.ComponentAppearance = componentAppearance;
                        if (oldComponentAppearance.ComponentType == EComponentType.Bar3D)
                        {
                            // For a 3D bar chart, the first in-use drill-down on chart dimension
                            // "Dimension1" names the series column. If there is no such
                            // drill-down, the caption is left as created.
                            var drillDown = component.DataDefinition.DrillDowns.FirstOrDefault(item => item.InUse && item.ChartDimensionId == "Dimension1");
                            if (drillDown != null) { componentAppearance.DimensionSeriesAppearance.Caption = GetDrillDownDisplayName(drillDown, component, project); }
                        }
                        else { componentAppearance.GridPrintSettings.PrintAllDrillDowns = true; }
                    }
                    // Every component is given the same GridPrintSettings instance that was passed
                    // in.
                    componentAppearance.GridPrintSettings = gridPrintSettings;
                    // Each entry carries the shared report filters, the print settings' affected
                    // driver groups, the component's parent id and the view's name.
                    var gridComponentData = new GridComponentData(component, componentAppearance, filters,
                                                                 gridPrintSettings.AffectedDriverGroups, new[] { component.ParentId }, viewComponent.Name);
                    ret.Add(gridComponentData);
                }
            }
            return ret;
        }

        /// <summary>
        /// Picks a caption by drill-down kind. A time drill-down gives its frequency's display
        /// name, a dimension drill-down gives the matching dimension item's display name, and a
        /// series drill-down gives "Data Series". Anything else gives the drill-down id, or an
        /// empty string for null.
        /// </summary>
        private static string GetDrillDownDisplayName(BaseDrillDown drillDown, Component component, ProjectStorageHolder project) {
            if (drillDown is TimeDrillDown) { return EnumHelper.GetEnumDisplayName(((TimeDrillDown)drillDown).Frequency); }
            if (drillDown is DimensionDrillDown) {
                DimensionItemCollection dimensions = ComponentsHelper.GetMetricsDimension(component, project.Work);
                DimensionItem item;
                // A dimension drill-down whose id is not among the component's metrics dimensions
                // falls through and returns its id.
                if (dimensions.TryGetItem(drillDown.Id, out item)) { return item.DisplayName; }
            }
            if (drillDown is SeriesDrillDown) return "Data Series";
            return drillDown == null ? string.Empty : drillDown.Id;
        }

        #endregion
    }
}
