/*
 * Runs alert distribution as a single background process. RunThread creates the one instance and
 * starts a thread that opens an AutoSession and loads the first stored DistributionOptions, which
 * Refresh turns into a timer that fires at once and then every AlertsDistributionInterval
 * milliseconds. Each tick takes a non-blocking lock on _alertServices. It then visits every
 * project of the session user that the options enable, refreshes the alert owner table, processes
 * escalations and runs the metric, record and process alert services kept for that project. All
 * those services queue their per-alert work on the one AlertTaskScheduler that Dispose releases.
 */
namespace WcfDataService.Code.AlertsDistribution
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using IxbeDor.Insight.DataDefs.Alerts;
    using IxbeDor.Insight.DataDefs.AuthenticationCore;

    using WcfDataService.Code.AlertsDistribution.Threads;
    using WcfDataService.Code.ReportGenerator;

    public class AlertDistributor : IDisposable
    {
        #region Static Fields

        /// <summary>
        /// Set once by RunThread and never cleared; Instance returns null until then.
        /// </summary>
        private static AlertDistributor _instance;

        #endregion

        #region Fields

        private readonly ServiceProvider _serviceProvider;

        /// <summary>
        /// Per project id, the three alert services built on that project's first pass and reused
        /// afterwards, so each keeps its descriptor cache between ticks. Also the lock object
        /// TimerCallback uses to keep passes from overlapping.
        /// </summary>
        private readonly Dictionary<Guid, List<BaseAlertsService>> _alertServices =
            new Dictionary<Guid, List<BaseAlertsService>>();

        /// <summary>
        /// Shared by every service of every project, so all per-alert tasks run through this one
        /// scheduler.
        /// </summary>
        private readonly AlertTaskScheduler _scheduler = new AlertTaskScheduler();

        /// <summary>
        /// Null before Refresh and whenever the options list no projects.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Opened on the distribution thread, and its SessionId is used for every load and save. If
        /// opening fails it stays null and no timer is started.
        /// </summary>
        private AutoSession _autoSession;

        private DistributionOptions _distributionOptions;

        #endregion

        #region Constructors and Destructors

        private AlertDistributor(ServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException();
            }

            this._serviceProvider = serviceProvider;
        }

        #endregion

        #region Public Properties

        public static AlertDistributor Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns false and keeps the existing instance on a repeated call. Otherwise returns true
        /// right after starting the thread, so failures while opening the session or loading
        /// options are only logged.
        /// </summary>
        internal static bool RunThread(ServiceProvider serviceProvider)
        {
            if (_instance != null)
            {
                AlertDistributionLog.Logger.Error("Main thread has been started already.");
                return false;
            }

            _instance = new AlertDistributor(serviceProvider);

            var distributionThread = new Thread(_instance.Start);
            distributionThread.Start();

            return true;
        }

        #endregion

        #region Methods

        private void Start()
        {
            AlertDistributionLog.Logger.Debug("Main thread started.");

            this.Ininitalize();
        }

        private void Ininitalize()
        {
            try
            {
                // A failure here ends initialization: InitCommonSettings is skipped and
                // distribution never starts.
                _autoSession = new AutoSession(_serviceProvider, EApplicationType.AdministratorTool, typeof(AlertDistributionLog).FullName);
            }
            catch (Exception ex)
            {
                AlertDistributionLog.Logger.Error("Couldn't strart distribution thread.", ex);
                return;
            }

            this.InitCommonSettings();
        }

        private void InitCommonSettings()
        {
            try
            {
                var distributionsOptions = _serviceProvider.LoginService.GetAllObjects<DistributionOptions>(_autoSession.SessionId);
                // First throws when no DistributionOptions object exists; the catch below logs it
                // and no timer is created.
                Refresh(distributionsOptions.First());
            }
            catch (Exception ex)
            {
                AlertDistributionLog.Logger.Error("Couldn't strart distribution thread.", ex);
            }
        }

        public void Refresh(DistributionOptions distributionOptions)
        {
            _distributionOptions = distributionOptions;

            // The old timer is dropped before the new options are checked, because StartTimerOnce
            // does nothing while a timer exists and would otherwise keep the old interval.
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            if (_distributionOptions.AlertsDistributionProjects.Count > 0)
            {
                AlertDistributionLog.Logger.DebugFormat(
                    "Starting distribution thread with interval {0} seconds.", 
                    _distributionOptions.AlertsDistributionInterval / 1000);

                StartTimerOnce();
            }
            else
            {
                AlertDistributionLog.Logger.Debug("Alert distribution is disabled.");
            }
        }

        private void StartTimerOnce()
        {
            if (_timer != null)
            {
                return;
            }

            // Due time 0 runs the first pass immediately. Later passes follow every interval
            // milliseconds on thread-pool threads.
            this._timer = new Timer(
                this.TimerCallback, 
                null, 
                0, 
                _distributionOptions.AlertsDistributionInterval);
        }

        private void TimerCallback(object state)
        {
            AlertDistributionLog.Logger.Debug("Distribution thread started.");

            // TryEnter without a timeout returns at once, so a tick that arrives while a pass runs
            // is dropped, not queued. With a 60 s interval and a 90 s pass, the tick at 60 s is
            // skipped and the one at 120 s runs.
            if (!Monitor.TryEnter(_alertServices))
            {
                AlertDistributionLog.Logger.Debug("Previous distribution pass is still running.");
                return;
            }

            try
            {
                DistributeAlerts();
            }
            catch (Exception ex)
            {
                AlertDistributionLog.Logger.Error("Alert distribution failed.", ex);
            }
            finally
            {
                Monitor.Exit(_alertServices);
            }
        }

        private void DistributeAlerts()
        {            
            foreach (var project in _autoSession.User.Projects)
            {
                // Options may list projects the session user does not have; those are never
                // visited.
                if (!_distributionOptions.AlertsDistributionProjects.Contains(project.ProjectId))
                {
                    continue;
                }

                // Caught per project so one failing project does not stop the rest of the pass.
                try
                {
                    this.DistributeProjectAlerts(project);
                }
                catch (Exception ex)
                {
                    AlertDistributionLog.Logger.Error(
                        string.Format("Distribution alert failed for project '{0}'.", project.Name), 
                        ex);
                }
            }
        }

        private void DistributeProjectAlerts(ProjectDefinition projectDefinition)
        {
            AlertDistributionLog.Logger.DebugFormat(
                "Getting alerts for project '{0}'.", 
                projectDefinition.Name);

            // Both run inside the per-project step, so with three enabled projects the owner table
            // is reloaded and escalations are handled three times per pass. Each logs its own
            // errors and returns normally.
            AOSRefreshService.Refresh(_autoSession);

            EscalationService.ProcessEscalatedAlerts(_autoSession);

            List<BaseAlertsService> alerts;

            // The dictionary is only changed here, under the lock TimerCallback holds on it.
            if (!_alertServices.TryGetValue(projectDefinition.ProjectId, out alerts))
            {
                alerts = new List<BaseAlertsService>
                             {
                                 new MetricAlertsService(
                                     projectDefinition.ProjectId, 
                                     this._autoSession, 
                                     _scheduler), 
                                 new RecordAlertsService(
                                     projectDefinition.ProjectId, 
                                     this._autoSession, 
                                     _scheduler), 
                                 new ProcessAlertsService(
                                     projectDefinition.ProjectId, 
                                     _autoSession, 
                                     _scheduler)
                             };

                _alertServices[projectDefinition.ProjectId] = alerts;
            }

            // One instant is shared by the three services so they judge due alerts against the
            // same time.
            var now = DateTime.Now;
            foreach (var alertProcessingService in alerts)
            {
                alertProcessingService.ProcessAlerts(now);
            }
        }

        /// <summary>
        /// Releases only the shared scheduler.
        /// </summary>
        public void Dispose()
        {
            _scheduler.Dispose();
        }

        #endregion
    }
}
