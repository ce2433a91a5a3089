/*
 * Edits configuration files for the installer. UpdateConfig opens any file as an executable config
 * through a file map, then reads or writes appSettings keys and saves after each change. UpdateXML
 * loads an XML settings file, overwrites the first matching elements and attributes with
 * connection, site and credential values, and writes the file back in place.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
    public class UpdateConfig
    {
        public void Update(string project, string serviceUrl)
        {
            // The first command-line argument is the program path, so this edits the running
            // installer's own .config file.
            string fileName = System.Environment.GetCommandLineArgs()[0];
            string configFile = fileName + ".config";
            ChangeConfigValue(configFile, "Project", project, false);
            ChangeConfigValue(configFile, "DataServiceUrl", serviceUrl, false);
        }

        internal static Configuration GetConfiguration(string configFile)
        {
            ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
            configMap.ExeConfigFilename = configFile;
            // Mapping the file lets any path, such as a site's web.config, be opened as an
            // executable configuration without user-level overrides.
            return ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
        }

        public bool ChangeConfigValue(string configFile, string name, string value, bool throwException = false)
        {
            Logger.LogMessage(string.Format("Start change config file {0}.", configFile));

            try
            {
                Configuration config = GetConfiguration(configFile);

                // Adds the key if it is absent, otherwise overwrites its value.
                if (config.AppSettings.Settings[name] == null)
                {
                    config.AppSettings.Settings.Add(name, value);
                }
                else
                {
                    config.AppSettings.Settings[name].Value = value;
                }
                // Each call saves the file, so several changes mean several writes.
                config.Save();

                Logger.LogMessage(string.Format("End change config file {0}.", configFile));

                return true;
            }
            catch (Exception ex)
            {
                // The exception is rethrown only on request; otherwise it is logged and false is
                // returned, which callers treat as failure.
                if (throwException) throw ex;
                Logger.LogMessage("Exception thrown: " + ex.Message);
                return false;
            }
        }

        internal static string GetConfigValue(string strConfigFile, string strSettingName)
        {
            // A missing file, an empty path or an absent key all yield an empty string, which
            // callers treat as not set.
            if (!string.IsNullOrEmpty(strConfigFile) && File.Exists(strConfigFile))
            {
                Configuration oConfig = GetConfiguration(strConfigFile);

                if (oConfig.AppSettings.Settings.AllKeys.Contains(strSettingName))
                {
                    return oConfig.AppSettings.Settings[strSettingName].Value;
                }
            }
            return string.Empty;
        }
    }

    public class UpdateXML
    {
        private readonly System.Xml.XmlDocument _document;
        private readonly string _path;

        public UpdateXML(string path)
        {
            Logger.LogMessage("Begin Update XML file: {0}", path);
            _path = path;
            _document = new System.Xml.XmlDocument();
            // With no resolver, external DTDs or entities referenced by the file are not fetched
            // during load.
            _document.XmlResolver = null;
            FileStream stream = System.IO.File.OpenRead(path);
            _document.Load(stream);
            stream.Close();
            Logger.LogMessage("End Update XML file: {0}", path);
        }

        private string GetConnProperty(System.Data.Common.DbConnectionStringBuilder oDBConnStrBuilder, string strPropName)
        {
            object oConnProp = null;
            // Connection string builder keys are case-insensitive, so "user id" matches "User Id";
            // an absent key yields an empty string.
            if (oDBConnStrBuilder.TryGetValue(strPropName, out oConnProp))
            {
                return oConnProp.ToString();
            }
            return string.Empty;
        }

        public void UpdateNodes(string installDirectory, string connectionString, string dbType, string webSiteName, string poolName, string port, string useSSL, bool isUpgrade, string strAdministratorPassword)
        {
            UpdateXMLAttribute("WebDirContext", "Port", port);
            UpdateXMLAttribute("WebDirContext", "UseSSL", useSSL);
            UpdateXMLAttribute("DBSettings", "UseExistingDB", isUpgrade.ToString());

            UpdateXMLElement("InstallDirectory", installDirectory);
            System.Data.Common.DbConnectionStringBuilder oDBConnStrBuilder = new System.Data.Common.DbConnectionStringBuilder();
            oDBConnStrBuilder.ConnectionString = connectionString;

            // Oracle connections store the TNS alias from Data Source; other databases store the
            // server and database name.
            if (dbType == "Oracle")
            {
                UpdateXMLElement("AuthTNS", GetConnProperty(oDBConnStrBuilder, "Data Source"));
                UpdateXMLElement("AuthUser", GetConnProperty(oDBConnStrBuilder, "User Id"));
                UpdateXMLElement("AuthPassword", GetConnProperty(oDBConnStrBuilder, "Password"));
                UpdateXMLElement("WebSiteName", webSiteName);
                UpdateXMLElement("ApplicationPoolName", poolName);
            }
            else
            {
                string strUserName = GetConnProperty(oDBConnStrBuilder, "User Id");
                string strPassword = GetConnProperty(oDBConnStrBuilder, "Password");

                UpdateXMLElement("ServerName", GetConnProperty(oDBConnStrBuilder, "Data Source"));
                UpdateXMLElement("AuthDBName", GetConnProperty(oDBConnStrBuilder, "Initial Catalog"));
                UpdateXMLElement("User", strUserName);
                UpdateXMLElement("Password", strPassword);
                // SQL authentication is marked True only when both user and password are present;
                // a connection string without a User Id, for example, sets it False.
                if (string.IsNullOrEmpty(strUserName) || string.IsNullOrEmpty(strPassword))
                {
                    UpdateXMLAttribute("ServerName", "IsSQLAuthorisation", "False");
                }
                else
                {
                    UpdateXMLAttribute("ServerName", "IsSQLAuthorisation", "True");
                }

            }

            // Written for both database types.
            UpdateXMLElement("WebSiteName", webSiteName);
            UpdateXMLElement("ApplicationPoolName", poolName);

            UpdateXMLAttribute("AuthSettings", "Password", strAdministratorPassword);

            // All edits are persisted by one save at the end.
            Save();
        }

        internal void Save()
        {
            // The file is deleted first because OpenWrite does not truncate, so a shorter document
            // written over the old one would leave stale bytes at its end.
            File.Delete(_path);

            FileStream stream = System.IO.File.OpenWrite(_path);

            _document.Save(stream);

            stream.Close();
        }

        public void UpdateXMLAttribute(string element, string attribute, string value)
        {
            // Only the first element with that tag is changed; the element and attribute must
            // exist, or the lookup yields null and the assignment throws.
            System.Xml.XmlNode node = _document.GetElementsByTagName(element)[0];
            node.Attributes[attribute].InnerText = value;
            _document.ImportNode(node, true);
        }

        public void UpdateXMLElement(string key, string value)
        {
            System.Xml.XmlNode node = _document.GetElementsByTagName(key)[0];
            // InnerText replaces any child content of the first matching element.
            node.InnerText = value;
            _document.ImportNode(node, true);
        }
    }
}
