/*
 * Keeps the scheduler in step with distribution settings and runs SQL profiler sessions and their
 * analysis. CheckForDistribution takes a DistributionOptions object from a batch and refreshes the
 * alert distributor. It then schedules the listed projects' enabled reports and all of their
 * alerts, and deletes report or alert plans for scheduler projects that are not listed.
 * CheckProjectVersion gates each scheduling and deletion step. The profiler members wrap
 * ProfilerService. AnalyzeProfilerSession combines the last profiler session's queries with the
 * nodes and the NodeOptimizationPlan, has NodeAnalyzer build a global plan, saves it and returns
 * the saved map's Id, or null when any input is missing or in the cloud.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.Node.Analyzer;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataService.Code;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DatabaseUpdater;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage;
using Catfood.Shapefile;
using WcfDataService.Code.AlertsDistribution;
using WcfDataService.Code.InsightService;
using WcfDataService.Code.Nodes;
using File = System.IO.File;
using DBType = IxbeDor.Insight.DBCore.EDBType;
// using ESRIService = IxbeDor.Insight.Node.ESRI.ESRIService; -- no ESRI service in any part, and this file does not use it

namespace WcfDataService.Code
{
    public partial class ServiceProvider : IServiceProvider, IDisposable, IProgramType
    {

        /// <summary>
        /// Only the first DistributionOptions in objects is used; if there is none, nothing is
        /// refreshed, scheduled or deleted.
        /// </summary>
        public void CheckForDistribution(Guid sessionId, InsightObject[] objects)
        {
            var distribution = (objects.FirstOrDefault(o => o is DistributionOptions) as DistributionOptions);
            if (distribution != null)
            {
                // The alert distributor is refreshed before any scheduling or plan deletion takes
                // place.
                AlertDistributor.GetInstance(null, sessionId).Refresh(distribution);
            }
            if (distribution != null)
            {                
                // A project that fails the version check is skipped here, and the cleanup loop
                // skips it too, so its existing plans stay as they were.
                foreach (var projectId in distribution.ReportsDistributionProjects)
                {
                    var token = new ComponentToken(sessionId, projectId);
                    if (CheckProjectVersion(token))
                    {
                        var allReports = DocumentProvider.GetRepository(token).GetAllDocuments<ReportSchedule>();
                        // Example: given an enabled schedule, a disabled Save schedule and a
                        // disabled schedule of another type, the first two are scheduled and the
                        // third is not.
                        if (allReports.Any(IsReportEnabled))
                        {
                            _schedulerProvider.ScheduleExecutionPlan(token, allReports.Where(IsReportEnabled).ToList<IIdentifiable>(), true);
                        }
                    }
                }
                foreach (var projectId in distribution.AlertsDistributionProjects)
                {
                    var token = new ComponentToken(sessionId, projectId);
                    if (CheckProjectVersion(token))
                    {
                        var allAlerts =
                            DocumentProvider.GetRepository(token).GetAllDocuments<BaseAlertDocument>();
                        // Alerts have no enabled filter: every alert document is scheduled,
                        // provided the project has at least one.
                        if (allAlerts.Length>0)
                        {                            
                            _schedulerProvider.ScheduleExecutionPlan(token, allAlerts.ToList<IIdentifiable>(), true);
                        }
                    }
                }
                // This cleanup pass covers the projects known to the scheduler. A project in both
                // lists keeps both plan types, while a project in neither list loses both.
                foreach (var project in GetAllProjectForScheduler(new ComponentToken(sessionId, Guid.Empty), null, Guid.Empty))
                {
                    var token = new ComponentToken(sessionId, project.ProjectId);
                    if (CheckProjectVersion(token))
                    {
                        if (!distribution.ReportsDistributionProjects.Contains(project.ProjectId))
                        {
                            _schedulerProvider.DeleteProjectPlans(sessionId, project, SchedulerPlanType.Report);
                        }
                        if (!distribution.AlertsDistributionProjects.Contains(project.ProjectId))
                        {
                            _schedulerProvider.DeleteProjectPlans(sessionId, project, SchedulerPlanType.Alert);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Save, Share and Emailing types count as enabled even when their Enabled flag is
        /// false.
        /// </summary>
        private static bool IsReportEnabled(ReportSchedule report)
        {
            return report.Enabled || report.ReportType == ReportType.Save || report.ReportType == ReportType.Share || report.ReportType == ReportType.Emailing;
        }

        /// <summary>
        /// Any exception is logged and treated as a mismatch, so one bad project is skipped instead
        /// of stopping the whole distribution pass.
        /// </summary>
        private bool CheckProjectVersion(ComponentToken token)
        {
            try
            {
                var eDbType = DBType.RepositoryDb;                
                var project = DocumentProvider.GetProject(token);
                // The expected version is the repository (meta) database's one, whatever database
                // the project uses. A missing project counts as a mismatch.
                return project != null && DBVersion.GetVersionByType(eDbType) == DBVersion.GetCurrentVersion(project.MetaConnection);
            }
            catch (Exception ex)
            {
                Log("Can't check project version", ex, ELogMessageType.Error);
                return false;
            }
        }

        /// <summary>
        /// Returns the metadata field names of the first shape in the file, or an empty list if the
        /// shapefile holds no shapes.
        /// </summary>
        public List<string> GetShapefileMetaFields(ComponentToken token, string fileName)
        {
            ProjectStorageHolder holder = DocumentProvider.GetHolder(token);
            var configuration = holder.Work.LoadOrCreateDocument<IxbeDor.Insight.DataDefs.DocumentModels.Configuration.SolutionConfiguration>().Configuration;
            // The file name is resolved against the project's root directory and its file parser
            // root directory.
            FilePathSettings settings = new FilePathSettings(holder.Project.ProjectRootDirectory, holder.Project.FileParserRootDirectory);
            Shapefile shapefile = ShapefileHelper.LoadShapefile(fileName, settings);
            return shapefile.Count > 0 ? shapefile.First().GetMetadataNames().ToList() : new List<string>(0);

        }


        #region Profiler

        /// <remarks>
        /// Returns <see langword="null"/> if the service runs in the cloud.
        /// </remarks>
        private ConnectionInformation GetInsightConnectionInformation()
        {
            if (IsCloud)
            {
                return null;
            }

            // Outside the cloud, the profiler records into the main Insight connection returned by
            // the login service.
            return LoginService.GetMainConnection();
        }


        public ProfilerSession GetCurrentProfilerSession()
        {
            return ProfilerService.GetLastSession();
        }

        /// <summary>
        /// Returns 0 when no profiler session exists; otherwise it returns the query count of the
        /// latest session.
        /// </summary>
        public int GetCurrentProfilerSessionQueriesCount()
        {
            var session = GetCurrentProfilerSession();
            if (session == null)
            {
                return 0;
            }

            return ProfilerService.GetQueriesCount(session.Id);
        }




        /// <summary>
        /// In the cloud no connection is returned, so ProfilerService is left uninitialized.
        /// </summary>
        private void InitializeProfilerService()
        {
            var connection = GetInsightConnectionInformation();
            if (connection != null)
            {
                ProfilerService.Initialize(connection);
            }
        }


        public void StartProfilerSession(Guid sessionId, string name = null, string description = null, DateTime? started = null)
        {
            // The service session is looked up only to record its user's visual name as the
            // profiler session's owner.
            var session = GetSession(sessionId);

            // When no start time is given, the local server time is used.
            var started_ = started ?? DateTime.Now;
            ProfilerService.StartSession(started_, name, description, session.User.VisualName);
        }

        public void EndProfilerSession(DateTime? ended = null)
        {
            // No session id is taken here; the time is passed to ProfilerService.EndSession, and
            // the end time defaults to local server time.
            var ended_ = ended ?? DateTime.Now;
            ProfilerService.EndSession(ended_);
        }

        public void ClearProfilerSessions()
        {
            ProfilerService.ClearEndedSessions();
        }

        public Guid? AnalyzeProfilerSession(Guid sessionId, string manifestName = null)
        {
            if (IsCloud)
            {
                return null;
            }

            ProfilerService.Log.Start("AnalyzeProfilerSession", "Manifest Name = \"{0}\"", manifestName);

            // The finally block always writes the End log entry with the elapsed time, whether the
            // analysis returns a map, returns null or throws.
            var w = Stopwatch.StartNew();
            try
            {
                // The resolver is disposed after the analysis, and its cached form is what the
                // analysis receives; the session id passed on comes from the resolver's session.
                using (var projectResolver = ServiceProjectResolver.Create(this))
                {
                    var session = projectResolver.Session;

                    return AnalyzeProfilerSession(session.Id, projectResolver.AsCached(), manifestName);
                }
            }
            finally
            {
                w.Stop();

                ProfilerService.Log.End("AnalyzeProfilerSession", w.Elapsed.ToString());
            }
        }

        /// <summary>
        /// Each guard below logs a reason and returns null, so a null result means nothing was
        /// saved.
        /// </summary>
        private Guid? AnalyzeProfilerSession(Guid sessionId, IProjectResolver projectResolver, string manifestName = null)
        {
            if (projectResolver == null)
            {
                throw new ArgumentNullException("projectResolver");
            }

            // The latest profiler session is analyzed, whatever service session is passed in.
            var profilerSession = ProfilerService.GetLastSession();
            if (profilerSession == null)
            {
                return null;
            }

            var allNodes = LoginService.GetAllObjects(sessionId, typeof(NodeObject)).Cast<NodeObject>().ToList();
            if (!allNodes.Any())
            {
                ProfilerService.Log.Print("There are no Nodes.");

                return null;
            }

            // SingleOrDefault throws if more than one NodeOptimizationPlan exists, and returns
            // null when there is none.
            var scenario = LoginService.GetAllObjects(sessionId, typeof(NodeOptimizationPlan)).Cast<NodeOptimizationPlan>().SingleOrDefault();
            if (scenario == null)
            {
                ProfilerService.Log.Print("NodeOptimizationPlan does not found.");

                return null;
            }

            var w = Stopwatch.StartNew();
            var queries = ProfilerService.GetQueries(profilerSession.Id);
            w.Stop();

            // The doubled braces come out as literal braces, so the session is printed inside { }.
            ProfilerService.Log.PrintOperationTime(w, "ProfilerService.GetQueries(Session = {{ {0} }}) = {1}", profilerSession,
                                                   queries.Length);

            if (!queries.Any())
            {
                ProfilerService.Log.Print("There are no queries in a session for analyze.");

                return null;
            }

            // A null result from GetQueryAnalyzerParameters ends the analysis here without a log
            // message of its own.
            var queryAnalyzerParameters = GetQueryAnalyzerParameters(projectResolver, allNodes, queries, scenario, ProfilerService.Log);
            if (queryAnalyzerParameters == null)
            {
                return null;
            }

            w = Stopwatch.StartNew();
            var globalPlan = NodeAnalyzer.CreatePlan(queryAnalyzerParameters);
            // Object plans are counted across all servers; for example, two servers holding 3 and
            // 0 plans give 3.
            var objectPlansCount = globalPlan.Servers.SelectMany(item => item.Plans).Count();
            w.Stop();

            ProfilerService.Log.PrintOperationTime(w, "NodeAnalyzer.CreatePlan({0} node(s), {1} query(es)) = {2} plan(s) on {3} node(s)",
                                                   queryAnalyzerParameters.Nodes.Count, queryAnalyzerParameters.Queries.Count,
                                                   objectPlansCount, globalPlan.Servers.Count);
            if (objectPlansCount == 0)
            {
                ProfilerService.Log.Print("There are no generated object plans.");

                return null;
            }

            // The whole plan is serialized as XML only when verbose logging is on, which spares
            // that cost otherwise.
            if (ProfilerService.Log.IsVerboseEnabled())
            {
                var serialized = globalPlan.SerializeToXml(true);
                ProfilerService.Log.Print(serialized);
            }

            w = Stopwatch.StartNew();
            // The nodes are passed along with the plan so that it can be saved under the given
            // manifest name.
            var map = SaveGeneratedGlobalPlan(sessionId, projectResolver, globalPlan, allNodes, manifestName);
            w.Stop();

            // When nothing was saved, both the name and the Id are logged as "<None>".
            ProfilerService.Log.PrintOperationTime(w, "SaveGeneratedGlobalPlan() = {{ Name = \"{0}\", Id = {1} }}", map?.Name ?? "<None>", map?.Id.ToString() ?? "<None>");

            // A null map gives a null result, the same as the early exits above.
            return map?.Id;
        }

        #endregion
    }
}
