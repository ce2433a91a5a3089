/*
 * Walks a set of view components and, for each visible child, builds a data request from the
 * report's filters and the driver groups affecting that child, then passes it to a data provider.
 * Process starts at each view with the report's affected driver groups. ProcessView first
 * pre-processes entity filters, then sends each child to a type-specific method. View holders
 * lazily load a nested view and recurse into ProcessView, so parent ids build up as the chain of
 * enclosing view ids. The session documents, report and user properties are shared by all calls,
 * and a failing component is logged without stopping its siblings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.Components.Helpers;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using log4net;
using WcfDataService.Code.InsightService;
using WcfDataService.Code.PdfHelpers;

namespace WcfDataService.Code
{
    internal class CacheReportProcessor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CacheReportProcessor));
        /// <summary>
        /// Filled once in the constructor by enumerating the passed sequence, so the set of views
        /// processed is fixed at construction.
        /// </summary>
        private readonly List<ViewComponent> _views = new List<ViewComponent>();
        private readonly SessionDocuments _sessionDocuments;
        /// <summary>
        /// May be null; most methods then use an empty filter list or no affected groups in its
        /// place.
        /// </summary>
        private readonly Report _report;
        private readonly LoginDataMap _userProperties;

        internal CacheReportProcessor(SessionDocuments sessionDocuments, Report report, IEnumerable<ViewComponent> views, LoginDataMap userProperties)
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
                // Without a report, views start with no inherited groups; otherwise each of the
                // report's AffectedDriverGroups is wrapped as a FilterGroup. Top-level views start
                // with an empty parent id chain.
                ProcessView(viewComponent, _report == null ? new List<FilterGroup>() : _report.AffectedDriverGroups.Select(item => new FilterGroup(item)),
                    new Guid[]{});
            }
        }

        /// <summary>
        /// viewHolder is null for top-level views and set when the view was loaded through a
        /// ViewHolder, which changes how groups are inherited below.
        /// </summary>
        private void ProcessView(ViewComponent viewComponent, IEnumerable<FilterGroup> affectedGroups, IEnumerable<Guid> parentIds, ViewHolder viewHolder = null)
        {
            // The project comes from the view's ParentId; for nested views GetView sets this to
            // the project the view was loaded from.
            var project = ServiceProvider.Instance.GetProjectHolder(new ComponentToken(_sessionDocuments.Session.Id, viewComponent.ParentId));
            // Entity filters are pre-processed for every Component child, visible or not, before
            // any child's data request is built.
            ProcessEntityFilters(viewComponent, project, affectedGroups, _report == null ? new List<GroupFilter>() : _report.Filters, parentIds);

            // Appends this view's id to the inherited chain. Example: top view A holds a
            // ViewHolder that loads view B, so children of A get [A] and children of B get [A, B].
            var parentsIds = new List<Guid>(parentIds) {viewComponent.Id};

            IDriverGroup[] driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            foreach (var component in viewComponent.Children)
            {
                if (!component.Visible) continue;
                List<FilterGroup> affectedDriverGroups;
                // Top-level views, and holders with ForceGroupToAllComponents, merge the inherited
                // groups with the child's own. Other nested views give the child only its own
                // groups, so the outer groups are dropped.
                if (viewHolder == null || viewHolder.ForceGroupToAllComponents)
                {
                    affectedDriverGroups = FilterGroup.MergeGroups(affectedGroups, component.GetAffectedDriverGroups(driverGroups));
                }
                else
                {
                    affectedDriverGroups = component.GetAffectedDriverGroups(driverGroups);
                }
                ProcessComponent(project, component, affectedDriverGroups, parentsIds.ToArray());
            }
        }

        private void ProcessEntityFilters(ViewComponent viewComponent, ProjectStorageHolder project, 
            IEnumerable<FilterGroup> affectedGroups, List<GroupFilter> filters, IEnumerable<Guid> parentIds)
        {
            IDriverGroup[] driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            foreach (var baseComponent in viewComponent.Children)
            {
                // Only Component instances take part in entity driver pre-processing; other
                // BaseComponent children are skipped here.
                if (!(baseComponent is Component)) continue;
                var component = (Component)baseComponent;

                var affectedDriverGroups = FilterGroup.MergeGroups(affectedGroups, baseComponent.GetAffectedDriverGroups(driverGroups));
                EntityDriverProvider.PreProcessEntityDriverChanges(component, project, filters, affectedDriverGroups, parentIds.ToList(), driverGroups);
            }
        }

        /// <summary>
        /// Loads the holder's view on first use and stores it on the holder. Later calls return the
        /// stored view whatever filters they pass. Returns null when the holder yields no view
        /// object, and the caller then skips the holder.
        /// </summary>
        private ViewComponent GetView(ViewHolder viewHolder, List<FilterGroup> affectedFilterGroups, Guid defaultProjectId)
        {
            if (viewHolder.ViewComponent == null)
            {
                var viewObject = viewHolder.GetView(_sessionDocuments.Session.User, defaultProjectId, _report.Filters, affectedFilterGroups);
                if (viewObject != null)
                {
                    // An empty ProjectId in the view object means the view lives in the current
                    // project.
                    var projectId = viewObject.ProjectId == Guid.Empty ? defaultProjectId : viewObject.ProjectId;
                    // The loaded view is deep-cloned, so setting ParentId below changes the
                    // holder's copy rather than the instance LoadView returned.
                    viewHolder.ViewComponent = ServiceProvider.Instance.LoadView(new ComponentToken(_sessionDocuments.Session.Id, projectId),
                                        viewObject.ViewId, viewObject.ViewName, true).DeepClone();
                    if (viewHolder.ViewComponent != null)
                    {
                        viewHolder.ViewComponent.ParentId = projectId;
                    }
                }
            }
            return viewHolder.ViewComponent;
        }

        /// <summary>
        /// Sends the component to a handler chosen by its component type. Scatter is tested before
        /// the general chart check, so it takes the scatter path even if IsChartComponent also
        /// accepts it. Types matching no branch are skipped without a log entry.
        /// </summary>
        private void ProcessComponent(ProjectStorageHolder project, BaseComponent component, List<FilterGroup> affectedGroups, Guid[] parentIds)
        {
            try
            {
                if (component.ComponentAppearance.ComponentType == EComponentType.Scatter)
                    ProcessScatterChart((Component)component, project, affectedGroups, parentIds);
                else if (ComponentDescriptor.IsChartComponent(component.ComponentAppearance.ComponentType) || component.ComponentAppearance.ComponentType == EComponentType.Speedometer)
                    ProcessChart((Component)component, project, affectedGroups, parentIds);
                else if (component.ComponentAppearance.ComponentType == EComponentType.ScholarChart)
                    ProcessAgingChart((ProcessComponent)component, project, affectedGroups, parentIds.ToList());
                else if (component.ComponentAppearance.ComponentType == EComponentType.BubbleChart || component.ComponentAppearance.ComponentType == EComponentType.ProcessChart)
                    ProcessProcessChart((ProcessComponent)component, project, affectedGroups, parentIds.ToList());
                else if (component.ComponentAppearance.ComponentType == EComponentType.Swimlane)
                    ProcessSwimlaneChart((ProcessComponent)component, project, affectedGroups, parentIds.ToList());
                else if (component.ComponentAppearance.ComponentType == EComponentType.ProcessGrid)
                    ProcessProcessGrid((ProcessComponent)component, project, affectedGroups, parentIds.ToList());
                else if (ComponentDescriptor.IsGridComponent(component.ComponentAppearance.ComponentType))
                    ProcessGrid((Component)component, project, affectedGroups, parentIds.ToList());
                else if (component.ComponentAppearance.ComponentType == EComponentType.Image)
                    ProcessImage((ImageComponent)component, project, affectedGroups);
                else if (component.ComponentAppearance.ComponentType == EComponentType.Label)
                    ProcessLabel((LabelComponent)component, project, affectedGroups, parentIds);
                else if (component.ComponentAppearance.ComponentType == EComponentType.ViewHolder)
                    ProcessViewHolder((ViewHolder)component, project, affectedGroups, parentIds);
                else if (component.ComponentAppearance.ComponentType == EComponentType.RecordsCalendarRelativeScope ||
                         component.ComponentAppearance.ComponentType == EComponentType.RecordsCalendarLastUpdated ||
                         component.ComponentAppearance.ComponentType == EComponentType.DataFilterTree ||
                         component.ComponentAppearance.ComponentType == EComponentType.FilteringTreeNew)
                    ProcessFilter((Component)component, project, affectedGroups, parentIds);
            }
            catch (Exception exc)
            {
                // Any exception from one component is logged with its name, and the caller moves
                // on to the next sibling.
                Logger.Error(string.Format("Couldn't process component '{0}'", component.Name), exc);
            }
        }

        private void ProcessProcessGrid(ProcessComponent component, ProjectStorageHolder project, List<FilterGroup> affectedGroups, List<Guid> parentIds)
        {
            var appearance = component.GenericComponentAppearance<GridAppearance>();
            // Requests only the first page of the process grid, starting at result 0 with the
            // appearance's page size, for the grid's series ids.
            var request = new ProcessConfiguration
            {
                PageSize = appearance.PageSize,
                StartResultIndex = 0,                
                SeriesIds = ComponentsHelper.GetProcessGridSeries(component, project).Select(series=>series.SeriesId).ToList(),
                StepGrid=false
            };
            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            // Merges the component's own groups with the inherited ones; the result drives the
            // dimension filters set on the request.
            var groups = FilterGroup.MergeGroups(component.GetAffectedDriverGroups(driverGroups), affectedGroups);
            request.Filter = FiltrationHelper.ApplyDimensionFilters(_report == null ? new List<GroupFilter>() : _report.Filters, component,
                                                                    groups, parentIds, driverGroups);
            CommonDataProvider.GetProcessGridData(_sessionDocuments, project, component, request, _userProperties);
        }

        private void ProcessGrid(Component component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, IEnumerable<Guid> parentIds)
        {
            var grid = new GridModel(component);
            // GridModel supplies the request for the grid's first page; the filters applied below
            // are added to that request.
            var request = grid.GetFirstRequestConfiguration();
            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            FiltrationHelper.ApplyFilters(_report != null ? _report.Filters : new List<GroupFilter>(), component, request,
                FilterGroup.MergeGroups(component.GetAffectedDriverGroups(driverGroups), affectedGroups), 
                new List<Guid>(parentIds), driverGroups);

            CommonDataProvider.GetData(_sessionDocuments, project, request, grid.Component, _userProperties);
        }

        private void ProcessFilter(Component component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, IEnumerable<Guid> parentIds)
        {
        }

        private void ProcessChart(Component component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, Guid[] parentIds)
        {
            GetChartData(component, project, affectedGroups, parentIds);
            // A 100%-stacked column group makes a second request in DataTab combine mode after the
            // normal Visualizations request. Both requests apply the time filter.
            if (component.ComponentAppearance.ComponentType == EComponentType.StackedColumn100PercentGroup)
                GetChartData(component, project, affectedGroups, parentIds, true, ECombineChart.DataTab);
        }

        private void ProcessScatterChart(Component component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, Guid[] parentIds)
        {
            // Scatter charts request data through a request component derived from the chart and
            // project, not through the chart itself.
            var requestComponent = RequestConfigurationHelper.GetScatterRequestComponent(component, project);
            GetChartData(requestComponent, project, affectedGroups, parentIds);
        }

        private void GetChartData(Component component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, 
            Guid[] parentIds, bool applyTimeFilter = true, ECombineChart combineChart = ECombineChart.Visualizations)
        {
            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            // Record components get a record request; all others get a data request in the given
            // combine mode.
            var request = ComponentDescriptor.IsRecordComponent(component)
                              ? RequestConfigurationHelper.GetRecordRequestConfiguration(component)
                              : RequestConfigurationHelper.GetDataRequestConfiguration(component, combineChart);
            // Drill-down ids are reversed in place on the new request for every type except
            // RecordsCalendarLastUpdated, which keeps the order the helper returned.
            if (component.ComponentAppearance.ComponentType != EComponentType.RecordsCalendarLastUpdated)
                request.DrillDownIds.Reverse();
            request.ApplyTimeFilter = applyTimeFilter;
            FiltrationHelper.ApplyFilters(_report != null ? _report.Filters : new List<GroupFilter>(), component, request,
                                        FilterGroup.MergeGroups(component.GetAffectedDriverGroups(driverGroups), affectedGroups), 
                                          new List<Guid>(parentIds), driverGroups);
            CommonDataProvider.GetData(_sessionDocuments, project, request, component, _userProperties);
        }

        private void ProcessProcessChart(ProcessComponent component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, List<Guid> parentIds)
        {
            CommonDataProvider.GetProcessChartData(_sessionDocuments, project, component,
                                                   GetProcessConfiguration(component, project, affectedGroups, parentIds), _userProperties);
        }

        private void ProcessSwimlaneChart(ProcessComponent component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, List<Guid> parentIds)
        {
            CommonDataProvider.GetSwimlaneData(_sessionDocuments, project, component,
                                               GetProcessConfiguration(component, project, affectedGroups, parentIds), _userProperties);
        }

        private void ProcessAgingChart(ProcessComponent component, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, List<Guid> parentIds)
        {
            // An aging chart is requested only when its definition has a Dimension1 drill-down in
            // Visualizations mode. That drill-down's object id is appended to the request's
            // drill-down ids.
            var dimension1DrillDown = component.DataDefinition.FindFirstDrillDown("Dimension1", ECombineChart.Visualizations);
            if (dimension1DrillDown != null)
            {
                var processRequest = GetProcessConfiguration(component, project, affectedGroups, parentIds);
                processRequest.DrillDownIds.Add(dimension1DrillDown.DrillDownObjectId);
                CommonDataProvider.GetAgingChartData(_sessionDocuments, project, component, processRequest, _userProperties);
            }
        }

        /// <summary>
        /// Sets only the request's Filter from the report's dimension filters and the merged
        /// groups; callers add drill-downs or send it as it is.
        /// </summary>
        private ProcessConfiguration GetProcessConfiguration(ProcessComponent processComponent, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, List<Guid> parentIds)
        {
            var processRequest = new ProcessConfiguration();
            var driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            var dimensions = _report == null ? new List<GroupFilter>() : _report.Filters;
            processRequest.Filter = FiltrationHelper.ApplyDimensionFilters(dimensions, processComponent,
                                                     FilterGroup.MergeGroups(processComponent.GetAffectedDriverGroups(driverGroups), affectedGroups),
                                                     parentIds, driverGroups);
            return processRequest;
        }

        private void ProcessLabel(LabelComponent labelComponent, ProjectStorageHolder project, List<FilterGroup> affectedGroups, Guid[] parentIds)
        {
            // Holds the merged driver groups of the project and session, not the label's affected
            // groups. The inherited affectedGroups are passed as they are.
            var affectedDriverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            // Fills the text templates in the label's HTML using the report filters and the parent
            // id chain.
            TextDataProvider.ReplaceTextTemplates(labelComponent, _sessionDocuments, project, labelComponent.Html,
                                                  affectedGroups, _report.Filters, parentIds, affectedDriverGroups, _userProperties);
        }

        private void ProcessViewHolder(ViewHolder viewHolder, ProjectStorageHolder project, IEnumerable<FilterGroup> affectedGroups, IEnumerable<Guid> parentIds)
        {
            IDriverGroup[] driverGroups = DocumentsHelper.MergedDriverGroups(project.Work, _sessionDocuments.DriverGroups);
            // These merged groups are used only to pick and load the nested view. The recursion
            // below passes the original affectedGroups, so the holder's own groups do not reach
            // the nested children.
            var affectedFilters = FilterGroup.MergeGroups(affectedGroups, viewHolder.GetAffectedDriverGroups(driverGroups));
            // The current project's id is the fallback project when the view object names none.
            var view = GetView(viewHolder, affectedFilters, project.Project.ProjectId);
            if (view != null)
            {
                ProcessView(view, affectedGroups, parentIds, viewHolder);
            }
        }

        private void ProcessImage(ImageComponent imageComponent, ProjectStorageHolder project, List<FilterGroup> affectedGroups)
        {
            RecordDocument recordDocument;
            // Only record-field images marked to load from the server, whose record document loads
            // from the project work, fetch data. All other images need no request.
            if (imageComponent.ImageControlType == EImageControlType.RecordField && imageComponent.LoadFromServer && project.Work.TryLoadDocument(imageComponent.RecordId, out recordDocument))
            {
                // A record without the image's field falls through with no request.
                var dimensionItem = recordDocument.Items.GetItemOrDefault(imageComponent.RecordFieldId, null);
                if (dimensionItem != null && imageComponent.LoadFromServer)
                {
                    LoadRecordData(dimensionItem, recordDocument.Id, project);
                }
            }
        }

        /// <summary>
        /// Builds a temporary record component with one series for the given field of one record.
        /// It fetches through the same data provider path as grids and charts.
        /// </summary>
        private void LoadRecordData(DimensionItem field, Guid recordId, ProjectStorageHolder project)
        {
            var recordComponent = new Component { DataDefinition = { Series = { ComponentsHelper.GetRecordSeries(field, recordId) } },
                ComponentAppearance = new RecordAppearance()
            };
            // Set on the temporary component before the request is built from it.
            recordComponent.DataDefinition.DisplayAllRecordsOnLatestLevel = true;
            var requestConfiguration = RequestConfigurationHelper.GetRecordRequestConfiguration(recordComponent);
            // A page size of 1 from index 0 limits the fetch to the first result row.
            requestConfiguration.PageSize = 1;
            requestConfiguration.StartResultIndex = 0;
            CommonDataProvider.GetData(_sessionDocuments, project, requestConfiguration, recordComponent, _userProperties);
        }
    }
}
