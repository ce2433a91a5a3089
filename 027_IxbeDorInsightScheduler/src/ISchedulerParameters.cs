/*
 * Supplies scheduler settings through an interface; the configuration-backed implementation reads
 * most values from the ISettingsManager resolved from GlobalServiceProvider on every call, so each
 * getter reflects the current stored setting. The tenant id comes from the application config
 * file, defaults apply when int or bool settings are absent, and IsAzureConfiguration is a plain
 * flag set by the caller rather than read from settings.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.FileStorage;
using System.Configuration;

namespace IxbeDor.Insight.Scheduler
{
    internal interface ISchedulerParameters
    {
        int GetSchedulerPort();
        bool GetAdvancedLog();
        string GetLogin();
        string GetTenantId();
        string GetPassword();
        /// <summary>
        /// The implementation ignores lastUrl and always returns the stored DataServiceUrl setting.
        /// </summary>
        string GetDataServiceUrl(string lastUrl);
        int GetTimeout();
        string GetExecutionInterval();
        IFileStorageProvider GetFileProvider();
        bool IsAzureConfiguration { get; set; }

        bool GetLogQuery();
        int GetHACheckInterval();
        string GetMachineName();
        int GetMaxConcurrentAlerts();
    }

    internal class ConfigurationSchedulerParameters : ISchedulerParameters
    {
        private bool _isAzureConfiguration;
        
        /// <summary>
        /// A missing SchedulerPort yields 13562 without going through GetPort; a present value is
        /// parsed, so a non-numeric setting throws FormatException, and the number is then passed
        /// through SolutionConfigurationHelper.GetPort.
        /// </summary>
        public int GetSchedulerPort()
        {
            var value = GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("SchedulerPort");
            if (value == null)
            {
                return 13562;
            }
            return SolutionConfigurationHelper.GetPort(int.Parse(value));
        }

        public bool GetAdvancedLog()
        {
            return SettingsManager.GetBoolSettings(GlobalServiceProvider.GetService<ISettingsManager>(), "AdvancedLog", false);
        }

        public string GetLogin()
        {
            return GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("Login");
        }

        public string GetTenantId()
        {
            return ConfigurationManager.AppSettings.Get("TenantId");
        }

        /// <summary>
        /// The stored setting is encrypted; it is decrypted on each call.
        /// </summary>
        public string GetPassword()
        {
            return DBCore.CryptoManager.Decrypt(GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("Password"));
        }

        public string GetDataServiceUrl(string lastUrl)
        {
            return GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("DataServiceUrl");
        }

        public int GetTimeout()
        {
            return SettingsManager.GetIntSettings(GlobalServiceProvider.GetService<ISettingsManager>(), "TimeOut", 0);
        }
        
        public string GetExecutionInterval()
        {
            return GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("CheckExecutionInterval");
        }

        /// <summary>
        /// Returns a new local provider on each call.
        /// </summary>
        public IFileStorageProvider GetFileProvider()
        {
            return new LocalFileStorageProvider();
        }

        public bool IsAzureConfiguration
        {
            get { return _isAzureConfiguration; }
            set { _isAzureConfiguration = value; }
        }

        /// <summary>
        /// Reads the same AdvancedLog key as GetAdvancedLog, so both return the same value.
        /// </summary>
        public bool GetLogQuery()
        {
            return SettingsManager.GetBoolSettings(GlobalServiceProvider.GetService<ISettingsManager>(), "AdvancedLog", false);
        }

        public int GetHACheckInterval()
        {
            // Defaults to 5000 when HATimeOut is not set.
            return SettingsManager.GetIntSettings(GlobalServiceProvider.GetService<ISettingsManager>(), "HATimeOut", 5000);
        }

        public string GetMachineName()
        {
            var machineName = GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("MachineName");
            // A null or empty MachineName setting falls back to the DNS host name of this machine.
            return string.IsNullOrEmpty(machineName) ? System.Net.Dns.GetHostName() : machineName;
        }

        public int GetMaxConcurrentAlerts()
        {
            // Defaults to 0 when MaxConcurrentAlerts is not set.
            return SettingsManager.GetIntSettings(GlobalServiceProvider.GetService<ISettingsManager>(), "MaxConcurrentAlerts", 0);
        }
    }
}
