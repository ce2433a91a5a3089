/*
 * Exposes export and PDF limits and the export connection string as static properties, each read
 * by name from SettingsManager on every access and falling back to a built-in default.
 */
using IxbeDor.Insight.Common;

namespace WcfDataService
{
    class Config
    {
        public static long PdfMaxNumberOfRows
        {
            get
            {
                return GetValue("Insight.DataService.PdfMaxNumberOfRows", 5000);
            }
        }

        public static long ExportMaxNumberOfRows
        {
            get
            {
                return GetValue("Insight.DataService.ExportMaxNumberOfRows", 200000);
            }
        }

        public static string ExportConnectionString
        {
            get
            {
                return GetValue("Insight.DataService.ExportConnectionString", string.Empty);
            }
        }

        /// <summary>
        /// Only a null setting yields the default; an empty string is returned as is.
        /// </summary>
        private static string GetValue(string valueName, string defaultValue)
        {
            var setting = SettingsManager.GetSetting(valueName);
            if (setting == null)
                return defaultValue;

            return setting;
        }

        /// <summary>
        /// A missing or non-numeric setting such as "5k" falls back to the default, so
        /// PdfMaxNumberOfRows stays 5000 unless a valid long is configured.
        /// </summary>
        private static long GetValue(string valueName, long defaultValue)
        {
            var setting = SettingsManager.GetSetting(valueName);
            long value;
            if (setting == null || !long.TryParse(setting, out value))
            {
                return defaultValue;
            }
            return value;
        }
    }
}
