/*
 * Holds setting names, storage names and timing values for the Insight Azure code; the appender
 * reads its log level, time threshold and storage settings through these names.
 */
namespace Ixbedor.Insight.AzureCommon
{
    public static class Constants
    {
        public const string LogLevelSettingName = "Insight.LogLevel";
        public const string LogTimeThresholdSettingName  = "Insight.LogTimeThreshold";
        public const string StorageSettingName  = "Insight.Storage";
        public const string PasswordSettingName  = "Insight.Password";
        public const string LocalStorageTempName = "Temp";

        /// <summary>
        /// Same text as the literal prefix FullTableName uses in the appender, which does not read
        /// this constant.
        /// </summary>
        public const string LogTablePrefix = "insightLog";

        public const string LocksContainerName = "ixbedor-insight-locks";
        public const string LockFileName = "scheduler-lock.txt";

        public const string DaysMantainLogs = "Insight.DaysMantainLogs";
        public const string LogsDownloadLimit = "Insight.LogsDownloadLimit";

        public const int LeaseLengthInSeconds = 35;
        public const int LeewayInSeconds = 5;
    }

}
