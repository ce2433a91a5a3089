/*
 * Runs alert distribution for each tenant: GetInstance caches one distributor per tenant id, plus
 * a separate singleton when the id is null or empty. Each distributor owns an automatic session,
 * the tenant's DistributionOptions and its own AlertTaskScheduler. ProcessAlerts and ProcessAlert
 * look the project up through that session and check it against the options' project list. If it
 * passes, the AOS table is refreshed, escalated alerts are processed and the project's metric,
 * record and process alert services run with one shared timestamp. The services are built once per
 * project, cached, and all queue work on the distributor's scheduler; Dispose stops that
 * scheduler's threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using WcfDataService.Code.AlertsDistribution.Threads;
using log4net;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Logs;
using IxbeDor.Insight.DataDefs;
using WcfDataService.Code.ReportGenerator;
using IxbeDor.Insight.DataProcessing;

namespace WcfDataService.Code.AlertsDistribution
{
    public class AlertDistributor : IDisposable
    {
        /// <summary>
        /// Distributors for non-empty tenant ids, keyed by tenant id; every read and write happens
        /// under _syncStaticObject.
        /// </summary>
        private static readonly Dictionary<string, AlertDistributor> _instances = new Dictionary<string, AlertDistributor>();

        /// <summary>
        /// The distributor used when the tenant id is null or empty, created once by double-checked
        /// locking in GetInstance.
        /// </summary>
        private static AlertDistributor _instance;
        private static object _syncStaticObject = new object();
        private readonly WebServiceProvider _serviceProvider;
        private readonly AutoSession _autoSession;
        /// <summary>
        /// Per project id, the metric, record and process alert services created on first use;
        /// guarded by SyncServices.
        /// </summary>
        private readonly Dictionary<Guid, List<BaseAlertsService>> _alertServices = new Dictionary<Guid, List<BaseAlertsService>>();
        private DistributionOptions _distributionOptions;
        /// <summary>
        /// Static, so this lock is shared by the distributors of all tenants, not just this
        /// instance.
        /// </summary>
        private static readonly object SyncServices = new object();
        /// <summary>
        /// Static as well, so at most one thread across all distributors processes escalated alerts
        /// at a time.
        /// </summary>
        private static readonly object SyncEscalatedAlerts = new object();
        /// <summary>
        /// One scheduler per distributor, so each tenant gets its own set of worker threads.
        /// </summary>
        private readonly AlertTaskScheduler _scheduler = new AlertTaskScheduler();

        string _tenantId;

        /// <summary>
        /// Resolves the caller's session, then opens an automatic Insight session for the same user
        /// in this tenant. It loads the tenant's DistributionOptions and keeps the first; First
        /// throws InvalidOperationException when none exist.
        /// </summary>
        private AlertDistributor(string tenantId, Guid sessionId)
        {
            _serviceProvider = WebServiceProvider.Instance;

            _tenantId = tenantId;

            var session = _serviceProvider.GetSession(sessionId);

            _autoSession = new AutoSession(_serviceProvider, EApplicationType.Insight, typeof(AlertDistributionLog).FullName, _tenantId, session.User);

            var distributionOptions = _serviceProvider.LoginService.GetAllObjects<DistributionOptions>(_autoSession.SessionId, true, _tenantId);

            InitSettings(distributionOptions.First());
        }

        /// <summary>
        /// A null or empty tenant id selects the singleton; it is checked once without the lock so
        /// later calls skip locking. Other ids always take the lock, so two first calls for one
        /// tenant cannot both construct. sessionId is used only when a distributor is created;
        /// later calls return the existing instance whatever session they pass.
        /// </summary>
        public static AlertDistributor GetInstance(string tenantId, Guid sessionId)
        {
            if (string.IsNullOrEmpty(tenantId))
            {
                if (_instance == null)
                {
                    lock (_syncStaticObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new AlertDistributor(tenantId, sessionId);
                        }
                    }
                }
                return _instance;
            }

            lock (_syncStaticObject)
            {
                AlertDistributor distributor;
                if (!_instances.TryGetValue(tenantId, out distributor))
                {
                    distributor = new AlertDistributor(tenantId, sessionId);
                    _instances[tenantId] = distributor;
                }

                return distributor;
            }
        }

        /// <summary>
        /// Reports only the empty-tenant singleton; per-tenant distributors created in _instances
        /// do not make this true.
        /// </summary>
        public static bool IsInit()
        {
            lock (_syncStaticObject)
            {
                return _instance != null;
            }
        }

        private void InitSettings(DistributionOptions distributionOptions)
        {
            _distributionOptions = distributionOptions;
        }

        /// <summary>
        /// Replaces the options wholesale; the next ProcessAlerts or ProcessAlert call checks the
        /// project against the new list.
        /// </summary>
        public void Refresh(DistributionOptions distributionOptions)
        {
            InitSettings(distributionOptions);
        }

        /// <summary>
        /// Passes Guid.Empty as the alert id; this is the path ProcessAlerts(projectId) takes.
        /// </summary>
        private void DistributeProjectAlerts(ProjectDefinition projectDefinition)
        {
            DistributeProjectAlerts(projectDefinition, Guid.Empty);
        }

        private void DistributeProjectAlerts(ProjectDefinition projectDefinition, Guid alertId)
        {
            AlertDistributionLog.Logger.DebugFormat("Getting alerts for project '{0}'.", projectDefinition.Name);

            // The AOS table refresh and escalation processing run on every call, before any of the
            // project's services run.
            AOSRefreshService.Refresh(_autoSession);

            ProcessEscalatedAlerts(_autoSession);

            List<BaseAlertsService> alertsServices;
            // Creating and storing the list under one lock keeps two threads from building
            // separate service sets for the same project.
            lock (SyncServices)
            {
                if (!_alertServices.TryGetValue(projectDefinition.ProjectId, out alertsServices))
                {
                    alertsServices = new List<BaseAlertsService>
                                     {
                                         new MetricAlertsService(projectDefinition.ProjectId, _autoSession, _scheduler),
                                         new RecordAlertsService(projectDefinition.ProjectId, _autoSession, _scheduler),
                                         new ProcessAlertsService(projectDefinition.ProjectId, _autoSession, _scheduler)
                                     };
                    _alertServices[projectDefinition.ProjectId] = alertsServices;
                }
            }

            // One local timestamp is taken so all three services process against the same moment.
            var currentTime = DateTime.Now;

            foreach (var alertsService in alertsServices)
            {
                alertsService.ProcessAlerts(currentTime, alertId);
            }
        }

        private static void ProcessEscalatedAlerts(AutoSession session)
        {
            // TryEnter does not block: a second caller skips escalations and logs that it did,
            // rather than waiting for the first to finish.
            if (Monitor.TryEnter(SyncEscalatedAlerts))
            {
                try
                {
                    EscalationService.ProcessEscalatedAlerts(session);
                }
                finally
                {
                    Monitor.Exit(SyncEscalatedAlerts);
                }
            }
            else
            {
                AlertDistributionLog.Logger.Info("Skip processing escalated alerts. Since they are processing by another thread at the moment.");
            }
        }

        public void Dispose()
        {
            _scheduler.Dispose();
        }

        /// <summary>
        /// Does nothing when the session cannot see the project or the project is not in the
        /// options' distribution list.
        /// </summary>
        public void ProcessAlerts(Guid projectId)
        {
            var projectDefinition = _autoSession.GetProjects().FirstOrDefault(p => p.ProjectId == projectId);

            if ((projectDefinition != null) && _distributionOptions.AlertsDistributionProjects.Contains(projectDefinition.ProjectId))
            {
                AlertDistributionLog.Logger.DebugFormat("Distribution started for project '{0}'.", projectDefinition.Name);

                DistributeProjectAlerts(projectDefinition);
            }
        }

        /// <summary>
        /// Same checks as ProcessAlerts, but hands the given alert id to each service instead of
        /// Guid.Empty.
        /// </summary>
        public void ProcessAlert(Guid alertId, Guid projectId)
        {
            var projectDefinition = _autoSession.GetProjects().FirstOrDefault(p => p.ProjectId == projectId);

            if ((projectDefinition != null) && _distributionOptions.AlertsDistributionProjects.Contains(projectId))
            {
                DistributeProjectAlerts(projectDefinition, alertId);
            }
        }
    }

    /// <summary>
    /// Runs tasks on a fixed set of background threads that all take work from one blocking queue.
    /// </summary>
    sealed class AlertTaskScheduler : TaskScheduler, IDisposable
    {
        private BlockingCollection<Task> Tasks { get; set; }
        private IList<Thread> Threads { get; set; }
        private bool IsDisposed { get; set; }

        public AlertTaskScheduler()
        {
            var settingsManager = GlobalServiceProvider.GetService<ISettingsManager>();
            // Thread count comes from the NumberOfAlertThreads setting, 5 when it is absent; a
            // value below 1 throws.
            int concurrencyLevel = TypedSettingsManager.GetInt32(settingsManager, "NumberOfAlertThreads", 5);

            if (concurrencyLevel < 1)
            {
                throw new ArgumentOutOfRangeException("concurrencyLevel");
            }

            Tasks = new BlockingCollection<Task>();
            Threads = new List<Thread>(concurrencyLevel);

            var threadStart = new ThreadStart(ExecuteTasks);

            for (int i = 0; i < concurrencyLevel; ++i)
            {
                // Background threads do not keep the process alive on shutdown.
                var thread = new Thread(threadStart) { IsBackground = true };

                Threads.Add(thread);
                thread.Start();
            }
        }

        /// <summary>
        /// Equals the number of worker threads started by the constructor.
        /// </summary>
        public override int MaximumConcurrencyLevel { [System.Diagnostics.DebuggerStepThrough] get { return Threads.Count; } }

        private void VerifyNotDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("AlertTaskScheduler");
            }
        }

        /// <summary>
        /// Each worker blocks on the queue and runs tasks as they arrive. The loop ends once
        /// CompleteAdding has been called and the queue is empty, and the thread then exits.
        /// </summary>
        private void ExecuteTasks()
        {
            try
            {
                foreach (Task task in Tasks.GetConsumingEnumerable())
                {
                    TryExecuteTask(task);
                }
            }
            catch (OperationCanceledException)
            {
                // Exit as we're done
            }
        }

        protected override void QueueTask(Task task)
        {
            VerifyNotDisposed();

            Tasks.Add(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            VerifyNotDisposed();

            return Tasks.ToArray();
        }

        /// <summary>
        /// Lets the TPL run a task directly on the calling thread instead of waiting for a worker.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            VerifyNotDisposed();

            return TryExecuteTask(task);
        }

        /// <summary>
        /// CompleteAdding lets the workers drain what is already queued, and Join waits for each
        /// one, so Dispose blocks until queued tasks finish. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!IsDisposed)
            {
                Tasks.CompleteAdding();

                foreach (var thread in Threads)
                {
                    thread.Join();
                }
                Threads.Clear();

                Tasks.Dispose();
                IsDisposed = true;
            }
        }
    }
}
