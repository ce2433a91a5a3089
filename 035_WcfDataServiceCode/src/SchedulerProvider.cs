/*
 * Connects the data service to an external scheduler process and to the Tasks and
 * ProcessingMetadata tables of each project's data database. Methods resolve the project's
 * documents, sessions and users through the owning service provider. They read the scheduler's
 * host and port from the SolutionConfiguration document and send TransportCommand objects over a
 * connection opened and closed for each command. Scheduling expands each scheduled ExecutionPlan
 * into TaskItem rows reaching about two days ahead, writes them to Tasks, and reads them back
 * alongside run results from ProcessingMetadata. Started data loads are kept per session in
 * RunningDataLoads, keyed by project id, and CheckDataLoad consults them. The static SendCommand
 * reaches documents through Current, which is the last constructed provider or else the lazily
 * created Instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.InsightDataBaseManager;
using log4net;
using IxbeDor.Insight.CommLib;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using System.Collections.Concurrent;
using System.Data.SqlTypes;

namespace WcfDataService.Code
{
    /// <summary>
    /// Instances differ only in the service provider through which they resolve documents, sessions
    /// and users. Scheduler traffic goes over short-lived AdapterManagementProxy connections, and
    /// task data lives in the project's data database.
    /// </summary>
    public class SchedulerProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SchedulerProvider));
        /// <summary>
        /// Guards the lazy creation of _instance. It is static, so every thread takes the same
        /// lock.
        /// </summary>
        private static readonly object SyncStaticObject = new object();

        /// <summary>
        /// Used only by Instance. It leaves _serviceProvider null, so the lookups below fall back
        /// to ServiceProvider.Instance, and it does not touch _current.
        /// </summary>
        private SchedulerProvider()
        {
        }

        /// <summary>
        /// The provider of the service that owns this scheduler provider (WebServiceProvider or
        /// ServiceProvider); without one, ServiceProvider.Instance is used.
        /// </summary>
        private readonly IProgramType _serviceProvider;

        /// <summary>
        /// The service hands itself in here, and the provider then resolves documents, sessions and
        /// users through it.
        /// </summary>
        internal SchedulerProvider(IProgramType serviceProvider)
        {
            _serviceProvider = serviceProvider;
            // Each construction replaces the previous value, so static callers such as
            // SendCommand(token, command) use the most recently built provider.
            _current = this;
        }

        /// <summary>
        /// The provider the running service made (the last one constructed), else Instance; the
        /// static members reach the service's documents through it.
        /// </summary>
        private static SchedulerProvider _current;

        /// <summary>
        /// Falls back to the lazily created Instance when no service has constructed a provider
        /// yet.
        /// </summary>
        private static SchedulerProvider Current
        {
            get { return _current ?? Instance; }
        }

        /// <summary>
        /// A WebServiceProvider is checked first. Anything else is cast to ServiceProvider, and
        /// when that cast gives null (no provider, or another IProgramType),
        /// ServiceProvider.Instance answers. GetSession and GetCurrentUser dispatch the same way.
        /// </summary>
        private DocumentProvider DocumentProvider
        {
            get
            {
                var webServiceProvider = _serviceProvider as WebServiceProvider;
                return webServiceProvider != null ? webServiceProvider.DocumentProvider : (_serviceProvider as ServiceProvider ?? ServiceProvider.Instance).DocumentProvider;
            }
        }

        /// <summary>
        /// Returns the owning service's session for the id. StartDataLoad, StopDataLoad and
        /// CheckDataLoad keep their per-project lists of running loads on it.
        /// </summary>
        private IxbeDor.Insight.InsightDataBaseManager.Session GetSession(Guid sessionId)
        {
            var webServiceProvider = _serviceProvider as WebServiceProvider;
            return webServiceProvider != null ? webServiceProvider.GetSession(sessionId) : (_serviceProvider as ServiceProvider ?? ServiceProvider.Instance).GetSession(sessionId);
        }

        /// <summary>
        /// Used when saving plans, so the repository records the acting user. removeConnections is
        /// passed through unchanged.
        /// </summary>
        private User GetCurrentUser(ComponentToken token, bool removeConnections)
        {
            var webServiceProvider = _serviceProvider as WebServiceProvider;
            return webServiceProvider != null ? webServiceProvider.GetCurrentUser(token, removeConnections) : (_serviceProvider as ServiceProvider ?? ServiceProvider.Instance).GetCurrentUser(token, removeConnections);
        }

        static private SchedulerProvider _instance;
        /// <summary>
        /// Double-checked creation: the outer test avoids taking the lock once the instance exists,
        /// and the inner test stops a thread that waited on the lock from building a second one.
        /// </summary>
        internal static SchedulerProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncStaticObject)
                    {
                        if (_instance == null)
                            _instance = new SchedulerProvider();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Starts an on-demand data load on the scheduler configured in the project's
        /// SolutionConfiguration and returns the scheduler's answer. The connection is opened
        /// before the job is built and closed in the finally block whether the send succeeds or
        /// throws. Any exception is logged and rethrown to the caller.
        /// </summary>
        public DataLoadInfo StartDataLoad(ComponentToken token, DataLoadParameter parameter)
        {
            Logger.Debug("Begin StartDataLoad ");
            // Created before the try so that the finally block can reach it even when loading the
            // configuration throws.
            AdapterManagementProxy mp = new AdapterManagementProxy();
            try
            {
                var repository = DocumentProvider.GetRepository(token);
                SolutionConfiguration solutionConfiguration = repository.LoadOrCreateDocument<SolutionConfiguration>();
                SchedulerConfiguration schedulerConfiguration = solutionConfiguration.Scheduler;
                mp.OpenConnection(schedulerConfiguration.Host, schedulerConfiguration.Port);
                JobSettings setting = new JobSettings();

                // A fresh id for each request. It is copied to the TaskItem below, so the job
                // settings and the item carry the same session id.
                setting.SessionId = Guid.NewGuid();
                setting.StartDate = parameter.From;
                setting.EndDate = parameter.To;
                // False only when history dates are requested without BeginingOfTime. For example,
                // BeginingOfTime=false with UseHistoryDate=true gives false, while
                // UseHistoryDate=false gives true whatever else is set.
                setting.DateIntervalIsDefined = parameter.BeginingOfTime || !parameter.UseHistoryDate;
                setting.SaveValues = parameter.SaveToDate;
                // BeginingOfTime wins over UseHistoryDate. Both start the range at InfinityFrom,
                // but only the second branch also sets UseHistoryDate on the job. With neither
                // flag, parameter.From is kept.
                if (parameter.BeginingOfTime)
                    setting.StartDate = DateTimeInterval.InfinityFrom;
                else if (parameter.UseHistoryDate)
                {
                    setting.UseHistoryDate = true;
                    setting.StartDate = DateTimeInterval.InfinityFrom;
                }

                // CurrentTime wins over Future. With neither flag the end stays parameter.To.
                // DateTime.Now is local time, read when the request is built.
                if (parameter.CurrentTime)
                    setting.EndDate = DateTime.Now;
                else if (parameter.Future)
                    setting.EndDate = DateTimeInterval.InfinityTo;

                // Events are selected by the request's document names and ids. Both lists are
                // appended to the settings' lists, not assigned.
                setting.EventNames.AddRange(parameter.DocumentNames);
                setting.EventIds.AddRange(parameter.DocumentIds);

                setting.ProjectName = DocumentProvider.GetProject(token).Name;

                setting.Filters = parameter.Filters;

                // The job settings travel inside a TaskItem, together with the engine's executable
                // path from the same configuration document.
                TaskItem item = new TaskItem(setting);
                item.ExecutePath = solutionConfiguration.Engine.ExecutedPath;
                item.SessionId = setting.SessionId;

                TransportCommand result = mp.SendCommand(item);
                // The scheduler is expected to answer with a CurrentTimeResponse. Any other answer
                // type makes this cast throw, and the catch logs and rethrows it.
                CurrentTimeResponse res = (CurrentTimeResponse)result;
                // The process id returned by the scheduler is stored in the session under the
                // project id. The list is created on the project's first load, and CheckDataLoad
                // reads it back.
                var dict = GetSession(token.SessionId).RunningDataLoads;
                if (!dict.ContainsKey(token.ProjectId))
                    dict.Add(token.ProjectId, new List<Guid>());
                dict[token.ProjectId].Add(res.ProcessId);
                Logger.Debug("End StartDataLoad ");
                return new DataLoadInfo(res);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                throw;
            }
            finally
            {
                mp.CloseConnection();
            }
        }

        /// <summary>
        /// Stops loads on the scheduler, then updates the session, then marks their pending rows in
        /// Tasks as canceled. If the scheduler call throws, neither the session nor the table is
        /// touched.
        /// </summary>
        public void StopDataLoad(ComponentToken token,params Guid[] ids)
        {
            Logger.Debug("Begin StopDataLoad ");
            StopCommand stopCommand = new StopCommand(ids.ToList());
            SendCommand(token, stopCommand);
            var runningDataLoads = GetSession(token.SessionId).RunningDataLoads;
            ids.ForEach(id =>
            {
                runningDataLoads.Remove(id);
            });

            Update qUpdate = new Update("Tasks");

            // Only rows still Running or NotStarted become Canceled, so finished or failed rows of
            // the same batches keep their status. The brackets keep the Or inside: without them,
            // SQL would read the condition as Running Or (NotStarted And BatchId IN ...) and
            // cancel every Running row of any batch.
            qUpdate.AddColumn("Status", DbType.String, EDataLoadStatus.Canceled.ToString());
            qUpdate.Where.AddOperands(
                SQLOperator.LeftBracket,
                new SQLColumn(qUpdate.Table, "Status"), SQLOperator.Equal,
                new SQLConstant(EDataLoadStatus.Running.ToString()),
                SQLOperator.Or,
                new SQLColumn(qUpdate.Table, "Status"), SQLOperator.Equal,
                new SQLConstant(EDataLoadStatus.NotStarted.ToString()),
                SQLOperator.RightBracket,
                SQLOperator.And,
                SQLOperator.GetINOperator(new SQLColumn(qUpdate.Table, "BatchId"),
                    new SQLList(ids.Select(id => id.ToString()).ToList())));

            ConnectionInformation dataConnection = DocumentProvider.GetDataConnection(token);
            SQLQueryExecutor.ExecuteNonQuery(dataConnection, qUpdate);
            Logger.Debug("End StopDataLoad ");
        }

        /// <summary>
        /// Reverses StopDataLoad for the given batches: their Canceled rows go back to NotStarted
        /// and are registered with the scheduler again.
        /// </summary>
        public void UnCancelDataLoad(ComponentToken token, params Guid[] ids)
        {
            Logger.Debug("Begin UnCancelDataLoad ");
            // Read before the update, because afterwards the rows are no longer Canceled and this
            // status filter would find none. Only rows starting from now onward are read, while
            // the update below has no time bound. Canceled rows in the past therefore return to
            // NotStarted in the table but are not sent to the scheduler.
            var manualTasks = ReadScheduledTasks(token, DateTime.Now, null, EDataLoadStatus.Canceled.ToString(), ids.ToList());
            // The in-memory copies are changed to the status the update writes, so the scheduler
            // receives them as NotStarted.
            manualTasks.ForEach(item => item.Status = EDataLoadStatus.NotStarted);
            Update qUpdate = new Update("Tasks");

            qUpdate.AddColumn("Status", DbType.String, EDataLoadStatus.NotStarted.ToString());

            qUpdate.Where.AddOperands(
                new SQLColumn(qUpdate.Table, "Status"), SQLOperator.Equal,
                new SQLConstant(EDataLoadStatus.Canceled.ToString()),
                SQLOperator.And,
                SQLOperator.GetINOperator(new SQLColumn(qUpdate.Table, "BatchId"),
                    new SQLList(ids.Select(id => id.ToString()).ToList())));

            ConnectionInformation dataConnection = DocumentProvider.GetDataConnection(token);
            SQLQueryExecutor.ExecuteNonQuery(dataConnection, qUpdate);

            // The command carries the project id and name along with the tasks.
            RegisterTaskCommand command = new RegisterTaskCommand(manualTasks, token.ProjectId, DocumentProvider.GetProject(token).Name);
            SendCommand(token, command);
            Logger.Debug("End UnCancelDataLoad ");
        }

        /// <summary>
        /// Reports the project's loads started in this session: their ProcessingMetadata rows, plus
        /// whether any of them is still among the scheduler's processed tasks.
        /// </summary>
        public DataLoadInfoContainer CheckDataLoad(ComponentToken token)
        {
            Logger.Debug("Begin CheckDataLoad ");
            IxbeDor.Insight.InsightDataBaseManager.Session session = GetSession(token.SessionId);
            var dict = session.RunningDataLoads;
            // No list, or an empty one, means nothing was started here. An empty container is
            // returned without contacting the database or the scheduler.
            if (!dict.ContainsKey(token.ProjectId) || dict[token.ProjectId].Count == 0)
                return new DataLoadInfoContainer();

            var runningDataLoad = dict[token.ProjectId];

            var dataLoadInfo = GetDataLoadInfo(token, runningDataLoad);
            // The reply comes back as the same command type, filled in by the scheduler. The
            // second item of each pair carries the job settings.
            GetProcessedTasks cmd = (GetProcessedTasks)SendCommand(token, new GetProcessedTasks());
            var tasks = cmd.Tasks;
            // The load counts as still running when any task's settings session id is in the
            // session's list. The ProcessingMetadata rows above are read independently of this
            // check.
            bool isStillRunning = tasks.Any(task => runningDataLoad.Contains(task.Second.Settings.SessionId));
            Logger.Debug("End CheckDataLoad ");
            return new DataLoadInfoContainer(isStillRunning, dataLoadInfo);
        }

        /// <summary>
        /// Reads ProcessingMetadata rows into DataLoadInfo objects ordered by Date. Any exception,
        /// including one in the middle of reading, is logged and swallowed, so the caller gets the
        /// rows read so far, possibly none.
        /// </summary>
        public List<DataLoadInfo> GetDataLoadInfo(ComponentToken token, IEnumerable<Guid> runningDataLoads, TaskItem item = null, DataLoadInfoFilter filter = null)
        {
            Logger.Debug("Begin GetDataLoadInfo ");
            List<DataLoadInfo> tasksInfo = new List<DataLoadInfo>();
            try
            {
                ConnectionInformation dataConnection = DocumentProvider.GetDataConnection(token);
                // The reader below addresses columns by position, from 0 = Status to 13 = Query,
                // so this column order must not change.
                Select q = new Select("ProcessingMetadata", "Status", "BatchId", "Date", "ObjectType", "Name", "Count", "ExecutionTime", "ProcessId", "RowDeleted", "Error", "ErrorMessage", "PlaneName", "RowId", "Query");
                // With a filter and no batches, the filter alone selects the rows.
                if (filter == null || runningDataLoads.Any())
                    q.Where.AddOperands(SQLOperator.GetINOperator(new SQLColumn(q.From, "BatchId"), new SQLList(runningDataLoads.Select(guid => guid.ToString()).ToList())));
                // AddFilter puts And before its first condition only when the Where clause already
                // has items, so it works both with and without the BatchId condition.
                if (filter != null)
                    AddFilter(q, filter);
                // Narrows the rows to one run of the item: the plan name for an execution plan,
                // the empty string otherwise.
                if (item != null)
                    q.Where.AddOperands(SQLOperator.And, new SQLColumn(q.From, "PlaneName"), SQLOperator.Equal,
                        new SQLConstant(item.IsExecutionPlan ? item.PlanName : ""));
                q.AddOrderByColumn("Date");

                using (var reader = SQLQueryExecutor.ExecuteReader(dataConnection, q))
                {
                    while (reader.Read())
                    {
                        var info = new DataLoadInfo();
                        // ProcessPid takes the BatchId column, while Pid below takes the integer
                        // ProcessId column.
                        info.ProcessPid = reader.GetGuid(1);
                        if (!reader.IsDBNull(2))
                            info.BeginTaskTime = reader.GetDateTime(2);
                        if (!reader.IsDBNull(6))
                            info.Elapsed = TimeSpan.Parse(reader.GetString(6));
                        if (!reader.IsDBNull(10))
                            info.ErrorMessage = reader.GetString(10);
                        // The status text must name an EDataLoadStatus member. Enum.Parse throws
                        // otherwise, which ends the read through the catch.
                        info.Status = (EDataLoadStatus)Enum.Parse(typeof(EDataLoadStatus), reader.GetString(0, "Failed"));
                        // A failed row shows its Error column as the detailed message. Any other
                        // row shows the query stored as XML in the Query column, when that column
                        // is not null.
                        if (info.Status == EDataLoadStatus.Failed)
                        {
                            string message = reader.GetString(9, "");
                            info.DetailedMessage = message;
                        }
                        else if (!reader.IsDBNull(13))
                        {
                            string xml = reader.GetString(13);
                            // The XML is deserialized with DataContractSerializer into QueryInfo.
                            // The reader has no XmlResolver, so external references in the XML are
                            // not resolved.
                            DataContractSerializer ser = new DataContractSerializer(typeof(QueryInfo));
                            QueryInfo queryInfo = (QueryInfo)ser.ReadObject(new XmlTextReader(new StringReader(xml)) { XmlResolver = null });
                            info.IsQuery = queryInfo.IsQuery;
                            info.DetailedMessage = queryInfo.Query;
                            info.Parameters = queryInfo.Parameters;
                        }
                        info.Pid = reader.GetInt32(7);
                        info.RecordDeleted = reader.GetNullableInt32(8);
                        info.RecordLoaded = reader.GetNullableInt32(5);
                        info.TaskName = reader.GetString(4, "Undefined");
                        info.Type = reader.GetString(3, "Undefined");
                        info.RowId = reader.GetGuid(12);
                        if (!reader.IsDBNull(11))
                            info.PlanName = reader.GetString(11);
                        tasksInfo.Add(info);
                    }
                }
            }
            catch (Exception ex)
            {
                string projectName = DocumentProvider.GetProject(token).Name;
                Logger.Error(string.Format("Can`t read data from table {0} for project {1}", "ProcessingMetadata", projectName), ex);
            }
            Logger.Debug("End GetDataLoadInfo ");
            return tasksInfo;
        }

        /// <summary>
        /// Narrows a ProcessingMetadata query to the filter's status, date range and batch (each when set).
        /// </summary>
        private static void AddFilter(Select q, DataLoadInfoFilter filter)
        {
            // Collects each criterion that is set as its own operand array and joins them with
            // And. Example: a filter with Status and From, after a BatchId IN condition, yields
            // "BatchId IN (...) And Status = @p And Date >= @p". Without the IN, the clause starts
            // at "Status = @p". An empty BatchId counts as unset, and values go in as parameters.
            var conditions = new List<ISQLOperand[]>();
            if (filter.Status != null)
                conditions.Add(new ISQLOperand[] { new SQLColumn(q.From, "Status"), SQLOperator.Equal, new SQLParameter(DbType.String, filter.Status) });
            if (filter.From != null)
                conditions.Add(new ISQLOperand[] { new SQLColumn(q.From, "Date"), SQLOperator.GreaterOrEqual, new SQLParameter(DbType.DateTime, filter.From.Value) });
            if (filter.To != null)
                conditions.Add(new ISQLOperand[] { new SQLColumn(q.From, "Date"), SQLOperator.LessOrEqual, new SQLParameter(DbType.DateTime, filter.To.Value) });
            if (filter.BatchId != Guid.Empty)
                conditions.Add(new ISQLOperand[] { new SQLColumn(q.From, "BatchId"), SQLOperator.Equal, new SQLParameter(DbType.String, filter.BatchId.ToString()) });
            foreach (var condition in conditions)
            {
                if (q.Where.Items.Count > 0)
                    q.Where.AddOperands(SQLOperator.And);
                q.Where.AddOperands(condition);
            }
        }

        /// <summary>
        /// Reads every ProcessingMetadata row of one run, ordered by Date, into ExecutionInfo
        /// objects, including the time ranges in columns 14 to 20. As in GetDataLoadInfo, errors
        /// are logged and the rows read so far are returned.
        /// </summary>
        public List<ExecutionInfo> GetDataLoadDetails(ComponentToken token, TaskItem task)
        {
            Logger.Debug("Begin GetDataLoadDetails ");
            List<ExecutionInfo> executionInfo = new List<ExecutionInfo>();
            try
            {
                ConnectionInformation dataConnection = DocumentProvider.GetDataConnection(token);
             Select q = new Select("ProcessingMetadata", "Status", "BatchId", "Date", "ObjectType", "Name", "Count", "ExecutionTime", "ProcessId", "RowDeleted", "Error", "ErrorMessage", "PlaneName", "RowId", "Query",
                    "From", "To", "ResultFrom", "ResultTo", "DeleteFrom", "DeleteTo", "IncludeRightBorder");
                // Builds "BatchId = id And (PlaneName = name". For a run outside an execution plan
                // the name is empty, and the next line adds "Or PlaneName IS NULL" before the
                // bracket closes, so both empty and missing plan names match.
                q.Where.AddOperands(new SQLColumn(q.From, "BatchId"), SQLOperator.Equal, new SQLConstant(task.SessionId),
                    SQLOperator.And, SQLOperator.LeftBracket, new SQLColumn(q.From, "PlaneName"), SQLOperator.Equal, new SQLConstant(task.IsExecutionPlan ? task.PlanName : ""));
                if (!task.IsExecutionPlan)
                    q.Where.AddOperands(SQLOperator.Or, new SQLColumn(q.From, "PlaneName"), SQLOperator.IsNull);
                q.Where.AddOperands(SQLOperator.RightBracket);
                q.AddOrderByColumn("Date");

                using (var reader = SQLQueryExecutor.ExecuteReader(dataConnection, q))
                {
                    while (reader.Read())
                    {
                        var info = new ExecutionInfo();
                        if (!reader.IsDBNull(2))
                            info.Date = reader.GetDateTime(2);                        
                        if (!reader.IsDBNull(6))
                            info.ExecutionTime = TimeSpan.Parse(reader.GetString(6));
                        if (!reader.IsDBNull(10))
                            info.ErrorMessage = reader.GetString(10);
                        info.Status = (EDataLoadStatus)Enum.Parse(typeof(EDataLoadStatus), reader.GetString(0, "Failed"));
                        if (info.Status == EDataLoadStatus.Failed)
                        {
                            string error = reader.GetString(9, "");
                            info.Error = error;
                        }
                        // Unlike in GetDataLoadInfo, the query XML is read for failed rows too, so
                        // a failed row can carry both Error and Query.
                        if (!reader.IsDBNull(13))
                        {
                            string xml = reader.GetString(13);
                            DataContractSerializer ser = new DataContractSerializer(typeof(QueryInfo));
                            QueryInfo queryInfo = (QueryInfo)ser.ReadObject(new XmlTextReader(new StringReader(xml)) { XmlResolver = null });
                            info.IsQuery = queryInfo.IsQuery;
                            info.Query = queryInfo.Query;
                            info.Parameters = queryInfo.Parameters;
                        }
                        info.DeleteCount = reader.GetNullableInt32(8);
                        info.ResultCount = reader.GetNullableInt32(5);
                        info.Name = reader.GetString(4, "Undefined");
                        info.DocumentType = reader.GetString(3, "Undefined");
                        if (!reader.IsDBNull(11))
                            info.PlanName = reader.GetString(11);

                        // From and To are read as plain dates, and the result and delete bounds as
                        // nullable dates. IncludeRightBorder becomes RecordInTheFuture.
                        info.From = reader.GetDateTime(14);
                        info.To = reader.GetDateTime(15);
                        info.ResultFrom = reader.GetNullableDateTime(16);
                        info.ResultTo = reader.GetNullableDateTime(17);
                        info.DeleteFrom = reader.GetNullableDateTime(18);
                        info.DeleteTo = reader.GetNullableDateTime(19);
                        info.RecordInTheFuture = reader.GetNullableBoolean(20);

                        executionInfo.Add(info);
                    }
                }
            }
            catch (Exception ex)
            {
                string projectName = DocumentProvider.GetProject(token).Name;
                Logger.Error(string.Format("Can`t read data from table {0} for project {1}", "ProcessingMetadata", projectName), ex);
            }
            Logger.Debug("End GetDataLoadDetails ");
            return executionInfo;
        }

        /// <summary>
        /// Extends the stored schedule of every scheduled execution plan to about two days ahead
        /// and writes the new task rows. It then returns all NotStarted tasks from now onward, as
        /// ReadScheduledTasks reads them.
        /// </summary>
        public List<TaskItem> GetScheduledTasks(ComponentToken token, DateTime now)
        {
            Logger.Debug("Begin GetScheduledTasks ");
            Stopwatch s = Stopwatch.StartNew();
            List<TaskItem> scheduledTasks = new List<TaskItem>();
            List<ExecutionPlan> plans = DocumentProvider.GetRepository(token).GetAllDocuments<ExecutionPlan>().ToList();
            ConnectionInformation dataConnection = DocumentProvider.GetDataConnection(token);  
            
            // Finds, for each plan, the latest task already stored at or after now, so that
            // generation continues after it instead of repeating stored tasks.
            Select q = new Select("Tasks");
            q.AddColumn("PlanId");
            q.AddColumn(new SQLFunction("MAX", new SQLColumn(q.From, "StartTime")));
            // With no plans, the IN list is left out and the query spans every PlanId in Tasks.
            // The And is appended after the IN because the StartTime condition follows it.
            if (plans.Count > 0)
                q.Where.AddOperands(SQLOperator.GetINOperator(new SQLColumn(q.From, "PlanId"),
                    new SQLList(plans.Select(plan => plan.Id.ToString()).ToList())), SQLOperator.And);
            q.Where.AddOperands(new SQLColumn(q.From, "StartTime"), SQLOperator.GreaterOrEqual, new SQLParameter(now));
            q.GroupBy.Add(new SQLColumn(q.From, "PlanId"));
            var dict = new Dictionary<Guid, DateTime>();
            using (var reader = SQLQueryExecutor.ExecuteReader(dataConnection, q))
            {
                while (reader.Read())
                {
                    // GROUP BY PlanId gives one row per plan, so Add never meets a duplicate key.
                    dict.Add(reader.GetGuid(0), reader.GetDateTime(1));
                }
            }
            DateTime minTime;
            foreach (var plan in plans)
            {
                // Unscheduled plans get no new tasks. A scheduled plan with no future rows starts
                // from now.
                if (plan.Scheduled)
                {
                    DateTime maxTime;
                    if (!dict.TryGetValue(plan.Id, out maxTime))
                        maxTime = now;
                    scheduledTasks.AddRange(GetTasksForPlan(token, maxTime, now, plan, out minTime));
                }
            }
            // The tasks are inserted and then read back, so the result also includes NotStarted
            // tasks that were stored earlier.
            WriteTasks(scheduledTasks, dataConnection);
            
            var task = ReadScheduledTasks(token, now, null, EDataLoadStatus.NotStarted.ToString(), null);
            s.Stop();
            Logger.Debug("End GetScheduledTasks time:" + s.Elapsed);
            return task;
        }

        /// <summary>
        /// Bulk-inserts the generated tasks into Tasks, one row per item, each with status
        /// NotStarted and IsAutomatic true. The row values follow the column order declared above.
        /// </summary>
        private static void WriteTasks(IEnumerable<TaskItem> scheduledTasks, ConnectionInformation dataConnection)
        {
            FastInsert q = new FastInsert("Tasks", false);
            q.Columns.Add(new SQLColumn(q.Table, "BatchId", DbType.Guid));
            q.Columns.Add(new SQLColumn(q.Table, "PlanId", DbType.Guid));
            q.Columns.Add(new SQLColumn(q.Table, "PlanName", DbType.String));
            q.Columns.Add(new SQLColumn(q.Table, "StartTime", DbType.DateTime));
            q.Columns.Add(new SQLColumn(q.Table, "Status", DbType.String));
            q.Columns.Add(new SQLColumn(q.Table, "IsAutomatic", DbType.Boolean));
            q.Columns.Add(new SQLColumn(q.Table, "Frequency", DbType.String));

            foreach (var item in scheduledTasks)
            {
                q.AddRow(new object[]
                {
                    item.SessionId, 
                    item.PlanId,
                    item.PlanName,
                    item.ExecutedTime,
                    EDataLoadStatus.NotStarted.ToString(),
                    true,                     
                    item.Frequency
                });
            }
            SQLQueryExecutor.ExecuteNonQuery(dataConnection, q);
        }
        
        /// <summary>
        /// Expands one plan's schedule into tasks after maxTime, up to about two days past now. For
        /// Interval schedules, minTime reports the first period end. For EveryDay schedules, it
        /// reports the earlier of now and any created task time. Other schedule types produce no
        /// tasks, and minTime stays DateTime.MinValue.
        /// </summary>
        private IEnumerable<TaskItem> GetTasksForPlan(ComponentToken token, DateTime maxTime, DateTime now, ExecutionPlan plan, out DateTime minTime)
        {
            List<TaskItem> tasks = new List<TaskItem>();
            Scheduling scheduling = plan.Scheduling;            
            minTime = DateTime.MinValue;

            if (scheduling.SheduleType == SchedulingType.Interval)
            {
                var interval = scheduling.IntervalType;
                var value = scheduling.IntervalValue;
                // The first candidate is the period end after maxTime. Seconds are cut off, so
                // candidates compare on whole minutes.
                DateTime nextDate = GetPeriodEnd(maxTime, scheduling);
                minTime = nextDate;
                DateTime roundDate = new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, nextDate.Hour, nextDate.Minute, 0); 
                // Only times strictly after maxTime become tasks, so the latest stored task is not
                // created twice.
                if (roundDate > maxTime)
                {
                    // Frequency joins the interval value and the interval's display name into the
                    // text stored in Tasks.
                    tasks.Add(new TaskItem(new JobSettings(true, Guid.NewGuid()), plan.Name, roundDate, token.ProjectId)
                    {
                        PlanId = plan.Id,
                        Frequency = value + " " + EnumHelper.GetEnumDisplayName(interval)
                    });
                }
                var from = scheduling.SchedulingInterval.From;
                var to = scheduling.SchedulingInterval.To;
                nextDate = roundDate;
                // The test runs before each step, so the last task made can lie one interval
                // beyond now plus two days.
                while (nextDate.Ticks < now.AddDays(2).Ticks)
                {
                    DateTime nextDateNoHour =  nextDate.AddTicks(TimeIntervalUtils.GetAlignedIntervalTicks(interval, nextDate, value));
                    nextDate = new DateTime(nextDateNoHour.Year, nextDateNoHour.Month, nextDateNoHour.Day, nextDateNoHour.Hour, nextDateNoHour.Minute, 0);
                    // Minute and hour schedules run only inside the daily window from From to To.
                    // With a 08:00 to 18:00 window, a step landing at 18:10 moves to 08:00 the
                    // next day, and one landing at 07:30 moves to 08:00 the same day. Both checks
                    // use the time as it was before either adjustment.
                    if (interval == ETimeInterval.Minute1 || interval == ETimeInterval.Hour1)
                    {
                       
                        var time = new TimeSpan(nextDate.Hour, nextDate.Minute, 0);
                        if (time > new TimeSpan(to.Hour, to.Minute, 0))
                            nextDate = new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, from.Hour, from.Minute, 0).AddDays(1);
                        if (time < new TimeSpan(from.Hour, from.Minute, 0))
                            nextDate = new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, from.Hour, from.Minute, 0);
                    }
                    
                    if (nextDate > maxTime)
                    {
                        tasks.Add(new TaskItem(new JobSettings(true, Guid.NewGuid()), plan.Name, nextDate, token.ProjectId)
                        {
                            PlanId = plan.Id,
                            Frequency = value + " " + EnumHelper.GetEnumDisplayName(interval)
                        });
                    }
                }
            }
            else if (scheduling.SheduleType == SchedulingType.EveryDay)
            {
                // EveryDay: each listed time of day is tried on each day, starting from maxTime's
                // date.
                minTime = now;
                DateTime nextDate = maxTime;
                // Example: now and maxTime are 10:00, and the times are 09:00 and 12:00. Day 0
                // yields only 12:00, since 09:00 is not after maxTime. nextDate then becomes 12:00
                // on day 1, still before now plus two days, so day 1 yields 09:00 and 12:00. Then
                // 12:00 on day 2 ends the loop.
                while (nextDate.Ticks < now.AddDays(2).Ticks)
                {
                    // Each entry holds ticks of a time of day, and only its hours and minutes are
                    // used.
                    foreach (var time in scheduling.Times)
                    {
                        var t = new TimeSpan(time);
                        nextDate = new DateTime(nextDate.Year, nextDate.Month, nextDate.Day, t.Hours, t.Minutes, 0);
                        if (nextDate > maxTime)
                        {
                            minTime = new DateTime(Math.Min(minTime.Ticks, nextDate.Ticks));
                            tasks.Add(new TaskItem(new JobSettings(true, Guid.NewGuid()), plan.Name, nextDate, token.ProjectId)
                            {
                                PlanId = plan.Id,
                                Frequency = "1 day"
                            });
                        }
                    }
                    // The day advances from the last time tried, so the order of Times decides
                    // which time the loop test compares against.
                    nextDate = nextDate.AddDays(1);
                }
            }
            return tasks;
        }

        /// <summary>
        /// Reads Tasks rows starting at or after from, optionally bounded by to, one status and a
        /// set of batch ids, all joined with And. Each row becomes an execution-plan TaskItem of
        /// the token's project. Errors are not caught here, so an unknown status text makes
        /// Enum.Parse throw to the caller.
        /// </summary>
        public List<TaskItem> ReadScheduledTasks(ComponentToken token, DateTime from, DateTime? to = null, string withStatus = null, List<Guid> withIds = null)
        {
            Logger.Debug("Begin ReadScheduledTasks ");
            ConnectionInformation dataConnection = DocumentProvider.GetDataConnection(token);

            Select q = new Select("Tasks", "BatchId", "PlanId", "PlanName", "StartTime", "Status", "Duration", "IsAutomatic", "Frequency");
            q.Where.AddOperands( new SQLColumn(q.From, "StartTime"), SQLOperator.GreaterOrEqual, new SQLParameter(DbType.DateTime, from));
            if (to != null)
                q.Where.AddOperands(SQLOperator.And, new SQLColumn(q.From, "StartTime"), SQLOperator.LessOrEqual, new SQLParameter(DbType.DateTime, to));
            if (withStatus != null)
                q.Where.AddOperands(SQLOperator.And, new SQLColumn(q.From, "Status"), SQLOperator.Equal, new SQLConstant(withStatus));
            if (withIds != null)
                q.Where.AddOperands(SQLOperator.And, SQLOperator.GetINOperator(new SQLColumn(q.From, "BatchId"),
                    new SQLList(withIds.Select(id => id.ToString()).ToList())));

            var tasks = new List<TaskItem>();
            ProjectDefinition project = DocumentProvider.GetProject(token);
            using (var reader = SQLQueryExecutor.ExecuteReader(dataConnection, q))
            {
                while (reader.Read())
                {
                    var item =  new TaskItem();
                    item.SessionId = reader.GetGuid(0);
                    item.ProjectId = token.ProjectId;
                    item.ProjectName = project.Name;

                    item.PlanId = reader.GetGuid(1);
                    item.PlanName = reader.GetString(2);
                    item.ExecutedTime = reader.GetDateTime(3);
                    item.Status = (EDataLoadStatus)Enum.Parse(typeof(EDataLoadStatus), reader.GetString(4));
                    item.IsExecutionPlan = true;
                    // Duration is stored as a tick count. A null leaves the item's default.
                    if (!reader.IsDBNull(5))
                        item.Duration = new TimeSpan(reader.GetInt64(5));
                    item.IsAutomatic = reader.GetBoolean(6);
                    item.Frequency = reader.GetString(7);
                    tasks.Add(item);
                }
            }
            Logger.Debug("End ReadScheduledTasks ");
            return tasks;
        }

        /// <summary>
        /// Reads runs from ProcessingMetadata that have no matching row in Tasks. Because of the
        /// left join, those are the runs not created by a schedule. Rows are merged into one item
        /// per batch and plan name.
        /// </summary>
        public List<TaskItem> ReadManualTasks(ComponentToken token, DateTime from, DateTime? to = null, string withStatus = null, List<Guid> withIds = null)
        {
            Logger.Debug("Begin ReadManualTasks ");
            ConnectionInformation dataConnection = DocumentProvider.GetDataConnection(token);
            Select q = new Select("ProcessingMetadata", "BatchId", "Name", "Date", "Status", "PlaneName");
            SQLTable tasks = ((SQLBaseQuery) q).GetTable("Tasks");
            // Left join on BatchId. The IS NULL test on the joined Tasks side below keeps only
            // ProcessingMetadata rows that have no task row.
            q.AddJoin(EJoinType.Left, tasks, new SQLMathExpression(new ISQLOperand[] {new SQLColumn(tasks, "BatchId"), SQLOperator.Equal, new SQLColumn(q.From, "BatchId")}));
            q.Where.AddOperands( new SQLColumn(q.From, "Date"), SQLOperator.GreaterOrEqual, new SQLParameter(DbType.DateTime, from));
            q.Where.AddOperands(SQLOperator.And, new SQLColumn(tasks, "BatchId"), SQLOperator.IsNull);
            if (to != null)
                q.Where.AddOperands(SQLOperator.And, new SQLColumn(q.From, "Date"), SQLOperator.LessOrEqual, new SQLParameter(DbType.DateTime, to));
            if (withStatus != null)
                q.Where.AddOperands(SQLOperator.And, new SQLColumn(q.From, "Status"), SQLOperator.Equal, new SQLConstant(withStatus));
            if (withIds != null)
                q.Where.AddOperands(SQLOperator.And, SQLOperator.GetINOperator(new SQLColumn(q.From, "BatchId"),
                    new SQLList(withIds.Select(id => id.ToString()).ToList())));
            // Ordering by Date makes the first row of each group the earliest, and that row sets
            // the item's ExecutedTime.
            q.AddOrderByColumn("Date");
            var scheduledTasks = new List<TaskItem>();
            // Items are grouped by BatchId, then by plan name. Rows without a plan name share the
            // empty-string key.
            var planIdToInfo = new Dictionary<Guid, Dictionary<string, TaskItem>>();

            ProjectDefinition project = DocumentProvider.GetProject(token);

            using (var reader = SQLQueryExecutor.ExecuteReader(dataConnection, q))
            {
                while (reader.Read())
                {
                    // planId holds column 0, which is the BatchId.
                    var planId = reader.GetGuid(0);
                    Dictionary<string, TaskItem> planNameToInfo;
                    string planName = "";
                    if (!reader.IsDBNull(4) && !string.IsNullOrEmpty(reader.GetString(4)))
                        planName = reader.GetString(4);
                    // A row starts a new item when its batch has no item yet for this plan name.
                    if (!planIdToInfo.TryGetValue(planId, out planNameToInfo) || !planIdToInfo[planId].ContainsKey(planName))
                    {
                        var item = new TaskItem();
                        item.SessionId = planId;
                        item.ProjectId = token.ProjectId;
                        item.ProjectName = project.Name;
                        // A row with a plan name makes an execution-plan item named after the
                        // plan. Otherwise the item takes the row's Name, and later names are
                        // appended to it.
                        if (!reader.IsDBNull(4) && !string.IsNullOrEmpty(reader.GetString(4)))
                        {
                            item.PlanName = reader.GetString(4);

                            item.IsExecutionPlan = true;
                            planName = item.PlanName;
                        }
                        else
                            item.PlanName = reader.GetString(1);
                        item.ExecutedTime = reader.GetDateTime(2);
                        item.Status = EDataLoadStatus.NotStarted;
                        // A null status leaves the item NotStarted.
                        if (!reader.IsDBNull(3))
                            item.Status = (EDataLoadStatus)Enum.Parse(typeof(EDataLoadStatus), reader.GetString(3));
                        item.IsAutomatic = false;
                        item.Frequency = "Manual";
                        scheduledTasks.Add(item);
                        if (!planIdToInfo.ContainsKey(planId))
                        {
                            var d = new Dictionary<string, TaskItem>();
                            planIdToInfo.Add(planId, d);
                        }
                        planIdToInfo[planId].Add(planName, item);
                    }
                    else
                    {
                        // For later rows of a group, an item outside an execution plan grows its
                        // name, for example "Orders" then "Orders, Stock". Failed, Canceled and
                        // Running replace the status, and any other status is skipped, so the last
                        // such row wins. Orders Running, Stock Failed, Prices Running ends as
                        // Running.
                        TaskItem item = planIdToInfo[planId][planName];
                        if (!item.IsExecutionPlan)
                            item.PlanName += ", " + reader.GetString(1);
                        var status = (EDataLoadStatus)Enum.Parse(typeof(EDataLoadStatus), reader.GetString(3));
                        switch (status)
                        {
                            case EDataLoadStatus.Failed:
                            case EDataLoadStatus.Canceled:
                                item.Status = status;
                                break;
                            default:
                                // continue moves on to the next reader row. Nothing follows the
                                // switch, so it acts like break.
                                if (status != EDataLoadStatus.Running)
                                    continue;
                                item.Status = status;
                                break;
                        }
                    }
                }
            }
            Logger.Debug("End ReadManualTasks ");
            return scheduledTasks;
        }
        
        /// <summary>
        /// Finds the next run time at or after time for an interval schedule, anchored on the
        /// schedule's From. The base result comes from TimeIntervalUtils.GetPeriodEnd with the
        /// current culture's first day of week. The cases below replace it for each listed
        /// interval, and any other interval keeps it.
        /// </summary>
        private DateTime GetPeriodEnd(DateTime time, Scheduling scheduling)
        {
            var interval = scheduling.IntervalType;
            var value = scheduling.IntervalValue;
            var from = scheduling.SchedulingInterval.From;
            var to = scheduling.SchedulingInterval.To;
            // Seconds are dropped, so 10:07:45 is treated as 10:07.
            time = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0);
            DateTime nextDate = TimeIntervalUtils.GetPeriodEnd(time, interval, value, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek); // here aligning 
            switch (interval)
            {
                case ETimeInterval.Minute1: 
                {
                    // Outside the daily window, the answer is the window start: the same day when
                    // time is before From, the next day when it is after To.
                    if (new TimeSpan(time.Hour, time.Minute, 0) < new TimeSpan(from.Hour, from.Minute, 0))
                        nextDate = new DateTime(time.Year, time.Month, time.Day, from.Hour, from.Minute, 0);
                    else if (new TimeSpan(time.Hour, time.Minute, 0) > new TimeSpan(to.Hour, to.Minute, 0))
                        nextDate = new DateTime(time.Year, time.Month, time.Day, from.Hour, from.Minute, 0).AddDays(1);
                    else
                    {
                        // Inside the window, the result is the next multiple of value minutes
                        // after the current minute, shifted by From's minute offset. Example:
                        // value 15, From at xx:05, time 10:07 gives offset 5 and next multiple
                        // 10:15. The earlier candidate 10:05 is before 10:07, so the result is
                        // 10:20. At 10:03, the candidate 10:05 is kept.
                        DateTime nullTimeDate = time.AddMinutes(- time.Minute);
                        int offsetFromZero = from.Minute%value;
                        if (value >= time.Minute)
                            nextDate = nullTimeDate.AddMinutes(value);
                        if (value != 0)
                            nextDate = nullTimeDate.AddMinutes(value*(time.Minute/value + 1));

                        DateTime prevDate = nextDate.AddMinutes(-value + offsetFromZero);
                        if (prevDate >= time)
                            nextDate = prevDate;
                        else
                            nextDate = nextDate.AddMinutes( offsetFromZero);
                    }
                    break;
                }
                case ETimeInterval.Hour1:
                {
                    if (new TimeSpan(time.Hour, time.Minute, 0) < new TimeSpan(from.Hour, from.Minute, 0))
                        nextDate = new DateTime(time.Year, time.Month, time.Day, from.Hour, from.Minute, 0);
                    else if (new TimeSpan(time.Hour, time.Minute, 0) > new TimeSpan(to.Hour, to.Minute, 0))
                        nextDate = new DateTime(time.Year, time.Month, time.Day, from.Hour, from.Minute, 0).AddDays(1);
                    else
                    {
                        // Hour schedules round up to the next multiple of value hours counted from
                        // midnight, keeping From's minute. Example: value 3, From minute 30, time
                        // 10:20 gives 3 × (10/3 + 1) = 12 hours, so 12:30. When value is at least
                        // the current hour, midnight plus value hours is used.
                        DateTime nullTimeDate = time.AddHours(-time.Hour).AddMinutes(-time.Minute);
                        if (value >= time.Hour)
                            nullTimeDate = nullTimeDate.AddHours(value);
                        else if (value != 0)
                            nullTimeDate = nullTimeDate.AddHours(value*(time.Hour/value + 1));
                        nextDate = new DateTime(nullTimeDate.Year, nullTimeDate.Month, nullTimeDate.Day, nullTimeDate.Hour, from.Minute, 0);
                    }
                    break;
                }
                case ETimeInterval.Day1:
                {
                    // Counts whole days from From's date to time's date and moves forward to the
                    // next multiple of value, at From's time of day. Example: value 3, From on day
                    // 1, time on day 6 at 14:00 gives 5 days, and 5 % 3 = 2, so one more day gives
                    // day 7 at From's time. When the count is already a multiple, the day is kept,
                    // and a result earlier than time is moved on at the end.
                    DateTime nullTimeDate = time.AddHours(-time.Hour).AddMinutes(-time.Minute);
                    TimeSpan range =
                        nullTimeDate.Subtract(from.AddHours(- from.Hour).AddMinutes(- from.Minute));
                    int x = (int) range.TotalDays%value;
                    DateTime roundDate = time;
                    if (x != 0)
                        roundDate = time.AddDays(value - x);
                    nextDate = new DateTime(roundDate.Year, roundDate.Month, roundDate.Day, from.Hour, from.Minute, 0);
                    break;
                }
                case ETimeInterval.Week1:
                {
                    // Same as Day1, with periods of value × 7 days.
                    DateTime nullTimeDate = time.AddHours(-time.Hour).AddMinutes(-time.Minute);
                    TimeSpan range =
                        nullTimeDate.Subtract(from.AddHours(- from.Hour).AddMinutes(- from.Minute));
                    int x = (int) range.TotalDays%(value*7);
                    DateTime roundDate = time;
                    if (x != 0)
                        roundDate = time.AddDays(value*7 - x);
                    nextDate = new DateTime(roundDate.Year, roundDate.Month, roundDate.Day, from.Hour, from.Minute, 0);
                    break;
                }
                case ETimeInterval.Month1:
                {
                    // Counts calendar months between From and time and moves forward to the next
                    // multiple of value, on From's day of month cut to the month's length. An
                    // anchor on day 31 lands on day 30 in a 30-day month.
                    var monthDiff = time.Year*12 + time.Month - (from.Year*12 + from.Month);
                    var x = monthDiff%(value);
                    DateTime roundDate = time;
                    if (x != 0)
                        roundDate = time.AddMonths(value - x);
                    int days = DateTime.DaysInMonth(roundDate.Year, roundDate.Month);
                    // for having steady selected from month day
                    // for example Select : from 31 may 
                    // result should be from 31 jun, but not 30 jun
                    nextDate = new DateTime(roundDate.Year, roundDate.Month, Math.Min(from.Day, days), from.Hour, from.Minute, 0);
                    break;
                }
                case ETimeInterval.Quarter1:
                {
                    // Quarters are steps of value × 3 months. Example: value 1, From in month 1,
                    // time in month 5 gives a difference of 4, and 4 % 3 = 1, so two more months
                    // give month 7 on From's day.
                    var monthDiff = time.Year*12 + time.Month - (from.Year*12 + from.Month);
                    var x = monthDiff%(value*3);
                    DateTime roundDate = time;
                    if (x != 0)
                        roundDate = time.AddMonths(value*3 - x);
                    int days = DateTime.DaysInMonth(roundDate.Year, roundDate.Month);
                    // for having steady selected from month day
                    // for example Select : from 31 may 
                    // result should be from 31 jun, but not 30 jun
                    nextDate = new DateTime(roundDate.Year, roundDate.Month, Math.Min(from.Day, days), from.Hour, from.Minute, 0);
                    break;
                }
                case ETimeInterval.Year1:
                {
                    // Counts years from From and moves to the next multiple of value, on From's
                    // month, day and time.
                    var yearDiff = time.Year - from.Year;
                    var x = yearDiff%(value);
                    DateTime roundDate = time;
                    if (x != 0)
                        roundDate = time.AddYears(value - x);
                    // Takes the anchor's month and day. An anchor on 29 February falls on 28
                    // February in a year that is not a leap year.
                    nextDate = new DateTime(roundDate.Year, from.Month, Math.Min(from.Day, DateTime.DaysInMonth(roundDate.Year, from.Month)), from.Hour, from.Minute, 0);
                    break;
                }
            }
            
            // A result still before time, such as a Day1 date whose From time of day is earlier
            // than time's, moves forward by one aligned interval.
            if (nextDate < time)
                nextDate = nextDate.AddTicks(TimeIntervalUtils.GetAlignedIntervalTicks(interval, time, value));

            return nextDate;
        }
        
        /// <summary>
        /// Saves the given execution plans and rebuilds future Tasks rows for those whose
        /// scheduling changed, or for all of them when forceSchedule is set. It then registers the
        /// plans with the scheduler. The response carries the earliest minTime of the rebuilt
        /// scheduled plans and the repository's last-modified time of the last plan saved.
        /// </summary>
        public SchedulePlanResponce ScheduleExecutionPlan(ComponentToken token, List<ExecutionPlan> plans, bool forceSchedule = false)
        {
            DateTime now = DateTime.Now;
            Logger.Debug("Begin ScheduleExecutionPlan ");
            Stopwatch s = Stopwatch.StartNew();
           
            // compare with previous or with forceSchedule
            var modified = plans.FindAll(plan => forceSchedule || CheckPlanForModify(token, plan));
            var scheduledTasks = new List<TaskItem>();
            // Stays DateTime.MaxValue when no modified plan is scheduled.
            DateTime untilTime = DateTime.MaxValue;

            DateTime minTime;
            foreach (var plan in modified)
            {
                if (plan.Scheduled)
                {
                    // Generation starts from now, because the delete below removes every future
                    // task of these plans.
                    scheduledTasks.AddRange(GetTasksForPlan(token, now, now, plan, out minTime));
                    untilTime = new DateTime(Math.Min(untilTime.Ticks, minTime.Ticks));
                }
            }

            if (modified.Count > 0)
            {
                ConnectionInformation dataConnection = DocumentProvider.GetDataConnection(token);
                Delete qDelete = new Delete("Tasks");
                // The delete covers only the changed plans, and only affects tasks from now on.
                // Past history is kept, and the changed plans are written again.
                qDelete.Where.AddOperands(SQLOperator.GetINOperator(new SQLColumn(qDelete.From, "PlanId"),
                    new SQLList(modified.Select(plan => plan.Id.ToString()).ToList())),
                    SQLOperator.And,
                    new SQLColumn(qDelete.From, "StartTime"), SQLOperator.GreaterOrEqual, new SQLParameter(now));
                // Modified plans that are no longer scheduled lose their future tasks here and get
                // none back.
                SQLQueryExecutor.ExecuteNonQuery(dataConnection, qDelete);

                WriteTasks(scheduledTasks, dataConnection);
            }

            var repository = DocumentProvider.GetRepository(token);
            DateTime lastModified = DateTime.MinValue;
            // Every given plan is saved, changed or not. lastModified ends as the last plan's
            // time, or DateTime.MinValue for an empty list.
            foreach (var plan in plans)
            {
                repository.SaveDocument(plan, GetCurrentUser(token, false));
                lastModified = repository.GetLastModifiedTime(plan.Id, "ExecutionPlan");
            }   
            if (modified.Count > 0)
            {
                ProjectDefinition project = DocumentProvider.GetProject(token);
                RegisterPlanCommand command = new RegisterPlanCommand{ProjectId = project.ProjectId, ProjectName = project.Name};
                // All given plans are listed in the command, not only the modified ones.
                command.PlanId.AddRange(plans.Select(plan => new Pair<Guid, string>(plan.Id, plan.Name)));
                SendCommand(token, command);
            }
            s.Stop();
            Logger.Debug("End ScheduleExecutionPlan time:" + s.Elapsed);
            return new SchedulePlanResponce(untilTime, lastModified);
        }

        /// <summary>
        /// A plan counts as modified when no stored copy loads, or when its name, Scheduled flag or
        /// Scheduling differ. Other edits do not trigger rescheduling.
        /// </summary>
        private bool CheckPlanForModify(ComponentToken token, ExecutionPlan plan)
        {
            var repository = DocumentProvider.GetRepository(token);
            ExecutionPlan previous;
            var success = repository.TryLoadDocument(plan.Id, plan.Name, out previous);
            if (!success)
                return true;
            if (plan.Name != previous.Name ||
                plan.Scheduled != previous.Scheduled ||
                !plan.Scheduling.Equals(previous.Scheduling))
                return true;
            return false;
        }

        /// <summary>
        /// Passes the action to the scheduler as an ActionCommand. Errors come back from
        /// SendCommand after it logs them.
        /// </summary>
        public void Restart(ComponentToken token, SchedulerServiceAction action)
        {
            ActionCommand command = new ActionCommand(action);
            SendCommand(token, command);
        }

        /// <summary>
        /// Static, so callers without a provider instance can send commands; it reaches the
        /// repository through Current, the latest constructed provider. The repository is fetched
        /// before the try, so a failure there is not logged here. Host and port come from
        /// SolutionConfiguration, and the connection is opened for this one command and closed in
        /// finally.
        /// </summary>
        public static TransportCommand SendCommand(ComponentToken token, TransportCommand command)
        {
            AdapterManagementProxy mp = new AdapterManagementProxy();
            var repository = Current.DocumentProvider.GetRepository(token);
            try
            {
                SolutionConfiguration solutionConfiguration = repository.LoadOrCreateDocument<SolutionConfiguration>();
                SchedulerConfiguration schedulerConfiguration = solutionConfiguration.Scheduler;
                mp.OpenConnection(schedulerConfiguration.Host, schedulerConfiguration.Port);
                return mp.SendCommand(command);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                throw;
            }
            finally
            {
                mp.CloseConnection();
            }
        }

        /// <summary>
        /// Inserts one row into a table of the project's data database (the loaders' rows).
        /// </summary>
        public void InsertRow(ComponentToken token, string tableName, List<ColumnValue> values)
        {
            CreateDataLoad(token).InsertRow(tableName, values);
        }

        /// <summary>
        /// Updates the row of a table of the project's data database whose key column has the key's value.
        /// </summary>
        public void UpdateRow(ComponentToken token, string tableName, List<ColumnValue> values, ColumnValue key)
        {
            CreateDataLoad(token).UpdateRow(tableName, values, key);
        }

        /// <summary>
        /// A new DirectAccessDataLoad is made for each call, over the project's data connection and
        /// with the project's tenant id.
        /// </summary>
        private IxbeDor.Insight.DashboardServer.Common.DirectAccessDataLoad CreateDataLoad(ComponentToken token)
        {
            ProjectDefinition project = DocumentProvider.GetProject(token);
            return new IxbeDor.Insight.DashboardServer.Common.DirectAccessDataLoad(DocumentProvider.GetDataConnection(token), project, project.TenantId, false);
        }

        /// <summary>
        /// Sends one command to the scheduler at the configuration's host and port, on a
        /// connection opened for it and always closed.
        /// </summary>
        public static TransportCommand SendCommand(SchedulerConfiguration configuration, TransportCommand command)
        {
            AdapterManagementProxy mp = new AdapterManagementProxy();
            try
            {
                mp.OpenConnection(configuration.Host, configuration.Port);
                return mp.SendCommand(command);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                throw;
            }
            finally
            {
                mp.CloseConnection();
            }
        }

        /// <summary>
        /// The scheduler puts the log entries into the returned command of the same type. A reply
        /// of another type makes the cast throw.
        /// </summary>
        public List<LogItem> GetSchedulerLog(ComponentToken token)
        {
            Logger.Debug("Begin GetSchedulerLog ");
            GetLog command = (GetLog)SendCommand(token, new GetLog());
            Logger.Debug("End GetSchedulerLog ");
            return command.Logs;
        }

        /// <summary>
        /// Sends the old and new password with the login to the scheduler. Exceptions reach the
        /// caller.
        /// </summary>
        public void ChangePassword(ComponentToken token, string oldPassword, string newPassword, string user)
        {
            Logger.Debug("Begin ChangePassword ");
            ChangePasswordCommand command =  new ChangePasswordCommand(oldPassword, newPassword, user);
            SendCommand(token, command);
            Logger.Debug("End ChangePassword ");
        }

        /// <summary>
        /// Removes every Tasks row of the plan, past and future, before telling the scheduler. If
        /// the command then fails, the rows are already gone.
        /// </summary>
        public void DeleteExecutionPlan(ComponentToken token, IxbeDor.Insight.Common.RepositoryInterfaces.DocumentDescriptor descriptor)
        {
            Logger.Debug("Begin DeleteExecutionPlan ");
            ConnectionInformation dataConnection = DocumentProvider.GetDataConnection(token);
            Delete qDelete = new Delete("Tasks");
            qDelete.Where.AddOperands(new SQLColumn(qDelete.From, "PlanId"), SQLOperator.Equal, new SQLConstant(descriptor.Id));
            SQLQueryExecutor.ExecuteNonQuery(dataConnection, qDelete);

            SendCommand(token, new DeletePlanCommand(descriptor.Id));
            Logger.Debug("End DeleteExecutionPlan ");
        }

        // change scheduler password for all user projects that have the same scheduler configuration
        public void ChangePassword(Guid sessionId, List<KeyValuePair<InsightUser, string>> users)
        {
            // if we try to do this on session creation, we`ll receive exception (session longing is not created yet).
            if (users.Count > 0)
            {
                // Runs on a new thread so the caller returns at once. Errors are logged, not
                // returned.
                var thread = new Thread(
                    () =>
                    {
                        IxbeDor.Insight.InsightDataBaseManager.Session session = GetSession(sessionId);
                        // Each host and port is handled once, even when several projects share a
                        // scheduler. The port is recorded before any attempt, so a scheduler where
                        // every attempt failed is not tried again for later projects.
                        Dictionary<string, HashSet<int>> hostToPort = new Dictionary<string, HashSet<int>>();

                        foreach (var project in session.User.Projects)
                        {
                            try
                            {
                                ComponentToken componentToken = new ComponentToken(sessionId, project.Id);

                                var repository = DocumentProvider.GetRepository(componentToken);

                                SolutionConfiguration solutionConfiguration = repository.LoadOrCreateDocument<SolutionConfiguration>();
                                SchedulerConfiguration schedulerConfiguraion = solutionConfiguration.Scheduler;
                                HashSet<int> ports = hostToPort.GetOrAdd(schedulerConfiguraion.Host, () => new HashSet<int>());
                                if (!ports.Contains(schedulerConfiguraion.Port))
                                {
                                    ports.Add(schedulerConfiguraion.Port);
                                    foreach (var user in users)
                                    {
                                        // Users are tried in order. One with a non-empty password
                                        // that differs from its value is sent, with the value as
                                        // the old password. The first success ends the loop, so at
                                        // most one user per scheduler is changed.
                                        if (!string.IsNullOrEmpty(user.Key.Password) && user.Key.Password != user.Value)
                                        {
                                            try
                                            {
                                                ChangePassword(componentToken, user.Value, user.Key.Password, user.Key.Login);
                                                break;
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Error(string.Format("Couldn't change scheduler password for project '{0}'.", project.Name), ex);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(string.Format("Couldn't change scheduler password for project '{0}'.", project.Name), ex);
                            }
                        }
                    });
                thread.Start();
            }
        }

        /// <summary>
        /// Schedules documents of any schedulable kind: execution plans as above, and the others
        /// (report schedules, alert distributions) are registered with the project's scheduler.
        /// </summary>
        public SchedulePlanResponce ScheduleExecutionPlan(ComponentToken token, List<IIdentifiable> plans, bool forceSchedule = false)
        {
            // Execution plans go through the list overload, with its saving and table work. The
            // other documents are only registered here and are not saved. The response reflects
            // the execution plans alone.
            var response = ScheduleExecutionPlan(token, plans.OfType<ExecutionPlan>().ToList(), forceSchedule);
            var others = plans.Where(plan => !(plan is ExecutionPlan)).ToList();
            if (others.Count > 0)
            {
                ProjectDefinition project = DocumentProvider.GetProject(token);
                RegisterPlanCommand command = new RegisterPlanCommand { ProjectId = project.ProjectId, ProjectName = project.Name };
                command.PlanId.AddRange(others.Select(plan => new Pair<Guid, string>(plan.Id, plan.Name)));
                SendCommand(token, command);
            }
            return response;
        }

        /// <summary>
        /// Tells the project's scheduler to drop the project's plans of the given type.
        /// </summary>
        public void DeleteProjectPlans(Guid sessionId, ProjectDefinition project, SchedulerPlanType planType)
        {
            Logger.Debug("Begin DeleteProjectPlans ");
            var command = new DeleteProjectPlansCommand
            {
                ProjectId = project.ProjectId,
                ProjectName = project.Name,
                PlanType = planType,
                TenantId = project.TenantId
            };
            // The token is built from the session and the project, and the static SendCommand
            // resolves its repository through Current.
            SendCommand(new ComponentToken(sessionId, project.ProjectId), command);
            Logger.Debug("End DeleteProjectPlans ");
        }

        /// <summary>
        /// Password changes as the login service reports them (user, new password, salt, login):
        /// each scheduler of the session user's projects is told once, on a worker thread.
        /// </summary>
        public void ChangePassword(Guid sessionId, List<Tuple<InsightUser, string, string, string>> users)
        {
            if (users.Count > 0)
            {
                var thread = new Thread(
                    () =>
                    {
                        IxbeDor.Insight.InsightDataBaseManager.Session session = GetSession(sessionId);
                        Dictionary<string, HashSet<int>> hostToPort = new Dictionary<string, HashSet<int>>();
                        foreach (var project in session.User.Projects)
                        {
                            try
                            {
                                ComponentToken componentToken = new ComponentToken(sessionId, project.Id);
                                SchedulerConfiguration schedulerConfiguraion = DocumentProvider.GetRepository(componentToken).LoadOrCreateDocument<SolutionConfiguration>().Scheduler;
                                HashSet<int> ports = hostToPort.GetOrAdd(schedulerConfiguraion.Host, () => new HashSet<int>());
                                // HashSet.Add returns false for a port already seen, so each
                                // scheduler gets the users once. The commands go out with no old
                                // password, Item2 as the new password and Item4 as the login. A
                                // failing command ends that project's loop through the catch, and
                                // because the port is already recorded, later projects on the same
                                // scheduler are not tried.
                                if (ports.Add(schedulerConfiguraion.Port))
                                {
                                    foreach (var user in users)
                                    {
                                        ChangePassword(componentToken, null, user.Item2, user.Item4);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(string.Format("Couldn't change scheduler password for project '{0}'.", project.Name), ex);
                            }
                        }
                    });
                thread.Start();
            }
        }

        /// <summary>
        /// The project's scheduled tasks as GetScheduledTasks(token, now) makes them, marked as the
        /// tenant's (the scheduler keeps a tenant's processes apart by it).
        /// </summary>
        public List<TaskItem> GetScheduledTasks(ComponentToken token, DateTime now, string tenantId)
        {
            // Tenant marking is applied to the list that the two-argument overload returns.
            return WithTenant(GetScheduledTasks(token, now), tenantId);
        }

        /// <summary>
        /// Scheduled tasks of the project whose execution plan the user may see; no from reads from
        /// the earliest date; marked as the tenant's when one is given.
        /// </summary>
        public List<TaskItem> ReadScheduledTasks(ComponentToken token, User user, DateTime? from, DateTime? to, string withStatus = null, List<Guid> withIds = null, bool flag = false, string tenantId = null)
        {
            // flag: its meaning is not told by any caller (DataService passes true); handed on unused.
            Dictionary<Guid, ExecutionPlan> plans = DocumentProvider.GetRepository(token).GetAllDocuments<ExecutionPlan>().ToDictionary(plan => plan.Id);
            // taskPlan is shared by the filter lambda and reset by each TryGetValue. A task whose
            // plan is no longer stored is checked with a null owner.
            ExecutionPlan taskPlan;
            // SqlDateTime.MinValue is the earliest value SQL Server's datetime type accepts, so a
            // missing from reads all rows without going out of the column's range.
            List<TaskItem> tasks = ReadScheduledTasks(token, from ?? SqlDateTime.MinValue.Value, to, withStatus, withIds)
                .Where(task => user.GetRight(token.ProjectId, task.PlanId, plans.TryGetValue(task.PlanId, out taskPlan) ? taskPlan.OwnerId : null).CheckRight())
                .ToList();
            return tenantId != null ? WithTenant(tasks, tenantId) : tasks;
        }

        /// <summary>
        /// Manual runs as ReadManualTasks reads them; no from reads from the earliest date.
        /// </summary>
        public List<TaskItem> ReadManualTasks(ComponentToken token, DateTime? from, DateTime? to, string withStatus = null, List<Guid> withIds = null)
        {
            return ReadManualTasks(token, from ?? SqlDateTime.MinValue.Value, to, withStatus, withIds);
        }

        /// <summary>
        /// The project's failed data loads, scheduled and manual, of any date, marked as the tenant's
        /// (for the scheduler of a high-availability setup to take up).
        /// </summary>
        public List<TaskItem> FindFailedDataloadForHAMode(ComponentToken token, string tenantId)
        {
            string failed = EDataLoadStatus.Failed.ToString();
            // Scheduled failures come first in the list, then manual ones. ReadManualTasks merges
            // only failed rows here, so each manual item's status stays Failed.
            List<TaskItem> tasks = ReadScheduledTasks(token, SqlDateTime.MinValue.Value, null, failed);
            tasks.AddRange(ReadManualTasks(token, SqlDateTime.MinValue.Value, null, failed));
            return WithTenant(tasks, tenantId);
        }

        /// <summary>
        /// Schedules the plans as ScheduleExecutionPlan(token, plans, forceSchedule) does.
        /// </summary>
        public SchedulePlanResponce ScheduleExecutionPlan(ComponentToken token, List<IIdentifiable> plans, bool forceSchedule, bool flag)
        {
            // flag: its meaning is not told by its one caller (ProjectProvider's import passes true); handed on unused.
            return ScheduleExecutionPlan(token, plans, forceSchedule);
        }

        /// <summary>
        /// Changes the items in place and returns the same list.
        /// </summary>
        private static List<TaskItem> WithTenant(List<TaskItem> tasks, string tenantId)
        {
            tasks.ForEach(task => task.TenantId = tenantId);
            return tasks;
        }
    }
}
