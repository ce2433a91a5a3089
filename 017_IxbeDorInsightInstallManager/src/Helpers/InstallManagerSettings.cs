using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using IxbeDor.Insight.Common;
using Ixbedor.Insight.InstallManager.Model;

namespace Ixbedor.Insight.InstallManager.Helpers
{
    /// <summary>
    /// Settings of the install manager: the appSettings of its own .exe.config. The key file
    /// setting follows the model: while a custom key is in use it names the key file the
    /// installer writes, and that name goes into the configs it rewrites.
    /// </summary>
    public class InstallManagerSettings : ISettingsManager
    {
        private const string KeyFileSetting = "Insight.KeyFile";

        public string GetSetting(string name)
        {
            if (name == KeyFileSetting && InstallationModel.Instance.CustomKey)
            {
                return InstallationModel.Instance.KeyFilePath;
            }
            return ConfigurationManager.AppSettings[name];
        }

        public string GetSetting(string name, string lastValue)
        {
            return GetSetting(name);
        }

        public bool IsAzure
        {
            get { return false; }
        }

        public IEnumerable<string> FindKeys(Func<string, bool> predicate)
        {
            return ConfigurationManager.AppSettings.AllKeys.Where(predicate);
        }
    }
}
