/*
 * Reads and writes installer state in HKLM registry keys, with the shared InstallationModel
 * singleton as the source and target. SaveModel walks down to the versioned InstallManager key,
 * creating any missing levels, and writes the model's top-level values followed by the SQL,
 * database, Statuses and WebDirContext data; LoadModel reads that same layout back and then fills
 * location details from the InstallSettings key found by GetInstallsettingsRegKey. Feature flags
 * come from a Features subkey of InstallSettings, and LoadWebDirContext checks them, so its
 * overrides only reflect stored flags if LoadInstalledFeatures has already run. Most values are
 * stored as text with ToString and read back with bool.Parse, int.Parse or Enum.Parse, so stored
 * text in any other format makes a load throw. Other helpers detect older installs and read from
 * them by probing fixed key paths.
 */
using System;
using System.IO;
using Microsoft.Win32;
using log4net;
using IxbeDor.Insight.Common;
using Ixbedor.Insight.InstallManager.Model;
using Ixbedor.Insight.InstallManager.Model.SQLSettings;

namespace Ixbedor.Insight.InstallManager.Common
{
    /// <summary>
    /// Every member is static, and the class keeps no state beyond the logger and the model
    /// reference. Reads and writes therefore act on whatever the singleton holds at the time of the
    /// call.
    /// </summary>
    public class RegistryManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RegistryManager));
        /// <summary>
        /// This is captured once when the type initializes, and every load and save method mutates
        /// or reads this instance in place.
        /// </summary>
        private static readonly InstallationModel _model = InstallationModel.Instance;
        private static readonly string _installSettingsKey = @"SOFTWARE\Ixbedor\Insight 6.0.0\InstallSettings";
        /// <summary>
        /// This is the Wow6432Node form of the path above. GetInstallsettingsRegKey tries it first
        /// and falls back to the plain path.
        /// </summary>
        private static readonly string _installSettingsWow6432NodeKey = @"SOFTWARE\Wow6432Node\Ixbedor\Insight 6.0.0\InstallSettings";
        private const string InsightVersion = "Insight 6.0.0";

        /// <summary>
        /// Stores the names as one semicolon-joined string, so {"A","B"} becomes "A;B" and an empty
        /// array becomes an empty string. If the WebDirContext key is missing, nothing is written,
        /// because OpenSubKey does not create it. Flush asks for the value to be committed at once.
        /// </summary>
        public static void RefreshViews(string[] viewNames)
        {
            var regPath = $@"SOFTWARE\Ixbedor\{InsightVersion}\InstallManager\WebDirContext";

            RegistryKey reg = Registry.LocalMachine.OpenSubKey(regPath, true);
            if (reg == null) return;

            reg.SetValue("ExtViews", string.Join(";", viewNames), RegistryValueKind.String);
            reg.Flush();
        }

        /// <summary>
        /// Returns a read-only key or null. The Wow6432Node key is returned only if it has a
        /// Features subkey. If that key is missing, or exists without Features, the plain path is
        /// tried and returned if present. Callers that read Features, such as
        /// LoadInstalledFeatures, therefore get a key that has it whenever the Wow6432Node branch
        /// is taken.
        /// </summary>
        private static RegistryKey GetInstallsettingsRegKey()
        {
            _logger.Debug("GetinstallsettingsRegKey");

            var reg = Registry.LocalMachine.OpenSubKey(_installSettingsWow6432NodeKey);

            if (reg != null)
            {
                // A Wow6432Node key without a Features subkey is treated as though it were absent.
                if (reg.OpenSubKey("Features", false) == null)
                {
                    _logger.Info($"The key {_installSettingsWow6432NodeKey} does not exist.");

                    // old file was created in the 32-bit applications.
                    reg = Registry.LocalMachine.OpenSubKey(_installSettingsKey);
                    if (reg == null)
                    {
                        _logger.Info($"The key {_installSettingsKey} does not exist.");
                    }
                    else
                    {
                        return reg;
                    }

                    // This is reached only when both the Wow6432Node key lacks Features and the
                    // plain key is missing.
                    return null;
                }

                return reg;
            }

            _logger.Debug("Run 64bit fix. Start search in the Wow6432Node");
            reg = Registry.LocalMachine.OpenSubKey(_installSettingsKey);
            if (reg != null) return reg;


            _logger.Info($"The key {_installSettingsKey} does not exist.");

            return null;
        }


        /// <summary>
        /// Load features of installed services
        /// </summary>
        public static void LoadInstalledFeatures()
        {
            // If either the InstallSettings key or its Features subkey is missing, the feature
            // flags in the model are left as they were.
            _logger.Debug("LoadInstalledFeatures");
            var reg = GetInstallsettingsRegKey();

            if (reg != null)
            {
                reg = reg.OpenSubKey("Features", false);
                if (reg != null)
                {
                    LoadFeatures(reg);
                }
            }
        }

        /// <summary>
        /// Assigns each flag in turn onto the model's Features object. If one read throws, the
        /// error is logged, flags already set keep their new values, and the flags after it keep
        /// their old ones.
        /// </summary>
        private static void LoadFeatures(RegistryKey reg)
        {
            _logger.Debug($"LoadFeatures from {reg}");
            var features = _model.Features;
            try
            {
                features.ComponentDataService = GetFeatureValue(reg, "ComponentDataServiceFeature");
                features.InsightHtml = GetFeatureValue(reg, "HtmlInsightFeature");
                features.ImportExport = GetFeatureValue(reg, "ImportExportFeature");
                features.DataFileProcessorService = GetFeatureValue(reg, "DataFileProcessorServiceFeature");
                features.Scheduler = GetFeatureValue(reg, "SchedulerFeature");
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private static bool GetFeatureValue(RegistryKey reg, string featureKey)
        {

            // Only the string "1" gives true. A missing value becomes "0" and gives false. A DWORD
            // 1 comes back as a boxed int, and int.Equals("1") is false, so that also gives false.
            bool result = (reg.GetValue(featureKey) ?? "0").Equals("1");
            _logger.Debug($"Feature {featureKey} = {result}");

            return result;
        }

        /// <summary>
        /// Writes to the plain InstallSettings path only, unlike GetInstallsettingsRegKey, which
        /// can pick the Wow6432Node path. If the key is missing, nothing happens.
        /// </summary>
        public static void SetIsReinstall(string value)
        {
            string regPath = $@"SOFTWARE\Ixbedor\{InsightVersion}\InstallSettings";

            RegistryKey reg = Registry.LocalMachine.OpenSubKey(regPath, RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (reg != null)
                reg.SetValue("IsReinstall", value, RegistryValueKind.String);
        }


        /// <summary>
        /// Each CreateSubKey opens the level if it exists or creates it if not, so the first save
        /// builds the whole path. The helpers then write into this key or its children, and a
        /// single Flush at the end covers them all.
        /// </summary>
        public static void SaveModel()
        {
            _logger.Debug("SaveModel");
            // SOFTWARE is opened writable because CreateSubKey on a read-only parent cannot create
            // children.
            RegistryKey reg = Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
            if (reg == null) return;

            reg = reg.CreateSubKey("Ixbedor");
            if (reg == null) return;

            reg = reg.CreateSubKey(InsightVersion);
            if (reg == null) return;

            reg = reg.CreateSubKey("InstallManager");
            if (reg == null) return;

            reg.SetValue("AppVersion", _model.AppVersion, RegistryValueKind.String);
            reg.SetValue("ConnectionType", _model.ConnectionType.ToString(), RegistryValueKind.String);
            reg.SetValue("CustomKey", _model.CustomKey.ToString(), RegistryValueKind.String);
            reg.SetValue("MultiTenant", _model.MultiTenant.ToString(), RegistryValueKind.String);
            reg.SetValue("InstallDirectory", _model.InstallDirectory, RegistryValueKind.String);
            // The enum name is stored as text, and LoadModel parses it back with Enum.TryParse.
            reg.SetValue("InstallStatus", _model.InstallStatus.ToString(), RegistryValueKind.String);

            // SaveSqlSettings and SaveDb write values directly into InstallManager, while
            // SaveStatuses and SaveWebDirContext create their own child keys.
            SaveSqlSettings(reg);
            SaveDb(reg);
            SaveStatuses(reg);
            SaveWebDirContext(reg);

            reg.Flush();

        }
        /// <summary>
        /// If ConnectionType matches none of the three cases, no server-specific values are
        /// written.
        /// </summary>
        private static void SaveSqlSettings(RegistryKey reg)
        {
            _logger.Debug("SaveSQLSettings");
            switch (_model.ConnectionType)
            {
                case SQLTypeEnum.SQLServerTypes.MSSQL:
                    SaveMsSql(reg);
                    break;

                case SQLTypeEnum.SQLServerTypes.MySQL:
                    SaveMySQL(reg);
                    break;

                case SQLTypeEnum.SQLServerTypes.Oracle:
                    SaveOracle(reg);
                    break;
            }
        }
        private static void SaveMsSql(RegistryKey reg)
        {
            _logger.Debug("SaveMSSQL");
            // The as cast yields null when DBSetting is not the MSSQL settings type, so nothing is
            // written. Null properties are skipped, which leaves any earlier stored value in
            // place.
            var mssql = _model.DBSetting as InsightMsSQLSettings;
            if (mssql == null) return;

            if (mssql.ServerName != null)
                reg.SetValue("ServerName", mssql.ServerName, RegistryValueKind.String);

            // Stored as "True" or "False", which is what bool.Parse in LoadMSSQL expects.
            reg.SetValue("IsSQLAuthorisation", mssql.IsSQLAuthorisation.ToString(), RegistryValueKind.String);

            if (mssql.User != null)
                reg.SetValue("User", mssql.User, RegistryValueKind.String);
        }
        private static void SaveMySQL(RegistryKey reg)
        {
            _logger.Debug("SaveMySQL");
            var mysql = _model.DBSetting as InsightMySQLSettings;
            if (mysql == null) return;

            if (mysql.ServerName != null)
                reg.SetValue("ServerName", mysql.ServerName, RegistryValueKind.String);
            if (mysql.User != null)
                reg.SetValue("User", mysql.User, RegistryValueKind.String);
        }
        private static void SaveOracle(RegistryKey reg)
        {
            _logger.Debug("SaveOracle");
            // Oracle stores only AuthUser; it has no ServerName or User values.
            var oracle = _model.DBSetting as InsightOracleSettings;
            if (oracle == null) return;


            if (oracle.AuthUser != null)
                reg.SetValue("AuthUser", oracle.AuthUser, RegistryValueKind.String);
        }

        private static void SaveDb(RegistryKey reg)
        {
            _logger.Debug("SaveDB");
            // AuthDBName belongs to the shared DBSetting, so it is written for every server type.
            // A null value is skipped rather than cleared.
            if (_model.DBSetting.AuthDBName != null)
                reg.SetValue("AuthDBName", _model.DBSetting.AuthDBName, RegistryValueKind.String);
        }

        private static void SaveStatuses(RegistryKey reg)
        {
            _logger.Debug("SaveStatuses");
            var status = _model.Status;

            // Reassigning the parameter only changes this method's local reference, so the
            // caller's InstallManager key stays usable for SaveWebDirContext.
            reg = reg.CreateSubKey("Statuses");

            if (reg == null) return;

            // Each value is a StatusEnum member name, which is the form GetStatus parses on load.
            reg.SetValue("GenerateKey", status.GenerateKey.ToString(), RegistryValueKind.String);
            reg.SetValue("CreateAuthDB", status.CreateAuthDB.ToString(), RegistryValueKind.String);
            reg.SetValue("UpdateAuthDB", status.UpdateAuthDB.ToString(), RegistryValueKind.String);
            reg.SetValue("SetPublishInfo", status.SetPublishInfo.ToString(), RegistryValueKind.String);
            reg.SetValue("UpdateConfigs", status.UpdateConfigs.ToString(), RegistryValueKind.String);
            reg.SetValue("RegisterComponentDataService", status.RegisterComponentDataService.ToString(),
                RegistryValueKind.String);
            reg.SetValue("RegisterInsightHtml", status.RegisterInsightHtml.ToString(), RegistryValueKind.String);
            reg.SetValue("RegisterDataFileProcessorService", status.RegisterDataFileProcessorService.ToString(),
                RegistryValueKind.String);
            reg.SetValue("RunWCFFix", status.RunWCFFix.ToString(), RegistryValueKind.String);
            reg.SetValue("CreateShortcutHtmlAdmin", status.CreateShortcutHtmlAdmin.ToString(), RegistryValueKind.String);
            reg.SetValue("CreateShortcutHtmlDataLoad", status.CreateShortcutHtmlDataLoad.ToString(),
                RegistryValueKind.String);
            reg.SetValue("CreateShortcutHtmlStudio", status.CreateShortcutHtmlStudio.ToString(),
                RegistryValueKind.String);
            reg.SetValue("CreateShortcutHtmlViewer", status.CreateShortcutHtmlViewer.ToString(),
                RegistryValueKind.String);
            reg.SetValue("CreateShortcutHtmlThemeManager", status.CreateShortcutHtmlThemeManager.ToString(),
                RegistryValueKind.String);
        }

        private static void SaveWebDirContext(RegistryKey reg)
        {
            _logger.Debug("SaveWebDirContext");
            var context = _model.WebDirectoryContext;
            // This is the same local reassignment as in SaveStatuses; the caller's key is not
            // affected.
            reg = reg.CreateSubKey("WebDirContext");

            if (reg == null) return;

            if (context.ComputerName != null)
                reg.SetValue("ComputerName", context.ComputerName, RegistryValueKind.String);
            reg.SetValue("CreateAppPool", context.CreateAppPool.ToString(), RegistryValueKind.String);
            reg.SetValue("CreateWebSite", context.CreateWebSite.ToString(), RegistryValueKind.String);

            if (context.ApplicationPoolName != null)
                reg.SetValue("ApplicationPoolName", context.ApplicationPoolName, RegistryValueKind.String);
            if (context.WebSiteName != null)
                reg.SetValue("WebSiteName", context.WebSiteName, RegistryValueKind.String);

            // Port is written as text so that int.Parse in LoadWebDirContext can read it back.
            reg.SetValue("Port", context.Port, RegistryValueKind.String);
            reg.SetValue("UseSSL", context.UseSSL.ToString(), RegistryValueKind.String);
            reg.SetValue("UseRemoteWcf", context.UseRemoteWcf.ToString(), RegistryValueKind.String);

            if (context.RemoteWcfHost != null)
                reg.SetValue("RemoteWcfHost", context.RemoteWcfHost, RegistryValueKind.String);

            reg.SetValue("RemoteWcfPort", context.RemoteWcfPort, RegistryValueKind.String);
            reg.SetValue("RemoteWcfUseSSL", context.RemoteWcfUseSSL.ToString(), RegistryValueKind.String);

        }

        /// <summary>
        /// Reads two independent sources. The InstallSettings part still runs when the
        /// InstallManager key is missing.
        /// </summary>
        public static void LoadModel()
        {
            _logger.Debug("LoadModel");
            var mainRegPath = $@"SOFTWARE\Ixbedor\{InsightVersion}\InstallManager";
            RegistryKey reg = Registry.LocalMachine.OpenSubKey(mainRegPath);

            if (reg != null)
            {
                // A missing value defaults to "MSSQL". Enum.Parse is case-sensitive and throws on
                // any name that is not a member.
                _model.ConnectionType = (SQLTypeEnum.SQLServerTypes)Enum.Parse(typeof(SQLTypeEnum.SQLServerTypes), reg.GetValue("ConnectionType", "MSSQL").ToString());
                _model.CustomKey = bool.Parse(reg.GetValue("CustomKey", "False").ToString());
                _model.MultiTenant = bool.Parse(reg.GetValue("MultiTenant", "False").ToString());

                // This runs after CustomKey is read because it can only turn the flag on; run
                // earlier, the stored value would overwrite it.
                CheckKeyFile();

                var instStatusValue = reg.GetValue("InstallStatus", InstallStatus.ApplicationStatusesEnum.NOT_PROCESSED.ToString()).ToString();
                var instStatus = InstallStatus.ApplicationStatusesEnum.NOT_PROCESSED;
                // The return value is ignored. If the stored text does not parse, instStatus keeps
                // whatever TryParse assigns on failure, not the NOT_PROCESSED set above.
                Enum.TryParse(instStatusValue, out instStatus);
                // A run that finished with an error is reloaded as NOT_PROCESSED, so the next run starts
                // over instead of resuming from the failed state.
                _model.InstallStatus =
                    (instStatus == InstallStatus.ApplicationStatusesEnum.ERROR)
                        ? InstallStatus.ApplicationStatusesEnum.NOT_PROCESSED
                        : instStatus;

                // LoadSQLSettings replaces DBSetting with a new object before LoadDb writes
                // AuthDBName into it. In the reverse order, the name would go into the old object
                // and then be discarded.
                LoadSQLSettings(reg);
                LoadDb(reg);
                // LoadStatuses opens its own path instead of using this key, and replaces the
                // model's Status object as a whole.
                _model.Status = LoadStatuses();
                LoadWebDirContext(reg);
            }
            else
            {
                _logger.Info(
                    $@"The key {Registry.LocalMachine}/SOFTWARE/Ixbedor/{InsightVersion}/InstallManager does not exist.");

            }

            // This second source feeds location and platform details and does not depend on the
            // InstallManager key above.
            var sysSettingsReg = GetInstallsettingsRegKey();

            if (sysSettingsReg != null)
            {
                _model.InstallDirectory = sysSettingsReg.GetValue("INSTALLLOCATION", "").ToString();
                _model.ProductCode = sysSettingsReg.GetValue("ProductCode", "").ToString();
                // Only an exact, case-sensitive "x64" gives true. A missing value defaults to
                // "x86" and gives false.
                _model.Is64Bit = sysSettingsReg.GetValue("BITTYPE", "x86").ToString() == "x64";
                // Kept as the raw string, defaulting to "0", with no conversion to bool.
                _model.IsReportHtmlOnly = sysSettingsReg.GetValue("IsReportHtmlOnly", "0").ToString();
            }
            else
            {
                _logger.Info($@"The key {Registry.LocalMachine}/SOFTWARE/Ixbedor/{InsightVersion}/InstallSettings does not exist.");
            }


        }

        /// <summary>
        /// Can only turn CustomKey on. If the key file exists under the settings root directory, a
        /// stored False is overridden, and nothing here ever sets it back to false.
        /// </summary>
        private static void CheckKeyFile()
        {
            var keyFile = Path.Combine(SettingsManager.GetFileRootDirectory(), "CSEncrypt.key");
            if (!_model.CustomKey && File.Exists(keyFile))
            {
                _model.CustomKey = true;
            }
        }

        /// <summary>
        /// If ConnectionType matches no case, DBSetting keeps whatever object it already held.
        /// </summary>
        private static void LoadSQLSettings(RegistryKey reg)
        {
            _logger.Debug("LoadSQLSettings");
            switch (_model.ConnectionType)
            {
                case SQLTypeEnum.SQLServerTypes.MSSQL:
                    LoadMSSQL(reg);
                    break;

                case SQLTypeEnum.SQLServerTypes.MySQL:
                    LoadMySQL(reg);
                    break;

                case SQLTypeEnum.SQLServerTypes.Oracle:
                    LoadOracle(reg);
                    break;
            }

        }

        private static void LoadMSSQL(RegistryKey reg)
        {
            _logger.Debug("LoadMSSQL");
            // Missing values load as empty strings, not null, so on the next save the null checks
            // pass and empty strings are written. The IsSQLAuthorisation default is boxed true,
            // which ToString turns into "True" and which parses back as true.
            var mssql = new InsightMsSQLSettings
            {
                ServerName = reg.GetValue("ServerName", "").ToString(),
                User = reg.GetValue("User", "").ToString(),
                IsSQLAuthorisation = bool.Parse(reg.GetValue("IsSQLAuthorisation", true).ToString())
            };

            _model.DBSetting = mssql;
        }

        private static void LoadMySQL(RegistryKey reg)
        {

            _logger.Debug("LoadMySQL");

            var mysql = new InsightMySQLSettings
            {
                ServerName = reg.GetValue("ServerName", "").ToString(),
                User = reg.GetValue("User", "").ToString()
            };

            _model.DBSetting = mysql;
        }

        private static void LoadOracle(RegistryKey reg)
        {
            _logger.Debug("LoadOracle");

            var oracle = new InsightOracleSettings
            {
                AuthUser = reg.GetValue("AuthUser", "").ToString()
            };

            _model.DBSetting = oracle;
        }

        /// <summary>
        /// Must run after LoadSQLSettings, which sets up the DBSetting object this writes into.
        /// </summary>
        private static void LoadDb(RegistryKey reg)
        {
            _logger.Debug("LoadDB");
            _model.DBSetting.AuthDBName = reg.GetValue("AuthDBName", "").ToString();
        }

        /// <summary>
        /// Release 4.3.1 kept its keys directly under Ixbedor, with no product and version segment.
        /// Detection only checks that its Statuses key exists.
        /// </summary>
        public static bool Is431Installed()
        {
            // Uses a fixed path with no version segment, so it never depends on the current
            // version constant.
            var key = @"SOFTWARE\Ixbedor\InstallManager\Statuses";
            return Registry.LocalMachine.OpenSubKey(key) != null;
        }

        /// <summary>
        /// Presence of the Statuses key is the only test; its values are not read.
        /// </summary>
        public static bool Is510Installed()
        {
            var key = @"SOFTWARE\Ixbedor\Insight 5.1.0\InstallManager\Statuses";
            return Registry.LocalMachine.OpenSubKey(key) != null;
        }

        /// <summary>
        /// Returns an empty string when either the key or the WebSiteName value is missing, so
        /// callers cannot tell those two cases apart.
        /// </summary>
        public static string GetWebSite431()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ixbedor\InstallManager\WebDirContext");
            return key != null ? key.GetValue("WebSiteName", string.Empty).ToString() : string.Empty;
        }

        public static string GetWebSite510()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ixbedor\Insight 5.1.0\InstallManager\WebDirContext");
            return key != null ? key.GetValue("WebSiteName", string.Empty).ToString() : string.Empty;
        }

        /// <summary>
        /// Opens WebDirContext read-only and assigns each field onto the existing
        /// WebDirectoryContext rather than replacing it. If the subkey is missing, every field
        /// keeps its previous value.
        /// </summary>
        private static void LoadWebDirContext(RegistryKey reg)
        {
            _logger.Debug("LoadWebDirContext");
            reg = reg.OpenSubKey("WebDirContext");
            if (reg != null)
            {
                // When the InsightHtml feature is on, the computer name is forced to the loopback
                // address and the stored value is ignored.
                _model.WebDirectoryContext.ComputerName = _model.Features.InsightHtml ? "127.0.0.1" : reg.GetValue("ComputerName", "127.0.0.1").ToString();
                _model.WebDirectoryContext.CreateAppPool = bool.Parse(reg.GetValue("CreateAppPool", "False").ToString());
                _model.WebDirectoryContext.CreateWebSite = bool.Parse(reg.GetValue("CreateWebSite", "False").ToString());
                _model.WebDirectoryContext.ApplicationPoolName = reg.GetValue("ApplicationPoolName", "").ToString();
                _model.WebDirectoryContext.WebSiteName = reg.GetValue("WebSiteName", "").ToString();
                // Defaults to 80 when the value is missing. Non-numeric text makes int.Parse
                // throw, leaving later fields unassigned.
                _model.WebDirectoryContext.Port = int.Parse(reg.GetValue("Port", "80").ToString());
                _model.WebDirectoryContext.UseSSL = bool.Parse(reg.GetValue("UseSSL", "False").ToString());
                // When ComponentDataService is on, UseRemoteWcf is forced to false. The &&
                // short-circuits, so the stored value is not even parsed in that case.
                _model.WebDirectoryContext.UseRemoteWcf = !_model.Features.ComponentDataService && bool.Parse(reg.GetValue("UseRemoteWcf", "False").ToString());
                _model.WebDirectoryContext.RemoteWcfHost = reg.GetValue("RemoteWcfHost", "127.0.0.1").ToString();
                _model.WebDirectoryContext.RemoteWcfPort = int.Parse(reg.GetValue("RemoteWcfPort", "80").ToString());
                _model.WebDirectoryContext.RemoteWcfUseSSL = bool.Parse(reg.GetValue("RemoteWcfUseSSL", "False").ToString());
            }
            else
            {
                _logger.Info($@"The key {Registry.LocalMachine}/SOFTWARE/Ixbedor/InstallManager/WebDirContext does not exist.");
            }
        }


        /// <summary>
        /// Always returns a new object. If the Statuses key is missing, every field keeps the
        /// InstallStatus constructor's defaults, and the method never throws for that case.
        /// </summary>
        public static InstallStatus LoadStatuses()
        {
            _logger.Debug("LoadStatuses");
            var status = new InstallStatus();

            var regPath = $@"SOFTWARE\Ixbedor\{InsightVersion}\InstallManager\Statuses";
            RegistryKey reg = Registry.LocalMachine.OpenSubKey(regPath);

            if (reg != null)
            {
                status.GenerateKey = GetStatus(reg, "GenerateKey");
                status.CreateAuthDB = GetStatus(reg, "CreateAuthDB");
                status.UpdateAuthDB = GetStatus(reg, "UpdateAuthDB");
                status.SetPublishInfo = GetStatus(reg, "SetPublishInfo");
                status.UpdateConfigs = GetStatus(reg, "UpdateConfigs");
                status.RegisterComponentDataService = GetStatus(reg, "RegisterComponentDataService");
                status.RegisterInsightHtml = GetStatus(reg, "RegisterInsightHtml");
                status.RegisterDataFileProcessorService = GetStatus(reg, "RegisterDataFileProcessorService");
                status.RunWCFFix = GetStatus(reg, "RunWCFFix");
                status.CreateShortcutHtmlAdmin = GetStatus(reg, "CreateShortcutHtmlAdmin");
                status.CreateShortcutHtmlDataLoad = GetStatus(reg, "CreateShortcutHtmlDataLoad");
                status.CreateShortcutHtmlStudio = GetStatus(reg, "CreateShortcutHtmlStudio");
                status.CreateShortcutHtmlViewer = GetStatus(reg, "CreateShortcutHtmlViewer");
                status.CreateShortcutHtmlThemeManager = GetStatus(reg, "CreateShortcutHtmlThemeManager");
            }
            else
            {
                _logger.Info($@"The key {Registry.LocalMachine}/{regPath} does not exist.");
            }

            return status;
        }
        private static InstallStatus.StatusEnum GetStatus(RegistryKey reg, string statusName)
        {
            // Stored values must be StatusEnum member names, the same ones SaveStatuses writes
            // with ToString. A missing value falls back to NOT_PROCESSED. Any other text makes Enum.Parse
            // throw.
            return (InstallStatus.StatusEnum)Enum.Parse(typeof(InstallStatus.StatusEnum), reg.GetValue(statusName, InstallStatus.StatusEnum.NOT_PROCESSED).ToString());
        }

        /// <summary>
        /// Deletes Statuses and everything under it, so a later LoadStatuses returns defaults.
        /// DeleteSubKeyTree with only a name throws ArgumentException if the Statuses subkey does
        /// not exist.
        /// </summary>
        public static void RemoveStatuses()
        {
            _logger.Debug("RemoveStatuses");
            var regPath = $@"SOFTWARE\Ixbedor\{InsightVersion}\InstallManager";
            RegistryKey reg = Registry.LocalMachine.OpenSubKey(regPath, true);

            if (reg != null)
            {
                reg.DeleteSubKeyTree("Statuses");
            }
            else
            {
                _logger.Info($@"The key {Registry.LocalMachine}/{regPath} does not exist.");
            }
        }


        /// <summary>
        /// Returns null when the InstallManager key is missing. Otherwise it parses the AppVersion
        /// written by SaveModel: "1.2.3" gives Version 1.2.3, and text without at least major.minor
        /// makes Version.Parse throw.
        /// </summary>
        public static Version GetInstalledVersion()
        {
            _logger.Debug("GetInstalledVersion");
            var regPath = $@"SOFTWARE\Ixbedor\{InsightVersion}\InstallManager";
            RegistryKey reg = Registry.LocalMachine.OpenSubKey(regPath);

            if (reg == null) return null;

            var version = reg.GetValue("AppVersion").ToString();
            _logger.Debug($"Installed Version: {version}");

            return Version.Parse(version);

        }
    }
}
