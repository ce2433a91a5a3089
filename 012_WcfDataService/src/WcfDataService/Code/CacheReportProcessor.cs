/*
 * Fills data caches for a report by walking view components and requesting data for each visible
 * child, roughly as rendering the report would. Process starts one walk per view with the report's
 * driver groups and no parent ids. ProcessView first pre-processes entity driver changes for the
 * view's children, then sends each visible child to ProcessComponent. ProcessComponent picks a
 * handler by component type, and nested view holders re-enter ProcessView, so the walk recurses
 * through embedded views. Each step recomputes the merged driver groups and falls back to an empty
 * filter list when no report is set.
 */
namespace WcfDataService.Code
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;
    using IxbeDor.Insight.DataDefs.Components;
    using IxbeDor.Insight.DataDefs.Components.Appearances;
    using IxbeDor.Insight.DataDefs.Components.Process;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.Project;
    using IxbeDor.Insight.DataDefs.Reports;
    using log4net;
    using WcfDataService.Code.PdfHelpers;

    internal partial class CacheReportProcessor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CacheReportProcessor));
        private readonly InsightService.SessionDocuments _sessionDocuments;
        private readonly Report _report;
        private readonly LoginDataMap _userProperties;
        /// <summary>
        /// Filled from the constructor's sequence, which is enumerated once there, so later changes
        /// to that sequence do not change what Process walks.
        /// </summary>
        private readonly List<ViewComponent> _views = new List<ViewComponent>();

        internal CacheReportProcessor(InsightService.SessionDocuments sessionDocuments, Report report, IEnumerable<ViewComponent> views, LoginDataMap userProperties)
        {
            _sessionDocuments = sessionDocuments;
            _report = report;
            _userProperties = userProperties;
            _views.AddRange(views);
        }

        public void Process()
        {
            foreach (var viewComponent in _views)
            {
                // With no report the walk starts with no inherited groups; otherwise each of the
                // report's affected driver groups is wrapped in a FilterGroup. The empty Guid
                // array is the root of the parent-id chain.
                ProcessView(viewComponent, _report is null ? new List<FilterGroup>() : _report.AffectedDriverGroups.Select(item => new FilterGroup(item)), new Guid[0]);
            }
        }

        /// <summary>
        /// The view's project is looked up from the session id and the view's ParentId, so a view
        /// loaded through GetView depends on the ParentId set there. A null viewHolder marks a
        /// top-level view.
        /// </summary>
        private void ProcessView(ViewComponent viewComponent, IEnumerable<FilterGroup> affectedGroups, IEnumerable<Guid> parentIds, ViewHolder viewHolder = null)
        {
            var project = WebServiceProvider.Instance.GetProjectHolder(new ComponentToken(_sessionDocuments.Session.Id, viewComponent.ParentId));
            // Entity filters are pre-processed for all Component children, hidden ones included,
            // before any child's data is requested.
            ProcessEntityFilters(viewComponent, project, affectedGroups, _report is null ? new List<GroupFilter>() : _report.Filters, parentIds);

            // Children get the caller's parent chain with this view's id appended, e.g. parents
            // [P] and view V give [P, V].
            var newParents = new List<Guid>(parentIds) {viewComponent.Id};
            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            foreach (var child in viewComponent.Children)
            {
                // Hidden children get no data request.
                if (!child.ComponentAppearance.IsVisible) continue;
                // At top level, or when the holder forces its groups onto all components, the
                // inherited groups are merged with the child's own; otherwise only the child's own
                // groups apply. For example, inherited {A} and own {B} give merge(A, B) in the
                // first case and just {B} in a nested, unforced view.
                var groups = viewHolder is null || viewHolder.ForceGroupToAllComponents ? FilterGroup.MergeGroups(affectedGroups, child.GetAffectedDriverGroups(driverGroups)) : child.GetAffectedDriverGroups(driverGroups);
                ProcessComponent(project, child, groups, newParents.ToArray());
            }
        }

        /// <summary>
        /// Unlike ProcessView, this always merges the inherited groups with each child's own
        /// groups, whatever the holder setting.
        /// </summary>
        private void ProcessEntityFilters(ViewComponent viewComponent, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, List<GroupFilter> filters, IEnumerable<Guid> parentIds)
        {
            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            foreach (var child in viewComponent.Children)
            {
                if (!(child is Component viewObject)) continue;
                var groups = FilterGroup.MergeGroups(affectedGroups, child.GetAffectedDriverGroups(driverGroups));
                EntityDriverProvider.PreProcessEntityDriverChanges(viewObject, project, filters, groups, parentIds.ToList(), driverGroups);
            }
        }

        /// <summary>
        /// Resolves and caches the view a holder points to, so a holder already holding a
        /// ViewComponent is never reloaded. Returns null when no view object is found or the load
        /// yields nothing.
        /// </summary>
        private ViewComponent GetView(ViewHolder viewHolder, List<FilterGroup> affectedFilterGroups, Guid defaultProjectId)
        {
            if (viewHolder.ViewComponent is null)
            {
                var viewObject = viewHolder.GetView(_sessionDocuments.Session.User, defaultProjectId, _report is null ? new List<GroupFilter>() : _report.Filters, affectedFilterGroups);

                if (viewObject is not null)
                {
                    // An empty ProjectId on the view object means the view lives in the holder's
                    // own project.
                    var projId = viewObject.ProjectId == Guid.Empty ? defaultProjectId : viewObject.ProjectId;
                    viewHolder.ViewComponent = WebServiceProvider.Instance.LoadView(new ComponentToken(_sessionDocuments.Session.Id,projId), viewObject.ViewId,viewObject.ViewName).DeepClone();

                    if (viewHolder.ViewComponent is not null)
                    {
                        // ParentId is set to the project used for loading so ProcessView looks up
                        // the same project for the loaded view.
                        viewHolder.ViewComponent.ParentId = projId;
                    }
                }
            }

            return viewHolder.ViewComponent;
        }

        /// <summary>
        /// Dispatches on the component type; types with no matching branch are ignored. A failed
        /// cast or any error inside a handler is logged and swallowed, so one broken component does
        /// not stop its siblings or the rest of the report.
        /// </summary>
        private void ProcessComponent(ProjectStorageHolder project, BaseComponent component, List<FilterGroup> affectedGroups, Guid[] parentIds)
        {
            try
            {
                // ScatterChart is tested first so it takes its scatter path even if the general
                // chart test would also match it.
                if (component.ComponentAppearance.ComponentType == EComponentType.ScatterChart)
                {
                    ProcessScatterChart((Component) component, project, affectedGroups, parentIds);
                }
                else if (ComponentDescriptor.IsChartComponent(component.ComponentAppearance.ComponentType) || component.ComponentAppearance.ComponentType == EComponentType.ActivityTimeline)
                {
                    ProcessChart((Component) component, project, affectedGroups, parentIds);
                }
                else if (component.ComponentAppearance.ComponentType == EComponentType.ProcessCharacteristics || component.ComponentAppearance.ComponentType ==
                         EComponentType.ProcessPerformance)
                {
                    ProcessProcessChart((ProcessComponent) component, project, affectedGroups, parentIds.ToList());
                }
                else if (component.ComponentAppearance.ComponentType == EComponentType.ProcessSwimLane)
                {
                    ProcessSwimlaneChart((ProcessComponent) component, project, affectedGroups, parentIds.ToList());
                }
                else if (component.ComponentAppearance.ComponentType == EComponentType.ProcessGrid)
                {
                    ProcessProcessGrid((ProcessComponent) component, project, affectedGroups, parentIds.ToList());
                }
                else if (ComponentDescriptor.IsGridComponent(component.ComponentAppearance.ComponentType))
                {
                    ProcessGrid((Component) component, project, affectedGroups, parentIds.ToList());
                }
                else if (component.ComponentAppearance.ComponentType == EComponentType.RecordImage)
                {
                    ProcessImage((ImageComponent) component, project, affectedGroups);
                }
                else if (component.ComponentAppearance.ComponentType == EComponentType.Label)
                {
                    ProcessLabel((LabelComponent) component, project, affectedGroups, parentIds);
                }
                else if (component.ComponentAppearance.ComponentType == EComponentType.View)
                {
                    ProcessViewHolder((ViewHolder) component, project, affectedGroups, parentIds);
                }
                else if (component.ComponentAppearance.ComponentType == EComponentType.TabularFilter || component.ComponentAppearance.ComponentType == EComponentType.TreeViewFilter
                                                                                                     || component.ComponentAppearance.ComponentType == EComponentType.TimeFilter
                                                                                                     || component.ComponentAppearance.ComponentType == EComponentType.RangeFilter)
                {
                    ProcessFilter((Component) component, project, affectedGroups, parentIds);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Could not process component '{component.Name}'", ex);
            }
        }

        /// <summary>
        /// Requests the first page of a process grid: start index 0, the page size from the grid
        /// appearance, and the ids of the grid's series.
        /// </summary>
        private void ProcessProcessGrid(ProcessComponent component, ProjectStorageHolder project, List<FilterGroup> affectedGroups, List<Guid> parentIds)

        {
            var componentAppearance = component.GenericComponentAppearance<GridAppearance>();

            var configuration = new ProcessConfiguration
            {
                RequestSource = EDataRequestSource.Report,
                PageSize = componentAppearance.PageSize,
                StartResultIndex = 0,
                SeriesIds = component.GetProcessGridSeries(project).Select(series => series.SeriesId).ToList(),
                StepGrid = false,
            };
            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            // Here the component's own groups come first in the merge and the inherited groups
            // second.
            var fltGroups = FilterGroup.MergeGroups(component.GetAffectedDriverGroups(driverGroups), affectedGroups);
            // The dimension filters become the configuration's Filter before the data request
            // below reads it.
            configuration.Filter = FiltrationHelper.ApplyDimensionFilters(_report is null ? new List<GroupFilter>() : _report.Filters, component, fltGroups, parentIds, driverGroups);

            CommonDataProvider.GetProcessGridData(_sessionDocuments, project, component, configuration, _userProperties);
        }

        /// <summary>
        /// Requests the first page the grid model would ask for; ApplyFilters adds the report
        /// filters and groups to that configuration before GetData uses it.
        /// </summary>
        private void ProcessGrid(Component component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, IEnumerable<Guid> parentIds)
        {
            var model = new GridModel(component);
            var configuration = model.GetFirstRequestConfiguration();
            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);

            FiltrationHelper.ApplyFilters(_report != null ? _report.Filters : new List<GroupFilter>(), component, configuration, FilterGroup.MergeGroups(component.GetAffectedDriverGroups(driverGroups), affectedGroups), parentIds.ToList(), driverGroups);
            CommonDataProvider.GetData(_sessionDocuments, project, configuration, model.Component, _userProperties);
        }

        private void ProcessFilter(Component component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, IEnumerable<Guid> parentIds)
        {
        }

        private void ProcessChart(Component component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, Guid[] parentIds)
        {
            GetChartData(component, project, affectedGroups, parentIds);
        }

        /// <summary>
        /// A scatter chart's data is fetched through a separate request component built from it and
        /// the project, not through the chart itself.
        /// </summary>
        private void ProcessScatterChart(Component component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, Guid[] parentIds)
        {
            var requestDataComponent = RequestConfigurationHelper.GetScatterRequestComponent(component, project);
            GetChartData(requestDataComponent, project, affectedGroups, parentIds);
        }

        /// <summary>
        /// Builds a record or data request depending on the component kind, applies the filters and
        /// requests the data. Both callers here leave applyTimeFilter at its default of true.
        /// </summary>
        private void GetChartData(Component component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, Guid[] parentIds, bool applyTimeFilter = true)
        {
            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            var configuration = component.IsRecordComponent() ? RequestConfigurationHelper.GetRecordRequestConfiguration(component) : RequestConfigurationHelper.GetDataRequestConfiguration(component);

            if (component.ComponentAppearance.ComponentType != EComponentType.OneDHistogram)
            {
                // Drill-down ids are reversed for every chart type except the one-dimensional
                // histogram, which keeps their stored order.
                configuration.DrillDownIds.Reverse();
            }

            configuration.ApplyTimeFilter = applyTimeFilter;
            // The parent ids are copied into a new list before being handed to the filter helper.
            FiltrationHelper.ApplyFilters(_report != null ? _report.Filters : new List<GroupFilter>(), component, configuration, FilterGroup.MergeGroups(component.GetAffectedDriverGroups(driverGroups), affectedGroups), new List<Guid>(parentIds), driverGroups);
            CommonDataProvider.GetData(_sessionDocuments, project, configuration, component, _userProperties);
        }

        private void ProcessProcessChart(ProcessComponent component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, List<Guid> parentIds)
        {
            CommonDataProvider.GetProcessChartData(_sessionDocuments, project, component, GetProcessConfiguration(component, project, affectedGroups, parentIds), _userProperties);
        }

        private void ProcessSwimlaneChart(ProcessComponent component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, List<Guid> parentIds)
        {
            CommonDataProvider.GetSwimlaneData(_sessionDocuments, project, component, GetProcessConfiguration(component, project, affectedGroups, parentIds), _userProperties);
        }

        /// <summary>
        /// Shared by process and swimlane charts; only the request source and the dimension filter
        /// are set, so other configuration values keep their defaults.
        /// </summary>
        private ProcessConfiguration GetProcessConfiguration(ProcessComponent processComponent, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, List<Guid> parentIds)
        {
            var configuration = new ProcessConfiguration {RequestSource = EDataRequestSource.Report};
            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            var filters = _report is null? new List<GroupFilter>() : _report.Filters;
            var grps = FilterGroup.MergeGroups(processComponent.GetAffectedDriverGroups(driverGroups), affectedGroups);
            configuration.Filter = FiltrationHelper.ApplyDimensionFilters(filters, processComponent, grps, parentIds, driverGroups);
            
            return configuration;
        }

        /// <summary>
        /// Resolves the text templates in the label's HTML with the merged groups, report filters
        /// and parent chain.
        /// </summary>
        private void ProcessLabel(LabelComponent labelComponent, ProjectStorageHolder project, List<FilterGroup> affectedGroups, Guid[] parentIds)
        {
            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);

            TextDataProvider.ReplaceTextTemplates(labelComponent, _sessionDocuments, project, labelComponent.Html, affectedGroups, _report is null ? new List<GroupFilter>() : _report.Filters, parentIds, driverGroups, _userProperties);
        }

        /// <summary>
        /// The view is resolved with the inherited groups merged with the holder's own, but
        /// ProcessView is handed only the inherited groups and the holder itself, so the holder's
        /// ForceGroupToAllComponents setting decides how nested children combine groups. The parent
        /// chain is passed on unchanged; the nested view adds its own id inside ProcessView.
        /// </summary>
        private void ProcessViewHolder(ViewHolder viewHolder, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, IEnumerable<Guid> parentIds)
        {
            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            var view = GetView(viewHolder, FilterGroup.MergeGroups(affectedGroups, viewHolder.GetAffectedDriverGroups(driverGroups)), project.Project.ProjectId);

            if (view is not null)
            {
                ProcessView(view, affectedGroups, parentIds, viewHolder);
            }
        }

        /// <summary>
        /// Only record images set to load from the server whose record can be loaded from the
        /// project's work store are handled; any other image is left as it is.
        /// </summary>
        private void ProcessImage(ImageComponent imageComponent, ProjectStorageHolder project, List<FilterGroup> affectedGroups)
        {
            if (imageComponent.ImageControlType == EImageControlType.RecordImage && imageComponent.LoadingFromServer && project.Work.TryLoadDocument(imageComponent.RecordId, out RecordDocument record))
            {
                // A record with no item for RecordFieldId yields null, and the image is skipped.
                var field = record.Items.GetItemOrDefault(imageComponent.RecordFieldId, null);

                if (field != null && imageComponent.LoadingFromServer)
                {
                    LoadRecordData(field, record.Id, project);
                }
            }
        }
    }
}
