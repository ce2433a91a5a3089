/*
 * Names of connection strings, database settings and configuration keys, plus two helpers that
 * build numbered database prefixes.
 */
using System.Configuration;


namespace PADService
{
    public class Setting
    {
        public const string KC = "KC";
        public const string StatsKC = "StatsKC";

        /// <summary>
        /// Index 0 gives the bare prefix and any other index i gives the prefix followed by i − 1:
        /// 0 gives "KC", 1 gives "KC0", 2 gives "KC1".
        /// </summary>
        public static string GetKCDBPrefix(int i)
        {
            return KC + (i == 0 ? "" : (i - 1).ToString());
        }

        /// <summary>
        /// Same numbering with the StatsKC prefix, e.g. 3 gives "StatsKC2".
        /// </summary>
        public static string GetRKCDBPrefix(int i)
        {
            return StatsKC + (i == 0 ? "" : (i - 1).ToString());
        }

        public const string Stage = "Master";
        /// <summary>
        /// Also the connection name PublishBatchClassDetails opens for its writes.
        /// </summary>
        public const string InsightData = "InsightData";
        public const string DBConnectionString = "DBConnectionString";
        public const string DBProviderName = "DBProviderName";
        public const string DBName = "DBName";
        public const string DBTimeZone = "DBTimeZone";
        public const string DBServer = "DBServer";
        public const string DBTimeZoneDSTAdjustmentRules = "DBTimeZoneDSTAdjustmentRules";
        public const string DSTAdjustmentRules = "DSTAdjustmentRules";
        public const string InsightKeyFile = "Insight.KeyFile";
        public const string Login = "Login";
        public const string Password = "Password";

        // Listener App.config

        public const string BindingSecurityConfigPath = "configuration/system.serviceModel/bindings/basicHttpBinding/binding/security";
        public const string BindingSecurityMode = "mode";

        public const string AppSettingsConfigPath = "configuration/appSettings";
        public const string LogFile = "LogFilePath";
        /// <summary>
        /// Setting names read from the appSettings section; the two polling intervals are in
        /// seconds, as LicensePolling uses them.
        /// </summary>
        public const string LicenseServersSettingName = "LicenseServers";
        public const string VolumePollingIntervalSecondsSettingName = "VolumePollingIntervalSeconds";
        public const string StationPollingIntervalSecondsSettingName = "StationPollingIntervalSeconds";
        public const string LicensePredictPeriodDaysSettingName = "LicensePredictPeriodDays";
        public const string LicenseHistoricalDaysUseToPredictSettingName = "LicenseHistoricalDaysUseToPredict";
        public const string IsDailyVolumeLicenseStat = "IsDailyVolumeLicenseStat";
    }
}
