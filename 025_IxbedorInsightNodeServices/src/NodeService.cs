/*
 * Hosts a set of model containers built from a server plan and answers calculation requests
 * against them, running every piece of work as a tracked, cancellable task. The constructor
 * restores the last saved plan in the background. SetServerPlan cancels and waits for running
 * tasks, rebuilds the containers under the write lock, saves the plan and assembly bytes to
 * settings, then loads the containers on a background task. Each calculation entry point reads the
 * current containers under the read lock and runs its work through RunTask, which registers the
 * task in RunningTasks so Cancel can signal it and wait for it. Failures reach clients as
 * FaultException values, and Dispose cancels the tasks before releasing the containers and the
 * lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DataBaseManager;
using Microsoft.VisualBasic.Devices;

namespace Ixbedor.Insight.Node.Services
{
    /// <summary>
    /// One instance serves every call and calls may run concurrently, so all shared state below is
    /// guarded by ContainersLock, RunningTasksLock or Interlocked operations.
    /// </summary>
    [ServiceBehavior(
        Namespace = "urn:ixbedor:insight:data-processing",
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class NodeService
        : INodeControl, INodeData, IDisposable
    {
        #region Static Services

        /// <summary>
        /// Used in both directions, for the XML text that is logged and for the text kept in the
        /// SavedPlan setting.
        /// </summary>
        private static readonly DataContractSerializer ServerPlanSerializer
            = new DataContractSerializer(typeof(ServerPlan));
        /// <summary>
        /// SetServerPlan uses this to compare the incoming object plans with the current ones,
        /// matching each with ObjectPlan.EqualityComparer, and skips the rebuild when they are
        /// equal.
        /// </summary>
        private static readonly IEqualityComparer<ICollection<ObjectPlan>> ObjectPlanCollectionComparer
            = Comparers.Set(ObjectPlan.EqualityComparer);
        /// <summary>
        /// RunningTasks identifies tasks by Task.Id, so Add and Remove match on the id.
        /// </summary>
        private static readonly IEqualityComparer<Task> TaskByIdComparer
            = Comparers.Create<Task, int>(item => item.Id);
        /// <summary>
        /// Computed on first request and then reused, from the processor count and total physical
        /// memory of the machine.
        /// </summary>
        private static Lazy<ServerParameters> ServerParametersLazy { get; } =
            Lazy.Create(() => new ServerParameters(Environment.ProcessorCount, new ComputerInfo().TotalPhysicalMemory));

        #endregion

        #region Construction & Destruction

        private const int DisposedFalse = 0;
        private const int DisposedTrue = 1;
        /// <summary>
        /// Held as an int so Dispose can set it atomically with Interlocked.Exchange and learn
        /// whether an earlier call already did.
        /// </summary>
        private int disposed;

        public NodeService()
        {
            // The cast drops the fractional seconds, so a 90.7 second setting becomes a 90 second
            // timeout.
            ConnectionManager.TimeOut = (int)Ixbedor.Insight.Node.Services.Properties.Settings.Default.DbCommandTimeout.TotalSeconds;

            // Used in place of Log when a caller turns logging off through CalculationOptions.
            ErrorLog = Log.WithLogOnlyExceptions(true);
            // The constructor returns without waiting, so calls that arrive before the restore
            // finishes see null containers and get default results.
            Task.Run(() => { RestoreSettings(); });
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Replaced by Cancel(). Each task captures the token current at its start, so cancelling
        /// the old source stops only tasks that started before the swap.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Guards RunningTasks and is held for the whole of Cancel(source), including the wait for
        /// tasks to finish.
        /// </summary>
        private readonly object RunningTasksLock = new object();

        private LogWriter Log { get; } = LogWriter.Create(typeof(NodeService));

        private LogWriter ErrorLog { get; }

        private ReaderWriterLockSlim ContainersLock { get; } = new ReaderWriterLockSlim();

        private ModelContainers Containers { get; set; }

        private ISet<Task> RunningTasks { get; } = new HashSet<Task>(TaskByIdComparer);

        private CancellationTokenSource CancellationTokenSource => cancellationTokenSource;

        private bool IsDisposed => disposed != DisposedFalse;

        /// <summary>
        /// Only the read of the reference is locked. Callers keep using the returned instance after
        /// the read lock is released.
        /// </summary>
        private ModelContainers GetModelContainers()
        {
            using (ContainersLock.LockRead(Log, "GetModelContainers/ContainersLock"))
            {
                return Containers;
            }
        }

        /// <summary>
        /// When force is false and the object plans equal the current ones, nothing happens.
        /// assemblyBytes is passed by ref to ModelContainers.Create, which may replace it before it
        /// is saved.
        /// </summary>
        private void SetServerPlan(
            ServerPlan serverPlan,
            bool force = false,
            byte[] assemblyBytes = null)
        {
            if (serverPlan == null) throw new ArgumentNullException(nameof(serverPlan));

            if (IsDisposed)
            {
                Log.Print("Can not start task on disposed instance.");
                return;
            }

            ModelContainers containers;
            // The upgradeable lock admits one SetServerPlan at a time while readers carry on. It
            // is raised to a write lock only for the swap of Containers.
            using (ContainersLock.LockUpgradeableRead(Log, "SetServerPlan/ContainersLock"))
            {
                if (Containers != null)
                {
                    if (!force && ObjectPlanCollectionComparer.Equals(Containers.ServerPlan.Plans, serverPlan.Plans))
                    {
                        Log.Print("Skip changing plan \"{0}\"", serverPlan.ServerKey);
                        return;
                    }

                    try
                    {
                        // Running tasks must end before the old containers are disposed. The
                        // swapped token source leaves tasks started later uncancelled.
                        Cancel();
                    }
                    catch (AggregateException ex)
                    {
                        Log.PrintException(ex);
                        // Reached when Cancel(source) rethrows failures other than cancellations;
                        // the plan is then not changed.
                        throw;
                    }
                }

                Log.Print("SetServerPlan({0}, force: {1}, fromBytes: {2}), Plan:{3}{4}", serverPlan.ServerKey, force, assemblyBytes != null, Environment.NewLine, ServerPlanToString(serverPlan, formatted: true));

                using (ContainersLock.LockWrite(Log, "SetServerPlan/ContainersLock"))
                {
                    Containers?.Dispose();
                    // Cleared before Create so that, if Create throws, the field holds null rather
                    // than an already disposed instance.
                    Containers = null;
                    Containers = ModelContainers.Create(serverPlan, ref assemblyBytes, Log);
                }

                // When no containers were built, the plan is still saved but the assembly bytes
                // are not.
                if (Containers == null)
                {
                    assemblyBytes = null;
                }

                SaveSettings(serverPlan, assemblyBytes);

                containers = Containers;
            }

            // The local copy is used so the load starts after all locks are released, and the
            // caller returns without waiting for it.
            if (containers != null)
            {
                RunTaskAndForget(token => containers.Load(token), Log);
            }
        }

        /// <summary>
        /// The result stays default(T) when the work is cancelled, because RunTask logs
        /// OperationCanceledException and returns normally.
        /// </summary>
        private T RunTask<T>(Func<CancellationToken, T> func, LogWriter log)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));

            var result = default(T);
            RunTask(cancellationToken => { result = func(cancellationToken); }, log);
            return result;
        }

        /// <summary>
        /// Runs the action on a new task and blocks the calling thread until the task ends. The
        /// task is kept in RunningTasks so Cancel can wait for it.
        /// </summary>
        private void RunTask(Action<CancellationToken> action, LogWriter log)
        {
            if (IsDisposed)
            {
                log.Print("Can not start task on disposed instance.");
                return;
            }

            // Read once, so a later Cancel() still cancels this task through the old source after
            // the field has been replaced.
            var cancellationToken = CancellationTokenSource.Token;
            var task = new Task(() => action(cancellationToken), cancellationToken);
            lock (RunningTasksLock)
            {
                // Add fails only when a task with the same Id is already tracked.
                if (!RunningTasks.Add(task))
                {
                    throw new NodeException($"Task #{task.Id} does not added to a RunningTasks [Count={RunningTasks.Count}].");
                }
            }

            log.Print("Task #{0} starting...", task.Id);
            try
            {
                task.Start();
                // A cancelled wait reaches the OperationCanceledException branch and counts as a
                // normal return.
                task.WaitAndUnwrapException(cancellationToken);
                log.Print("Task #{0} completed.", task.Id);
            }
            catch (OperationCanceledException)
            {
                log.Print("Task #{0} cancelled.", task.Id);
            }
            catch (AggregateException ex)
            {
                log.PrintException(ex, "Task #{0} failed.", task.Id);
                var flatten = ex.Flatten();

                // Picks the first inner failure that is not a NodeException, then any inner
                // exception, then the flattened aggregate. For inner exceptions [NodeException,
                // IOException], the IOException is thrown.
                throw flatten.InnerExceptions.FirstOrDefault(e => !(e is NodeException)) ?? flatten.InnerException ?? flatten;
            }
            catch (Exception ex)
            {
                log.PrintException(ex, "Task #{0} unexpected failed.", task.Id);
                throw;
            }
            finally
            {
                // Runs on every outcome, so later Cancel calls do not wait on tasks that have
                // already finished.
                lock (RunningTasksLock)
                {
                    if (!RunningTasks.Remove(task))
                    {
                        log.Print("Task #{0} does not removed from a RunningTasks [Count={1}].", task.Id, RunningTasks.Count);
                    }
                }
            }
        }

        /// <summary>
        /// Failures that RunTask rethrows stay on the discarded task and reach no caller; they have
        /// already been logged.
        /// </summary>
        private void RunTaskAndForget(Action<CancellationToken> action, LogWriter log)
        {
            Task.Run(() => RunTask(action, log));
        }

        private void Cancel()
        {
            // The new source is installed before the old one is cancelled. The old source is
            // disposed only after its tasks have been waited for.
            using (var source = Interlocked.Exchange(ref cancellationTokenSource, new CancellationTokenSource()))
            {
                Cancel(source);
            }
        }

        /// <summary>
        /// While this lock is held, RunTask cannot register new tasks and finishing tasks cannot
        /// remove themselves. WaitAll waits only for the task bodies, so it does not block on those
        /// removals.
        /// </summary>
        private void Cancel(CancellationTokenSource source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            lock (RunningTasksLock)
            {
                var tasks = RunningTasks.ToArray();
                if (!tasks.Any())
                {
                    Log.Print("No running tasks for cancel.");
                    return;
                }

                Log.Print("> Cancelling {0} tasks (timeout = {1})...", tasks.Length, Ixbedor.Insight.Node.Services.Properties.Settings.Default.CancellationTimeout);

                try
                {
                    source.Cancel();
                    // The boolean result is not checked. Tasks still running after the timeout
                    // stay in RunningTasks and the method continues.
                    Task.WaitAll(tasks, Ixbedor.Insight.Node.Services.Properties.Settings.Default.CancellationTimeout);
                }
                catch (AggregateException ex)
                {
                    // Handle rethrows an AggregateException of any non-cancellation failures. The
                    // sibling catch does not catch it, so it goes to the caller.
                    ex.Flatten().Handle(item => item is OperationCanceledException);
                }
                catch (Exception ex)
                {
                    Log.PrintException(ex, "Task cancellation unexpected failed.");
                    throw;
                }

                Log.Print("< Cancel completed");
            }
        }

        /// <summary>
        /// A null plan gives an empty string. Indented output is used for logs and compact output
        /// for settings.
        /// </summary>
        private static string ServerPlanToString(ServerPlan value, bool formatted = false)
        {
            if (value == null) return string.Empty;

            var settings = new XmlWriterSettings
            {
                Indent = formatted,
                NamespaceHandling = NamespaceHandling.OmitDuplicates,
                OmitXmlDeclaration = true
            };

            using (var textWriter = new StringWriter())
            {
                using (var writer = XmlWriter.Create(textWriter, settings))
                {
                    ServerPlanSerializer.WriteObject(writer, value);
                    writer.Flush();

                    return textWriter.ToString();
                }
            }
        }

        /// <summary>
        /// The inverse of ServerPlanToString. A null or empty setting gives null, meaning nothing
        /// to restore.
        /// </summary>
        private static ServerPlan ServerPlanFromString(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;

            using (var textReader = new StringReader(value))
            {
                using (var reader = XmlReader.Create(textReader))
                {
                    return (ServerPlan)ServerPlanSerializer.ReadObject(reader);
                }
            }
        }

        /// <summary>
        /// Runs on the constructor's background task. If applying the saved plan fails, the saved
        /// settings are cleared so the next start does not try the same plan again.
        /// </summary>
        private void RestoreSettings()
        {
            var plan = ServerPlanFromString(Ixbedor.Insight.Node.Services.Properties.Settings.Default.SavedPlan);
            if (plan != null)
            {
                try
                {
                    SetServerPlan(plan, assemblyBytes: Ixbedor.Insight.Node.Services.Properties.Settings.Default.SavedAssembly);
                }
                catch (Exception e)
                {
                    Log.PrintException(e, "RestoreSettings() failed.");
                    ResetSettings();
                }
            }
        }

        /// <summary>
        /// The plan and the assembly bytes are saved together, so a later restore rebuilds from the
        /// same pair.
        /// </summary>
        private void SaveSettings(ServerPlan serverPlan, byte[] assemblyBytes)
        {
            var settings = Ixbedor.Insight.Node.Services.Properties.Settings.Default;
            settings.SavedPlan = ServerPlanToString(serverPlan);
            settings.SavedAssembly = assemblyBytes;
            settings.Save();
            Log.Print("Settings saved");
        }

        private void ResetSettings()
        {
            Log.Print("Reset settings");
            var settings = Ixbedor.Insight.Node.Services.Properties.Settings.Default;
            settings.SavedPlan = null;
            settings.SavedAssembly = null;
            settings.Save();
        }

        /// <summary>
        /// The parameter text starts on a new line so multi-line output lines up under the log
        /// prefix.
        /// </summary>
        private static string QueryParametersLogger(IQueryParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            return Environment.NewLine + parameters.ToLogString(null);
        }

        /// <summary>
        /// Shared path for every query. A null parameters value becomes a fault, null options
        /// become the defaults, and missing containers give default(TResult) without running
        /// anything. NodeException becomes a NodeExceptionDetail fault and other exceptions an
        /// ExceptionDetail fault. Cancellation gives default(TResult).
        /// </summary>
        private TResult Calculate<TParameters, TResult>(
            TParameters parameters,
            CalculationOptions options,
            Func<ModelContainers, TParameters, CalculationOptions, LogWriter, CancellationToken, TResult> method,
            Func<TParameters, string> logger = null,
            [CallerMemberName] string callerMemberName = null)
        {
            if (parameters == null)
            {
                var argEx = new ArgumentNullException(nameof(parameters));
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(argEx), argEx.Message);
            }

            if (method == null) throw new ArgumentNullException(nameof(method));

            if (options == null)
            {
                options = new CalculationOptions();
            }

            // The parameter text below is written only when the chosen log has Info enabled.
            var log = options.IsLoggingEnabled ? Log : ErrorLog;
            if (log.IsInfoEnabled())
            {
                var parametersText = logger != null ? logger.Invoke(parameters) : Convert.ToString(parameters);
                log.Print("NodeService [{0}]: {1}", callerMemberName, parametersText);
            }

            var containers = GetModelContainers();
            if (containers == null)
            {
                log.Print("Containers is not initialized");
                return default(TResult);
            }

            try
            {
                // Runs synchronously through RunTask, so a concurrent SetServerPlan or Dispose
                // waits for this calculation before releasing the containers.
                return RunTask<TResult>(cancellationToken => method(containers, parameters, options, log, cancellationToken), log);
            }
            catch (NodeException ex)
            {
                Log.PrintException(ex);
                throw new FaultException<NodeExceptionDetail>(new NodeExceptionDetail(ex), ex.Message);
            }
            catch (Exception ex)
            {
                Log.PrintException(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        #endregion

        #region INodeControl, INodeData, IDisposable

        /// <summary>
        /// On any failure the saved settings are cleared so a plan that failed here is not restored
        /// at the next start.
        /// </summary>
        void INodeControl.SetPlan(ServerPlan serverPlan, bool force)
        {
            if (serverPlan == null)
            {
                var argEx = new ArgumentNullException(nameof(serverPlan));
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(argEx), argEx.Message);
            }

            try
            {
                SetServerPlan(serverPlan, force);
            }
            catch (NodeException ex)
            {
                ResetSettings();
                Log.PrintException(ex);
                throw new FaultException<NodeExceptionDetail>(new NodeExceptionDetail(ex), ex.Message);
            }
            catch (Exception ex)
            {
                ResetSettings();
                Log.PrintException(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Returns once the update is scheduled. These catch blocks cover only reading the
        /// containers and scheduling; failures of the update itself are only logged by RunTask.
        /// </summary>
        void INodeControl.UpdateData(ObjectUpdate[] updates)
        {
            try
            {
                var containers = GetModelContainers();
                if (containers != null)
                {
                    RunTaskAndForget(cancellationToken => containers.Update(updates, cancellationToken), Log);
                }
            }
            catch (NodeException ex)
            {
                Log.PrintException(ex);
                throw new FaultException<NodeExceptionDetail>(new NodeExceptionDetail(ex), ex.Message);
            }
            catch (Exception ex)
            {
                Log.PrintException(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        ServerParameters INodeControl.GetServerParameters()
        {
            return ServerParametersLazy.Value;
        }

        /// <summary>
        /// Without a PlanKey, ServiceNodeCalculation works over all the containers; with one, only
        /// that plan's container is asked.
        /// </summary>
        public ResultTable Calculate(
            ObjectQueryParameters parameters,
            CalculationOptions options = null)
        {
            return Calculate(
                parameters,
                options,
                (containers, p, o, log, cancellationToken) =>
                {
                    if (log.IsVerboseEnabled() && !string.IsNullOrEmpty(p.ComponentName))
                    {
                        if (Task.CurrentId.HasValue)
                        {
                            log.Print("Task #{0} created for component \"{1}\"",
                                Task.CurrentId, p.ComponentName);
                        }
                    }

                    var planKey = o.PlanKey;
                    return string.IsNullOrEmpty(planKey)
                        ? new ServiceNodeCalculation(containers, log).Calculate(p, cancellationToken)
                        : containers.Calculate(planKey, p, log, cancellationToken);
                },
                QueryParametersLogger);
        }

        /// <summary>
        /// These four process queries differ only in the container method passed to
        /// CalculateProcessData.
        /// </summary>
        public TrellisSwimlaneChartData CalculateSwimlane(
            ProcessReaderParameters parameters,
            CalculationOptions options = null)
        {
            return CalculateProcessData(
                parameters,
                options,
                (containers, p, planKey, log, cancellationToken) => containers.CalculateSwimlane(planKey, p, log, cancellationToken));
        }

        public TrellisProcessChartData CalculateProcessChart(
            ProcessReaderParameters parameters,
            CalculationOptions options = null)
        {
            return CalculateProcessData(
                parameters,
                options,
                (containers, p, planKey, log, cancellationToken) => containers.CalculateProcessChart(planKey, p, log, cancellationToken));
        }

        public ComponentData CalculateProcessGrid(
            ProcessReaderParameters parameters,
            CalculationOptions options = null)
        {
            return CalculateProcessData(
                parameters,
                options,
                (containers, p, planKey, log, cancellationToken) => containers.CalculateProcessGrid(planKey, p, log, cancellationToken));
        }

        public ProcessFilterValues CalculateProcessFilters(
            ProcessReaderParameters parameters,
            CalculationOptions options = null)
        {
            return CalculateProcessData(
                parameters,
                options,
                (containers, p, planKey, log, cancellationToken) => containers.CalculateProcessFilters(planKey, p, log, cancellationToken));
        }

        /// <summary>
        /// The tuple exists only so Calculate has a non-null value to check and log; filters are
        /// captured directly by the lambda.
        /// </summary>
        public DateTime? GetLastDate(SourceId sourceId, ObjectId objectId, UserFilterValues filters, CalculationOptions options = null)
        {
            return Calculate(
                Tuple.Create(sourceId, objectId),
                options,
                (containers, p, o, log, cancellationToken) =>
                {
                    string planKey;
                    if (!string.IsNullOrEmpty(o.PlanKey))
                    {
                        planKey = o.PlanKey;
                    }
                    else
                    {
                        // With no PlanKey in the options, the plan is looked up. When none is
                        // found, the result is null and no date is read.
                        var result = containers.PlanFinder.FindLastDatePlanKey(sourceId, objectId, filters, null);
                        if (result == null)
                        {
                            log.Print("Node not found.");
                            return default(DateTime?);
                        }

                        planKey = result.ObjectPlanKey;
                    }

                    return containers.GetLastDate(planKey, sourceId, objectId, filters, log, cancellationToken);
                });
        }

        /// <summary>
        /// Adds verbose task logging and hands the options and the chosen container method to
        /// ProcessNodeCalculation, which calls that method.
        /// </summary>
        private TResult CalculateProcessData<TResult>(
            ProcessReaderParameters parameters,
            CalculationOptions options,
            Func<ModelContainers, ProcessReaderParameters, string, LogWriter, CancellationToken, TResult> method)
        {
            if (method == null) throw new ArgumentNullException(nameof(method));

            return Calculate(
                    parameters,
                    options,
                    (containers, p, o, log, cancellationToken) =>
                    {
                        if (log.IsVerboseEnabled() && !string.IsNullOrEmpty(p.ComponentName))
                        {
                            if (Task.CurrentId.HasValue)
                            {
                                log.Print("Task #{0} created for component \"{1}\"",
                                    Task.CurrentId, p.ComponentName);
                            }
                        }

                        var node = new ProcessNodeCalculation(containers, log);
                        return node.CalculateProcessData(p, o, method, cancellationToken);
                    },
                    QueryParametersLogger);
        }

        /// <summary>
        /// Only the first call goes past the Exchange. Running tasks are cancelled and waited for
        /// before the containers are disposed, and the lock is disposed last. Afterwards RunTask
        /// and SetServerPlan only log and return.
        /// </summary>
        public void Dispose()
        {
            Log.Print("< Dispose()");

            if (Interlocked.Exchange(ref disposed, DisposedTrue) != DisposedFalse)
            {
                Log.Print("> Already disposed");
                return;
            }

            try
            {
                // The current source is cancelled in place without a replacement, since no new
                // tasks start once the instance is marked disposed.
                Cancel(CancellationTokenSource);
                CancellationTokenSource.Dispose();

                using (ContainersLock.LockWrite(Log, "Dispose/ContainersLock"))
                {
                    Containers?.Dispose();
                }

                ContainersLock.Dispose();
            }
            finally
            {
                Log.Print("> Disposed");
            }
        }

        #endregion
    }
}
