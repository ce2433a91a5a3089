using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DBCore;
using log4net;

namespace IxbeDor.Insight.Scheduler
{
    /// <summary>
    /// Reads the service settings (the exe's config file), builds the scheduler in the role they
    /// name and runs it until the service stops.
    /// </summary>
    internal class SchedulerDispatcher
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SchedulerDispatcher));

        private Scheduler _scheduler;

        public void Start()
        {
            log4net.Config.XmlConfigurator.Configure();

            ISettingsManager settings = new FileConfigurationSettingsManager();
            GlobalServiceProvider.RegisterService<ISettingsManager>(settings);

            var parameters = new ConfigurationSchedulerParameters();
            GlobalServiceProvider.RegisterService<IFileStorageProvider>(parameters.GetFileProvider());

            // The master database holds ServerLog for the tasks run here and, with high
            // availability, the Schedulers table; without it tasks still run, unlogged.
            ConnectionInformation master = null;
            if (!string.IsNullOrEmpty(settings.GetSetting(ConnectionManager.CONNECTION_STRING_KEY)))
            {
                master = ConnectionManager.CreateConnInfoFromAppSettings(settings);
            }

            ESchedulerRole role;
            if (!Enum.TryParse(settings.GetSetting("SchedulerRole"), true, out role))
            {
                role = ESchedulerRole.Main;
            }

            bool highAvailability = settings.GetBoolSettings("HighAvailability", false);

            _log.Info($"Scheduler starting: role {role}, port {parameters.GetSchedulerPort()}, high availability {highAvailability}");
            _scheduler = new Scheduler(parameters, master, role, highAvailability);
            _scheduler.Start();
        }

        public void StopService()
        {
            _log.Info("Scheduler stopping");
            _scheduler?.Stop();
            _scheduler = null;
        }
    }
}
