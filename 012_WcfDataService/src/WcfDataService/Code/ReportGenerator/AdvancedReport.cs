/*
 * Defines the general advanced report and a helper that works out which grid-like components a set
 * of views exposes for report extraction. AdvancedReport reads its identity, schedule, file and
 * email settings from a request record. When it runs, it prepares filters and stores the binary
 * result. The helper walks each view's children depth first. It loads nested views behind
 * ViewHolders on demand and collects grid and chart components. For each component it ensures
 * there is a grid appearance, works out the chain of enclosing view ids and merges the report's
 * filters into one GridComponentData per component.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.InsightDataBaseManager;
using WcfDataService.Code.GridComponentData;
using WcfDataService.Code.PdfHelpers;
using System.Net.Mail;

namespace WcfDataService.Code.ReportGenerator
{
    /// <summary>
    /// Also used as the base of AdvancedCacheReport, which is why _requestData is protected.
    /// </summary>
    internal class AdvancedReport : AbstractReport
    {
        protected RequestRecordsData _requestData;
        private RecipientRecordsData _recipientData;

        internal AdvancedReport(ReportSchedule reportSchedule,
                        ProjectDefinition projectDefinition, AutoSession autoSession,
                        WebServiceProvider serviceProvider,
                        ReportEMailNotificationManager reportEmailNotificationManager,
                        IFilePathSettings filePathSettings,
                        RequestRecordsData requestRecordData,
                        RecipientRecordsData recipientRecordData)
            : base(reportSchedule, projectDefinition, autoSession, serviceProvider, reportEmailNotificationManager, filePathSettings)
        {
            _requestData = requestRecordData;
            _recipientData = recipientRecordData;
        }

        #region ReportEntry implementation

        /// <summary>
        /// GUID assigned to this instance.
        /// </summary>
        internal override string ID
        {
            get { return _requestData.Id; }
        }

        internal override string Name
        {
            get { return _requestData.ReportName; }
        }

        internal override bool IsEnabled
        {
            get { return true; }
        }

        internal override DateTime StartTime
        {
            get { return _requestData.StartOn; }
        }

        internal override DateTimeDuration Interval
        {
            // Interval is counted in days: the request's Interval cast to int with Day1 as the
            // unit.
            get { return new DateTimeDuration((int)_requestData.Interval, ETimeInterval.Day1); }
        }

        internal override EWeekendScheduleType WeekendScheduleType
        {
            get { return EWeekendScheduleType.ExecuteOnWeekends; }
        }
        #endregion

        #region Additional report parameters

        protected override string EmailSubject
        {
            get { return _requestData.EmailSubject; }
        }

        protected override string EmailBody
        {
            get { return _requestData.EmailBody; }
        }

        #endregion Additional report parameters

        /// <summary>
        /// Generates the binary report.
        /// </summary>
        protected override void Generate()
        {
            GenerateBinaryReport();
        }

        /// <summary>
        /// Generates binary report and stores it in the private data member.
        /// </summary>
        void GenerateBinaryReport()
        {
            ReportDistributionLogger.Debug("Generating advanced report '{0}'/'{1}' for project = '{2}'.", Name, ID, _projectDefinition.Name);
            // Filters are set on the schedule before GetBinaryReport runs, so the produced bytes
            // reflect the request's driver group.
            AdvancedReportHelper.PrepareFilters(_reportSchedule, _requestData);
            _binaryReport = GetBinaryReport();
        }

        #region File data API members

        protected override string FileName
        {
            get { return _requestData.FileName; }
        }

        protected override string FileExtension
        {
            // _reportExtension is not assigned in this class, so the extension reflects whatever
            // the report generation step set.
            get { return _reportExtension; }
        }

        protected override string AttachmentFileName => FileName;

        protected override string TargetDirectory
        {
            get { return _requestData.FolderName; }
        }

        #endregion File data API members

        protected override DistributionTarget DistributionTarget
        {
            get { return _requestData.DeliveryMethod; }
        }
        
        protected override IList<string> AllEmails
        {
            get
            {
                // A null recipient record gives an empty list to which only subscription emails
                // are added. Duplicates are kept.
                List<string> recipientEmails = _recipientData == null ? new List<string>() :
                    new List<string>(_recipientData.RecipientEmails);
                recipientEmails.AddRange(SubcriptionEmails);
                return recipientEmails;
            }
        }
    }

    internal static class AdvancedReportHelper
    {
        /// <summary>
        /// Extension method. The report's filters are replaced by the request's single filter group
        /// only when a driver group is named; otherwise the filters already on the report are left
        /// unchanged.
        /// </summary>
        internal static void PrepareFilters(this ReportSchedule reportSchedule, RequestRecordsData requestData)
        {
            if (!string.IsNullOrEmpty(requestData.DriverGroup))
            {
                reportSchedule.Report.Filters = new List<GroupFilter> { requestData.GetReportFilters() };
            }
        }

        /// <summary>
        /// Views are processed in order. Each view's grid components are gathered in depth-first
        /// child order, including those in nested ViewHolders, so the result follows the layout
        /// order.
        /// </summary>
        internal static IList<GridComponentData.GridComponentData> GetGridComponentsData(Session session, IList<ViewComponent> views, 
            Report report, GridPrintSettings gridPrintSettings, ProjectStorageHolder project)
        {
            IList<GridComponentData.GridComponentData> result = new List<GridComponentData.GridComponentData>();
            foreach (ViewComponent view in views)
            {
                List<Component> gridComponents = new List<Component>();
                GetGridComponents(session, gridComponents, view, project);

                foreach (Component gridComponent in gridComponents)
                {
                    GridAppearance gridAppearance = GetOrCreateGridAppearance(project, gridComponent);

                    // Components whose appearance has report extraction turned off are left out
                    // entirely.
                    if (!gridAppearance.GridPrintSettings.IncludeInReportExtraction)
                    {
                        continue;
                    }

                    // Every included appearance receives the same print settings object, so a
                    // later change to it affects all of them.
                    gridAppearance.GridPrintSettings = gridPrintSettings;

                    List<Guid> parentIds = new List<Guid>();
                    // The parent chain starts with the top view's id and then follows the holders
                    // down to the component.
                    GetParentIds(session, parentIds, view, gridComponent);
                    // Report filters and view filters are merged per component and paired with the
                    // affected driver groups from the print settings.
                    var filters = FiltrationHelper.MergeFilters(report.Filters, report.ViewFilters);

                    GridComponentData.GridComponentData gridComponentData = new GridComponentData.GridComponentData(gridComponent,
                        gridAppearance, filters, gridPrintSettings.AffectedDriverGroups, parentIds.ToArray(), view.Name);

                    result.Add(gridComponentData);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a grid appearance for the component and creates one if none exists. The
        /// component itself may be changed: its original type index may be set, or its
        /// ComponentAppearance replaced.
        /// </summary>
        public static GridAppearance GetOrCreateGridAppearance(ProjectStorageHolder project, Component gridComponent)
        {
            GridAppearance gridAppearance = ComponentAppearanceHelper.TryGetGridAppearance(gridComponent);
            if (null == gridAppearance)
            {
                // The loop does not stop at the first match. If several appearances are grids, the
                // last one is returned and its index is recorded, for example index 2 for [chart,
                // record grid, metric grid].
                for (int i = 0; i < gridComponent.Appearances.Length; i++)
                {
                    gridAppearance = gridComponent.Appearances[i] as GridAppearance;
                    if (null != gridAppearance)
                    {
                        ComponentsHelper.CopyBaseProperties(gridComponent.ComponentAppearance, gridAppearance);

                        gridComponent.OriginalComponentTypeIndex = i;
                    }
                }
            }

            if (null == gridAppearance)
            {
                // Record components get a record grid and all others a metric grid. The new grid
                // becomes the component's current appearance after the base properties are copied
                // from the old one.
                gridAppearance = ComponentDescriptor.IsRecordComponent(gridComponent) ?
                    (GridAppearance)new RecordGridAppearance() : new MetricGridAppearance();
                ComponentsHelper.CopyBaseProperties(gridComponent.ComponentAppearance, gridAppearance);

                // The old type is captured before the swap because the following branch depends on
                // it.
                var oldComponentType = gridComponent.ComponentAppearance.ComponentType;
                gridComponent.ComponentAppearance = gridAppearance;

                if (oldComponentType == EComponentType.TimeSeriesChart)
                {
                    // For a former time-series chart, the series caption is taken from the first
                    // in-use drill-down placed on the legend dimension. If there is none, the
                    // caption is left as it is.
                    var firstActiveDrilldDown = gridComponent.DataDefinition.DrillDowns.FirstOrDefault(item => 
                        item.InUse && item.ChartDimensionId == Settings.DimensionLegend);
                    if (null != firstActiveDrilldDown)
                    {
                        gridAppearance.DimensionSeriesAppearance.Caption = ComponentAppearanceHelper.GetDrillDownDisplayName(firstActiveDrilldDown, gridComponent, project);
                    }
                }
                else
                {
                    // Any other converted component prints all of its drill-downs.
                    gridAppearance.GridPrintSettings.PrintAllDrillDowns = true;
                }
            }
            return gridAppearance;
        }

        /// <summary>
        /// Recursive collector. Nested views are loaded lazily and cached on their ViewHolder, so
        /// later walks of the same tree reuse them.
        /// </summary>
        private static void GetGridComponents(Session session, List<Component> gridComponents, ViewComponent view, 
            ProjectStorageHolder project)
        {
            foreach (BaseComponent component in view.Children)
            {
                Component childComponent = component as Component;
                if (null != childComponent && IsGridComponent(childComponent))
                {
                    gridComponents.Add(childComponent);
                }

                ViewHolder viewHolder = component as ViewHolder;
                if (null != viewHolder)
                {
                    // A nested view is fetched for the session user only once. An empty project id
                    // on the view object falls back to the containing view's ParentId.
                    if (viewHolder.ViewComponent == null)
                    {
                        ViewObject viewObject = viewHolder.GetView(session.User, view.ParentId);
                        if (viewObject != null)
                        {
                            Guid projectId = viewObject.ProjectId == Guid.Empty ? view.ParentId : viewObject.ProjectId;
                            viewHolder.ViewComponent = WebServiceProvider.Instance.LoadView(new ComponentToken(session.Id, projectId), viewObject.ViewId, viewObject.ViewName, true, true).DeepClone();
                            if (null != viewHolder.ViewComponent)
                            {
                                // ParentId is set on the loaded view so that the project lookup
                                // and deeper nested loads resolve against the right project.
                                viewHolder.ViewComponent.ParentId = projectId;
                            }
                        }
                    }

                    if (viewHolder.ViewComponent != null)
                    {
                        // The project holder for the nested view's project is fetched before
                        // descending into it.
                        project = WebServiceProvider.Instance.GetProjectHolder(new ComponentToken { SessionId = session.Id, ProjectId = viewHolder.ViewComponent.ParentId });
                    }

                    if (viewHolder.ViewComponent != null)
                    {
                        GetGridComponents(session, gridComponents, viewHolder.ViewComponent, project);
                    }
                }
            }
        }

        /// <summary>
        /// Grid, record grid and basic grid types count as grids, as does any type that
        /// ComponentDescriptor classifies as a chart.
        /// </summary>
        private static bool IsGridComponent(Component component)
        {
            return component.ComponentAppearance.ComponentType == EComponentType.Grid ||
                   component.ComponentAppearance.ComponentType == EComponentType.RecordGrid ||
                   component.ComponentAppearance.ComponentType == EComponentType.BasicGrid ||
                   ComponentDescriptor.IsChartComponent(component.ComponentAppearance.ComponentType);
        }

        /// <summary>
        /// Adds ids to parentIds depth first and stops once the component is found. Example: view V
        /// holds holder H, whose view N holds grid G; the list becomes [V, H, N]. Holders normally
        /// arrive already loaded, because GetGridComponents walks the same tree first.
        /// </summary>
        private static void GetParentIds(Session session, List<Guid> parentIds, ViewComponent view, Component ourComponent)
        {
            parentIds.Add(view.Id);

            foreach (BaseComponent component in view.Children)
            {
                Component childComponent = component as Component;
                // The component is found directly in this view, so the chain collected so far is
                // complete.
                if (null != childComponent && IsGridComponent(childComponent) && childComponent.Id == ourComponent.Id)
                {
                    return;
                }

                ViewHolder viewHolder = component as ViewHolder;
                if (null != viewHolder)
                {
                    if (viewHolder.ViewComponent == null)
                    {
                        ViewObject viewObject = viewHolder.GetView(session.User, view.ParentId);
                        if (viewObject != null)
                        {
                            Guid projectId = viewObject.ProjectId == Guid.Empty ? view.ParentId : viewObject.ProjectId;
                            viewHolder.ViewComponent = WebServiceProvider.Instance.LoadView(new ComponentToken(session.Id, projectId), viewObject.ViewId, viewObject.ViewName, true, true).DeepClone();
                        }
                    }

                    if (viewHolder.ViewComponent != null)
                    {
                        // The holder's id is added before its nested view's own id, which the
                        // recursive call adds.
                        parentIds.Add(viewHolder.Id);
                        GetParentIds(session, parentIds, viewHolder.ViewComponent, ourComponent);
                        // The walk stops here only if the component lives somewhere below this
                        // holder; otherwise it moves on to the next sibling.
                        if (ContainsComponent(viewHolder.ViewComponent, ourComponent))
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches only through nested views that are already loaded; an unloaded ViewHolder
        /// counts as not containing the component.
        /// </summary>
        private static bool ContainsComponent(ViewComponent view, Component ourComponent)
        {
            foreach (BaseComponent component in view.Children)
            {
                Component childComponent = component as Component;
                if (null != childComponent && IsGridComponent(childComponent) && childComponent.Id == ourComponent.Id)
                {
                    return true;
                }

                ViewHolder viewHolder = component as ViewHolder;
                if (null != viewHolder && viewHolder.ViewComponent != null && ContainsComponent(viewHolder.ViewComponent, ourComponent))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
