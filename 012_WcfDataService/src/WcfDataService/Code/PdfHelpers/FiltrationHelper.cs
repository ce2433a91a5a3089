using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using WcfDataService.Code.GridComponentData;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code.PdfHelpers
{
    /// <summary>
    /// Provides methods for applying filters to different components in a report.
    /// </summary>
    internal static class FiltrationHelper
    {
        /// <summary>
        /// Applies filters to a component and its related driver groups.
        /// </summary>
        /// <param name="allDimensionFilters">All available dimension filters.</param>
        /// <param name="component">Component to update.</param>
        /// <param name="dataRequestConfiguration">Data request configuration to update.</param>
        /// <param name="affectedDriverGroups">Driver groups affected by the filtering.</param>
        /// <param name="parentIds">IDs of parent components.</param>
        /// <param name="driverGroups">All available driver groups.</param>
        public static void ApplyFilters(IEnumerable<GroupFilter> allDimensionFilters, Component component, DataRequestConfiguration dataRequestConfiguration, IEnumerable<FilterGroup> affectedDriverGroups, List<Guid> parentIds, IEnumerable<IDriverGroup> driverGroups)
        {
            dataRequestConfiguration.CommonFilters = ApplyDimensionFilters(allDimensionFilters, component, affectedDriverGroups, parentIds, driverGroups, dataRequestConfiguration.CommonFilters);
            // The series filters are iterated over a copy of the list, so the loop never walks the
            // live collection on the configuration while it is being read.
            var groupFilters = new List<SeriesFilter>(dataRequestConfiguration.SeriesFilters);
            foreach (var groupFilter in groupFilters)
            {
                var metricSeries = component.DataDefinition.FindSeries(groupFilter.SeriesId) as MetricSeries;
                // Series filters whose series is not a metric series, or is not found in the
                // component's definition, are left unchanged.
                if (metricSeries == null) continue;

                var driverGroupNames = new List<string>();
                foreach (var parentId in parentIds)
                {
                    driverGroupNames.AddRange(metricSeries.GetAffectedDriverGroups(parentId, driverGroups));
                }

                foreach (var affectedDriverGroup in driverGroupNames)
                {
                    // Only the first group filter with a matching group name is used; duplicates
                    // later in the sequence are ignored.
                    var relatedFilter = allDimensionFilters.FirstOrDefault(item => item.GroupName == affectedDriverGroup);
                    if (relatedFilter == null) continue;
                    var merged = DimensionFilter.Merge(groupFilter, relatedFilter);
                    // Each matching group filter is merged in turn and only the dimension values
                    // are carried back, so later driver groups build on the result of earlier
                    // merges for the same series filter.
                    groupFilter.DimensionValues = merged.DimensionValues;
                }
            }
        }

        /// <summary>
        /// Applies dimension filters to the requested component.
        /// </summary>
        /// <param name="allDimensionFilters">Dimension filters which are applied to all component.</param>
        /// <param name="component">Component to change.</param>
        /// <param name="affectedDriverGroups">Driver groups affected by the filtering.</param>
        /// <param name="parentIds">Identifiers of parents.</param>
        /// <param name="driverGroups">All driver groups.</param>
        /// <param name="filter">Filter on top of which current filtering should be added. If null new filter will be created.</param>
        /// <returns>Final filter dimension.</returns>
        public static DimensionFilter ApplyDimensionFilters(IEnumerable<GroupFilter> allDimensionFilters, Component component, IEnumerable<FilterGroup> affectedDriverGroups, List<Guid> parentIds, IEnumerable<IDriverGroup> driverGroups, DimensionFilter filter = null)
        {
            // Without a base filter, merging starts from an empty filter, so the result holds only
            // what the related group filters contribute.
            if (filter == null) filter = new DimensionFilter();
            // The component's own parent is appended to the caller's list, so the caller sees the
            // added id after this returns; the check keeps the list free of duplicates when called
            // repeatedly.
            if (!parentIds.Contains(component.ParentId))
                parentIds.Add(component.ParentId);
            // Local groups are expanded per parent before lookup, so a filter for a local group is
            // found under each parent's concrete group name.
            affectedDriverGroups = GetAffectedDriverGroups(affectedDriverGroups, parentIds, driverGroups);
            foreach (var affectedDriverGroup in affectedDriverGroups)
            {
                var relatedFilter = allDimensionFilters.FirstOrDefault(item => item.GroupName == affectedDriverGroup.GroupValue);
                if (relatedFilter != null)
                {
                    filter = DimensionFilter.Merge(filter, relatedFilter);
                }
            }

            return filter;
        }
        
        /// <summary>
        /// Gets specified field value for specified record.
        /// </summary>
        /// <param name="recordId">ID of the record.</param>
        /// <param name="fieldId">ID of the field.</param>
        /// <param name="groups">Groups for which value will be returned.</param>
        /// <param name="groupFilters">Available filters in report.</param>
        /// <returns>Value of specified field for specified record.</returns>
        public static CellData GetRecord(Guid recordId, string fieldId, List<FilterGroup> groups, IEnumerable<GroupFilter> groupFilters)
        {
            foreach (var groupFilter in groupFilters)
            {
                // A group filter is considered only when its group is among the requested groups;
                // this relies on equality of FilterGroup values built from the group name.
                if (!groups.Contains(new FilterGroup(groupFilter.GroupName))) continue;

                var record = groupFilter.RecordsData.FirstOrDefault(item => item.RecordId == recordId);
                // Records without row cells are skipped and the search continues with the next
                // group filter instead of stopping.
                if (record == null || record.RecordRowCells == null) continue;
                var cell = record.RecordRowCells.FirstOrDefault(cell => cell.Id == fieldId);
                if (cell != null)
                {
                    return cell.Value;
                }
            }

            // Null means no requested group holds the record with that field, which callers cannot
            // tell apart from a cell whose value is null.
            return null;
        }

        /// <summary>
        /// Gets driver groups affected by the filtering.
        /// </summary>
        /// <param name="affectedDriverGroups">Current driver groups affected by the filtering.</param>
        /// <param name="parentIds">IDs of parent components.</param>
        /// <param name="driverGroups">Driver groups available for usage.</param>
        /// <returns>Driver groups affected by the filtering.</returns>
        private static List<FilterGroup> GetAffectedDriverGroups(IEnumerable<FilterGroup> affectedDriverGroups, IEnumerable<Guid> parentIds, IEnumerable<IDriverGroup> driverGroups)
        {
            // The result starts with every incoming group, global and local alike, and only adds
            // the per-parent groups derived from local ones.
            var result = new List<FilterGroup>(affectedDriverGroups);
            var localFilters = affectedDriverGroups.Where(item => item.IsLocal).ToList();
            if (localFilters.Count > 0)
            {
                foreach (var parentId in parentIds)
                {
                    foreach (var localFilter in localFilters)
                    {
                        var filterGroup = FilterGroupHelper.GetFilterGroup(localFilter.Name, parentId, driverGroups);
                        // The containment check keeps a group resolved for several parents from
                        // being added more than once.
                        if (!result.Contains(filterGroup))
                        {
                            result.Add(filterGroup);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies default filters in the report which are configured for components.
        /// </summary>
        /// <param name="sessionDocuments">Session documents.</param>
        /// <param name="report">Report to change.</param>
        /// <param name="userProperties">Users properties.</param>
        /// <param name="viewComponent">View to check.</param>
        /// <param name="projectId">ID of the project.</param>
        public static void ApplyDefaultFilters(SessionDocuments sessionDocuments,
                                               Report report, 
                                               LoginDataMap userProperties, 
                                               ViewComponent viewComponent,
                                               Guid projectId)
        {
            // The project holder is resolved once and reused for every child, including children
            // handled by nested calls for this view.
            var projectHolder = WebServiceProvider.Instance.GetProjectHolder(new ComponentToken(sessionDocuments.Session.Id, projectId));
            foreach (BaseComponent viewChild in viewComponent.Children)
            {
                switch (viewChild.ComponentAppearance.ComponentType)
                {
                    case EComponentType.MetricGrid:
                    case EComponentType.RecordGrid:
                        ApplyGridDefaultFilter(sessionDocuments, report, userProperties, projectHolder, (Component)viewChild);
                        break;
                    case EComponentType.PeriodDriver:
                        ApplyPeriodDriverDefaultFilter(sessionDocuments, report, userProperties, projectHolder, viewChild);
                        break;
                    case EComponentType.TimeWindow:
                        ApplyTimeWindowDefaultFilter(sessionDocuments, report, viewChild, projectHolder);
                        break;
                    case EComponentType.ParameterDriver:
                        ApplyParameterDriverDefaultFilter(sessionDocuments, report, viewChild, projectHolder);
                        break;
                    case EComponentType.EntityDriver:
                        ApplyEntityDriverDefaultFilter(sessionDocuments, report, viewChild, projectHolder);
                        break;
                    case EComponentType.View:
                        // Nested views recurse through ApplyDefaultFilters with the view's own
                        // project, so defaults from embedded views land in the same report.
                        ApplyViewHolderDefaultFilters(sessionDocuments, report, userProperties, projectHolder, viewChild);
                        break;
                    case EComponentType.ListDriver:
                    case EComponentType.DropDownDriver:
                        ApplyDriverDefaultFilter(sessionDocuments, report, userProperties, projectHolder, viewChild);
                        break;
                }
            }
        }

        /// <summary>
        /// Gets filtering action definition for specified component.
        /// </summary>
        /// <param name="component">Component to get action definition from.</param>
        /// <returns>Action definition for set filtering on the component.</returns>
        private static ActionDefinition GetFilterActionDefinition(BaseComponent component)
        {
            var componentAppearance = component.TryGetGridAppearance();
            var actionDefinition = componentAppearance?.GetActionDefinition(EEventType.MouseClick);
            // Only a mouse-click action carrying the SetFilter flag counts; a missing appearance
            // or action yields null through the null-conditional chain.
            if (actionDefinition?.ActionType.HasFlag(EActionType.SetFilter) !=true) return null;
            // Only first or last interval defaults can be taken from a grid's data; any other
            // default type means no grid default is applied.
            if (actionDefinition.DefaultIntervalType != EDefaultIntervalType.First && actionDefinition.DefaultIntervalType != EDefaultIntervalType.Last)
                 return null;
            
            return actionDefinition;
        }

        /// <summary>
        /// Applies grid default filter.
        /// </summary>
        /// <param name="session">Session documents.</param>
        /// <param name="report">Report to change.</param>
        /// <param name="userProperties">Users properties.</param>
        /// <param name="project">Project holder.</param>
        /// <param name="component">Component to tweak.</param>
        private static void ApplyGridDefaultFilter(SessionDocuments session, 
                                                   Report report, 
                                                   LoginDataMap userProperties, 
                                                   ProjectStorageHolder project, 
                                                   Component component)
        {
            var actionDefinition = GetFilterActionDefinition(component);
            if (actionDefinition == null) return;

            var gridComponent = component;
            var drillDownConfiguration = RequestConfigurationHelper.GetDataRequestConfiguration(gridComponent, actionDefinition.SpecialDimension);
            // Clearing the start index requests the data from the beginning, so the first and last
            // rows are those of the whole result rather than one page.
            drillDownConfiguration.StartResultIndex = null;
            var rows = CommonDataProvider.GetData(session, project, drillDownConfiguration, gridComponent, userProperties).DataRows;
            if (rows.Count > 0)
            {
                // The first or last row is chosen from the action's default interval type, which
                // GetFilterActionDefinition limits to those two values.
                var firstFilterValue = GetFilterValue(actionDefinition.DefaultIntervalType == EDefaultIntervalType.First ? rows.First() : rows.Last(), gridComponent, actionDefinition);
                if (firstFilterValue != null)
                {
                    var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, session.DriverGroups);
                    ApplyDefaultFilter(report, gridComponent, firstFilterValue, driverGroups);
                }
            }
        }

        /// <summary>
        /// Gets default filter value.
        /// </summary>
        /// <param name="row">Row from which filter value will be drawn.</param>
        /// <param name="component">Component to check.</param>
        /// <param name="actionDefinition">Action definition to check.</param>
        /// <returns>Valid dimension filter value.</returns>
        private static DimensionFilterValues GetFilterValue(RowData row, Component component, ActionDefinition actionDefinition)
        {
            switch (component.ComponentAppearance.ComponentType)
            {
                case EComponentType.MetricGrid:
                    return GetFilterValueForMetricGrid(row, component);
                case EComponentType.RecordGrid:
                    return GetFilterValueForRecordGrid(row, component, actionDefinition);
            }

            return null;
        }

        /// <summary>
        /// Gets filter value for metric grid.
        /// </summary>
        /// <param name="row">Row from which filter value will be drawn.</param>
        /// <param name="component">Metric grid with included data.</param>
        /// <returns>Computed filter value.</returns>
        private static DimensionFilterValues GetFilterValueForMetricGrid(RowData row, Component component)
        {
            // Only the first scope cell and the first drill-down id are used; with either missing,
            // no metric grid filter is produced.
            if (row.ScopeCells.Count > 0)
            {
                var cell = row.ScopeCells[0];
                var drillDownIds = ComponentsHelper.GetDrillDownIds(component);
                if (!string.IsNullOrEmpty(cell?.Id) && drillDownIds.Count > 0)
                {
                    return new DimensionFilterValues(drillDownIds[0], new DimensionFilterValue(cell));
                }
            }

            return null;
        }

        /// <summary>
        /// Gets filter value for record grid.
        /// </summary>
        /// <param name="row">Row from which filter value will be drawn.</param>
        /// <param name="component">Record grid with included data.</param>
        /// <param name="actionDefinition">Action definition to tweak.</param>
        /// <returns>Computed filter value.</returns>
        private static DimensionFilterValues GetFilterValueForRecordGrid(RowData row, Component component, ActionDefinition actionDefinition)
        {
            if (row.Cells.Count == 0) return null;
            // The column is found by matching the record series field path against the action's
            // special dimension.
            var index = RequestConfigurationHelper.GetRequestSeries(component, actionDefinition.SpecialDimension).IndexOf(s => (s as RecordSeries)?.FieldPath == actionDefinition.SpecialDimension);
            // When no series matches or the index falls outside the row, the first cell is used
            // instead, so a record grid with any cells always yields a filter.
            if (index < 0 || index >= row.Cells.Count)
            {
                index = 0;
            }

            return new DimensionFilterValues(actionDefinition.SpecialDimension, new DimensionFilterValue(row.Cells[index]));
        }

        /// <summary>
        /// Applies default filters for view holder.
        /// </summary>
        /// <param name="sessionDocuments">Session documents to check.</param>
        /// <param name="report">Report to change.</param>
        /// <param name="userProperties">Users properties.</param>
        /// <param name="project">Project holder.</param>
        /// <param name="component">Component to tweak.</param>
        private static void ApplyViewHolderDefaultFilters(SessionDocuments sessionDocuments, 
                                                          Report report, 
                                                          LoginDataMap userProperties,
                                                          ProjectStorageHolder project,
                                                          BaseComponent component)
        {
            var viewObject = ((ViewHolder)component).GetView(sessionDocuments.Session.User, project.Project.ProjectId, null, null);
            if (viewObject != null)
            {
                
                // An empty project id on the view means it belongs to the current project.
                var projectId = viewObject.ProjectId == Guid.Empty ? project.Project.ProjectId : viewObject.ProjectId;
                var viewDocument = WebServiceProvider.Instance.LoadView(new ComponentToken(sessionDocuments.Session.Id, projectId), viewObject.ViewId, viewObject.ViewName, true, true);
                if (viewDocument != null)
                {
                    ApplyDefaultFilters(sessionDocuments, report, userProperties, viewDocument, projectId);
                }
            }
        }

        /// <summary>
        /// Applies entity driver default filter.
        /// </summary>
        /// <param name="sessionDocuments">Session documents to check.</param>
        /// <param name="report">Report.</param>
        /// <param name="component">Component to check.</param>
        /// <param name="projectHolder">Project holder.</param>
        private static void ApplyEntityDriverDefaultFilter(SessionDocuments sessionDocuments, 
                                                           Report report, 
                                                           BaseComponent component,
                                                           ProjectStorageHolder projectHolder)
        {
            var entityDriver = ((EntityDriver)component);
            // An entity driver without a default entity, or with an empty entity id, adds no
            // filter.
            if (entityDriver.DefaultEntity != null && entityDriver.DefaultEntity.Entity.Id() != Guid.Empty)
            {
                var driverGroups = DocumentsHelper.MergedDriverGroups(projectHolder.Work, sessionDocuments.DriverGroups);
                ApplyDefaultEntityFilter(report, entityDriver, entityDriver.DefaultEntity, driverGroups);
            }
        }
        
        /// <summary>
        /// Applies parameter driver default filter.
        /// </summary>
        /// <param name="sessionDocuments">Session documents to check.</param>
        /// <param name="report">Report.</param>
        /// <param name="component">Component to check.</param>
        /// <param name="projectHolder">Project holder.</param>
        private static void ApplyParameterDriverDefaultFilter(SessionDocuments sessionDocuments, Report report, BaseComponent component, ProjectStorageHolder projectHolder)
        {
            var parameterDriver = ((ParameterDriver)component);
            var value = parameterDriver.ParameterValue;
            var displayedValue = ValueFormatAssistant.FormatValueByDefault(value);
            if (parameterDriver.Parameter != null)
            {
                // Parameter values are keyed by the parameter id as a string and passed with the
                // flag that stores them as parameter values rather than dimension values.
                var dimensionFilterValues = new DimensionFilterValues(parameterDriver.Parameter.Id().ToString(), new DimensionFilterValue(displayedValue, value.ToString()));
                var driverGroups = DocumentsHelper.MergedDriverGroups(projectHolder.Work, sessionDocuments.DriverGroups);
                ApplyDefaultFilter(report, component, dimensionFilterValues, driverGroups, true);
            }
        }

        /// <summary>
        /// Applies time window default filter.
        /// </summary>
        /// <param name="sessionDocuments">Session documents to check.</param>
        /// <param name="report">Report.</param>
        /// <param name="component">Component to check.</param>
        /// <param name="projectHolder">Project holder.</param>
        private static void ApplyTimeWindowDefaultFilter(SessionDocuments sessionDocuments, Report report, BaseComponent component, ProjectStorageHolder projectHolder)
        {
            var timeWindowAppearance = component.GenericComponentAppearance<TimeWindowAppearance>();
            if (timeWindowAppearance.SetValueOnLoad)
            {
                // A PDF export whose report filters already carry a "Global DateTime" dimension
                // keeps that value; the time window default is applied for every other report
                // type, or when no filter names that dimension.
                if (report.ReportType != ReportType.PdfFile || report.Filters.All(f =>  f.DimensionValues.All(dv => dv.DimensionId != "Global DateTime")))
                {
                    var timeSettings = ((Component)component).DataDefinition.TimeSettings;
                    var project = WebServiceProvider.Instance.GetProject(projectHolder.Project.ProjectId, sessionDocuments.Session);
                    var interval = ComponentTimeCalculatorCached.Instance.GetInterval(sessionDocuments, project, timeSettings);
                    // The interval's string form serves as the filter value's identifier, and the
                    // formatted date is what gets displayed.
                    var md5 = interval.ToString();
                    var date = 
                        DateTimeFormatAssistant.FormatDateTimeInterval
                            (sessionDocuments.DateTimeFormat, interval, timeWindowAppearance.DateTimeFormatName);
                    var dimensionFilterValues = new DimensionFilterValues("Global DateTime", new DimensionFilterValue(md5, date));
                    var driverGroups = DocumentsHelper.MergedDriverGroups(projectHolder.Work, sessionDocuments.DriverGroups);
                    ApplyDefaultFilter(report, component, dimensionFilterValues, driverGroups);
                }
            }
        }

        /// <summary>
        /// Applies period driver default filter.
        /// </summary>
        /// <param name="sessionDocuments">Session documents to check.</param>
        /// <param name="report">Report.</param>
        /// <param name="userProperties">User properties.</param>
        /// <param name="project">Project holder.</param>
        /// <param name="component">Component to check.</param>
        private static void ApplyPeriodDriverDefaultFilter(SessionDocuments sessionDocuments, 
                                                           Report report,
                                                           LoginDataMap userProperties,
                                                           ProjectStorageHolder project,
                                                           BaseComponent component)
        {
            var driverComponent = (PeriodDriverComponent)component;
            var defaultPeriodItem = driverComponent.PeriodItems.FirstOrDefault(p => p.IsDefault);
            if (defaultPeriodItem != null)
            {
                // The clone keeps only the default period item, so the data request returns the
                // value for that period alone without altering the driver itself.
                var clone = (PeriodDriverComponent)driverComponent.DeepClone<Component>();
                clone.PeriodItems = new List<PeriodItem>();
                clone.PeriodItems.Add(defaultPeriodItem);
                // The request configuration comes from the original component, while the data is
                // read for the trimmed clone.
                var driverConfiguration = RequestConfigurationHelper.GetDataRequestConfiguration((Component)component, null);
                driverConfiguration.StartResultIndex = null;
                var data = CommonDataProvider.GetData(sessionDocuments, project, driverConfiguration, clone, userProperties);
                if (data.DataRows.Count > 0 && data.DataRows[0].ScopeCells.Count > 0)
                {
                    var drillDownValue = data.DataRows[0].ScopeCells[0];
                    if (!string.IsNullOrEmpty(drillDownValue.Id))
                    {
                        var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, sessionDocuments.DriverGroups);
                        // A period driver filters the shared "Global DateTime" dimension, the same
                        // key the time window uses.
                        ApplyDefaultFilter(report, component, new DimensionFilterValues("Global DateTime", new DimensionFilterValue(drillDownValue)) , driverGroups);
                    }
                }
            }
        }

        /// <summary>
        /// Applies driver default filter.
        /// </summary>
        /// <param name="sessionDocuments">Session documents to check.</param>
        /// <param name="report">Report.</param>
        /// <param name="userProperties">User properties.</param>
        /// <param name="project">Project holder.</param>
        /// <param name="component">Component to check.</param>
        private static void ApplyDriverDefaultFilter(SessionDocuments sessionDocuments,
                                                     Report report,
                                                     LoginDataMap userProperties,
                                                     ProjectStorageHolder project,
                                                     BaseComponent component)
        {
            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, sessionDocuments.DriverGroups);
            var driverAppearance = component.GenericComponentAppearance<DriverAppearance>();
            // A user-property default takes the values of the named user property; when no
            // drill-down id or no values exist, nothing is applied and the other branches are not
            // tried.
            if (driverAppearance.DefaultIntervalType == EDefaultIntervalType.UserProperty)
            {
                var id = ComponentsHelper.GetDrillDownIds((Component)component).FirstOrDefault();
                var userPropertyName = driverAppearance.DefaultValueUserFilter;
                var values = userProperties.GetValues(userPropertyName);
                if (!string.IsNullOrEmpty(id) && values.Any())
                {
                    var valueList = values.Select((value) => new DimensionFilterValue(value)).ToList();
                    ApplyDefaultFilter(report, component, new DimensionFilterValues(id, valueList), driverGroups);
                    return;
                }
            }
            else if (driverAppearance.DefaultIntervalType != EDefaultIntervalType.None)
            {
                var driverConfiguration = RequestConfigurationHelper.GetDataRequestConfiguration((Component)component, null);
                driverConfiguration.StartResultIndex = null;
                var data = CommonDataProvider.GetData(sessionDocuments, project, driverConfiguration, (Component)component, userProperties);
                if (data.DataRows.Count > 0 && data.DataRows[0].ScopeCells.Count > 0)
                {
                    CellData drillDownValue = null;
                    // The repeated scope cell check matters only for the last row, which can
                    // differ from the first row checked above.
                    if (driverAppearance.DefaultIntervalType == EDefaultIntervalType.First && data.DataRows[0].ScopeCells.Count > 0)
                    {
                        drillDownValue = data.DataRows[0].ScopeCells[0];
                    }
                    else if(driverAppearance.DefaultIntervalType == EDefaultIntervalType.Last && data.DataRows[data.DataRows.Count - 1].ScopeCells.Count > 0)
                    {
                        drillDownValue = data.DataRows[data.DataRows.Count - 1].ScopeCells[0];
                    }

                    var drillDowns = ComponentsHelper.GetDrillDownIds((Component)component);
                    if (drillDownValue != null && !string.IsNullOrEmpty(drillDownValue.Id) && drillDowns.Count > 0)
                    {
                        ApplyDefaultFilter(report, component, new DimensionFilterValues(drillDowns[0], new DimensionFilterValue(drillDownValue)), driverGroups);
                        return;
                    } 
                }
            }
            else if (component.ComponentAppearance.SelectedValues != null && !string.IsNullOrEmpty(component.ComponentAppearance.SelectedValues.DimensionId))
            {
                ApplyDefaultFilter(report, component, component.ComponentAppearance.SelectedValues, driverGroups);
            }
        }

        /// <summary>
        /// Applies default filter based on default entity value.
        /// </summary>
        /// <param name="report">Report to affect.</param>
        /// <param name="component">Component with an entity driver.</param>
        /// <param name="filterItem">Entity filter item.</param>
        /// <param name="driverGroups">Driver groups at disposal.</param>
        private static void ApplyDefaultEntityFilter(Report report, EntityDriver component, EntityFilterItem filterItem, IEnumerable<IDriverGroup> driverGroups)
        {
            var actionDefinition = component.ComponentAppearance.GetActionDefinition(EEventType.MouseClick);
            if (actionDefinition?.ActionType.HasFlag(EActionType.SetFilter) == true)
            {
                var affectedDriverGroup = actionDefinition.GetDriverGroup(component.ParentId, driverGroups);
                // The entity filter is addressed to the single driver group resolved from the
                // action for the component's parent.
                var filter = new GroupFilter(new DimensionFilter(), affectedDriverGroup.GroupValue);
                var type = ((EntityDriver)component).EntityDriverType;
                if (type == EEntityDriverType.Metric)
                {
                    filter.EntityFilter.MetricId = filterItem.Entity.Id();
                }
                if (type == EEntityDriverType.Record)
                {
                    filter.EntityFilter.RecordId = filterItem.Entity.Id();
                }
                var groupName = filter.GroupName;
                // An existing view filter for the same group is replaced by the merge of both, so
                // the report holds at most one filter per group name from this path.
                var initialFilter = report.ViewFilters.FirstOrDefault(item => item.GroupName == groupName);
                if (initialFilter != null)
                {
                    report.ViewFilters.Remove(initialFilter);
                    report.ViewFilters.Add(new GroupFilter(DimensionFilter.Merge(filter, initialFilter), groupName));
                }
                else
                {
                    report.ViewFilters.Add(filter);
                }
            }
        }
        
        /// <summary>
        /// Applies default filter value.
        /// </summary>
        /// <param name="report">Report to used to drop the filter.</param>
        /// <param name="component">Component with filter.</param>
        /// <param name="filterValues">Filter values to apply.</param>
        /// <param name="driverGroups">Driver groups to be considered.</param>
        /// <param name="parameters">Is filter a dialog one.</param>
        private static void ApplyDefaultFilter(Report report, BaseComponent component, DimensionFilterValues filterValues, IEnumerable<IDriverGroup> driverGroups, bool parameters = false)
        {
            // One filter is added per affected driver group, so a component feeding several groups
            // writes the same values into each of them.
            var affectedDriverGroups = component.GetAffectedDriverGroups(driverGroups);

            foreach (var affectedDriverGroup in affectedDriverGroups)
            {
                var filter = new GroupFilter(new DimensionFilter(), affectedDriverGroup.GroupValue);
                if (parameters)
                {
                    filter.ParameterValues.Add(filterValues);
                }
                else
                {
                    filter.DimensionValues.Add(filterValues);
                }
                var groupName = filter.GroupName;
                // Replacing the existing group filter with a merged one keeps defaults from
                // earlier components in the same group instead of overwriting them.
                var initialFilter = report.ViewFilters.FirstOrDefault(item => item.GroupName == groupName);
                if (initialFilter != null)
                {
                    report.ViewFilters.Remove(initialFilter);
                    report.ViewFilters.Add(new GroupFilter(DimensionFilter.Merge(filter, initialFilter), groupName));
                }
                else
                {
                    report.ViewFilters.Add(filter);
                }
            }
        }

        /// <summary>
        /// Merges filters for generated document with report component view filters.
        /// </summary>
        /// <param name="filters">Filters for generated document.</param>
        /// <param name="viewFilters">Report view filters.</param>
        /// <returns>Merged filters.</returns>
        public static List<GroupFilter> MergeFilters(List<GroupFilter> filters, List<GroupFilter> viewFilters)
        {
            // Document filters are deep-cloned so merging never alters the caller's list; view
            // filters that are added without a match are added by reference.
            var result = filters.Select(f => f.DeepClone()).ToList();
            foreach (var filter in viewFilters)
            {
                var groupName = filter.GroupName;
                var initialFilter = result.FirstOrDefault(item => item.GroupName == groupName);
                if (initialFilter != null)
                {
                    result.Remove(initialFilter);
                    // When both lists hold a group, one merged filter replaces the document's
                    // filter, and it moves to the end of the result list.
                    result.Add(new GroupFilter(DimensionFilter.Merge(filter, initialFilter), groupName));
                }
                else
                {
                    result.Add(filter);
                }
            }

            return result;
        }
    }
}
