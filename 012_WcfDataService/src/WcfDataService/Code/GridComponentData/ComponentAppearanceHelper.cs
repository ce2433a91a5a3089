/*
 * Helpers for reading component appearance and labelling drill-downs. TryGetGridAppearance returns
 * the grid appearance held directly by the component or nested in a process appearance, and null
 * for any other appearance. GetDrillDownDisplayName picks a readable label according to the
 * drill-down type.
 */
namespace WcfDataService.Code.GridComponentData
{
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.Components;
    using IxbeDor.Insight.DataDefs.Components.Appearances;
    using IxbeDor.Insight.DataDefs.Components.Process;
    using IxbeDor.Insight.DataDefs.Project;

    public static class ComponentAppearanceHelper
    {
        public static GridAppearance TryGetGridAppearance(this BaseComponent component)
        {
            GridAppearance gridAppearance = null;

            if (component.ComponentAppearance is BaseProcessAppearance)
            {
                gridAppearance = component.GenericComponentAppearance<BaseProcessAppearance>().GridAppearance;
            }
            else if (component.ComponentAppearance is GridAppearance)
            {
                gridAppearance = component.GenericComponentAppearance<GridAppearance>();
            }

            return gridAppearance;
        }

        public static string GetDrillDownDisplayName(
            BaseDrillDown drillDown,
            Component component,
            ProjectStorageHolder project)
        {
            // A time drill-down is labelled by the description of its frequency enum value.
            if (drillDown is TimeDrillDown)
            {
                return EnumHelper.GetEnumDescription(((TimeDrillDown)drillDown).Frequency);
            }

            // A dimension drill-down whose id is not found in the metrics dimension falls through
            // and is labelled by its Id.
            if (drillDown is DimensionDrillDown &&
                component.GetMetricsDimension(project.Work).TryGetItem(drillDown.Id, out var currentItem))
            {
                return currentItem.DisplayName;
            }

            if (drillDown is SeriesDrillDown)
            {
                return "Data Series";
            }

            return drillDown == null ? string.Empty : drillDown.Id;
        }
    }
}
