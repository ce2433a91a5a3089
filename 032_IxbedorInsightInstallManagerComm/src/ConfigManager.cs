/*
 * Rewrites the XML configuration files of several deployed components, and this program's own exe
 * config, from settings held in the shared InstallationModel singleton and from connection details
 * passed by the caller. Each public Change method checks that the file exists, loads it into an
 * XmlDocument, edits nodes found by XPath through the private helpers, and saves it back to the
 * same path, so edits happen in place and a missing file is only logged. Connection strings placed
 * in appSettings are written with CryptoManager.Crypt and read back with CryptoManager.Decrypt.
 * Two methods also open the user store through InsightDirectDocumentStorage, either to choose a
 * login for the scheduler config or to store a new admin password hash.
 */
using Ixbedor.Insight.InstallManager.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DBCore;
using DbConnection = IxbeDor.Insight.DBCore.ConnectionInformation;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.Storage.Repository;

namespace Ixbedor.Insight.InstallManager.Common
{
    public class ConfigManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConfigManager));
        /// <summary>
        /// Its WebDirectoryContext and LoginStatus are read on each call, so they must hold their
        /// final values before any Change method runs.
        /// </summary>
        private static readonly InstallationModel _model = InstallationModel.Instance;
        /// <summary>
        /// Used two ways: as an exact key in this program's own exe config, and in
        /// ChangeAppSettingsNode as a substring test, so prefixed keys such as
        /// Insight.Admin.MasterDBConnectionString in other configs also match. DbNameKey and
        /// ProviderKey below follow the same pattern.
        /// </summary>
        private const string ConnectionStringKey = "MasterDBConnectionString";
        private const string DbNameKey = "MasterDBName";
        private const string ProviderKey = "MasterDBProviderName";
        private const string DataServiceUrlKey = "DataServiceUrl";

        /// <summary>
        /// Relative paths with backslash separators; ChangeConfig picks per-file edits by
        /// case-insensitive suffix, so these endings must keep matching those suffix checks.
        /// </summary>
        public static readonly string[] FullConfigsPaths = {
                                                               @"ImportExport\IxbeDor.Insight.ImportExport.EntryPoint.exe.config",
                                                               @"OfficeISClients\ExcelPlugIn\IxbeDor.Insight.ExcelAddIn.dll.config",
                                                               @"Server\IxbeDor.Insight.DashboardServer.exe.config",
                                                               @"SchedulerServer\IxbeDor.Insight.Scheduler.exe.config",
                                                               @"WcfDataService\Web.Config",
                                                               @"DataFileProcessorService\Web.config",
                                                               @"HtmlInsight\Web.config",
                                                               @"HtmlInsight\Admin\Web.config",
                                                               @"HtmlInsight\Studio\Web.config",
                                                               @"HtmlInsight\View\Web.config",
                                                               @"HtmlInsight\DataLoad\Web.config",
                                                               @"HtmlInsight\reporthtml\Web.config",
                                                               @"HtmlInsight\Themes\Web.config"
                                                           };

        /// <summary>
        /// Sets the appSettings entry ApplicationName to viewName, appending an add element with
        /// key and value attributes when the entry is absent. If there is no
        /// configuration/appSettings node, or the existing entry has no value attribute, nothing
        /// changes, yet the file is still saved.
        /// </summary>
        public static void ChangeViewName(string path, string viewName)
        {
            if (!File.Exists(path))
            {
                _logger.Error(string.Format("Config file {0} not found", path));
                return;
            }

            _logger.Info(string.Format("Change {0} config file", path));
            var doc = new XmlDocument();
            doc.Load(path);
            var node = doc.SelectSingleNode("configuration/appSettings/add[@key='ApplicationName']");
            if (node == null)
            {
                var appSettingsNode = doc.SelectSingleNode("configuration/appSettings");
                if (appSettingsNode != null)
                {
                    // A null namespace gives an element outside any namespace, the same kind of
                    // add element the unprefixed XPath above looks for.
                    var newNode = doc.CreateNode(XmlNodeType.Element, "add", null);
                    var keyAttribute = doc.CreateAttribute("key");
                    keyAttribute.Value = "ApplicationName";
                    var valueAttribute = doc.CreateAttribute("value");
                    valueAttribute.Value = viewName;
                    if (newNode.Attributes != null)
                    {
                        newNode.Attributes.Append(keyAttribute);
                        newNode.Attributes.Append(valueAttribute);
                    }
                    appSettingsNode.AppendChild(newNode);
                }
            }
            else if (node.Attributes != null && node.Attributes["value"] != null)
            {
                node.Attributes["value"].Value = viewName;                
            }
            doc.Save(path);
        }

        /// <summary>
        /// Forces every appSettings add whose key is exactly Debug to value false; no entry is
        /// created when none exists.
        /// </summary>
        private static void ChangeDebugNode(XmlNode node)
        {
            if (node.HasChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    // Attributes is null for non-element children such as comments, which is why
                    // that test comes first.
                    if (childNode.Attributes != null && childNode.Attributes["key"].Value.Equals("Debug"))
                    {
                        childNode.Attributes["value"].Value = "false";
                        _logger.Info("Set Debug node value into false");
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites only an existing mode attribute; a security element without mode is left as
        /// it is rather than given one.
        /// </summary>
        private static void ChangeSecureModeNode(XmlNode node, string nodeValue)
        {
            if (node.Attributes != null)
            {
                if (node.Attributes["mode"] != null)
                {
                    node.Attributes["mode"].Value = nodeValue;
                }
            }
        }

        /// <summary>
        /// Leaves exactly one metadata flag on the node: httpGetEnabled and httpsGetEnabled are
        /// both removed, then the one matching useSSL is appended with value true. For example,
        /// useSSL true turns httpGetEnabled="true" into httpsGetEnabled="true". Removing first
        /// keeps the flag for the other scheme from surviving a switch between HTTP and HTTPS.
        /// </summary>
        private static void ChangeServiceMetadataNode(XmlDocument doc, XmlNode node, bool useSSL)
        {
            if (node.Attributes != null)
            {
                if (node.Attributes["httpGetEnabled"] != null)
                {
                    node.Attributes.Remove(node.Attributes["httpGetEnabled"]);
                }
                if (node.Attributes["httpsGetEnabled"] != null)
                {
                    node.Attributes.Remove(node.Attributes["httpsGetEnabled"]);
                }

                var attrName = useSSL ? "httpsGetEnabled" : "httpGetEnabled";
                var attr = doc.CreateAttribute(attrName);
                attr.Value = "true";
                node.Attributes.Append(attr);
            }
        }

        /// <summary>
        /// Writes the given URL into each appSettings entry keyed DataServiceUrl; the two helpers
        /// below do the same for HtmlServiceUrl and the data file processor key, differing only in
        /// key and value.
        /// </summary>
        private static void ChangeComponentDataServiceNode(XmlNode node, string componentDataServiceUrl)
        {
            if (node.HasChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Attributes != null && childNode.Attributes["key"].Value.Equals(DataServiceUrlKey))
                    {
                        childNode.Attributes["value"].Value = componentDataServiceUrl;
                        _logger.Info(string.Format("Component data service url : {0}", componentDataServiceUrl));
                    }
                }
            }
        }

        private static void ChangeHtmlComponentDataServiceNode(XmlNode node, string htmlComponentDataServiceUrl)
        {
            if (node.HasChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Attributes != null && childNode.Attributes["key"].Value.Equals("HtmlServiceUrl"))
                    {
                        childNode.Attributes["value"].Value = htmlComponentDataServiceUrl;
                        _logger.Info(string.Format("Html component data service url : {0}", htmlComponentDataServiceUrl));
                    }
                }
            }
        }

        private static void ChangeDataFileProcessorServiceNode(XmlNode node, string compName, string httpStr)
        {
            // Unlike the other two URL helpers, this one builds its URL from the caller's scheme
            // and host with no port, so ChangeConfig's remote WCF host and port never reach this
            // entry.
            var url = string.Format("{0}://{1}/DataFileProcessorService/DataService.svc", httpStr, compName);
            if (node.HasChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Attributes != null && childNode.Attributes["key"].Value.Equals("Insight.DataFileProcessor.DataFileProcessorServiceUrl"))
                    {
                        childNode.Attributes["value"].Value = url;
                        _logger.Info(string.Format("Component data service url : {0}", url));
                    }
                }
            }
        }

        /// <summary>
        /// Points two named connection strings, for the FTP downloader and the data loader, at the
        /// same plain ConnectionString; unlike the appSettings values elsewhere in this class, it
        /// is not passed through CryptoManager. Entries that are absent or lack a connectionString
        /// attribute are skipped, and the file is saved either way.
        /// </summary>
        public static void ChangeDfpConfig(string path, DbConnection dfpConnectionInfo)
        {
            if (!File.Exists(path))
            {
                _logger.Error(string.Format("Config file {0} not found", path));
                return;
            }

            _logger.Info(string.Format("Change {0} config file", path));

            var doc = new XmlDocument();
            doc.Load(path);
            var node = doc.SelectSingleNode("configuration/connectionStrings/add[@name='Ixbedor.FtpDownloader.Properties.Settings.FtpDownloaderConnectionString']");
            if (node != null && node.Attributes != null && node.Attributes["connectionString"] != null)
            {
                node.Attributes["connectionString"].Value = dfpConnectionInfo.ConnectionString;
            }

            node = doc.SelectSingleNode("configuration/connectionStrings/add[@name='Ixbedor.DataLoader.DataAccess.Properties.Settings.DataLoaderConnectionString']");
            if (node != null && node.Attributes != null && node.Attributes["connectionString"] != null)
            {
                node.Attributes["connectionString"].Value = dfpConnectionInfo.ConnectionString;
            }
            doc.Save(path);
        }

        /// <summary>
        /// Sets the scheduler's Login and Password appSettings. Both branches first run a database
        /// updater on authConnectionInfo when it is given; a null connection skips it. Values are
        /// written only when both nodes exist and adminPassword is non-empty, and the password is
        /// stored as passed. The file is saved even when nothing changed.
        /// </summary>
        public static void ChangeShedulerConfig(string path, string adminPassword, DbConnection authConnectionInfo, bool multiTenant)
        {   
            if (!File.Exists(path))
            {
                _logger.Warn(string.Format("Config file {0} is not found", path));
                return;
            }

            var doc = new XmlDocument();
            doc.Load(path);
            var loginNode = doc.SelectSingleNode("configuration/appSettings/add[@key='Login']");
            var passNode = doc.SelectSingleNode("configuration/appSettings/add[@key='Password']");

            if (!multiTenant)
            {

                InsightUser[] users = null;
                HashSet<Guid> adminRoles = null;

                if (authConnectionInfo != null)
                {
                    DBVersionUpdater.SimpleUpdateInsightBase(authConnectionInfo, null);
                    var storage = new InsightDirectDocumentStorage(authConnectionInfo);
                    users = storage.GetAllDocuments<InsightUser>();
                    // Ids of every role flagged IsAdmin, gathered into a set so the per-user role
                    // test below is a set lookup.
                    adminRoles =
                        storage.GetAllDocuments<Role>()
                            .Where(r => r.IsAdmin)
                            .Select(r => r.Id)
                            .ToHashSet();
                }

                if (loginNode != null && loginNode.Attributes != null 
                    && passNode != null && passNode.Attributes != null
                    && !string.IsNullOrEmpty(adminPassword))
                {
                    InsightUser adminUser = null;

                    if (users != null && adminRoles != null)
                    {
                        var name = loginNode.Attributes["value"].Value;

                        // Keeps the login already in the config when a user with that login
                        // exists; otherwise takes the first user holding any admin role, then
                        // simply the first user. For example, if the config says Login=scheduler
                        // and no user has that login, but the second user has an admin role, that
                        // user's login is written. With no users at all adminUser stays null and
                        // the old login remains.
                        adminUser =
                            users.FirstOrDefault(u => u.Login.Equals(name))
                            ??
                            users.FirstOrDefault(u => u.UserRoles.Any(r => adminRoles.Contains(r)))
                            ??
                            (users.Length > 0 ? users[0] : null);
                    }

                    // Without an auth connection users is null, so only the password is written.
                    if (adminUser != null)
                    {
                        loginNode.Attributes["value"].Value = adminUser.Login;
                    }

                    passNode.Attributes["value"].Value = adminPassword;
                }
            }
            else
            {
                // Multi-tenant mode runs the multi-tenant updater instead and reads no users at
                // all.
                if (authConnectionInfo != null)
                {
                    DBVersionUpdater.SimpleUpdateMultiTenantBase(authConnectionInfo, null);

                }

                if (loginNode != null && loginNode.Attributes != null
                    && passNode != null && passNode.Attributes != null
                    && !string.IsNullOrEmpty(adminPassword))
                {
                    // The login is fixed to MTAdmin rather than looked up.
                    loginNode.Attributes["value"].Value = "MTAdmin";

                    passNode.Attributes["value"].Value = adminPassword;
                }

            }

            doc.Save(path);
        }

        /// <summary>
        /// Stores a new password hash on one admin user: the one with login Administrator, else the
        /// first user holding an IsAdmin role. Unlike ChangeShedulerConfig there is no fallback to
        /// any other user, so with neither nothing is saved. A null or empty password makes the
        /// method do nothing.
        /// </summary>
        public static void ChangeAdminPasswordInDB(DbConnection information, string password)
        {
            if (!string.IsNullOrEmpty(password))
            {
                var storage = new InsightDirectDocumentStorage(information);
                var users = storage.GetAllDocuments<InsightUser>();
                var adminRoles =
                    storage.GetAllDocuments<Role>()
                        .Where(r => r.IsAdmin)
                        .Select(r => r.Id)
                        .ToHashSet();
                var name = "Administrator";

                var admin =
                    users.FirstOrDefault(u => u.Login.Equals(name)) ??
                    users.FirstOrDefault(u => u.UserRoles.Any(r => adminRoles.Contains(r)));

                if (admin != null)
                {
                    // The hash takes the user's Id and the constant 1 along with the password;
                    // UserType is set to 1 and LastChangeTime to local time before the document is
                    // saved with a new AdministratorUser as second argument.
                    admin.Password = CryptoManager.GetHash(password, admin.Id, 1);
                    admin.UserType = 1;
                    admin.LastChangeTime = DateTime.Now;
                    storage.SaveDocument(admin, new AdministratorUser());
                }
            }
        }

        /// <summary>
        /// Main per-file rewrite for component configs. Connection keys in appSettings change only
        /// when connectionInfo is non-null; service URLs and Debug are always set, the service key
        /// and key file on request. Then requireSSL on cookies and forms follows UseSSL, and path
        /// suffixes select extra edits for service bindings, the discovery tool, the data file
        /// processor and the report HTML site.
        /// </summary>
        public static void ChangeConfig(string path, DbConnection connectionInfo, bool changeServiceKey, bool addKeyFileSetting, bool multiTenant)
        {
            var webDirContext = _model.WebDirectoryContext;
            if (!File.Exists(path))
            {
                _logger.Warn(string.Format("Config file {0} is not found", path));
                return;
            }

            _logger.Info(string.Format("Change {0} config file", path));

            var doc = new XmlDocument();
            doc.Load(path);

            // Some config files declare this namespace as the default on their root element;
            // unprefixed XPath then matches nothing, so the lookups below fall back to a prefixed
            // query bound to it.
            var nsManager = new XmlNamespaceManager(doc.NameTable);
            nsManager.AddNamespace("configuration", "http://schemas.microsoft.com/.NetConfiguration/v2.0");

            var settingsNode = doc.SelectSingleNode("configuration/appSettings")
                               ?? doc.SelectSingleNode("//configuration:appSettings", nsManager);
            // Two schemes: httpStr follows UseSSL for local services, remoteHttpStr follows
            // RemoteWcfUseSSL for the remote WCF host.
            string httpStr = _model.WebDirectoryContext.UseSSL ? "https" : "http";
            string remoteHttpStr = _model.WebDirectoryContext.RemoteWcfUseSSL ? "https" : "http";
            if (settingsNode != null)
            {
                if (connectionInfo != null)
                {
                    ChangeAppSettingsNode(settingsNode, connectionInfo, multiTenant);
                }
                // Remote WCF URLs carry an explicit host, port and the remote scheme; local ones
                // use FullComputerName with no port. For example, with UseRemoteWcf false and
                // UseSSL true the URL is https, then the full computer name, then
                // /WcfDataService/DataService.svc.
                var compDataServiceUrl = _model.WebDirectoryContext.UseRemoteWcf
                                                          ? string.Format("{0}://{1}:{2}/WcfDataService/DataService.svc", remoteHttpStr, _model.WebDirectoryContext.RemoteWcfHost, _model.WebDirectoryContext.RemoteWcfPort)
                                                          : string.Format("{0}://{1}/WcfDataService/DataService.svc", httpStr, _model.WebDirectoryContext.FullComputerName);
                var htmlCompDataServiceUrl = _model.WebDirectoryContext.UseRemoteWcf
                                                          ? string.Format("{0}://{1}:{2}/WcfDataService/HtmlDataService.svc", remoteHttpStr, _model.WebDirectoryContext.RemoteWcfHost, _model.WebDirectoryContext.RemoteWcfPort)
                                                          : string.Format("{0}://{1}/WcfDataService/HtmlDataService.svc", httpStr, _model.WebDirectoryContext.FullComputerName);
                ChangeComponentDataServiceNode(settingsNode, compDataServiceUrl);
                ChangeHtmlComponentDataServiceNode(settingsNode, htmlCompDataServiceUrl);
                ChangeDataFileProcessorServiceNode(settingsNode, webDirContext.FullComputerName, httpStr);
                ChangeDebugNode(settingsNode);

                // The service key and key-file entries are touched only when the caller asks, and
                // only inside an existing appSettings node.
                if (changeServiceKey)
                {
                    GenerateServiceKey(settingsNode);
                }

                if (addKeyFileSetting)
                {
                    AddKeyFileSetting(settingsNode);
                }
            }

            //system.web - httpCookies
            var cookiesNode = doc.SelectSingleNode("configuration/system.web/httpCookies")
                              ?? doc.SelectSingleNode("//configuration:system.web/httpCookies", nsManager);
            // The null-conditional covers both a missing httpCookies element and one without
            // attributes; requireSSL is created when absent so the assignment below always has a
            // target.
            if (cookiesNode?.Attributes != null)
            {
                if (cookiesNode.Attributes["requireSSL"] == null)
                {
                    var attr = doc.CreateAttribute("requireSSL");
                    cookiesNode.Attributes.Append(attr);
                }
                cookiesNode.Attributes["requireSSL"].Value = _model.WebDirectoryContext.UseSSL ? "true" : "false";
            }

            var formsNode = doc.SelectSingleNode("configuration/system.web/authentication/forms")
                            ?? doc.SelectSingleNode("//configuration:system.web/authentication/forms", nsManager);
            // Same handling as httpCookies, for forms authentication.
            if (formsNode?.Attributes != null)
            {
                if (formsNode.Attributes["requireSSL"] == null)
                {
                    var attr = doc.CreateAttribute("requireSSL");
                    formsNode.Attributes.Append(attr);
                }
                formsNode.Attributes["requireSSL"].Value = _model.WebDirectoryContext.UseSSL ? "true" : "false";
            }


            // Suffix matching ignores case, so Web.Config and Web.config both match. The data file
            // processor config matches here and again in a later block, and receives both sets of
            // edits.
            if (path.EndsWith(@"WcfDataService\Web.Config", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(@"InsightService\Web.Config", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(@"DataFileProcessorService\Web.config", StringComparison.OrdinalIgnoreCase))
            {
                // Each named binding's security mode becomes Transport under SSL and None
                // otherwise; bindings not present in the file are skipped one by one.
                bool ssl = _model.WebDirectoryContext.UseSSL;
                string secureMode = ssl ? "Transport" : "None";
                XmlNode node
                    = doc.SelectSingleNode(
                        "configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='webBinding']/security");
                if (node != null)
                {
                    ChangeSecureModeNode(node, secureMode);
                }
                node = doc.SelectSingleNode("configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='streamBinding']/security");
                if (node != null)
                {
                    ChangeSecureModeNode(node, secureMode);
                }
                node = doc.SelectSingleNode("configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='snapshotServiceBinding']/security");
                if (node != null)
                {
                    ChangeSecureModeNode(node, secureMode);
                }
                node = doc.SelectSingleNode("configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='MetricsMartBasicHttp']/security");
                if (node != null)
                {
                    ChangeSecureModeNode(node, secureMode);
                }
                node = doc.SelectSingleNode("configuration/system.serviceModel/bindings/webHttpBinding/binding[@name='webHttpConfig']/security");
                if (node != null)
                {
                    ChangeSecureModeNode(node, secureMode);
                }
                node = doc.SelectSingleNode("configuration/system.serviceModel/bindings/webHttpBinding/binding[@name='webHttpBindingConf']/security");
                if (node != null)
                {
                    ChangeSecureModeNode(node, secureMode);
                }
                node = doc.SelectSingleNode("configuration/system.serviceModel/bindings/webHttpBinding/binding[@name='MetricsMartWebHttp']/security");
                if (node != null)
                {
                    ChangeSecureModeNode(node, secureMode);
                }

                // Metadata publishing is switched to the scheme in use for the two named service
                // behaviors.
                node = doc.SelectSingleNode("configuration/system.serviceModel/behaviors/serviceBehaviors/behavior[@name='serviceBehavior']/serviceMetadata");
                if (node != null)
                {
                    ChangeServiceMetadataNode(doc, node, ssl);
                }
                node = doc.SelectSingleNode("configuration/system.serviceModel/behaviors/serviceBehaviors/behavior[@name='snapshotServiceBehavior']/serviceMetadata");
                if (node != null)
                {
                    ChangeServiceMetadataNode(doc, node, ssl);
                }
            }

            // Discovery tool: DesignerUrl and ViewerUrl are rebuilt from the local scheme and
            // host, only where those entries already have a value attribute.
            if (path.EndsWith(@"IxbeDor.Insight.Discovery.EntryPoint.exe.config", StringComparison.OrdinalIgnoreCase))
            {
                var settingNode = doc.SelectSingleNode("configuration/appSettings/add[@key='DesignerUrl']");
                if (settingNode != null && settingNode.Attributes != null &&
                    settingNode.Attributes["value"] != null)
                {
                    settingNode.Attributes["value"].Value = string.Format("{0}://{1}/Insight/Designer", httpStr, webDirContext.FullComputerName);
                }
                settingNode = doc.SelectSingleNode("configuration/appSettings/add[@key='ViewerUrl']");
                if (settingNode != null && settingNode.Attributes != null &&
                    settingNode.Attributes["value"] != null)
                {
                    settingNode.Attributes["value"].Value = string.Format("{0}://{1}/Insight/Viewer", httpStr, webDirContext.FullComputerName);
                }
            }

            // The data file processor's Viewer and Studio links point at the default.aspx pages of
            // ReportHtml and Studio on the local host.
            if (path.EndsWith(@"DataFileProcessorService\Web.config", StringComparison.OrdinalIgnoreCase))
            {
                var settingNode = doc.SelectSingleNode("configuration/appSettings/add[@key='ViewerUrl']");
                if (settingNode != null && settingNode.Attributes != null &&
                    settingNode.Attributes["value"] != null)
                {
                    settingNode.Attributes["value"].Value = string.Format("{0}://{1}/Insight/ReportHtml/default.aspx", httpStr, webDirContext.FullComputerName);
                }
                settingNode = doc.SelectSingleNode("configuration/appSettings/add[@key='StudioUrl']");
                if (settingNode != null && settingNode.Attributes != null &&
                    settingNode.Attributes["value"] != null)
                {
                    settingNode.Attributes["value"].Value = string.Format("{0}://{1}/Insight/Studio/default.aspx", httpStr, webDirContext.FullComputerName);
                }
            }

            // Report HTML site: Insight.Web.CachedModel is set to false when the entry exists.
            if (path.EndsWith(@"HtmlInsight\reporthtml\Web.config", StringComparison.OrdinalIgnoreCase))
            {
                var cacheNode = doc.SelectSingleNode("configuration/appSettings/add[@key='Insight.Web.CachedModel']");
                if (cacheNode != null && cacheNode.Attributes != null && cacheNode.Attributes["value"] != null)
                    cacheNode.Attributes["value"].Value = "false";
            }

            // Saved even when no node matched, so every call that finds the file rewrites it.
            doc.Save(path);
        }

        /// <summary>
        /// Subset of ChangeConfig limited to appSettings: connection keys and, on request, the key
        /// file. URLs, SSL flags, Debug and service keys are left as they are.
        /// </summary>
        public static void ChangeSecuritySettings(string path, DbConnection connectionInfo, bool addKeyFileSetting, bool multiTenant)
        {
            if (!File.Exists(path))
            {
                _logger.Warn(string.Format("Config file {0} is not found", path));
                return;
            }

            _logger.Info(string.Format("Change {0} config file", path));

            var doc = new XmlDocument();
            doc.Load(path);

            var nsManager = new XmlNamespaceManager(doc.NameTable);
            nsManager.AddNamespace("configuration", "http://schemas.microsoft.com/.NetConfiguration/v2.0");

            var settingsNode = doc.SelectSingleNode("configuration/appSettings")
                               ?? doc.SelectSingleNode("//configuration:appSettings", nsManager);
            if (settingsNode != null)
            {
                if (connectionInfo != null)
                {
                    ChangeAppSettingsNode(settingsNode, connectionInfo, multiTenant);
                }

                if (addKeyFileSetting)
                {
                    AddKeyFileSetting(settingsNode);
                }
            }

            doc.Save(path);
        }

        /// <summary>
        /// Copies this program's Insight.KeyFile setting, read through ISettingsManager, into the
        /// target appSettings. The first add with that key is overwritten and the loop stops; if
        /// none exists a new add element is appended, so repeated calls update rather than
        /// duplicate.
        /// </summary>
        private static void AddKeyFileSetting(XmlNode node)
        {
            var keyFilePath = GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("Insight.KeyFile");
            bool updated = false;
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Attributes != null && childNode.Attributes["key"].Value == "Insight.KeyFile")
                {
                    updated = true;
                    childNode.Attributes["value"].Value = keyFilePath;
                    break;
                }
            }

            if (!updated)
            {
                var xmlDocument = node.OwnerDocument;
                var keyElement = xmlDocument.CreateElement("add");
                
                var keyAttribute = xmlDocument.CreateAttribute("key");
                keyAttribute.Value = "Insight.KeyFile";

                var valueAttribute = xmlDocument.CreateAttribute("value");
                valueAttribute.Value = keyFilePath;
                
                keyElement.Attributes.Append(keyAttribute);
                keyElement.Attributes.Append(valueAttribute);
                node.AppendChild(keyElement);
            }
        }

        /// <summary>
        /// Fills ServiceHash with the encrypted service key and ServiceKey with the key as is, both
        /// taken from LoginStatus. When the key is empty each matching entry logs an error and
        /// keeps its old value; entries that are absent are not created.
        /// </summary>
        private static void GenerateServiceKey(XmlNode node)
        {
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Attributes != null && childNode.Attributes["key"].Value == "ServiceHash")
                {
                    if (string.IsNullOrEmpty(_model.LoginStatus.ServiceKey))
                    {
                        _logger.Error("Distibution password is empty!");
                    }
                    else
                    {
                        childNode.Attributes["value"].Value = CryptoManager.Crypt(_model.LoginStatus.ServiceKey);
                    }
                }
                else if (childNode.Attributes != null && childNode.Attributes["key"].Value == "ServiceKey")
                {
                    if (string.IsNullOrEmpty(_model.LoginStatus.ServiceKey))
                    {
                        _logger.Error("Distibution password is empty!");
                    }
                    else
                    {
                        childNode.Attributes["value"].Value = _model.LoginStatus.ServiceKey;
                    }

                }

            }
        }

        /// <summary>
        /// Writes connection details into appSettings and then persists them to this program's own
        /// exe config through SaveConnectionInformation, so every call with a connection also
        /// updates the local settings. The connection string is encrypted once, before the loop.
        /// </summary>
        private static void ChangeAppSettingsNode(XmlNode node, DbConnection connectionInformation, bool multiTenant)
        {
            var encodedString = CryptoManager.Crypt(connectionInformation.ConnectionString);

            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Attributes != null)
                {
                    string key = childNode.Attributes["key"].Value;

                    bool couldBeReplaced = false;
                    string replacement = null;
                    // Prefix swap for tenant mode: multi-tenant turns Insight.Admin.* into
                    // Insight.TenantAdmin.*, single-tenant does the reverse. The swap is applied
                    // only to keys matched by one of the three tests below; other keys keep their
                    // names.
                    if (multiTenant)
                    {
                        if (key.StartsWith("Insight.Admin.", StringComparison.Ordinal))
                        {
                            couldBeReplaced = true;
                            replacement = key.Replace("Insight.Admin.", "Insight.TenantAdmin.");
                        }
                    }
                    else
                    {
                        if (key.StartsWith("Insight.TenantAdmin.", StringComparison.Ordinal))
                        {
                            couldBeReplaced = true;
                            replacement = key.Replace("Insight.TenantAdmin.", "Insight.Admin.");
                        }
                    }

                    // key holds the name read before any rename, so later tests still see the
                    // original. For example, with multiTenant true, Insight.Admin.MasterDBName
                    // contains MasterDBName, gets DatabaseTypeName as its value and is renamed
                    // Insight.TenantAdmin.MasterDBName. DBRepositoryConnectionString and
                    // MasterBaseConnection must match exactly, while the Master keys match as
                    // substrings.
                    if (key.Contains(ConnectionStringKey) || key == "DBRepositoryConnectionString" || key == "MasterBaseConnection")
                    {
                        childNode.Attributes["value"].Value = encodedString;

                        if (couldBeReplaced)
                        {
                            childNode.Attributes["key"].Value = replacement;
                        }
                    }
                    if (key.Contains(DbNameKey))
                    {
                        childNode.Attributes["value"].Value = connectionInformation.DatabaseTypeName;

                        if (couldBeReplaced)
                        {
                            childNode.Attributes["key"].Value = replacement;
                        }
                    }
                    if (key.Contains(ProviderKey))
                    {
                        childNode.Attributes["value"].Value = connectionInformation.ProviderName;

                        if (couldBeReplaced)
                        {
                            childNode.Attributes["key"].Value = replacement;
                        }
                    }
                }
            }

            SaveConnectionInformation(connectionInformation);
        }

        /// <summary>
        /// Returns an empty string instead of null when UpdateServiceUrl is unset.
        /// </summary>
        public static string LoadUpdateServiceUrl()
        {
            string result = GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("UpdateServiceUrl");
            return result ?? String.Empty;
        }

        /// <summary>
        /// Reads the connection back from this program's exe config, reversing
        /// SaveConnectionInformation: the string is decrypted, while database type name and
        /// provider are read as plain values. Only the connection string key is checked; when it is
        /// absent a warning is logged and null is returned.
        /// </summary>
        public static DbConnection LoadConnectionInformation()
        {
            _logger.Debug("LoadConnectionInformationFromAppConfig");
            DbConnection connectionInformation = null;
            var exeConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (exeConfig.AppSettings.Settings[ConnectionStringKey] != null)
            {
                var encodedString = exeConfig.AppSettings.Settings[ConnectionStringKey].Value;
                var connectionString = CryptoManager.Decrypt(encodedString);
                var dbName = exeConfig.AppSettings.Settings[DbNameKey].Value;
                var dbProviderName = exeConfig.AppSettings.Settings[ProviderKey].Value;
                connectionInformation = new DbConnection(dbName, dbProviderName, connectionString);
            }
            else
            {
                _logger.Warn("Connnection string is not found in the application config.");
            }

            return connectionInformation;
        }

        /// <summary>
        /// Adds or updates each of the three keys in this program's exe config. Saving with
        /// Modified writes only changed settings, and RefreshSection makes later
        /// ConfigurationManager.AppSettings reads in this process see the new values rather than
        /// cached ones.
        /// </summary>
        public static void SaveConnectionInformation(DbConnection connInfo)
        {
            _logger.Debug("SaveConnectionInformation");
            var exeConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var encodedString = CryptoManager.Crypt(connInfo.ConnectionString);

            if (exeConfig.AppSettings.Settings[ConnectionStringKey] == null)
            {
                exeConfig.AppSettings.Settings.Add(new KeyValueConfigurationElement(ConnectionStringKey, encodedString));
            }
            else
            {
                exeConfig.AppSettings.Settings[ConnectionStringKey].Value = encodedString;
            }

            if (exeConfig.AppSettings.Settings[DbNameKey] == null)
            {
                exeConfig.AppSettings.Settings.Add(new KeyValueConfigurationElement(DbNameKey, connInfo.DatabaseTypeName));
            }
            else
            {
                exeConfig.AppSettings.Settings[DbNameKey].Value = connInfo.DatabaseTypeName;
            }

            if (exeConfig.AppSettings.Settings[ProviderKey] == null)
            {
                exeConfig.AppSettings.Settings.Add(new KeyValueConfigurationElement(ProviderKey, connInfo.ProviderName));
            }
            else
            {
                exeConfig.AppSettings.Settings[ProviderKey].Value = connInfo.ProviderName;
            }

            exeConfig.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Writes DataServiceUrl in this program's exe config for the given host, with the scheme
        /// from UseSSL and no port. Unlike ChangeConfig, it does not consult the remote WCF
        /// settings.
        /// </summary>
        public static void ChangeDataServiceUrl(string compName)
        {
            string httpStr = _model.WebDirectoryContext.UseSSL ? "https" : "http";
            var url = string.Format("{0}://{1}/WcfDataService/DataService.svc", httpStr, compName);
            var exeConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (exeConfig.AppSettings.Settings[DataServiceUrlKey] == null)
            {
                exeConfig.AppSettings.Settings.Add(new KeyValueConfigurationElement(DataServiceUrlKey, url));
            }
            else
            {
                exeConfig.AppSettings.Settings[DataServiceUrlKey].Value = url;
            }

            exeConfig.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
