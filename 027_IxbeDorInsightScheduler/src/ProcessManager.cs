/*
 * Starts each task it is handed as a separate process on this machine and follows that process
 * until it exits. StartProcess writes the task file, adds the process to _processes, hooks its
 * Exited event and then starts it. OnExited runs when the process ends: it removes the entry,
 * deletes the file, writes the ServerLog row, sets the task status and passes a result ProcessInfo
 * to ExecutionCompleteAction. StopProcess, KillAll and Stop kill the listed processes and mark
 * their tasks Canceled. Their entries leave the list only in OnExited, or when a start fails.
 * Every read or change of the list, from callers or from Exited handlers, happens under _lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage;
using log4net;

namespace IxbeDor.Insight.Scheduler
{
    /// <summary>
    /// Runs each task in its own data-load process on this machine. The task goes to the process
    /// in its wire form (CommunicationUtils) in a temporary file named after "-task"; the exit code
    /// of the process is the outcome, written to ServerLog as the EndDataLoad row of the task's
    /// session, with the exit code as Level.
    /// </summary>
    internal class ProcessManager : IProcessManager
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ProcessManager));

        private readonly ConnectionInformation _logConnection;
        /// <summary>
        /// Processes that were started and whose Exited handler has not yet run; Exited handlers
        /// run on other threads, hence _lock.
        /// </summary>
        private readonly List<ProcessInfo> _processes = new List<ProcessInfo>();
        private readonly object _lock = new object();
        /// <summary>
        /// Counts failed loads not yet reported: OnExited adds one per non-zero exit code and
        /// CheckForFailedDataLoads takes one per true answer.
        /// </summary>
        private readonly Counter _failedLoadChecks = new Counter();

        /// <param name="logConnection">Database holding ServerLog, for tasks that name none.</param>
        public ProcessManager(ConnectionInformation logConnection)
        {
            _logConnection = logConnection;
        }

        public Action<ProcessInfo> ExecutionCompleteAction { get; set; }

        public List<ProcessInfo> GetStartedProcesses(string projectName = null, string tenantId = null)
        {
            lock (_lock)
            {
                // A null filter matches every entry. ToList returns a copy, so the caller can
                // iterate it outside the lock.
                return _processes.Where(info => (projectName == null || info.ProjectName == projectName)
                                                && (tenantId == null || info.TenantId == tenantId)).ToList();
            }
        }

        public CurrentTimeResponse StartProcess(TaskItem item)
        {
            // The session id in "N" form (32 hex digits) gives one file per session; starting the
            // same session again overwrites its file.
            var taskFile = Path.Combine(Path.GetTempPath(), $"IxbeDor.Insight.Scheduler.task.{item.SessionId:N}.json");
            // Written before the process starts, so the file already exists when the process reads
            // the path given after "-task".
            File.WriteAllText(taskFile, CommunicationUtils.GetResponce(item));

            var process = new Process
            {
                StartInfo = new ProcessStartInfo(item.ExecutePath, $"-task \"{taskFile}\"")
                {
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(item.ExecutePath))
                },
                EnableRaisingEvents = true
            };
            var info = new ProcessInfo(process, item.ProjectName, item);
            process.Exited += (sender, args) => OnExited(info, taskFile);

            // The entry is added before Start, so an Exited raised right after Start finds it to
            // remove, and Kill and GetStartedProcesses can already see the process.
            lock (_lock)
            {
                _processes.Add(info);
            }

            try
            {
                _log.Info($"Start task {item.SessionId} of project '{item.ProjectName}': {item.ExecutePath}");
                process.Start();
            }
            catch
            {
                // A failed start leaves nothing behind: the entry and the task file are removed,
                // and the exception goes on to the caller (StartDueTasks logs it).
                lock (_lock)
                {
                    _processes.Remove(info);
                }
                File.Delete(taskFile);
                throw;
            }

            // The status is set only once Start has succeeded.
            item.Status = EDataLoadStatus.Started;
            // ProcessId carries the task's session id, not the operating system's process id.
            return new CurrentTimeResponse { ProcessId = item.SessionId, CurrentTime = DateTime.Now };
        }

        private void OnExited(ProcessInfo info, string taskFile)
        {
            int exitCode = info.Process.ExitCode;
            lock (_lock)
            {
                _processes.Remove(info);
            }

            // A file that can't be deleted only gives a warning, so the exit is still logged and
            // reported.
            try
            {
                File.Delete(taskFile);
            }
            catch (Exception ex)
            {
                _log.Warn($"Can't remove task file {taskFile}", ex);
            }

            // Exit codes 0-3 are the message levels Info..Fatal (the SchedulerConsole exit codes);
            // anything else is an error.
            var level = exitCode >= (int)EMessageLevel.Info && exitCode <= (int)EMessageLevel.Fatal
                ? (EMessageLevel)exitCode
                : EMessageLevel.Error;
            // Only exit code 0 counts as success; for example, exit code -1 lies below the range,
            // so it gets level Error and the text "failed with exit code -1".
            var text = exitCode == 0 ? "Data load completed." : $"Data load failed with exit code {exitCode}.";
            _log.Info($"Task {info.TaskId} of project '{info.ProjectName}' ended: exit code {exitCode}");

            // The master database named in the task's own settings comes first; the one given to
            // the constructor is used only when the task names none.
            ServerLogger.AddToLog(new LogItem(level, text, EAdditionInfoType.EndDataLoad), info.TaskId,
                info.TaskItem.Settings?.MasterConnectionString ?? _logConnection);

            // This overwrites whatever status the task had, including a Canceled status set by
            // Kill.
            info.TaskItem.Status = exitCode == 0 ? EDataLoadStatus.Success : EDataLoadStatus.Failed;
            if (exitCode != 0)
            {
                _failedLoadChecks.Increment();
            }

            // A new ProcessInfo without a Process object is passed to the callback; it carries the
            // exit code and IsFailed.
            var result = new ProcessInfo(info.ProjectName, info.TenantId, info.TaskId, exitCode)
            {
                TaskItem = info.TaskItem,
                IsFailed = exitCode != 0
            };
            // Runs on the thread that raised Exited; with no callback set, nothing is reported.
            ExecutionCompleteAction?.Invoke(result);
        }

        public List<TaskItem> StopProcess(Guid id)
        {
            return Kill(info => info.TaskId == id);
        }

        public List<TaskItem> KillAll()
        {
            return Kill(info => true);
        }

        /// <summary>
        /// The matching entries are copied under the lock and killed outside it. Killing raises
        /// Exited, and OnExited then removes each entry from the list.
        /// </summary>
        private List<TaskItem> Kill(Func<ProcessInfo, bool> predicate)
        {
            List<ProcessInfo> selected;
            lock (_lock)
            {
                selected = _processes.Where(predicate).ToList();
            }

            foreach (var info in selected)
            {
                try
                {
                    // A process that has already ended is not killed. A failing Kill only gives a
                    // warning, and the task is marked Canceled either way.
                    if (!info.Process.HasExited)
                    {
                        _log.Info($"Stop task {info.TaskId} of project '{info.ProjectName}'");
                        info.Process.Kill();
                    }
                }
                catch (Exception ex)
                {
                    _log.Warn($"Can't stop task {info.TaskId}", ex);
                }
                info.TaskItem.Status = EDataLoadStatus.Canceled;
            }
            // Returns the tasks of every selected entry, including any whose Kill failed.
            return selected.Select(info => info.TaskItem).ToList();
        }

        /// <summary>
        /// Completions of tasks sent to other loaders are tracked by RemoteProcessManager; here
        /// there is nothing to update.
        /// </summary>
        public TransportCommand ExecutionComplete(ExecutionCompleteCommand command)
        {
            return new EmptyResponce();
        }

        public TransportCommand StartRemoteProcess(TaskItem item)
        {
            // On this machine a remote start is the same as a local start.
            return StartProcess(item);
        }

        public void Stop()
        {
            KillAll();
        }

        /// <summary>
        /// True once for every task that ended with a non-zero exit code since the last checks.
        /// </summary>
        public bool CheckForFailedDataLoads()
        {
            // Each true answer takes one failure off the count; after two failed loads, three
            // checks give true, true, false.
            if (_failedLoadChecks.Value <= 0)
            {
                return false;
            }
            _failedLoadChecks.Decrement();
            return true;
        }

        public TaskItem FindExecutedTask(Guid taskId)
        {
            lock (_lock)
            {
                // Only a task still running is found; once its process has exited, the result is
                // null.
                return _processes.FirstOrDefault(info => info.TaskId == taskId)?.TaskItem;
            }
        }
    }
}
