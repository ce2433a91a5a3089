/*
 * Carries what is needed to export or filter a report (project, session documents, user
 * properties, bookmark and report ids, and grid data) and turns it into grid exports and session
 * changes. The constructors chain, each one adding fields to the one before, so any field a chosen
 * constructor skips stays null or Guid.Empty. GetGridData walks the grid component data, merges
 * driver groups for each grid and builds one GridData per entry through CreateGridData. The filter
 * methods write default and report filters into the session, and DeleteBookmark removes a stored
 * snapshot through the login service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Appearances;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataDefs.Components.Process;
using WcfDataService.Code.GridComponentData;
using WcfDataService.Code.InsightService;
using WcfDataService.Code.PdfHelpers;
using Component = IxbeDor.Insight.DataDefs.Components.Component;

namespace WcfDataService.Code
{
    internal class ReportFiltersData
    {
        private readonly SessionDocuments _sessionDocuments;
        private readonly LoginDataMap _userProperties;
        private readonly Guid _bookmarkId;
        private readonly Guid _reportId;
        private readonly IList<GridComponentData.GridComponentData> _gridComponentsData;
        private readonly ProjectStorageHolder _project;
        
        internal ReportFiltersData(ProjectStorageHolder project, SessionDocuments sessionDocuments)
        {
            _project = project;
            _sessionDocuments = sessionDocuments;
        }
        internal ReportFiltersData(ProjectStorageHolder project, SessionDocuments sessionDocuments, LoginDataMap userProperties)
            : this(project, sessionDocuments)
        {
            _userProperties = userProperties;
        }
        internal ReportFiltersData(ProjectStorageHolder project, SessionDocuments sessionDocuments, 
            LoginDataMap userProperties, Guid bookmarkId, Guid reportId)
            : this(project, sessionDocuments, userProperties)
        {
            _bookmarkId = bookmarkId;
            _reportId = reportId;
        }
        internal ReportFiltersData(ProjectStorageHolder project, SessionDocuments sessionDocuments, 
            LoginDataMap userProperties, IList<GridComponentData.GridComponentData> gridComponentsData, Guid bookmarkId)
            : this(project, sessionDocuments, userProperties)
        {
            _gridComponentsData = gridComponentsData;
            _bookmarkId = bookmarkId;
        }

        internal SessionDocuments SessionDocuments { get { return _sessionDocuments; } }
        internal LoginDataMap UserProperties { get { return _userProperties; } }
        internal Guid BookmarkId { get { return _bookmarkId; } }
        internal Guid ReportId { get { return _reportId; } }
        internal IList<GridComponentData.GridComponentData> GridComponentsData { get { return _gridComponentsData; } }
        internal ProjectStorageHolder Project { get { return _project; } }

        #region export filter methods
        /// <summary>
        /// Needs the constructor that takes grid components data; with the other constructors the
        /// list is null and the loop throws a NullReferenceException. Results keep the order of the
        /// input entries.
        /// </summary>
        internal IList<GridData> GetGridData(bool flatExport)
        {
            var gridsData = new List<GridData>();

            foreach (var data in _gridComponentsData)
            {
                var component = data.Component;
                // Driver groups from the project work are merged with those held in the session
                // documents, so the component can pick the ones that affect it from both sources.
                var driverGroups = DocumentsHelper.MergedDriverGroups(_project.Work, _sessionDocuments.DriverGroups);
                // The groups recorded on the grid data, wrapped as FilterGroup objects, are merged
                // with the groups the component itself reports as affecting it.
                var filterGroups = FilterGroup.MergeGroups(data.AffectedDriverGroups.Select(item => new FilterGroup(item)),
                    component.GetAffectedDriverGroups(driverGroups));
                // Grids built through this path are always marked for Excel export.
                var gridData = CreateGridData(flatExport, data, filterGroups, true);
                gridsData.Add(gridData);
            }

            return gridsData;
        }

        internal GridData CreateGridData(bool flatExport, GridComponentData.GridComponentData data, List<FilterGroup> filterGroups, bool exportToExcel)
        {
            var filters = data.Filters;
            var parentIds = data.ParentIds;
            var component = data.Component;
            GridData gridData;

            // Process grids use the constructor without flatExport, and the component must really
            // be a ProcessComponent or the cast throws an InvalidCastException.
            if (data.GridAppearance is ProcessGridAppearance)
            {
                gridData = new GridData(_sessionDocuments, _project, filters, _userProperties, (ProcessComponent)data.Component, filterGroups, parentIds, exportToExcel);                               
            }
            else
            {
                gridData = new GridData(_sessionDocuments, _project, filters, _userProperties,
                               component, filterGroups, parentIds, flatExport, exportToExcel);              
            }
            return gridData;
        }
        #endregion

        #region apply filter methods
        internal void ApplyDefaultFilters(Report report, ViewComponent viewComponent)
        {
            FiltrationHelper.ApplyDefaultFilters(_sessionDocuments, report, _userProperties, viewComponent, viewComponent.ParentId);
        }

        internal void AddSessionFilters(List<GroupFilter> filters)
        {
            // Clearing first leaves only this report's filters in the session, keyed by the report
            // id.
            _sessionDocuments.Session.ReportGroupFilters.Clear();
            _sessionDocuments.Session.ReportGroupFilters.Add(_reportId, filters);

            // Without user properties, the session keeps the user properties it already has.
            if (_userProperties != null)
            {
                _sessionDocuments.Session.User.UserProperties = _userProperties;
            }
        }

        internal void DeleteBookmark()
        {
            // Nothing is deleted unless load balancing is on and a bookmark id was supplied;
            // constructors without a bookmark id leave it as Guid.Empty, so the call is skipped.
            if (WebServiceProvider.Instance.LoadBalancingEnabled && BookmarkId != Guid.Empty)
                WebServiceProvider.Instance.LoginService.DeleteObject(_sessionDocuments.Session.Id, new DashboardSnapshot{Id = BookmarkId}, null);
        }        
        #endregion
    }
}
