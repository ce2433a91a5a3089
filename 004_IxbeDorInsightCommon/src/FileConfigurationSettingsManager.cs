/*
 * Reads settings from the appSettings section of the application configuration file, either by key
 * or by filtering all keys with a predicate; IsAzure is always false.
 */
namespace IxbeDor.Insight.Common
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;

    public sealed class FileConfigurationSettingsManager : ISettingsManager
    {
        public string GetSetting(String name)
        {
            return ConfigurationManager.AppSettings[name];
        }

        public IEnumerable<String> FindKeys(Func<String, Boolean> predicate)
        {
            return ConfigurationManager.AppSettings.AllKeys.Where(predicate);
        }

        public Boolean IsAzure { get; } = false;


        /// <summary>
        /// lastValue is ignored, so the result is the same as GetSetting(name).
        /// </summary>
        public string GetSetting(string name, string lastValue)
        {
           return GetSetting(name);
        }
    }
}
