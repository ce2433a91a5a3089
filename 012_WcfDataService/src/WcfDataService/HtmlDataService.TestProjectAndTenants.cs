using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Document;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.TestProject;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.DataService.Code;
using IxbeDor.Insight.DataService.Code.TestProject;
using Microsoft.SqlServer.Types;
using log4net;
using System.ServiceModel.Activation;
using WcfDataService.Code;
using WcfDataService.Code.DebugHelpers;
using IxbeDor.Insight.Common;
namespace WcfDataService
{
    public partial class HtmlDataService : IHtmlDataService
    {
        #region Static fields
        /// <summary>
        /// Log4net logger shared by every part of this partial class, named after HtmlDataService.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HtmlDataService));

        #endregion

        /// <summary>
        /// Checks the session status for the test project methods.
        /// </summary>
        /// <param name="token">The token.</param>
        private void CheckTestProjectMethodStatus(ComponentToken token)
        {
            // All test-project operations accept exactly this set of client application types, so
            // a change here changes who can drive test sessions, test runs and comparisons.
            _serviceProvider.CheckStatus(
                token,
                EApplicationType.MVC_SERVICE,
                EApplicationType.WEB_UI,
                EApplicationType.EXCEL_UDF,
                EApplicationType.TEST_RUNNER,
                EApplicationType.DESIGNER_APP,
                EApplicationType.ADMIN_CONSOLE);
        }

        [OperationLogger]
        public void StartTestProjectCaseSession(ComponentToken token,
            TestCaseSessionParameters parameters = null)
        {
            // The session and client type are checked before anything reaches the service
            // provider, and the same order is kept in every test-project operation below.
            CheckTestProjectMethodStatus(token);
            _serviceProvider.StartTestProjectCaseSession(token, parameters);
        }

        /// <summary>
        /// Returns the per-case results gathered since the case session was started.
        /// </summary>
        [OperationLogger]
        public TestCaseSessionResult[] StopTestProjectCaseSession(ComponentToken token)
        {
            CheckTestProjectMethodStatus(token);
            return _serviceProvider.StopTestProjectCaseSession(token);
        }

        /// <summary>Gets the test cases tree view.</summary>
        /// <param name="token">The token.</param>
        [OperationLogger]
        public DocumentDescriptor[] GetTestCasesTreeView(ComponentToken token)
        {
            CheckTestProjectMethodStatus(token);
            return _serviceProvider.GetTestCasesTreeView(token);
        }

        /// <summary>Starts the project test run session.</summary>
        /// <param name="token">The token.</param>
        /// <param name="parameters">The parameters.</param>
        [OperationLogger]
        public TestRunSessionState StartProjectTestRunSession(
            ComponentToken token,
            TestRunParameters parameters = null)
        {
            CheckTestProjectMethodStatus(token);
            return _serviceProvider.StartTestProjectRunSession(token, parameters);
        }

        /// <summary>Gets the test project run session state.</summary>
        /// <param name="token">The token.</param>
        /// <param name="testRunsStartIndex">Start index of the test runs.</param>
        [OperationLogger]
        public TestRunSessionState GetProjectTestRunSessionState(
            ComponentToken token,
            long? testRunsStartIndex = null)
        {
            CheckTestProjectMethodStatus(token);
            // The start index comes in as a long but is narrowed to int with an unchecked cast, so
            // a value above int.MaxValue wraps around; null is passed on as null.
            return _serviceProvider.GetTestProjectRunSessionState(token, (int?)testRunsStartIndex);
        }

        /// <summary>Stops the project test run session.</summary>
        /// <param name="token">The token.</param>
        [OperationLogger]
        public TestRunSessionState StopProjectTestRunSession(ComponentToken token)
        {
            CheckTestProjectMethodStatus(token);
            return _serviceProvider.StopTestProjectRunSession(token);
        }

        /// <summary>Saves the project test run session.</summary>
        /// <param name="token">The token.</param>
        /// <param name="testRunSessionId">The test run session identifier.</param>
        /// <param name="name">The name.</param>
        [OperationLogger]
        public TestRunSessionState SaveProjectTestRunSession(ComponentToken token,
            Guid testRunSessionId, string name)
        {
            CheckTestProjectMethodStatus(token);
            // The session is named by the caller; the identifier and name go to the provider as
            // given.
            return _serviceProvider.SaveTestProjectRunSession(token, testRunSessionId, name);
        }

        /// <summary>Gets the test run sessions.</summary>
        /// <param name="token">The token.</param>
        /// <param name="configuration">The configuration.</param>
        [OperationLogger]
        public TestProjectViewResult<TestRunSession> GetTestRunSessions(
            ComponentToken token,
            TestProjectViewConfiguration configuration = null)
        {
            CheckTestProjectMethodStatus(token);
            return _serviceProvider.GetTestProjectRunSessions(token, configuration);
        }

        /// <summary>Deletes the test run session.</summary>
        /// <param name="token">The token.</param>
        /// <param name="testRunSessionIds">The test run session identifier.</param>
        [OperationLogger]
        public void DeleteTestRunSession(ComponentToken token, IEnumerable<Guid> testRunSessionIds)
        {
            CheckTestProjectMethodStatus(token);
            // Deletes every listed run session in one call to the provider.
            _serviceProvider.DeleteTestProjectRunSession(token, testRunSessionIds);
        }

        /// <summary>Gets the test runs.</summary>
        /// <param name="token">The token.</param>
        /// <param name="testRunSessionId">The test run session identifier.</param>
        /// <param name="includeTestCases">if set to <c>true</c> [include test cases].</param>
        /// <param name="configuration">The configuration.</param>
        [OperationLogger]
        public TestProjectViewResult<TestRunView> GetTestRuns(
            ComponentToken token,
            Guid testRunSessionId,
            bool includeTestCases = false,
            TestProjectViewConfiguration configuration = null)
        {
            CheckTestProjectMethodStatus(token);
            return _serviceProvider.GetTestRuns(
                token, testRunSessionId, includeTestCases, configuration);
        }

        /// <summary>Changes the test case comment.</summary>
        /// <param name="token">The token.</param>
        /// <param name="testCaseId">The test case identifier.</param>
        /// <param name="comment">The comment.</param>
        [OperationLogger]
        public void ChangeTestCaseComment(ComponentToken token, Guid testCaseId, string comment)
        {
            CheckTestProjectMethodStatus(token);
            _serviceProvider.ChangeTestCaseComment(token, testCaseId, comment);
        }

        /// <summary>Gets the test case details.</summary>
        /// <param name="token">The token.</param>
        /// <param name="testCaseId">The test case identifier.</param>
        [OperationLogger]
        public TestRunView GetTestCaseDetails(ComponentToken token, Guid testCaseId)
        {
            CheckTestProjectMethodStatus(token);
            return _serviceProvider.GetTestCaseDetails(token, testCaseId);
        }

        /// <summary>Gets the test runs compare.</summary>
        /// <param name="token">The token.</param>
        /// <param name="testRunId">The test run identifier.</param>
        /// <param name="isCurrentTestRunSession">if set to <c>true</c> [is current test run session].</param>
        [OperationLogger]
        public TestRunsCompareView GetTestRunsCompare(ComponentToken token, Guid testRunId,
            bool isCurrentTestRunSession = false)
        {
            CheckTestProjectMethodStatus(token);
            // The flag selects whether the run is looked up in the current, unsaved session or in
            // a saved one.
            return _serviceProvider.GetTestRunsCompare(token, testRunId, isCurrentTestRunSession);
        }

        /// <summary>Copies the test run to expected.</summary>
        /// <param name="token">The token.</param>
        /// <param name="testRunIds">The test run ids.</param>
        /// <param name="isCurrentTestRunSession">if set to <c>true</c> [is current test run session].</param>
        [OperationLogger]
        public void CopyTestRunToExpected(ComponentToken token, Guid[] testRunIds,
            bool isCurrentTestRunSession = false)
        {
            CheckTestProjectMethodStatus(token);
            // Copies the results of the listed runs so they become the expected values used by
            // later comparisons.
            _serviceProvider.CopyTestRunToExpected(token, testRunIds, isCurrentTestRunSession);
        }

        /// <summary>EMails the test run session.</summary>
        /// <param name="token">The token.</param>
        /// <param name="testRunSessionId">The test run session identifier.</param>
        /// <param name="parameters">The parameters.</param>
        [OperationLogger]
        public void EMailTestRunSession(ComponentToken token, Guid testRunSessionId,
            TestSessionEMailParameters parameters)
        {
            CheckTestProjectMethodStatus(token);
            _serviceProvider.EMailTestRunSession(token, testRunSessionId, parameters);
        }
        #region Declare services to properly implement administrative commands

        /// <summary>
        /// Administrative entry point for Excel agent and UDF clients only; it updates the projects
        /// of the listed tenants.
        /// </summary>
        public Guid StartUpdateTenantsAdmin(Guid sessionId, Guid[] tenantIds)
        {
            // The session id is wrapped in a new token so the same status check as token-based
            // calls can be reused.
            _serviceProvider.CheckStatus(new ComponentToken(sessionId),
                EApplicationType.EXCEL_AGENT,
                EApplicationType.EXCEL_UDF);
            #region Update tenants
            // No operation id is generated here, so callers always get Guid.Empty back, unlike
            // StartUpdateTenantsProjects, which returns a new id.
            var resultId = Guid.Empty; //returned operation id.
            // A null tenantIds array throws here; duplicate ids collapse into one entry.
            var tenantIdsHashSet = tenantIds.ToHashSet();

            // Ids with no matching tenant are silently ignored, so an unknown id just updates
            // fewer tenants.
            Tenant[] tenants = _serviceProvider.LoginService.GetAllTenants()
                .Where(t => tenantIdsHashSet.Contains(t.Id))
                .ToArray();

            // The second argument is passed as null.
            _serviceProvider.LoginService.UpdateTenantsProjects(tenants, null);
            #endregion Update tenants

            return resultId;
        }

        /// <summary>
        /// Gets the tenants, which projects need to update.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        public UpdateResult[] GetTenantsNeedToUpdate(Guid sessionId)
        {
            _serviceProvider.CheckStatus(
                new ComponentToken(sessionId),
                EApplicationType.EXCEL_AGENT,
                EApplicationType.EXCEL_UDF
                );
            return _serviceProvider.LoginService.GetTenantsNeedToUpdate();
        }

        /// <summary>
        /// Starts the update of tenant's projects.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="projectIds">The project ids.</param>
        public Guid StartUpdateTenantsProjects(Guid sessionId, Guid tenantId, Guid[] projectIds)
        {
            _serviceProvider.CheckStatus(
                new ComponentToken(sessionId),
                EApplicationType.EXCEL_AGENT,
                EApplicationType.EXCEL_UDF
                );

            // The id is created before the update starts and is handed back so the caller can
            // follow the processing result under that id.
            var resultId = Guid.NewGuid();
            var processingResult = new ProcessingResult(null, resultId);
            _serviceProvider.LoginService.StartUpdateTenantsProjects(sessionId, _serviceProvider, tenantId, projectIds, processingResult);
            return resultId;
        }

        /// <summary>
        /// Gets the collection of customers projects, which need to update.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="tenantId">The tenant id.</param>
        public UpdateResult[] GetProjectsNeedToUpdate(Guid sessionId, Guid tenantId)
        {
            _serviceProvider.CheckStatus(
                new ComponentToken(sessionId),
                EApplicationType.EXCEL_AGENT,
                EApplicationType.EXCEL_UDF
                );
            // The last argument is passed as null.
            return _serviceProvider.LoginService.GetProjectsNeedToUpdate(sessionId, _serviceProvider, tenantId, null);
        }

        /// <summary>
        /// Starts a log export for one tenant and returns the id the provider hands back for it.
        /// </summary>
        public Guid ExportLogs(Guid sessionId, string tenantId = null)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId),
                EApplicationType.EXCEL_AGENT,
                EApplicationType.EXCEL_UDF);
            // The requested tenant may be replaced by the caller's own tenant; see GetTenantId.
            tenantId = GetTenantId(sessionId, tenantId);
            return _serviceProvider.LoadLogs(sessionId, tenantId);
        }

        public List<DimensionDocument> GetDocumentsForDimensionManager(ComponentToken token)
        {
            // Dimension manager operations accept only the MVC service client type.
            _serviceProvider.CheckStatus(token, EApplicationType.MVC_SERVICE);
            return _serviceProvider.GetDocumentsForDimensionManager(token);
        }

        public void SaveDocumentsForDimensionManager(ComponentToken token, DimensionDocumentChanges[] changes)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.MVC_SERVICE);
            // The third argument is always true for this entry point.
            _serviceProvider.SaveDocumentsForDimensionManager(token, changes, true);
        }

        public List<MaskedDimension> GetAllMaskedDimensions(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.MVC_SERVICE);
            return _serviceProvider.GetAllMaskedDimensions(token);
        }

        public void UpdateMaskedDimensionStates(
            ComponentToken token, ICollection<MaskedDimension> states)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.MVC_SERVICE);
            _serviceProvider.UpdateMaskedDimensionStates(token, states);
        }

        /// <summary>
        /// In multi-tenant mode a user who is not a tenant admin always gets their own tenant id,
        /// whatever id was asked for. Otherwise the requested id, including null, is passed through
        /// unchanged.
        /// </summary>
        private string GetTenantId(Guid sessionId, string id)
        {
            string tenantId = id;

            // The session is read before the mode check, so it is fetched even when the caller's
            // id is going to be kept.
            var session = _serviceProvider.GetSession(sessionId);
            if (_serviceProvider.LoginService.IsMultiTenantMode &&
                !session.User.IsTenantAdmin)
            {
                tenantId = session.User.TenantId;
            }

            return tenantId;
        }

        /// <summary>
        /// The status check is made against the document category with an UPDATE operation type,
        /// and only MVC service clients are accepted.
        /// </summary>
        public void UnsafeDelete(ComponentToken token, string documentCategory,
            Guid[] documentIds)
        {
            _serviceProvider.CheckStatus(
                token, null, documentCategory, EOpeartionType.Write, EApplicationType.MVC_SERVICE);
            _serviceProvider.DocumentProvider.UnsafeDelete(token, documentCategory, documentIds);
        }

        /// <summary>
        /// Creates the data access manager.
        /// </summary>
        /// <param name="token">The token.</param>
        private DataAccessManager CreateDataAccessManager(ComponentToken token)
        {
            // The token is checked with no application type filter before any database connection
            // is opened.
            _serviceProvider.CheckStatus(token);

            var connection = _serviceProvider.DocumentProvider.GetPublishDbConnection(token);

            var storage = _serviceProvider.DocumentProvider.GetHolder(token);

            // The manager is built from the publish database connection, the work store of the
            // holder, the project definition for the token's project and the full-path flag.
            return new DataAccessManager(
                connection,
                storage.Work,
                _serviceProvider.GetProjectDefinition(token, token.ProjectId),
                _serviceProvider.IsAllowFullPath(token)
                );
        }

        #endregion Declare services to properly implement administrative commands

        #region Another implementations

        /// <summary>
        /// Checks the log options and disables the calculation log for users who are not administrators.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="request">The request to process.</param>
        private void CheckLogOptions(ComponentToken token, IDataProcessingRequest request)
        {
            // Nothing to check when no calculation log was asked for.
            if (!request.ReturnCalculationLog)
            {
                return;
            }

            // Only admins and tenant admins keep the calculation log; for anyone else the flag on
            // the request is cleared in place.
            var user = _serviceProvider.GetCurrentUser(token, false);
            if (!user.IsAdmin && !user.IsTenantAdmin)
            {
                request.ReturnCalculationLog = false;
            }
        }

        #endregion
    }
}
