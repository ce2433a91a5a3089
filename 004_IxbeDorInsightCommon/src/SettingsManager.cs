/*
 * Static entry point for string settings, taken from a settings manager that is resolved through
 * GlobalServiceProvider inside a Lazy on the first read of Instance. The extension methods parse
 * bool and int values and return the caller's default when the text does not parse. The file root
 * directory falls back to a second setting.
 */
using System;

namespace IxbeDor.Insight.Common
{
    public static class SettingsManager
    {
        /// <summary>
        /// Nothing is resolved until Instance is first read.
        /// </summary>
        private static readonly Lazy<ISettingsManager> instance =
            Lazy.Create<ISettingsManager>(GlobalServiceProvider.GetService<ISettingsManager>, true);

        public static ISettingsManager Instance => instance.Value;

        /// <summary>
        /// Rejects blank names before the manager is asked.
        /// </summary>
        public static string GetSetting(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Setting name can not be null or empty", nameof(name));
            }

            return Instance.GetSetting(name);
        }

        /// <summary>
        /// This goes to the given manager directly, so the blank-name check in GetSetting is
        /// skipped. bool.TryParse accepts "true" or "False" in any case. Values such as "yes" or
        /// "1", or a null value, return defaultValue.
        /// </summary>
        public static bool GetBoolSettings(this ISettingsManager manager, string name, bool defaultValue = false)
        {
            if (manager == null)
            {
                throw new ArgumentNullException(nameof(manager));
            }

            var value = manager.GetSetting(name);

            if (bool.TryParse(value, out var boolValue))
            {
                return boolValue;
            }

            return defaultValue;
        }

        public static int GetIntSettings(this ISettingsManager manager, string name, int defaultValue = 0)
        {
            if (manager == null)
            {
                throw new ArgumentNullException(nameof(manager));
            }
            var value = manager.GetSetting(name);
            // Text that is not an integer or that overflows int, such as "1.5" or "99999999999",
            // gives defaultValue.
            if (int.TryParse(value, out var intValue))
            {
                return intValue;
            }

            return defaultValue;
        }

        public static string GetFileRootDirectory()
        {
            var fileDirectory = GetSetting("Insight.DataService.FileRootDirectory");
            // Only a null or empty value falls back; a value of only whitespace is returned
            // unchanged.
            if (string.IsNullOrEmpty(fileDirectory))
            {
                fileDirectory = GetSetting("Insight.DirectoryForTempDataSourceFile");
            }
            return fileDirectory;
        }

        public static bool UseSourceFolder()
        {
            // A missing or unparseable value means false.
            return Instance.GetBoolSettings("Insight.DataService.UseSourceFolder", false);
        }
    }
}
