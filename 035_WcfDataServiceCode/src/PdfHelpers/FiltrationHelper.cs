/*
 * Builds dimension filters for data requests and seeds a report's default filters from the
 * components of a view. ApplyFilters first calls ApplyDimensionFilters, which records the
 * component's parent id in the caller's parentIds list and expands local driver groups per parent
 * through GetAffectedDriverGroups. The same parentIds list then drives the per-series merging.
 * ApplyDefaultFilters walks a view's children and dispatches on component type to handlers that
 * work out a default value. Those handlers pass it to ApplyDefaultFilter or
 * ApplyDefaultEntityFilter, which add or merge a GroupFilter in report.Filters by group name, and
 * view holders recurse into their loaded sub-views. GetRecord reads one cell value out of the
 * records carried by matching group filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Helpers;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code.PdfHelpers
{
    internal static class FiltrationHelper
    {
        /// <summary>
        /// Changes dataRequestConfiguration in place. The common filter is computed first because
        /// ApplyDimensionFilters adds component.ParentId to parentIds, so the series loop below
        /// also walks that parent's driver groups.
        /// </summary>
        public static void ApplyFilters(IEnumerable<GroupFilter> allDimensionFilters,
            Component component, DataRequestConfiguration dataRequestConfiguration,
            IEnumerable<FilterGroup> affectedDriverGroups, List<Guid> parentIds, IEnumerable<IDriverGroup> driverGroups)
        {
            dataRequestConfiguration.CommonFilters = ApplyDimensionFilters(allDimensionFilters, component,
                affectedDriverGroups, parentIds, driverGroups, dataRequestConfiguration.CommonFilters);
            // Loops over a snapshot copy of the list. Each series filter object is still updated
            // in place through its DimensionValues.
            foreach (var seriesFilter in new List<SeriesFilter>(dataRequestConfiguration.SeriesFilters))
            {
                // Ids that are not found, or that belong to non-metric series, give null and are
                // skipped, so those series filters keep their current values.
                var series = component.DataDefinition.FindSeries(seriesFilter.SeriesId) as MetricSeries;
                if (series != null)
                {
                    // Group names are gathered across every parent id with no de-duplication, so a
                    // name returned for two parents is merged into the series filter twice.
                    var affectedDriverGroups1 = new List<string>();
                    foreach (var id in parentIds)
                    {
                        affectedDriverGroups1.AddRange(series.GetAffectedDriverGroups(id, driverGroups));
                    }
                    foreach (var affectedDriverGroup in affectedDriverGroups1)
                    {
                        // Only the first group filter with the matching name is used; driver
                        // groups with no filter in allDimensionFilters leave the series untouched.
                        var filterGroup = allDimensionFilters.FirstOrDefault(item => item.GroupName == affectedDriverGroup);
                        if (filterGroup != null)
                        {
                            // Only the DimensionValues of the merged result are copied back onto
                            // the existing series filter; any other fields of the merge result are
                            // dropped.
                            var mergedDimensions = DimensionFilter.Merge(seriesFilter, filterGroup);
                            seriesFilter.DimensionValues = mergedDimensions.DimensionValues;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the given filter, or from an empty one when null, and folds in every group
        /// filter whose name matches an affected group's GroupValue. For example, with affected
        /// groups A and B and a filter present only for A, the result is the input merged with A.
        /// Side effect: the caller's parentIds list gains component.ParentId if it was missing.
        /// </summary>
        public static DimensionFilter ApplyDimensionFilters(IEnumerable<GroupFilter> allDimensionFilters,
            Component component, IEnumerable<FilterGroup> affectedDriverGroups, List<Guid> parentIds, IEnumerable<IDriverGroup> driverGroups, DimensionFilter filter = null)
        {
            if (filter == null)
            {
                filter = new DimensionFilter();
            }
            if (!parentIds.Contains(component.ParentId))
            {
                parentIds.Add(component.ParentId);
            }
            // The parameter is replaced by the expanded list, which holds the original groups plus
            // the concrete groups that local groups resolve to under each parent id.
            affectedDriverGroups = GetAffectedDriverGroups(affectedDriverGroups, parentIds, driverGroups);
            foreach (var affectedDriverGroup in affectedDriverGroups)
            {
                var filterGroup = allDimensionFilters.FirstOrDefault(item => item.GroupName == affectedDriverGroup.GroupValue);
                if (filterGroup != null)
                {
                   // Merge returns a new filter, so the result builds up through reassignment, one
                   // matching group at a time.
                   filter = DimensionFilter.Merge(filter, filterGroup);
                }
            }
            return filter;
        }

        /// <summary>
        /// Scans groupFilters in order and skips any whose name is not in groups. Membership is
        /// tested with a newly built FilterGroup, so the result depends on FilterGroup's equality
        /// comparison. Returns the value of the first cell whose Id equals fieldId in the record
        /// with recordId, or null when no group, record or cell matches.
        /// </summary>
        public static CellData GetRecord(Guid recordId, string fieldId, List<FilterGroup> groups,
                                   IEnumerable<GroupFilter> groupFilters)
        {
            foreach (GroupFilter filterGroup in groupFilters)
            {
                if (groups.Contains(new FilterGroup(filterGroup.GroupName)))
                {
                    List<RecordData> records = filterGroup.RecordsData;
                    RecordData record = records.FirstOrDefault(item => item.RecordId == recordId);
                    // Records without a cell list are passed over, and the search continues with
                    // the next group filter.
                    if (record != null && record.RecordRowCells != null)
                    {
                        List<RecordDataCell> cells = record.RecordRowCells;
                        RecordDataCell targetCell = cells.FirstOrDefault(cell => cell.Id == fieldId);
                        if (targetCell != null)
                        {
                            return targetCell.Value;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps every input group and also resolves each local group once per parent id through
        /// FilterGroupHelper, appending results not already present. For example, one local group L
        /// with parentIds {p1, p2} can add two resolved groups, while L itself stays in the list.
        /// </summary>
        private static List<FilterGroup> GetAffectedDriverGroups(IEnumerable<FilterGroup> affectedDriverGroups,
            IEnumerable<Guid> parentIds, IEnumerable<IDriverGroup> driverGroups)
        {
            var resultFilters = new List<FilterGroup>(affectedDriverGroups);
            var affectedLocalDriverGroups =
                affectedDriverGroups.Where(item => item.IsLocal)
                    .ToList();
            // With no local groups, the result is just a copy of the input.
            if (affectedLocalDriverGroups.Count > 0)
            {
                foreach (var parentId in parentIds)
                {
                    foreach (var localDriverGroup in affectedLocalDriverGroups)
                    {
                        var filterGroup = FilterGroupHelper.GetFilterGroup(localDriverGroup.GroupName, parentId, driverGroups);
                        if (!resultFilters.Contains(filterGroup))
                        {
                            resultFilters.Add(filterGroup);
                        }
                    }
                }
            }

            return resultFilters;
        }

        /// <summary>
        /// Looks up the project holder once and shares it with every child handler. Child types not
        /// listed in the switch get no default filter. A ViewHolder child calls back into this
        /// method, so nested views are handled depth-first.
        /// </summary>
        public static void ApplyDefaultFilters(SessionDocuments sessionDocuments, Report report,
            LoginDataMap userProperties, ViewComponent viewComponent, Guid projectId)
        {
            var project =
                ServiceProvider.Instance.GetProjectHolder(
                    new ComponentToken(sessionDocuments.Session.Id, projectId));
            foreach (BaseComponent child in viewComponent.Children)
            {
                switch (child.ComponentAppearance.ComponentType)
                {
                    case EComponentType.Driver:
                    case EComponentType.HierarchyDriver:
                        {
                            ApplyDriverDefaultFilter(sessionDocuments, report, userProperties, project, child);
                        }
                        break;
                    case EComponentType.PeriodDriver:
                        {
                            ApplyPeriodDriverDefaultFilter(sessionDocuments, report, userProperties, project, child);
                        }
                        break;
                    case EComponentType.TimeWindow:
                        {
                            ApplyTimeWindowDefaultFilter(sessionDocuments, report, child, project);
                        }
                        break;
                    case EComponentType.ParameterDriver:
                        {
                            ApplyParameterDriverDefaultFilter(sessionDocuments, report, child, project);
                        }
                        break;
                    case EComponentType.EntityDriver:
                        {
                            ApplyEntityDriverDefaultFilter(sessionDocuments, report, child, project);
                        }
                        break;
                    case EComponentType.ViewHolder:
                        {
                            ApplyViewHolderDefaultFilters(sessionDocuments, report, userProperties, project, child);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Resolves the holder's view for the session user. It uses the view's own project id
        /// unless that id is Guid.Empty, in which case it falls back to the current project. The
        /// sub-view is loaded in browse mode and its children are processed under that project id.
        /// </summary>
        private static void ApplyViewHolderDefaultFilters(SessionDocuments sessionDocuments, Report report,
            LoginDataMap userProperties,
            ProjectStorageHolder project, BaseComponent component)
        {
            ViewHolder viewHolder = (ViewHolder) component;
            ViewObject view = viewHolder.GetView(sessionDocuments.Session.User, project.Project.ProjectId);
            if (view != null)
            {
                Guid projectId = view.ProjectId == Guid.Empty ? project.Project.ProjectId : view.ProjectId;
                var subView = ServiceProvider.Instance.LoadView(
                    new ComponentToken(sessionDocuments.Session.Id, projectId),
                    view.ViewId, view.ViewName, browseMode: true);
                // When no view or sub-view is found, this branch is skipped without any change to
                // the report.
                if (subView != null)
                {
                    ApplyDefaultFilters(sessionDocuments, report, userProperties, subView, projectId);
                }
            }
        }

        /// <summary>
        /// Acts only when a default entity is set and its id is not Guid.Empty. Driver groups are
        /// merged from the project's work repository and the session before the entity filter is
        /// built.
        /// </summary>
        private static void ApplyEntityDriverDefaultFilter(SessionDocuments sessionDocuments, Report report,
            BaseComponent component,
            ProjectStorageHolder project)
        {
            EntityDriver entityDriver = (EntityDriver) component;
            if (entityDriver.DefaultEntity != null && entityDriver.DefaultEntity.Entity.Id() != Guid.Empty)
            {
                var repository = project.Work;
                var mergedDriverGroups = DocumentsHelper.MergedDriverGroups(repository, sessionDocuments.DriverGroups);
                ApplyDefaultEntityFilter(report, entityDriver,
                    entityDriver.DefaultEntity, mergedDriverGroups);
            }
        }

        /// <summary>
        /// Builds a value pair for the parameter: a default-formatted raw value and a display value
        /// formatted by the parameter document's type for the session user. The pair is keyed by
        /// the parameter id's string form. Passing true sends it to ParameterValues instead of
        /// DimensionValues.
        /// </summary>
        private static void ApplyParameterDriverDefaultFilter(SessionDocuments sessionDocuments, Report report, BaseComponent component,
            ProjectStorageHolder project)
        {
            var parameterComponent = (ParameterDriver) component;
            var value = parameterComponent.ParameterValue;
            var formatedValueByDefault = ValueFormatAssistant.FormatValueByDefault(value);
            string calculatedValue = ValueFormatAssistant.FormatValue(sessionDocuments.Formats, value,
                project.Work.LoadDocument<IxbeDor.Insight.DataDefs.CalculationParameters.Parameter>(
                    parameterComponent.Parameter.Id()).Type,
                sessionDocuments.Session.User);
            DimensionFilterValues valueById =
                new DimensionFilterValues(parameterComponent.Parameter.Id().ToString(),
                    new DimensionFilterValue(formatedValueByDefault, calculatedValue));
            var repository = project.Work;
            var mergedDriverGroups = DocumentsHelper.MergedDriverGroups(repository, sessionDocuments.DriverGroups);
            ApplyDefaultFilter(report, component, valueById, mergedDriverGroups, true);
        }

        /// <summary>
        /// Acts only when the appearance asks for a value on load. It computes the interval from
        /// the component's time settings and stores the interval's ToString text together with a
        /// display string built from the appearance's format name. The key is "Global DateTime".
        /// </summary>
        private static void ApplyTimeWindowDefaultFilter(SessionDocuments sessionDocuments, Report report, BaseComponent component,
            ProjectStorageHolder project)
        {
            var timeWindowAppearance = component.GenericComponentAppearance<TimeWindowAppearance>();

            if (timeWindowAppearance.SetValueOnLoad)
            {
                var timeSettings = ((Component) component).DataDefinition.TimeSettings;
                DateTimeInterval interval =
                    ComponentTimeCalculatorCached.Instance.GetInterval(sessionDocuments,
                        ServiceProvider.Instance.GetProject(project.Project.ProjectId, sessionDocuments.Session),
                        timeSettings);
                string defaultTimeWindowValue = interval.ToString();
                string formattedValue = DateTimeFormatAssistant.FormatDateTimeInterval(sessionDocuments.DateTimeFormat,
                    interval, timeWindowAppearance.DateTimeFormatName);
                var valueById = new DimensionFilterValues("Global DateTime",
                    new[] {new DimensionFilterValue(defaultTimeWindowValue, formattedValue)});
                var repository = project.Work;
                var mergedDriverGroups = DocumentsHelper.MergedDriverGroups(repository, sessionDocuments.DriverGroups);
                ApplyDefaultFilter(report, component,
                    valueById, mergedDriverGroups);
            }
        }

        /// <summary>
        /// Uses only the period item marked as default. When no item is marked, nothing is applied.
        /// The request configuration comes from the original component, but the data is fetched
        /// with a copy narrowed to that single item. The first scope cell of the first row becomes
        /// the filter value when its Id is non-empty.
        /// </summary>
        private static void ApplyPeriodDriverDefaultFilter(SessionDocuments sessionDocuments, Report report,
            LoginDataMap userProperties,
            ProjectStorageHolder project, BaseComponent component)
        {
            var driver = (PeriodDriverComponent) component;
            var defPeriodItem = driver.PeriodItems.FirstOrDefault(p => p.IsDefault);
            if (defPeriodItem != null)
            {
                // A deep clone is needed so that narrowing PeriodItems does not change the driver
                // that belongs to the view.
                var driverCopy = (PeriodDriverComponent) driver.DeepClone<Component>();
                driverCopy.PeriodItems = new List<PeriodItem> {defPeriodItem};
                var dataRequestConfiguration =
                    RequestConfigurationHelper.GetDataRequestConfiguration((Component) component);
                dataRequestConfiguration.StartResultIndex = null;
                ComponentData cd = CommonDataProvider.GetData(sessionDocuments, project, dataRequestConfiguration,
                    driverCopy, userProperties);
                // An empty result, or a first row with no scope cells, leaves the report
                // unchanged.
                if (cd.DataRows.Count > 0 && cd.DataRows[0].ScopeCells.Count > 0)
                {
                    var valueCell = cd.DataRows[0].ScopeCells[0];
                    if (!string.IsNullOrEmpty(valueCell.Id))
                    {
                        var repository = project.Work;
                        var mergedDriverGroups = DocumentsHelper.MergedDriverGroups(repository, sessionDocuments.DriverGroups);
                        ApplyDefaultFilter(report, component, 
                            new DimensionFilterValues("Global DateTime", new DimensionFilterValue(valueCell)),
                            mergedDriverGroups);
                    }
                }
            }
        }

        /// <summary>
        /// When a default interval type is set, the component's data is fetched and a single cell
        /// is picked: the first cell of the first row for First, or the first cell of the last row
        /// for Last. The value is keyed by the component's first drill-down id. Any other non-None
        /// type leaves the cell null, so nothing is applied. With None, the appearance's
        /// SelectedValues are used instead, but only when they name a dimension.
        /// </summary>
        private static void ApplyDriverDefaultFilter(SessionDocuments sessionDocuments, Report report,
            LoginDataMap userProperties,
            ProjectStorageHolder project, BaseComponent component)
        {
            var repository = project.Work;
            var mergedDriverGroups = DocumentsHelper.MergedDriverGroups(repository, sessionDocuments.DriverGroups);
            var driverAppearance = component.GenericComponentAppearance<DriverAppearance>();
            if (driverAppearance.DefaultIntervalType != EDefaultIntervalType.None)
            {
                var dataRequestConfiguration =
                    RequestConfigurationHelper.GetDataRequestConfiguration((Component) component);
                dataRequestConfiguration.StartResultIndex = null;
                ComponentData cd = CommonDataProvider.GetData(sessionDocuments, project, dataRequestConfiguration,
                    (Component) component, userProperties);
                if (cd.DataRows.Count > 0 && cd.DataRows[0].ScopeCells.Count > 0)
                {
                    CellData lastValueFormat = null;
                    if (driverAppearance.DefaultIntervalType == EDefaultIntervalType.First &&
                        cd.DataRows[0].ScopeCells.Count > 0)
                    {
                        lastValueFormat = cd.DataRows[0].ScopeCells[0];
                    }
                    else if (driverAppearance.DefaultIntervalType == EDefaultIntervalType.Last && cd.DataRows[cd.DataRows.Count - 1].ScopeCells.Count > 0)
                    {
                        lastValueFormat = cd.DataRows[cd.DataRows.Count - 1].ScopeCells[0];
                    }
                    var drillDownIds = ((Component) component).GetDrillDownIds();
                    // Three conditions must all hold: a cell was picked, its Id is non-empty, and
                    // the component has at least one drill-down id to key the value by.
                    if (lastValueFormat != null && !string.IsNullOrEmpty(lastValueFormat.Id) && drillDownIds.Count > 0)
                    {
                        ApplyDefaultFilter(report, component,
                           new DimensionFilterValues(drillDownIds[0], new DimensionFilterValue(lastValueFormat)),
                            mergedDriverGroups);
                    }
                }
            }
            else
            {
                if (component.ComponentAppearance.SelectedValues != null && !string.IsNullOrEmpty(component.ComponentAppearance.SelectedValues.DimensionId))
                {
                    ApplyDefaultFilter(report, component,
                        component.ComponentAppearance.SelectedValues, mergedDriverGroups);
                }
            }
        }

        /// <summary>
        /// Acts only when the component's CustomParent action includes the Filter flag. The target
        /// group is resolved from the component's parent id. Depending on the entity driver type,
        /// the entity's id goes into either MetricId or RecordId. The result is then added to
        /// report.Filters or merged into the entry already there.
        /// </summary>
        private static void ApplyDefaultEntityFilter(Report report, EntityDriver component,
            EntityFilterItem filterItem,
            IEnumerable<IDriverGroup> driverGroups)
        {
            var actionDefinition = component.ComponentAppearance.GetActionDefinition(EEventType.CustomParent);
            if (actionDefinition != null && actionDefinition.ActionType.HasFlag(EActionType.Filter))
            {
                FilterGroup driverGroup = actionDefinition.GetDriverGroup(component.ParentId, driverGroups);
                // The new GroupFilter takes its name from the resolved group's GroupValue, and
                // that name is then read back to find an existing report filter.
                var groupFilter = new GroupFilter(new DimensionFilter(), driverGroup.GroupValue);
                if (component.EntityDriverType == EEntityDriverType.Metric)
                {
                    groupFilter.EntityFilter.MetricId = filterItem.Entity.Id();
                }
                if (component.EntityDriverType == EEntityDriverType.Record)
                {
                    groupFilter.EntityFilter.RecordId = filterItem.Entity.Id();
                }

                string filterGroupName = groupFilter.GroupName;
                var existsGroupFilter = report.Filters.FirstOrDefault(item => item.GroupName == filterGroupName);
                // The first existing entry with the same name is removed and a merged filter is
                // appended in its place, so the combined filter moves to the end of
                // report.Filters.
                if (existsGroupFilter != null)
                {
                    report.Filters.Remove(existsGroupFilter);
                    report.Filters.Add(new GroupFilter(DimensionFilter.Merge(groupFilter, existsGroupFilter),
                                                       filterGroupName));
                }
                else
                {
                    report.Filters.Add(groupFilter);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the entity path, but for value filters: the parameters flag
        /// decides whether the values go into ParameterValues or DimensionValues. For example, if
        /// report.Filters already holds group G and a driver default targets G, the first G entry
        /// is replaced by the merge of the new and old filters and appended at the end.
        /// </summary>
        private static void ApplyDefaultFilter(Report report, BaseComponent component,
            DimensionFilterValues filterValues,
            IEnumerable<IDriverGroup> driverGroups, bool parameters = false)
        {
            var actionDefinition = component.ComponentAppearance.GetActionDefinition(EEventType.CustomParent);
            // Components without a CustomParent Filter action add nothing to the report, even when
            // a default value was computed.
            if (actionDefinition != null && actionDefinition.ActionType.HasFlag(EActionType.Filter))
            {
                FilterGroup driverGroup = actionDefinition.GetDriverGroup(component.ParentId, driverGroups);
                var groupFilter = new GroupFilter(new DimensionFilter(), driverGroup.GroupValue);
                if (parameters)
                {
                    groupFilter.ParameterValues.Add(filterValues);
                }
                else
                {
                    groupFilter.DimensionValues.Add(filterValues);
                }
                string filterGroupName = groupFilter.GroupName;
                var filterGroup = report.Filters.FirstOrDefault(item => item.GroupName == filterGroupName);
                // Merging keeps any values already stored under this group name rather than
                // overwriting them.
                if (filterGroup != null)
                {
                    report.Filters.Remove(filterGroup);
                    report.Filters.Add(new GroupFilter(DimensionFilter.Merge(groupFilter, filterGroup),
                        filterGroupName));
                }
                else
                {
                    report.Filters.Add(groupFilter);
                }
            }
        }
    }
}
