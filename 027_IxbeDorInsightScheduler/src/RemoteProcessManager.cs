/*
 * Spreads scheduled tasks across the scheduler instances that the database lists as online, and
 * runs them in-process when no other instance is picked or a send fails. ReadLoadersList refreshes
 * the shared loader list from the Schedulers table and probes each remote endpoint. StartProcess
 * picks a loader, while StartRemoteProcess and ExecutionComplete serve the other side of that
 * exchange. Stop, kill and query calls fan out to the local manager and every remote link, merging
 * what they return. Failures raise a counter that CheckForFailedDataLoads counts back down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using log4net;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.CommLib;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.Common;
using System.Threading;

namespace IxbeDor.Insight.Scheduler
{
    internal class RemoteProcessManager : IProcessManager
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(RemoteProcessManager));

        private readonly IProcessManager _localProcess;
        private readonly ConnectionInformation _information;
        private readonly ISchedulerParameters _parameters;
        /// <summary>
        /// Holds every scheduler row that passed the last refresh, including this instance's own
        /// row, which keeps a null Link and marks local execution; guarded by _lockSlim.
        /// </summary>
        private readonly List<RemoteLoader> _loaders = new List<RemoteLoader>();
        private readonly object _lockSlim = new object();

        /// <summary>
        /// Each failure adds 3 and each true result of CheckForFailedDataLoads takes 1 away.
        /// </summary>
        private int _failedLoadCheckCount;    

        public RemoteProcessManager(IProcessManager localProcess, ConnectionInformation information, 
            ISchedulerParameters parameters)
        {
            _localProcess = localProcess;
            // Hooks the local manager's completions so that failed runs also raise the failure
            // counter before the caller's handler sees them.
            _localProcess.ExecutionCompleteAction = CompleteAction;
            _information = information;
            _parameters = parameters;

            ReadLoadersList();
            // Seeds the counter, so the first three calls to CheckForFailedDataLoads after
            // start-up report true.
            AddFailedLoadCheck();          
        }

        private void ReadLoadersList()
        {                             
            // Only rows whose State is OnLine and whose CurrentTime is no more than 300 seconds
            // behind the database clock count as live loaders.
            var query = new SqlSelect("Schedulers", new[] { "Id", "Host", "Port", "Mode", "TenantId", "CurrentTime" });
            query.Where.Items.Add(
                new SqlColumn(query.From, "State", System.Data.DbType.Object, true),
                SqlOperator.Equal,
                new SqlConstant(ESchedulerState.OnLine.ToString()),
                SqlOperator.And,
                new SqlColumn(query.From, "CurrentTime", System.Data.DbType.Object, true),
                SqlOperator.GreaterOrEqual,
                QueryUtils.SQlTimeMinusSeconds(300));

            lock (_lockSlim)
            {
                var sw = Stopwatch.StartNew();

                using (var reader = SqlQueryExecutor.ExecuteReader(_information, query))
                {
                    var ids = new HashSet<string>();
                    // Snapshot of the known loaders keyed by Id, taken before the loop, so lookups
                    // see the list as it was when the refresh began.
                    var dict = _loaders.ToDictionary(loader => loader.Id);
                    while (reader.Read())
                    {
                        var id = reader.GetString(0);

                        if (!dict.TryGetValue(id, out var rl))
                        {
                            var host = reader.GetString(1);
                            var port = reader.GetInt32(2);
                            var tenantOrProject =  reader.GetString(4, "");
                            var currentTime = reader.GetDateTime(5);
                            var item = new RemoteLoader(id, host, port, currentTime)
                            {
                                TenantOrProject = tenantOrProject
                            };

                            // The row for this scheduler gets no Link and is never probed, so it
                            // always stays in the list while it is in the query result.
                            if (id != Scheduler.GetSchedulerId(_parameters))
                            {
                                var taskInfo = string.IsNullOrEmpty(tenantOrProject) ? "" : $" for {tenantOrProject}";
                                _log.Debug($"{item.Host}:{item.Port} {taskInfo}");
                                try
                                {
                                    item.Link = new AdapterManagementProxy(host, port);
                                    // An open-then-close round trip is the reachability test, and
                                    // an unreachable new loader is skipped without being added.
                                    item.Link.OpenConnection();
                                    item.Link.CloseConnection();
                                }
                                catch(Exception ex)
                                {
                                    AddFailedLoadCheck();
                                    _log.Warn($"Can`t connect to the loader. Host={host} port={port}", ex);
                                    continue;
                                }
                            }
                            _loaders.Add(item);
                        }
                        else
                        {
                            if (rl.Link != null)
                            {
                                try
                                {
                                    // Known remote loaders are probed again on every refresh, and
                                    // one that fails is dropped even though its row is still
                                    // online.
                                    rl.Link.OpenConnection();
                                    rl.Link.CloseConnection();
                                }
                                catch(Exception ex)
                                {
                                    AddFailedLoadCheck();
                                    _log.Warn($"Can`t connect to the loader. Host={rl.Host} port={rl.Port}", ex);
                                    _loaders.RemoveAll(loader => loader.Id == id);
                                }
                            }
                        }
                        ids.Add(id);
                    }

                    // Iterates a copy because entries are removed from _loaders inside the loop.
                    foreach (var loader in _loaders.ToArray())
                    {
                        if (!ids.Contains(loader.Id))
                        {
                            AddFailedLoadCheck();
                            _log.Info($"Loader at {loader.Host}: {loader.Port} is not responding.");
                            // Tasks still tracked for a vanished loader are only logged here and
                            // are not requeued.
                            if (loader.ExecutedTasks.Any())
                            {
                                var executed = "Perhaps the following tasks were not completed:" + Environment.NewLine +
                                    string.Join(Environment.NewLine, loader.ExecutedTasks
                                    .Select(item => $"Project name={item?.ProjectName} Plan Name={item?.PlanName} Is Automatic={item?.IsAutomatic} From={item?.DataloadInterval?.From} To={item?.DataloadInterval?.To}"));
                                _log.Info(executed);
                            }
                            _loaders.RemoveAll(remoteLoader => remoteLoader.Id == loader.Id);                       
                        }
                    }
                }

                _log.Info($"Read the loaders list in {sw.Elapsed}");
            }   
        }        


        public IProcessManager LocalProcess => _localProcess;

        public Action<ProcessInfo> ExecutionCompleteAction { get; set; }

        void CompleteAction(ProcessInfo processInfo)
        {
            // A handler must be set before any local process completes; otherwise this throws
            // instead of forwarding.
            if (ExecutionCompleteAction == null)
            {
                throw new ArgumentNullException(nameof(processInfo));
            }
            if (processInfo.IsFailed)
            {
                AddFailedLoadCheck();
            }           

            ExecutionCompleteAction?.Invoke(processInfo);   
        }

        public List<ProcessInfo> GetStartedProcesses(string projectName = null, string tenantId = null)
        {
            return Exec(
                () => _localProcess.GetStartedProcesses(projectName, tenantId),
                loader => (loader.Link.SendCommandAndCloseConnection(new GetProcessedTasks(projectName, tenantId)) as GetProcessedTasks)
                           .Tasks
                           .Select(pair => new ProcessInfo(null, pair.Second.ProjectName, pair.Second)).ToList());
        }


        public CurrentTimeResponse StartProcess(TaskItem item)
        {
            // Refreshes the list before every dispatch; the call takes _lockSlim itself, so it
            // stays outside the lock below.
            ReadLoadersList();
            RemoteLoader loader;
            CurrentTimeResponse result;
            lock (_lockSlim)
            {
                // Example: with loader A for tenant T holding 2 tasks and loader B with no tenant
                // holding 0, a task for T can only go to A. B would be picked only if no loader
                // matched T.
                var key = !string.IsNullOrEmpty(item.TenantId) ? item.TenantId : item.ProjectName;
                var neededLoaders = _loaders.FindAll(loader => loader.TenantOrProject == key);
                var loaders = _loaders;
                if (neededLoaders.Any())
                {
                    loaders = neededLoaders;
                }
                // Among the candidates, WithMin picks by the number of tasks each loader is
                // tracking.
                loader = loaders.WithMin(loader => loader.ExecutedTasks.Count);
            }

            // A null choice or this scheduler's own entry runs the task in-process.
            if (loader == null || loader.Id == Scheduler.GetSchedulerId(_parameters))
            {
                result = _localProcess.StartProcess(item);
            }
            else
            {
                _log.Info($"Send task to the loader. Host={loader.Host} port={loader.Port}");
                try
                {
                    result = (CurrentTimeResponse)loader.Link.SendCommandAndCloseConnection(new RemoteTaskItem(item));
                }
                catch(Exception ex)
                {
                    _log.Warn($"Failed to send task to the loader. Host={loader.Host} port={loader.Port}. The task will be executed on the main scheduler.", ex);
                    // A send failure falls back to local execution rather than trying another
                    // loader.
                    result = _localProcess.StartProcess(item);
                }
            }

            // The task is tracked on the chosen loader until ExecutionComplete removes it by
            // SessionId.
            loader?.ExecutedTasks.Add(item);

            return result;
        }


        /// <summary>
        /// Serves a task sent here by another scheduler, which runs it in this process.
        /// </summary>
        public TransportCommand StartRemoteProcess(TaskItem item)
        {
            return _localProcess.StartProcess(item);
        }


        /// <summary>
        /// Called when a remote loader reports that a task has finished; the command's Id names the
        /// loader and TaskId is matched against SessionId.
        /// </summary>
        public TransportCommand ExecutionComplete(ExecutionCompleteCommand command)
        {
            lock (_lockSlim)
            {
                if (command.IsProcessFailed)
                {
                    AddFailedLoadCheck();
                }

                // Find returns null when the reporting loader has already been dropped from the
                // list; there is then nothing left to untrack.
                _loaders.Find(l => l.Id == command.Id)?.
                    ExecutedTasks.RemoveAll(item => item.SessionId == command.TaskId);
            }              
            // The caller gets an empty acknowledgement whether or not a tracked task was found.
            return new EmptyResponce();
        }


        public List<TaskItem> StopProcess(Guid id)
        {
            return Exec(
                () => _localProcess.StopProcess(id),
                loader => (loader.Link.SendCommandAndCloseConnection(new StopCommand(new List<Guid> { id })) as StopCommand)
                           .StoppedTasks);
        }

        public List<TaskItem> KillAll()
        {
            return Exec(
                () => _localProcess.KillAll(),
                loader => (loader.Link.SendCommandAndCloseConnection(new StopCommand { All = true }) as StopCommand)
                           .StoppedTasks);
        }

        /// <summary>
        /// Runs the local call first, then each remote loader that has a Link, and merges
        /// everything into the local result list.
        /// </summary>
        private List<T> Exec<T>(Func<List<T>> localExec, Func<RemoteLoader, List<T>> remoteExec)
        {
            var result = localExec();
            IEnumerable<RemoteLoader> loaders;
            lock (_lockSlim)
            {
                // The filtered list is copied under the lock, so the foreach below walks a
                // snapshot rather than _loaders itself.
                loaders = _loaders.Where(loader => loader.Link != null).ToList();
            }

            foreach (var loader in loaders)
            {
                try
                {
                    // A loader that throws is logged and skipped, so the merged result can be
                    // partial without any error reaching the caller.
                    var cmd = remoteExec(loader);
                    result.AddRange(cmd);
                }
                catch(Exception ex)
                {
                    _log.Warn($"Can`t execute command on the loader. Host={loader.Host} port={loader.Port}", ex);
                }
            }
            return result;
        }


        /// <summary>
        /// Kills local tasks and disposes every remote link, but leaves the loader entries in the
        /// list.
        /// </summary>
        public void Stop()
        {
            _localProcess.KillAll();
            lock (_lockSlim)
            {
                foreach (var loader in _loaders.Where(loader => loader.Link != null))
                {
                    loader.Link.Dispose();
                }
            }
        }

        public void ChangePassword(ChangePasswordCommand cpc)
        {
            // The commands are sent while the lock is held, so other list operations wait until
            // every loader has replied or failed.
            lock (_lockSlim)
            {
                foreach (var loader in _loaders.Where(loader => loader.Link != null))
                {
                    try
                    {
                        loader.Link.SendCommandAndCloseConnection(cpc);
                    }
                    catch(Exception ex)
                    {
                        _log.Warn($"Can`t execute command on the loader. Host={loader.Host} port={loader.Port}", ex);
                    }
                }
            }
        }


        /// <summary>
        /// Adds three checks per failure, using Interlocked because completion callbacks and
        /// command handlers may run on other threads.
        /// </summary>
        private void AddFailedLoadCheck()
        {
            Interlocked.Add(ref _failedLoadCheckCount, 3);
        }

        /// <summary>
        /// Trace: with the count at 3, calls return true and leave 2, 1 and then 0; the next call
        /// computes -1 and returns false. The decrement applies only if the count did not change
        /// between the read and the CompareExchange.
        /// </summary>
        public bool CheckForFailedDataLoads()
        {
            var old = _failedLoadCheckCount;
            var value = old - 1;
            if (value < 0) return false;
            Interlocked.CompareExchange(ref _failedLoadCheckCount, value, old);
            return true;
        }

        /// <summary>
        /// Remote loaders' tracked tasks are searched first, and only then the local manager, all
        /// while holding the lock.
        /// </summary>
        public TaskItem FindExecutedTask(Guid taskId)
        {
            lock (_lockSlim)
            {
                foreach (var loader in _loaders)
                {
                    var t = loader.ExecutedTasks.Find(item => item.SessionId == taskId);
                    if (t is not null) return t;
                }
                return _localProcess.FindExecutedTask(taskId);
            }
        }
    }
}
