/*
 * Fills the InstallationModel singleton from an XML settings file under the application directory,
 * or calls RegistryManager.LoadModel when the file is absent. LoadModel hands each section under
 * InstallSettings to its own loader. LoadAuthDbSettings records the server type and settings
 * object, then has DbConnectionManager build and probe the auth connection, storing the storage
 * object or null in Model.DBSetting.AuthConnectionInfo. Most loaders skip a missing element. A
 * missing attribute fails on its Value access, and bool.Parse and int.Parse throw on malformed
 * text; none of these exceptions are caught here.
 */
using Ixbedor.Insight.InstallManager.Model;
using SQLSettings = Ixbedor.Insight.InstallManager.Model.SQLSettings;
using log4net;
using System.IO;
using System.Xml;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;

namespace Ixbedor.Insight.InstallManager.Common
{
    public class ExtSettingsManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExtSettingsManager));
        private static readonly InstallationModel Model = InstallationModel.Instance;

        public static void LoadModel()
        {
            Logger.Debug("LoadModel");
            string path = Path.Combine(Model.ApplicationDirectory, Model.FileSettingsPath);
            XmlDocument xml = new XmlDocument();
            if (File.Exists(path))
            {
                Logger.Debug("Load settings file " + path);
                xml.Load(path);

                LogSettings(path);
                // InstallDirectory and WebDirContext are read without a null check, so both
                // elements must be present in the file.
                LoadInstallDirectory(xml.SelectSingleNode("//InstallSettings/InstallDirectory"));
                LoadMultiTenant(xml.SelectSingleNode("//InstallSettings/MultiTenant"));
                LoadAuthDbSettings(xml);
                LoadSecuritySettings(xml.SelectSingleNode("//InstallSettings/Security"));
                LoadWebDirContext(xml.SelectSingleNode("//InstallSettings/WebDirContext"));
                LoadUpdateAllProjects(xml.SelectSingleNode("//InstallSettings/Projects"));
                LoadLoginStatus(xml.SelectSingleNode("//InstallSettings/AuthSettings"));
                LoadRemoteInsightDataserviceSettings(xml.SelectSingleNode("//InstallSettings/RemoteInsightDataserviceSettings"));
            }
            else
            {
                Logger.Info("The settings file doesn't exist. Start Loading model settings from the registry.");
                RegistryManager.LoadModel();
            }
        }

        /// <summary>
        /// Reloads the file into a separate document so the masking never touches the values the
        /// loaders read. Every element whose name contains "Password", and the Password attribute
        /// of AuthSettings, is replaced by eight asterisks before the whole XML is logged at Debug
        /// level.
        /// </summary>
        private static void LogSettings(string path)
        {
            string strOfStars = new string('*', 8);
            XmlDocument xml = new XmlDocument();
            xml.Load(path);
            XmlNodeList rows = xml.SelectNodes("//*[contains(name(), 'Password')]");
            if (rows != null)
                foreach (XmlNode node in rows)
                {
                    node.InnerText = strOfStars;
                }
            // The XPath above selects elements only, so the Password attribute of AuthSettings
            // needs its own step.
            XmlNode authSettings = xml.SelectSingleNode("//AuthSettings");
            if (authSettings?.Attributes?["Password"] != null)
            {
                authSettings.Attributes["Password"].Value = strOfStars;
            }
            Logger.Debug("Settings: \n" + xml.InnerXml);
        }

        /// <summary>
        /// The element's presence alone turns on UseRemoteWcf. Port, UseSSL and Host must then all
        /// be present, and Port and UseSSL must parse.
        /// </summary>
        private static void LoadRemoteInsightDataserviceSettings(XmlNode node)
        {
            Logger.Debug("LoadRemoteInsightDataserviceSettings");
            if (node != null)
            {
                Model.WebDirectoryContext.UseRemoteWcf = true;
                if (node.Attributes != null)
                {
                    Model.WebDirectoryContext.RemoteWcfPort = int.Parse(node.Attributes["Port"].Value);
                    Model.WebDirectoryContext.RemoteWcfUseSSL = bool.Parse(node.Attributes["UseSSL"].Value);
                    Model.WebDirectoryContext.RemoteWcfHost = node.Attributes["Host"].Value;
                }
            }
        }

        /// <summary>
        /// Login is optional and becomes null if absent, while Password is required. The same
        /// password also becomes the web directory administrator password, and ProjectManager later
        /// logs in with these credentials.
        /// </summary>
        private static void LoadLoginStatus(XmlNode node)
        {
            if (node != null && node.Attributes != null)
            {
                string login = node.Attributes["Login"]?.Value;
                string password = node.Attributes["Password"].Value;

                Model.LoginStatus.Login = login;
                Model.LoginStatus.Password = password;
                Model.WebDirectoryContext.AdministratorPassword = password;
            }

        }

        private static void LoadSecuritySettings(XmlNode node)
        {
            if (node?.Attributes != null)
            {
                string isGenKey = node.Attributes["GenerateKey"].Value;
                // bool.Parse accepts "true" or "false" in any case, ignoring surrounding
                // whitespace, and throws on anything else.
                Model.CustomKey = bool.Parse(isGenKey);
            }
        }

        private static void LoadUpdateAllProjects(XmlNode node)
        {
            if (node != null && node.Attributes != null)
            {
                string updateAllProjects = node.Attributes["UpdateAll"].Value;
                Model.UpdateAllProjects = bool.Parse(updateAllProjects);
            }
        }

        private static void LoadInstallDirectory(XmlNode node)
        {
            Model.InstallDirectory = node.InnerText;
        }

        private static void LoadMultiTenant(XmlNode node)
        {
            if (node != null)
            {
                Model.MultiTenant = bool.Parse(node.InnerText);
            }
        }

        private static void LoadAuthDbSettings(XmlDocument xml)
        {
            Logger.Debug("LoadAuthDBSettings");
           
            XmlNode dbSettings = xml.SelectSingleNode("//InstallSettings/DBSettings");
            if (dbSettings != null)
            {
                XmlNode serverType = dbSettings.SelectSingleNode("ConnectionType");
                if (serverType != null)
                {
                    // Type names are matched case-sensitively. Any other value leaves
                    // ConnectionType and DBSetting as they were.
                    switch (serverType.InnerText)
                    {
                        case "MSSQL":
                            Model.ConnectionType = SQLTypeEnum.SQLServerTypes.MSSQL;
                            LoadMsSQLSettings(dbSettings);
                            break;
                        case "MySQL":
                            Model.ConnectionType = SQLTypeEnum.SQLServerTypes.MySQL;
                            LoadMySQLSettings(dbSettings);
                            break;
                        case "Oracle":
                            Model.ConnectionType = SQLTypeEnum.SQLServerTypes.Oracle;
                            LoadOracleSettings(dbSettings);
                            break;
                    }
                }
            }
            // Runs even when DBSettings is missing, using whatever ConnectionType and DBSetting
            // the model already holds. GetConnectionInformation reads the values just set, so it
            // must come after the switch.
            ConnectionInformation authConnectionInformation = DbConnectionManager.GetConnectionInformation();
            Model.DBSetting.AuthConnectionInfo = DbConnectionManager.GetInsightStorage(authConnectionInformation);
        }

        /// <summary>
        /// Builds a fresh settings object and assigns it to Model.DBSetting only at the end,
        /// replacing any earlier one. UseExistingDB is read from the DBSettings element itself.
        /// IsSQLAuthorisation is read from ServerName and selects the connection format in
        /// DbConnectionManager.
        /// </summary>
        private static void LoadMsSQLSettings(XmlNode db)
        {
            Logger.Debug("LoadMsSQLSettings");
            SQLSettings.InsightMsSQLSettings applicationSettings = new SQLSettings.InsightMsSQLSettings();

            XmlNode node = db.SelectSingleNode("AuthDBName");
            if (node != null)
            {
                applicationSettings.AuthDBName = node.InnerText;
            }
            if (db.Attributes != null)
            {
                applicationSettings.UseExistingDB = bool.Parse(db.Attributes["UseExistingDB"].Value);
            }

            node = db.SelectSingleNode("ServerName");
            if (node != null)
            {
                applicationSettings.ServerName = node.InnerText;
                if (node.Attributes != null)
                {
                    applicationSettings.IsSQLAuthorisation = bool.Parse(node.Attributes["IsSQLAuthorisation"].Value);
                }
            }

            node = db.SelectSingleNode("User");
            if (node != null)
            {
                applicationSettings.User = node.InnerText;
            }

            node = db.SelectSingleNode("Password");
            if (node != null)
            {
                applicationSettings.Password = node.InnerText;
            }

            Model.DBSetting = applicationSettings;
        }

        /// <summary>
        /// Same layout as the MS SQL loader, but there is no IsSQLAuthorisation attribute, because
        /// MySQL strings are always built with a user and password.
        /// </summary>
        private static void LoadMySQLSettings(XmlNode db)
        {
            Logger.Debug("LoadMySQLSettings");
            SQLSettings.InsightMySQLSettings settings = new SQLSettings.InsightMySQLSettings();

            XmlNode node = db.SelectSingleNode("AuthDBName");
            if (node != null)
            {
                settings.AuthDBName = node.InnerText;
            }
            if (db.Attributes != null)
            {
                settings.UseExistingDB = bool.Parse(db.Attributes["UseExistingDB"].Value);
            }

            node = db.SelectSingleNode("ServerName");
            if (node != null)
            {
                settings.ServerName = node.InnerText;
            }

            node = db.SelectSingleNode("User");
            if (node != null)
            {
                settings.User = node.InnerText;
            }

            node = db.SelectSingleNode("Password");
            if (node != null)
            {
                settings.Password = node.InnerText;
            }

            Model.DBSetting = settings;
        }
        
        /// <summary>
        /// Reads AuthTNS, AuthUser and AuthPassword instead of the element names the other two
        /// loaders use, and always sets ProviderType to Odp.
        /// </summary>
        private static void LoadOracleSettings(XmlNode db)
        {
            Logger.Debug("LoadOracleSettings");
            SQLSettings.InsightOracleSettings settings = new SQLSettings.InsightOracleSettings();

            XmlNode node = db.SelectSingleNode("AuthTNS");
            if (node != null)
            {
                settings.AuthTNS = node.InnerText;
            }
            node = db.SelectSingleNode("AuthUser");
            if (node != null)
            {
                settings.AuthUser = node.InnerText;
            }
            node = db.SelectSingleNode("AuthPassword");
            if (node != null)
            {
                settings.AuthPassword = node.InnerText;
            }

            if (db.Attributes != null)
            {
                settings.UseExistingDB = bool.Parse(db.Attributes["UseExistingDB"].Value);
            }

            settings.ProviderType = SQLTypeEnum.SQLProviderTypes.Odp;
            Model.DBSetting = settings;
        }

        /// <summary>
        /// CreateAppPool, CreateWebSite, Port and UseSSL must all be present and parse. The pool
        /// and site names are optional and keep their previous values when absent.
        /// </summary>
        private static void LoadWebDirContext(XmlNode iis)
        {
            Logger.Debug("LoadWebDirContext");

            if (iis.Attributes != null)
            {
                Model.WebDirectoryContext.CreateAppPool = bool.Parse(iis.Attributes["CreateAppPool"].Value);
                Model.WebDirectoryContext.CreateWebSite = bool.Parse(iis.Attributes["CreateWebSite"].Value);
                Model.WebDirectoryContext.Port = int.Parse(iis.Attributes["Port"].Value);
                Model.WebDirectoryContext.UseSSL = bool.Parse(iis.Attributes["UseSSL"].Value);
            }

            XmlNode node = iis.SelectSingleNode("ApplicationPoolName");
            if (node != null)
            {
                Model.WebDirectoryContext.ApplicationPoolName = node.InnerText;
            }
            node = iis.SelectSingleNode("WebSiteName");
            if (node != null)
            {
                Model.WebDirectoryContext.WebSiteName = node.InnerText;
            }
        }
    }
}
