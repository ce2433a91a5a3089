/*
 * Start builds the process manager (in the high-availability main role, a RemoteProcessManager
 * wrapping the local one), hooks OnExecutionComplete, opens the listening stub and starts the
 * timers. SendCommand dispatches each incoming command by its type, either to the process manager,
 * to the data access helper or to the registered-task list. Registered tasks wait in
 * _registeredTasks until the execution timer finds their ExecutedTime reached, and each one is
 * taken out of the list when it is started. Stop undoes Start in reverse order and writes the
 * OffLine state last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using IxbeDor.Insight.CommLib;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using log4net;

namespace IxbeDor.Insight.Scheduler
{
    /// <summary>
    /// Listens on the scheduler port (AdapterManagementStub) and answers the commands sent there:
    /// starts the tasks it is sent or has registered, reports and stops running ones, and serves
    /// data-source requests. With high availability on, it keeps its row in the Schedulers table;
    /// the main scheduler hands tasks to the loaders listed there, a data loader reports its
    /// finished tasks back to the main scheduler.
    /// </summary>
    internal class Scheduler : IAdapterManager
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(Scheduler));

        private const string SchedulersTable = "Schedulers";
        private const string ServerLogTable = "ServerLog";

        private readonly ISchedulerParameters _parameters;
        private readonly ConnectionInformation _masterConnection;
        private readonly ESchedulerRole _role;
        private readonly bool _highAvailability;
        private readonly DataAccessServiceHelper _dataAccess;
        /// <summary>
        /// Tasks waiting for their ExecutedTime. The list is locked on itself in RegisterTasks,
        /// RemoveTasks and StartDueTasks, because timer callbacks and commands from the stub reach
        /// it on different threads.
        /// </summary>
        private readonly List<TaskItem> _registeredTasks = new List<TaskItem>();
        /// <summary>
        /// Set in Start: the local ProcessManager, or a RemoteProcessManager around it.
        /// </summary>
        private IProcessManager _processManager;
        private AdapterManagementStub _stub;
        private Timer _executionTimer;
        private Timer _heartbeatTimer;

        public Scheduler(ISchedulerParameters parameters, ConnectionInformation masterConnection, ESchedulerRole role, bool highAvailability)
        {
            _parameters = parameters;
            _masterConnection = masterConnection;
            _role = role;
            // High availability needs the master database for the Schedulers table, so it stays
            // off without a master connection, whatever the setting says.
            _highAvailability = highAvailability && masterConnection != null;
            // Serves the data-source commands in SendCommand (test connection, tables, schemas,
            // queries).
            _dataAccess = new DataAccessServiceHelper(
                new FileStorageManager(new FilePathSettings(string.Empty, string.Empty), EStorageContainerType.DataSourceFile));
        }

        /// <summary>
        /// The id under which a scheduler is listed in the Schedulers table: machine and port.
        /// </summary>
        public static string GetSchedulerId(ISchedulerParameters parameters)
        {
            // For example, machine "srv1" on port 8080 gives the id "srv1:8080".
            return parameters.GetMachineName() + ":" + parameters.GetSchedulerPort();
        }

        public void Start()
        {
            // The local manager is always created and logs to the master database; in the
            // high-availability main role it is wrapped rather than replaced.
            IProcessManager local = new ProcessManager(_masterConnection);
            if (_highAvailability)
            {
                // Written before the loaders are read, so the main scheduler finds itself listed.
                WriteSchedulerState(ESchedulerState.OnLine);
            }

            // Only a main scheduler with high availability uses RemoteProcessManager; data loaders
            // and schedulers without high availability run tasks locally.
            _processManager = _highAvailability && _role == ESchedulerRole.Main
                ? new RemoteProcessManager(local, _masterConnection, _parameters)
                : local;
            // Hooked before the stub listens, so tasks started by incoming commands also report
            // their completion.
            _processManager.ExecutionCompleteAction = OnExecutionComplete;

            int port = _parameters.GetSchedulerPort();
            _stub = new AdapterManagementStub(this);
            // From here on, the stub can call SendCommand.
            _stub.StartListening(port);
            _log.Info($"Scheduler {GetSchedulerId(_parameters)} listens on port {port}");

            var interval = GetExecutionInterval();
            // The first check for due tasks comes one interval after Start, not at once.
            _executionTimer = new Timer(state => StartDueTasks(), null, interval, interval);
            if (_highAvailability)
            {
                var haInterval = _parameters.GetHACheckInterval();
                // Each beat rewrites this scheduler's row with a new CurrentTime.
                _heartbeatTimer = new Timer(state => WriteSchedulerState(ESchedulerState.OnLine), null, haInterval, haInterval);
            }
        }

        public void Stop()
        {
            // The timers go first, so no task starts and no heartbeat runs while the scheduler
            // shuts down; the OffLine row is written last.
            _executionTimer?.Dispose();
            _heartbeatTimer?.Dispose();
            _stub?.StopListening();
            // Kills the running tasks.
            _processManager?.Stop();
            if (_highAvailability)
            {
                WriteSchedulerState(ESchedulerState.OffLine);
            }
        }

        public TransportCommand SendCommand(TransportCommand command)
        {
            _log.Debug("Command " + command.GetType().Name);
            switch (command)
            {
                case RemoteTaskItem remoteTask:
                    return _processManager.StartRemoteProcess(Prepare(remoteTask.Item));
                case TaskItem task:
                    return _processManager.StartProcess(Prepare(task));
                case RegisterTaskCommand register:
                    RegisterTasks(register);
                    return new EmptyResponce();
                case ExecutionCompleteCommand complete:
                    return _processManager.ExecutionComplete(complete);
                case StopCommand stop:
                    // With All set, every task is killed; otherwise the killed tasks of each id
                    // are joined into one list. The command itself is filled in and sent back.
                    stop.StoppedTasks = stop.All
                        ? _processManager.KillAll()
                        : stop.Ids.SelectMany(id => _processManager.StopProcess(id)).ToList();
                    return stop;
                case GetProcessedTasks processed:
                    // Only processes that carry a TaskItem are listed, each paired with its
                    // session id.
                    processed.Tasks = _processManager.GetStartedProcesses(processed.ProjectName, processed.TenantId)
                        .Where(info => info.TaskItem != null)
                        .Select(info => new Pair<Guid, TaskItem>(info.TaskItem.SessionId, info.TaskItem))
                        .ToList();
                    return processed;
                case ChangePasswordCommand changePassword:
                    (_processManager as RemoteProcessManager)?.ChangePassword(changePassword);
                    return new EmptyResponce();
                case TestConnectionCommand _:
                    // Each data-source command is passed whole to the helper, which builds the
                    // response.
                    return _dataAccess.TestConnection(command);
                case GetTableFields _:
                    return _dataAccess.GetTableFields(command);
                case GetTableRecords _:
                    return _dataAccess.GetTableRecords(command);
                case GetTableNames _:
                    return _dataAccess.GetTableNames(command);
                case GetDatabaseSize _:
                    return _dataAccess.GetDatabaseSize(command);
                case GetSchemas _:
                    return _dataAccess.GetSchemas(command);
                case ExecuteQueryCommand _:
                    return _dataAccess.ExecuteQuery(command);
                case RegisterPlanCommand registerPlan:
                    // The service has rewritten the plans' tasks: the ones registered before are stale.
                    RemoveTasks(task => registerPlan.PlanId.Any(plan => plan.First == task.PlanId));
                    return new EmptyResponce();
                case DeletePlanCommand deletePlan:
                    RemoveTasks(task => task.PlanId == deletePlan.PlanId);
                    return new EmptyResponce();
                case DeleteProjectPlansCommand deleteProject:
                    // PlanType All removes every registered task of the project; ExecutionPlan
                    // removes only the tasks flagged IsExecutionPlan; any other type removes none.
                    RemoveTasks(task => task.ProjectId == deleteProject.ProjectId && (deleteProject.PlanType == SchedulerPlanType.All
                        || (deleteProject.PlanType == SchedulerPlanType.ExecutionPlan && task.IsExecutionPlan)));
                    return new EmptyResponce();
                case ActionCommand action:
                    // Stop holds the registered tasks (running ones go on); the other actions start the due ones now.
                    _executionTimer?.Change(action.Action == SchedulerServiceAction.Stop ? Timeout.InfiniteTimeSpan : TimeSpan.Zero, GetExecutionInterval());
                    return new EmptyResponce();
                case GetLog getLog:
                    getLog.Logs = ReadLog();
                    return getLog;
                default:
                    // An unknown command is answered with an error response instead of an
                    // exception.
                    return new ExceptionResponse("Unknown scheduler command: " + command.GetType().Name);
            }
        }

        /// <summary>
        /// Fills what the sender may leave out: the session id from the job settings, the data-load
        /// program from the ServerPath setting, and the master database where the task logs.
        /// </summary>
        private TaskItem Prepare(TaskItem item)
        {
            // Guid.Empty means the sender left the session id unset.
            if (item.SessionId == Guid.Empty)
            {
                item.SessionId = item.Settings.SessionId;
            }
            if (string.IsNullOrEmpty(item.ProjectName))
            {
                item.ProjectName = item.Settings.ProjectName;
            }
            if (string.IsNullOrEmpty(item.ExecutePath))
            {
                // Read from the settings manager that SchedulerDispatcher registers at start-up.
                item.ExecutePath = GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("ServerPath");
            }
            // A master database already named in the task's settings is kept.
            if (item.Settings.MasterConnectionString == null)
            {
                item.Settings.MasterConnectionString = _masterConnection;
            }
            return item;
        }

        /// <summary>
        /// The tasks registered for a project replace the ones registered for it before; each is
        /// started once its ExecutedTime has come.
        /// </summary>
        private void RegisterTasks(RegisterTaskCommand register)
        {
            lock (_registeredTasks)
            {
                // The project's earlier tasks are removed even when Items is null, so an empty
                // registration unregisters the whole project.
                _registeredTasks.RemoveAll(task => task.ProjectId == register.ProjectId);
                foreach (var task in register.Items ?? new List<TaskItem>())
                {
                    // ProjectId is taken from the command, so the next registration and
                    // DeleteProjectPlansCommand match these tasks.
                    task.ProjectId = register.ProjectId;
                    if (string.IsNullOrEmpty(task.ProjectName))
                    {
                        task.ProjectName = register.Name;
                    }
                    _registeredTasks.Add(task);
                }
                _log.Info($"{register.Items?.Count ?? 0} tasks registered for project '{register.Name}'");
            }
        }

        private void RemoveTasks(Predicate<TaskItem> match)
        {
            lock (_registeredTasks)
            {
                // RemoveAll returns the number removed, and that number is logged.
                _log.Info($"{_registeredTasks.RemoveAll(match)} registered tasks removed");
            }
        }

        /// <summary>
        /// The ServerLog rows of the master database, where the tasks' ends are written (none without it).
        /// </summary>
        private List<LogItem> ReadLog()
        {
            var logs = new List<LogItem>();
            // Without a master database, the result is an empty list.
            if (_masterConnection == null)
            {
                return logs;
            }
            // Reads every row, unfiltered and unordered; the column order fixes the indices 0-6
            // used below.
            var query = new SqlSelect(ServerLogTable, "Pid", "Date", "Level", "ShortDescription", "Description", "InformationType", "Information");
            using (var reader = SqlQueryExecutor.ExecuteReader(_masterConnection, query))
            {
                while (reader.Read())
                {
                    logs.Add(new LogItem
                    {
                        Pid = new Guid(reader.GetValue(0).ToString()),
                        Time = reader.GetDateTime(1),
                        Level = (EMessageLevel)Enum.Parse(typeof(EMessageLevel), reader.GetValue(2).ToString()),
                        ShortDescription = reader.GetString(3, null),
                        Description = reader.GetString(4, null),
                        AdditionInformationType = (EAdditionInfoType)Enum.Parse(typeof(EAdditionInfoType), reader.GetString(5, EAdditionInfoType.None.ToString())),
                        AdditionInformation = reader.GetString(6, null)
                    });
                }
            }
            return logs;
        }

        private void StartDueTasks()
        {
            List<TaskItem> due;
            // One reading of the clock serves all tasks, so every task due at that moment is taken
            // in the same pass.
            var now = DateTime.Now;
            lock (_registeredTasks)
            {
                due = _registeredTasks.Where(task => task.ExecutedTime <= now).ToList();
                // Due tasks leave the list before they start, so each registered task starts at
                // most once; a task whose start fails is logged and not put back.
                _registeredTasks.RemoveAll(due.Contains);
            }

            foreach (var task in due)
            {
                try
                {
                    // A new session id is written into the settings as well, so the task and its
                    // settings carry the same id.
                    if (task.SessionId == Guid.Empty)
                    {
                        task.SessionId = Guid.NewGuid();
                        task.Settings.SessionId = task.SessionId;
                    }
                    _processManager.StartProcess(Prepare(task));
                }
                catch (Exception ex)
                {
                    _log.Error($"Can't start the task '{task.PlanName}' of project '{task.ProjectName}'", ex);
                }
            }
        }

        private TimeSpan GetExecutionInterval()
        {
            TimeSpan interval;
            // For example, "00:05:00" gives five minutes; text that doesn't parse, or a zero or
            // negative span, gives one minute.
            return TimeSpan.TryParse(_parameters.GetExecutionInterval(), out interval) && interval > TimeSpan.Zero
                ? interval
                : TimeSpan.FromMinutes(1);
        }

        private void OnExecutionComplete(ProcessInfo info)
        {
            _log.Info($"Task {info.TaskId} of project '{info.ProjectName}' completed with exit code {info.ExitCode}");
            // Only a data loader with high availability reports to the main scheduler; otherwise
            // the completion is just logged.
            if (_highAvailability && _role == ESchedulerRole.DataLoader)
            {
                ReportToMainScheduler(info);
            }
        }

        /// <summary>
        /// A data loader tells the main scheduler (admin properties HAMainSchedulerHost and
        /// HAMainSchedulerPort) that a task it was sent has ended.
        /// </summary>
        private void ReportToMainScheduler(ProcessInfo info)
        {
            try
            {
                // The main scheduler's address is read from the master database at each report.
                var host = PropertyManager.GetProperty("HAMainSchedulerHost", _masterConnection);
                // A missing or non-numeric port throws here and is logged below.
                var port = int.Parse(PropertyManager.GetProperty("HAMainSchedulerPort", _masterConnection));
                var command = new ExecutionCompleteCommand(_parameters.GetMachineName(), _parameters.GetSchedulerPort(),
                    info.TaskId, info.ProjectName, info.TenantId, info.ExitCode)
                {
                    Id = GetSchedulerId(_parameters),
                    IsProcessFailed = info.IsFailed
                };
                // One connection per report, closed after the command is sent.
                using (var proxy = new AdapterManagementProxy(host, port))
                {
                    proxy.SendCommandAndCloseConnection(command);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Can't report task {info.TaskId} to the main scheduler", ex);
            }
        }

        /// <summary>
        /// Replaces this scheduler's row in the Schedulers table: id, host, port, role, tenant,
        /// the current time and the state.
        /// </summary>
        private void WriteSchedulerState(ESchedulerState state)
        {
            // Errors are logged, not thrown, so Start, Stop and the heartbeat timer go on.
            try
            {
                var id = GetSchedulerId(_parameters);
                // Deleting the row by id and then inserting it replaces this scheduler's row,
                // leaving one row per id.
                var delete = new SqlDelete(SchedulersTable);
                delete.Where.Items.Add(new SqlColumn(delete.From, "Id", DbType.String), SqlOperator.Equal, new SqlParam(DbType.String, id));
                SqlQueryExecutor.ExecuteNonQuery(_masterConnection, delete);

                var insert = new SqlInsert(SchedulersTable, "Id", "Host", "Port", "Mode", "TenantId", "CurrentTime", "State");
                insert.AddValue(new SqlParam(DbType.String, id));
                insert.AddValue(new SqlParam(DbType.String, _parameters.GetMachineName()));
                insert.AddValue(new SqlParam(DbType.Int32, _parameters.GetSchedulerPort()));
                // The Mode column holds the role's name.
                insert.AddValue(new SqlParam(DbType.String, _role.ToString()));
                // A null tenant is stored as an empty string.
                insert.AddValue(new SqlParam(DbType.String, _parameters.GetTenantId() ?? string.Empty));
                insert.AddValue(new SqlParam(DbType.DateTime, DateTime.Now));
                insert.AddValue(new SqlParam(DbType.String, state.ToString()));
                SqlQueryExecutor.ExecuteNonQuery(_masterConnection, insert);
            }
            catch (Exception ex)
            {
                _log.Error("Can't write the scheduler state", ex);
            }
        }
    }
}
