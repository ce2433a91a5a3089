/*
 * Runs a silent, unattended install or upgrade from settings in a config file. ReadParams turns
 * each setting into a typed IInputParam in m_oInputParams, keyed by parameter name. ValidateParams
 * checks every entry and the IIS website binding, and logs each bad value with passwords masked.
 * Install then runs external tools (msiexec, sc, iisreset and the bundled updater and import
 * executables) in a fixed order and returns early on most failures. CleanUp passes the password
 * and connection-string entries through masking helpers. Helpers such as Exec, CopyFile,
 * GetAppSetting and WriteInstallLog are inherited from ProcessorBase.
 */
using Galtarix.Analytics.Capture.Insight54.InstallUtility54.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
    /// <summary>
    /// ValidateParams and Install read the m_oInputParams dictionary that ReadParams builds, so
    /// ReadParams has to run before either of them.
    /// </summary>
    public class ProcessorMajor : ProcessorBase
    {
        /// <summary>
        /// Passes the log callback and config file path to the base and adds no state of its own.
        /// </summary>
        public ProcessorMajor(WriteInstallLogDelegate oWriteInstallLog, string strConfigFile)
            : base(oWriteInstallLog, strConfigFile)
        {
        }

        /// <summary>
        /// Rebuilds m_oInputParams from m_strConfigFile, one entry per setting, each with its own
        /// Validate rule. Order matters: several constructors read earlier entries through the
        /// dictionary indexer, which throws KeyNotFoundException if that entry is missing, and Add
        /// throws ArgumentException on a repeated name.
        /// </summary>
        protected override void ReadParams()
        {
            // The service account credentials are read first because the connection-string and
            // key-file params take them as arguments. They are also stored as their own entries
            // further down.
            string strInsightGaltarixUserName = GetAppSetting(m_strConfigFile, PARAM_SILENT_INSIGHTSERVICEACCOUNT, "");
            string strInsightGaltarixPassword = GetAppSetting(m_strConfigFile, PARAM_SILENT_INSIGHTSERVICEPASSWORD, "", false);

            string strParamName, strParamValue;

            // Allowed viewer authentication modes. The same "Insight" literal selects
            // AdminOptionsInsight.xml in Install.
            string[] strAuthenticationModes = new string[] {"Insight", "Windows"};
            // Accepted current-version values. Install maps these four constants to the start
            // index of the fix-plan chain.
            string[] RALNETORVersions = new string[] { RALNETOR_VER_11, RALNETOR_VER_111, RALNETOR_VER_12, RALNETOR_VER_121 };

            m_oInputParams = new Dictionary<string, IInputParam>();

            //SILENT_UPGRADE
            strParamName = PARAM_SILENT_UPGRADE;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            m_oInputParams.Add(strParamName, new InputParamBool(strParamName, strParamValue));

            //SILENT_ADMINDBCONNECTION
            strParamName = PARAM_SILENT_ADMINDBCONNECTION;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            m_oInputParams.Add(strParamName, new InputParamConnStr(strParamName, strParamValue, IsUpgrade, strInsightGaltarixUserName, strInsightGaltarixPassword));

            //SILENT_DATADBCONNECTION
            strParamName = PARAM_SILENT_DATADBCONNECTION;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            m_oInputParams.Add(strParamName, new InputParamConnStr(strParamName, strParamValue, IsUpgrade, strInsightGaltarixUserName, strInsightGaltarixPassword));

            //SILENT_METADBCONNECTION
            strParamName = PARAM_SILENT_METADBCONNECTION;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            m_oInputParams.Add(strParamName, new InputParamConnStr(strParamName, strParamValue, IsUpgrade, strInsightGaltarixUserName, strInsightGaltarixPassword));

            //SILENT_KCDBCONNECTION
            strParamName = PARAM_SILENT_KCDBCONNECTION;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            // Unlike the other three connection strings, this one passes true instead of
            // IsUpgrade. The stored value is the string PassKCPassword returns, not the raw
            // setting.
            m_oInputParams.Add(strParamName, new InputParamConnStr(strParamName, PassKCPassword(ref strParamValue), true, strInsightGaltarixUserName, strInsightGaltarixPassword));

            //SILENT_INSIGHTSERVICEACCOUNT
            strParamName = PARAM_SILENT_INSIGHTSERVICEACCOUNT;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            m_oInputParams.Add(strParamName, new InputParamBase(strParamName, strParamValue, false));

            //SILENT_INSIGHTSERVICEPASSWORD
            strParamName = PARAM_SILENT_INSIGHTSERVICEPASSWORD;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "", false);
            m_oInputParams.Add(strParamName, new InputParamBase(strParamName, strParamValue, false));

            //SILENT_USESSL
            strParamName = PARAM_SILENT_USESSL;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            m_oInputParams.Add(strParamName, new InputParamBool(strParamName, strParamValue, false));

            //SILENT_WEBSITENAME
            strParamName = PARAM_SILENT_WEBSITENAME;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            m_oInputParams.Add(strParamName, new InputParamBase(strParamName, strParamValue, true));

            //SILENT_PORT
            strParamName = PARAM_SILENT_PORT;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            // Needs the WEBSITENAME and USESSL entries already in the dictionary, because the port
            // param is given the site name and SSL flag along with the port text.
            m_oInputParams.Add(strParamName, new InputParamPort(strParamName, strParamValue, m_oInputParams[PARAM_SILENT_WEBSITENAME].Value, m_oInputParams[PARAM_SILENT_USESSL].ValueBool));

            //SILENT_POOLNAME
            strParamName = PARAM_SILENT_POOLNAME;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            m_oInputParams.Add(strParamName, new InputParamAppPool(strParamName, strParamValue));

            //SILENT_VIEWERAUTHENTICATIONMODE
            strParamName = PARAM_SILENT_VIEWERAUTHENTICATIONMODE;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            // Gets !IsUpgrade as its flag, the reverse of the current-version entry below. Install
            // applies the viewer mode only when not upgrading.
            m_oInputParams.Add(strParamName, new InputParamPredefined(strParamName, strParamValue, strAuthenticationModes, !IsUpgrade));

            string insightPassword;
            //SILENT_INSIGHTPASSWORD
            strParamName = PARAM_SILENT_INSIGHTPASSWORD;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "", false);
            // Kept in a local because the login and project params below need this password next
            // to the login.
            insightPassword = strParamValue;
            m_oInputParams.Add(strParamName, new InputParamBase(strParamName, strParamValue, false));

            //PARAM_ADMINISTRATOR_PASSWORD
            strParamName = PARAM_ADMINISTRATOR_PASSWORD;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "", false);
            m_oInputParams.Add(strParamName, new InputParamBase(strParamName, strParamValue, true));

            //SILENT_INSIGHTLOGIN
            strParamName = PARAM_SILENT_INSIGHTLOGIN;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            string insightLogin = strParamValue;
            // Protocol and port come from entries already added. For example, USESSL true with
            // port 8443 gives "https" and "8443".
            string insightProtocol = m_oInputParams[PARAM_SILENT_USESSL].ValueBool ? "https" : "http";
            string insightPort = m_oInputParams[PARAM_SILENT_PORT].Value;
            // Built with the fixed name "Administrator" and the administrator password entry,
            // which must already be in the dictionary.
            m_oInputParams.Add(strParamName, new InputParamInsightLogin(strParamName, insightLogin, insightPassword, IsUpgrade, insightProtocol, insightPort, "Administrator", m_oInputParams[PARAM_ADMINISTRATOR_PASSWORD].Value));

            //SILENT_PROJECTNAME
            strParamName = PARAM_SILENT_PROJECTNAME;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            m_oInputParams.Add(strParamName, new InputParamProject(strParamName, strParamValue, insightLogin, insightPassword, IsUpgrade, true, insightProtocol, insightPort, "Administrator", m_oInputParams[PARAM_ADMINISTRATOR_PASSWORD].Value));

            //PARAM_CURRENT_RALNETOR_VERSION
            strParamName = PARAM_CURRENT_RALNETOR_VERSION;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            string currentGaltarixVersion = strParamValue;
            // The raw value is also kept in currentGaltarixVersion, because the license rule below
            // needs it.
            m_oInputParams.Add(strParamName, new InputParamPredefined(strParamName, strParamValue, RALNETORVersions, IsUpgrade));

            //SILENT_INSIGHT_LICENSE_FILE
            strParamName = PARAM_INSIGHT_LICENSE_FILE;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            // The flag is true on a fresh install, or when IsRALNETORVer1x holds for the current
            // version. Install uses the same condition to decide whether to copy the license file
            // into the licenses folder.
            m_oInputParams.Add(strParamName, new InputParamFile(strParamName, strParamValue, !IsUpgrade || IsRALNETORVer1x(currentGaltarixVersion)));

            //SILENT_INSTALLPATH
            strParamName = PARAM_SILENT_INSTALLPATH;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            // A non-empty previous install path replaces the configured SILENT_INSTALLPATH, so the
            // existing location wins over the config file.
            string previousInstallPath = ProcessorBase.PreviousInsight54InstallPath;
            if (!string.IsNullOrEmpty(previousInstallPath))
            {
                strParamValue = previousInstallPath;
            }

            m_oInputParams.Add(strParamName, new InputParamFolder(strParamName, strParamValue, true));

            //SILENT_INSIGHT_KEY_FILE
            strParamName = PARAM_INSIGHT_KEYFILE;
            strParamValue = GetAppSetting(m_strConfigFile, strParamName, "");
            // The key file param also gets the service account name and password read at the top.
            m_oInputParams.Add(strParamName, new InputParamFile(strParamName, strParamValue, strInsightGaltarixUserName, strInsightGaltarixPassword, false, true));
        }

        /// <summary>
        /// Returns false if any entry fails its own Validate or the website check fails. Every
        /// entry is checked without stopping early. Bad values are collected in oInvalidParams,
        /// keyed by parameter name, and all of them are logged at the end, so one run reports every
        /// problem.
        /// </summary>
        protected override bool ValidateParams()
        {
            bool bRet = true;
            Dictionary<string, string> oInvalidParams = new Dictionary<string, string>();
            foreach (var strKey in m_oInputParams.Keys)
            {
                if (!m_oInputParams[strKey].Validate())
                {
                    if (m_oInputParams[strKey] is InputParamConnStr)
                    {
                        // Connection strings are logged through GetConnStringMaskPassword, so
                        // their password is masked in the log.
                        AddInvalidParam(oInvalidParams, strKey, GetConnStringMaskPassword(m_oInputParams[strKey].Value));
                    }
                    else
                    {
                        AddInvalidParam(oInvalidParams, strKey, m_oInputParams[strKey].Value);
                    }

                    // A failing connection string that uses Windows authentication also reports
                    // the service account and ASTERISK_PASS in place of its password. Otherwise,
                    // every input listed in m_oInputGroups for this key is reported, and names
                    // found in _passwordParameters are shown as ASTERISK_PASS.
                    if (m_oInputParams[strKey] is InputParamConnStr && IsWinAuthen(m_oInputParams[strKey].Value))
                    {
                        AddInvalidParam(oInvalidParams, PARAM_SILENT_INSIGHTSERVICEACCOUNT, m_oInputParams[PARAM_SILENT_INSIGHTSERVICEACCOUNT].Value);
                        AddInvalidParam(oInvalidParams, PARAM_SILENT_INSIGHTSERVICEPASSWORD, ASTERISK_PASS);
                    }
                    else if (m_oInputGroups.ContainsKey(strKey))
                    {
                        foreach (var strInputKey in m_oInputGroups[strKey])
                        {
                            AddInvalidParam(oInvalidParams, strInputKey, _passwordParameters.Contains(strInputKey) ? ASTERISK_PASS : m_oInputParams[strInputKey].Value);
                        }
                    }

					bRet = false;
                }
            }

            // Runs once after the loop, whatever the per-param results were. On failure, every
            // input in m_oInputGroupWebSite is reported with its value.
            if (!ValidateWebsiteInfo(m_oInputParams[PARAM_SILENT_USESSL].ValueBool, m_oInputParams[PARAM_SILENT_WEBSITENAME].Value, m_oInputParams[PARAM_SILENT_PORT].ValueInt))
            {
                bRet = false;

                foreach (var strInputKey in m_oInputGroupWebSite)
                {
                    AddInvalidParam(oInvalidParams, strInputKey, m_oInputParams[strInputKey].Value);
                }
            }

            foreach (string strKey in oInvalidParams.Keys)
            {
                WriteInstallLog(string.Format(Resources.ErrMsgInvalidParamValue, strKey, oInvalidParams[strKey]));
            }

            return bRet;
        }

        /// <summary>
        /// Runs the install steps in order and returns 0 on success. Otherwise it returns the
        /// failing step's code, or 1 for key-file or project failures. Some results are not
        /// checked: iisreset, most WCF config edits, and the restore steps at the end, which run
        /// even when ImportProjects fails.
        /// </summary>
        protected override int Install()
        {
            const string strInstallMgrPath = @"InstallManager\Ixbedor.Insight.InstallManager.exe";
            const string strEncryptionAllPath = @"C:\ProgramData\Ixbedor.Insight.Licenses";
            const string strWcfDataServiceConfigPath = @"WcfDataService\Web.config";
            const string strWcfXmlPathValue = "TimeOut";
            const string strWcfXmlPathQueryLog = "LogQuery";
            const string strWcfXmlPathQueryLogValue = "True";
            const string strWcfXmlPathDebug = "Debug";
            const string strWcfXmlPathDebugValue = "True";
            // Raised TimeOut value for upgrades. It is also passed as the last argument to
            // KAFCDBUpdater for both archive and restore. The value 300 is written back at the
            // end.
            const string strWcfXmlPathUpgradeTimeout = "1000000";
            const string strWcfXmlPathRestoreTimeout = "300";
            // Set only if raising the timeout succeeded, so the restore at the end runs only in
            // that case.
            bool bNeedToRestoreTimeout = false;

            // Windows logon counts as configured only when both the service account and its
            // password are non-empty.
            bool bUseWindowsLogon =  !string.IsNullOrEmpty(m_oInputParams[PARAM_SILENT_INSIGHTSERVICEACCOUNT].Value) && !string.IsNullOrEmpty(m_oInputParams[PARAM_SILENT_INSIGHTSERVICEPASSWORD].Value);

            // These casts assume ReadParams stored the four connection entries as
            // InputParamConnStr. A different type would throw InvalidCastException.
            string strAdminDBMSType = ((InputParamConnStr)m_oInputParams[PARAM_SILENT_ADMINDBCONNECTION]).DBMS;
            string strDataDBMSType = ((InputParamConnStr)m_oInputParams[PARAM_SILENT_DATADBCONNECTION]).DBMS;
            string strMetaDBMSType = ((InputParamConnStr)m_oInputParams[PARAM_SILENT_METADBCONNECTION]).DBMS;
            string strKCDBMSType = ((InputParamConnStr)m_oInputParams[PARAM_SILENT_KCDBCONNECTION]).DBMS;

            // The InstallManager settings template depends only on the admin database type.
            string strInstallMgrSettings = IsOracle(strAdminDBMSType) ? "InstallManagerSettingsOracle.xml" : "InstallManagerSettingsMSSQL.xml";
            const string strKCDBConfig = "KCConnection.xml";

            // "odp" for Oracle and "sql" otherwise. These go to the import tool as the meta and
            // data providers.
            string strMetaProvider = IsOracle(strMetaDBMSType) ? "odp" : "sql";
            string strDataProvider = IsOracle(strDataDBMSType) ? "odp" : "sql";
            // Any mode other than "Insight" (case-insensitive) falls through to the Windows
            // settings file.
            string strViewerAuthenticationSettings = m_oInputParams[PARAM_SILENT_VIEWERAUTHENTICATIONMODE].Value.Equals("Insight", StringComparison.InvariantCultureIgnoreCase) ? "AdminOptionsInsight.xml" : "AdminOptionsWindows.xml";
            
            string strInstallPath = m_oInputParams[PARAM_SILENT_INSTALLPATH].Value;
            string strInsight52DataConnectionString = m_oInputParams[PARAM_SILENT_DATADBCONNECTION].Value;

            // Stored in a field because the bundle, viewer and KC imports below all call this
            // executable.
            m_strInsightUtilImportExport = Path.Combine(strInstallPath, @"ImportExport\Ixbedor.Insight.ImportExport.EntryPoint.exe");

            int nRet = 0;

            // The old product is removed only on an upgrade that names a current version.
            // IsRALNETORVer1x selects which of the two product codes msiexec removes.
            if (IsUpgrade && !string.IsNullOrEmpty(m_oInputParams[PARAM_CURRENT_RALNETOR_VERSION].Value))
            {
                string strTaskName = Resources.TaskNameInsightUninstall;
                WriteInstallLog(string.Format(Resources.InfoMsgTaskStart, strTaskName));
                //F1768BCE-26D9-48F5-A579-4DAA3DEC5952
                if (IsRALNETORVer1x(m_oInputParams[PARAM_CURRENT_RALNETOR_VERSION].Value))
                {
                    nRet = Exec("msiexec", "/x {09C95172-6974-42F3-AA68-2E4C9CF41BCB} /q", "", true, false, true);
                }
                else
                {
                    nRet = Exec("msiexec", "/x {F1768BCE-26D9-48F5-A579-4DAA3DEC5952} /q", "", true, false, true);
                }
                    
                // Exit code 0x66d is logged as 0 and not treated as a failure. Any other non-zero
                // code aborts the install.
                WriteInstallLog(string.Format(Resources.InfoMsgTaskFinish, strTaskName, nRet == 0x66d ? 0 : nRet));
                if (nRet != 0 && nRet != 0x66d)
                {
                    return nRet;
                }
            }

            // On an Oracle data database, the upgrade archives the data before installing. The
            // matching Restore runs after the plans below.
            if (IsUpgrade && IsOracle(strDataDBMSType))
            {
                nRet = Exec(Path.Combine(m_strExecutingDir, @"Bin\KAFCDBUpdater.exe"), $"Archive \"{strDataDBMSType}\" \"{strInsight52DataConnectionString}\" {strWcfXmlPathUpgradeTimeout}", Resources.TaskNameDBArchive, true, true, false);
                if (nRet != 0)
                {
                    return nRet;
                }
            }


            // The MSI is copied into the temporary working directory under SILENT_INSIGHTFILENAME
            // and installed from there into strInstallPath.
            Directory.CreateDirectory(m_strTmpWorkingDir);
            CopyFile(Path.Combine(m_strExecutingDir, @"Bin\GaltarixInsightSetup_5.4.0.0.0.2069_x64.msi"), Path.Combine(m_strTmpWorkingDir, SILENT_INSIGHTFILENAME));

            nRet = Exec("msiexec", $"/i \"{Path.Combine(m_strTmpWorkingDir, SILENT_INSIGHTFILENAME)}\" INSTALLLOCATION=\"{strInstallPath}\" /quiet", Resources.TaskNameInsightInstall);
            if (nRet != 0)
            {
                return nRet;
            }

            // Both services are stopped before the patch. Only the bridge is restarted right after
            // it, even if the patch failed. The scheduler is started again after the bundle
            // import, or earlier by the service-account branch.
            StopService(INSIGHT_SHEDULER_SERVICE);
            StopService(INSIGHT_BRIDGE_SERVICE);
            CopyFile(Path.Combine(m_strExecutingDir, BIN_FOLDER + m_strInsightPatchFile), Path.Combine(m_strTmpWorkingDir, m_strInsightPatchFile));
            nRet = Exec("msiexec", $"/p \"{Path.Combine(m_strTmpWorkingDir, m_strInsightPatchFile)}\" /qn", Resources.TaskNameInsightUpdate);
            StartService(INSIGHT_BRIDGE_SERVICE);
            if (nRet != 0)
            {
                return nRet;
            }

            // Same condition as the license file's flag in ReadParams, so the license is copied
            // only when that entry was checked as needed.
            if (!IsUpgrade || IsRALNETORVer1x(m_oInputParams[PARAM_CURRENT_RALNETOR_VERSION].Value))
            {
                Directory.CreateDirectory(strEncryptionAllPath);
                CopyFile(m_oInputParams[PARAM_INSIGHT_LICENSE_FILE].Value, Path.Combine(strEncryptionAllPath, INSIGHT_LICENSE_FILE_NAME));
            }

            UpdateConfig oUpdateConfig = new UpdateConfig();

            // The key file path is written as "Insight.KeyFile" into four config files under the
            // install path. Returns 1 if any write failed.
            if (m_oInputParams.ContainsKey(PARAM_INSIGHT_KEYFILE) && !string.IsNullOrEmpty(m_oInputParams[PARAM_INSIGHT_KEYFILE].Value))
            {
                string[] folders = new string[] { "WcfDataService\\web.config", "SchedulerServer\\IxbeDor.Insight.Scheduler.exe.config", "Server\\IxbeDor.Insight.DashboardServer.exe.config", @"InstallManager\Ixbedor.Insight.InstallManager.exe.Config" };
                bool bRetVal = true;

                WriteInstallLog(string.Format(Resources.InfoMsgTaskStart, Resources.TaskNameConfigKeyFile));

                foreach (string folder in folders)
                {
                    // The &= keeps trying the remaining files after a failure while remembering
                    // that one failed.
                    bRetVal &= oUpdateConfig.ChangeConfigValue(Path.Combine(strInstallPath, folder),
                                "Insight.KeyFile", m_oInputParams[PARAM_INSIGHT_KEYFILE].Value);

                }

                WriteInstallLog(string.Format(Resources.InfoMsgTaskFinish, Resources.TaskNameConfigKeyFile, bRetVal == true ? 0 : 1));

                if (bRetVal == false)
                {
                    return 1;
                }
            }

            // The scheduler is moved to the service account only when its credentials are set and
            // some database connection uses Windows authentication, or a custom encrypt file on a
            // UNC path is in use.
            if (bUseWindowsLogon &&
                (IsWinAuthen(m_oInputParams[PARAM_SILENT_ADMINDBCONNECTION].Value)
                || IsWinAuthen(m_oInputParams[PARAM_SILENT_DATADBCONNECTION].Value)
                || IsWinAuthen(m_oInputParams[PARAM_SILENT_METADBCONNECTION].Value)
                || IsWinAuthen(m_oInputParams[PARAM_SILENT_KCDBCONNECTION].Value)
                || IsUsingCustomEncryptFileOnUNC()))
            {
                string strAccount = m_oInputParams[PARAM_SILENT_INSIGHTSERVICEACCOUNT].Value;
                // An account without a domain part gets the ".\" prefix. For example, "svcuser"
                // becomes ".\svcuser".
                if (strAccount.IndexOf(@"\") == -1)
                {
                    strAccount = @".\" + strAccount;
                }
                StopService(INSIGHT_SHEDULER_SERVICE);
                // Double quotes in the password are escaped with a backslash, so pa"ss is passed
                // as pa\"ss inside the quoted sc argument.
                nRet = Exec("sc", $"config {INSIGHT_SHEDULER_SERVICE} obj= \"{strAccount}\" password= \"{m_oInputParams[PARAM_SILENT_INSIGHTSERVICEPASSWORD].Value.Replace("\"", "\\\"")}\"", Resources.TaskNameInsightConfigSchedulerSvc, true, true, false);
                StartService(INSIGHT_SHEDULER_SERVICE);
                if (nRet != 0)
                {
                    return nRet;
                }
            }

            // On upgrade, TimeOut is raised to 1000000 in the WCF data service config. The result
            // decides whether the restore at the end runs.
            if (IsUpgrade)
            {
                WriteInstallLog(string.Format(Resources.InfoMsgTaskStart, Resources.TaskNameInsightUpdateTimeout));
                bNeedToRestoreTimeout = oUpdateConfig.ChangeConfigValue(Path.Combine(strInstallPath, strWcfDataServiceConfigPath), strWcfXmlPathValue, strWcfXmlPathUpgradeTimeout);
                WriteInstallLog(string.Format(Resources.InfoMsgTaskFinish, Resources.TaskNameInsightUpdateTimeout, bNeedToRestoreTimeout ? 0 : 1));

            }
            // LogQuery and Debug are switched on for the rest of the install and set back to
            // "False" near the end.
            oUpdateConfig.ChangeConfigValue(Path.Combine(strInstallPath, strWcfDataServiceConfigPath), strWcfXmlPathQueryLog, strWcfXmlPathQueryLogValue);
            oUpdateConfig.ChangeConfigValue(Path.Combine(strInstallPath, strWcfDataServiceConfigPath), strWcfXmlPathDebug, strWcfXmlPathDebugValue);

            // The settings template is copied into the temp folder, and UpdateXML fills in the
            // install path, admin connection, site, pool, port, SSL, upgrade flag and admin
            // password before InstallManager reads it.
            CopyFile(Path.Combine(m_strExecutingDir, BIN_FOLDER + strInstallMgrSettings), Path.Combine(m_strTmpWorkingDir, strInstallMgrSettings));
            UpdateXML oUpdateXML = new UpdateXML(Path.Combine(m_strTmpWorkingDir, strInstallMgrSettings));
            oUpdateXML.UpdateNodes(strInstallPath, m_oInputParams[PARAM_SILENT_ADMINDBCONNECTION].Value, strAdminDBMSType, m_oInputParams[PARAM_SILENT_WEBSITENAME].Value, m_oInputParams[PARAM_SILENT_POOLNAME].Value, m_oInputParams[PARAM_SILENT_PORT].Value, m_oInputParams[PARAM_SILENT_USESSL].Value, IsUpgrade, m_oInputParams[PARAM_ADMINISTRATOR_PASSWORD].Value);

            // InstallManager is run from the freshly installed folder with the filled-in settings
            // file.
            nRet = Exec(Path.Combine(strInstallPath, strInstallMgrPath), $"/i /a /f \"{Path.Combine(m_strTmpWorkingDir, strInstallMgrSettings)}\"", Resources.TaskNameInsightSetting, true, false);
            if (nRet != 0)
            {
                return nRet;
            }

            ConfigureDataServiceUrls(oUpdateConfig, strInstallPath);

            // Viewer authentication options are imported only on a fresh install, with overwrite
            // and admin switches.
            if (!IsUpgrade)
            {
                CopyFile(Path.Combine(m_strExecutingDir, BIN_FOLDER + strViewerAuthenticationSettings), Path.Combine(m_strTmpWorkingDir, strViewerAuthenticationSettings));
                nRet = Exec(m_strInsightUtilImportExport, $"-import -overwrite -admin -path=\"{Path.Combine(m_strTmpWorkingDir, strViewerAuthenticationSettings)}\"", Resources.TaskNameInsightConfigViewerAuthOpt);
                if (nRet != 0)
                {
                    return nRet;
                }
            }

            // The exit code of iisreset is not checked.
            Exec("iisreset", "", "");

            string strProtocol = m_oInputParams[PARAM_SILENT_USESSL].ValueBool ? "https" : "http";
            string strPort = m_oInputParams[PARAM_SILENT_PORT].Value;
            // A new project param is checked after IIS restarts. Unlike the one built in
            // ReadParams, it uses the Administrator account and admin password in the login slots,
            // false in place of true, and null for the last two arguments. If it fails, the error
            // is logged and 1 is returned.
            IInputParam paramProject = new InputParamProject(PARAM_SILENT_PROJECTNAME, m_oInputParams[PARAM_SILENT_PROJECTNAME].Value, "Administrator", m_oInputParams[PARAM_ADMINISTRATOR_PASSWORD].Value, IsUpgrade, false, strProtocol, strPort, null, null);
            if (!paramProject.Validate())
            {
                WriteInstallLog(string.Format(Resources.ErrMsgInvalidParamValue, PARAM_SILENT_PROJECTNAME, m_oInputParams[PARAM_SILENT_PROJECTNAME].Value));
                return 1;
            }

            Exec("iisreset", "", "");

            // RALNETOR.zip is copied as KAFCZIPFILE and imported into the project with the meta
            // and data connection strings, providers and database types.
            CopyFile(Path.Combine(m_strExecutingDir, @"Bin\RALNETOR.zip"), Path.Combine(m_strTmpWorkingDir, KAFCZIPFILE));
            nRet = Exec(m_strInsightUtilImportExport, $"-import -projectName=\"{m_oInputParams[PARAM_SILENT_PROJECTNAME].Value}\" -bundlePath=\"{Path.Combine(m_strTmpWorkingDir, KAFCZIPFILE)}\" -metaConnection=\"{m_oInputParams[PARAM_SILENT_METADBCONNECTION].Value}\" -metaProvider=\"{strMetaProvider}\" -metaDbType=\"{strMetaDBMSType}\" -dataConnection=\"{strInsight52DataConnectionString}\" -dataProvider=\"{strDataProvider}\" -dataDbType=\"{strDataDBMSType}\"", Resources.TaskNameLoadRALNETORPrj, true, true, false);
            // The scheduler is started before the import result is checked, so it runs even if the
            // import failed.
            StartService(INSIGHT_SHEDULER_SERVICE);
            if (nRet != 0)
            {
                return nRet;
            }

            WriteInstallLog(string.Format(Resources.InfoMsgTaskStart, Resources.TaskNameCreateKCDBSrc));

            string strKCDBConfigFile = Path.Combine(m_strTmpWorkingDir, strKCDBConfig);
            // Copied with overWrite: true, unlike the other CopyFile calls here, so a copy left in
            // the temp folder is replaced.
            CopyFile(Path.Combine(m_strExecutingDir, BIN_FOLDER + strKCDBConfig), strKCDBConfigFile, overWrite: true);
            UpdateXML oUpdXMLKcDB = new UpdateXML(strKCDBConfigFile);
            // The "connection" element gets the KC database type, a provider chosen the same way
            // as for meta and data, and the KC connection string, and the file is then saved.
            oUpdXMLKcDB.UpdateXMLAttribute("connection", "databaseTypeName", strKCDBMSType);
            oUpdXMLKcDB.UpdateXMLAttribute("connection", "providerName", IsOracle(strKCDBMSType) ? "odp" : "sql");
            oUpdXMLKcDB.UpdateXMLAttribute("connection", "connectionString", m_oInputParams[PARAM_SILENT_KCDBCONNECTION].Value);
            oUpdXMLKcDB.Save();
            // Imports the KC settings into the named project, logging in as Administrator. The
            // finish log records the raw exit code.
            nRet = Exec(m_strInsightUtilImportExport, $"-import -settingsPath=\"{strKCDBConfigFile}\" -projectName=\"{m_oInputParams[PARAM_SILENT_PROJECTNAME].Value}\" -login=\"{"Administrator"}\" -pwd=\"{m_oInputParams[PARAM_ADMINISTRATOR_PASSWORD].Value}\"", Resources.TaskNameLoadRALNETORPrj, true, true, false);
            WriteInstallLog(string.Format(Resources.InfoMsgTaskFinish, Resources.TaskNameCreateKCDBSrc, nRet));
            if (nRet != 0)
            {
                return nRet;
            }

            // "One Time Plan" runs on every install, before any upgrade-only plans.
            nRet = ExecutePlan(strInstallPath, strInsight52DataConnectionString, strDataDBMSType, "One Time Plan");
            if (nRet != 0)
            {
                return nRet;
            }

           

            if (IsUpgrade)
            {
                if (IsOracle(strDataDBMSType))
                {
                    // Restores the Oracle data archived before the install, with the same timeout
                    // argument.
                    nRet = Exec(Path.Combine(m_strExecutingDir, @"Bin\KAFCDBUpdater.exe"), $"Restore \"{strDataDBMSType}\" \"{strInsight52DataConnectionString}\" {strWcfXmlPathUpgradeTimeout}", Resources.TaskNameDBRestore, true, true, false);
                    if (nRet != 0)
                    {
                        return nRet;
                    }
                }

                // Fix plans in version order. The run starts at the plan matching the current
                // version and continues to the end.
                string[] strPlansForExecute = new string[] { "Fix 1.1 Data", "Fix 1.1.1 Data", "Fix 1.2.0.2 Data", "Fix 1.2.1.1 Data" };
                int nIndex = 0;
                int nEndIndex = strPlansForExecute.Length;
                // On Oracle, the last plan in the list is left out by ending one index earlier.
                if (IsOracle(strDataDBMSType))
                {
                    nEndIndex = strPlansForExecute.Length - 1;
                }

                // The version is trimmed before comparing. A value matching none of the four
                // constants leaves nIndex at 0, so the whole chain runs.
                if (RALNETOR_VER_11 == m_oInputParams[PARAM_CURRENT_RALNETOR_VERSION].Value.Trim())
                {
                    nIndex = 0; 
                }
                else if (RALNETOR_VER_111 == m_oInputParams[PARAM_CURRENT_RALNETOR_VERSION].Value.Trim())
                {
                    nIndex = 1;
                }
                else if (RALNETOR_VER_12 == m_oInputParams[PARAM_CURRENT_RALNETOR_VERSION].Value.Trim())
                {
                    nIndex = 2;
                }
                else if (RALNETOR_VER_121 == m_oInputParams[PARAM_CURRENT_RALNETOR_VERSION].Value.Trim())
                {
                    nIndex = 3;
                }

                for (int i = nIndex; i < nEndIndex; i++)
                {
                    nRet = ExecutePlan(strInstallPath, strInsight52DataConnectionString, strDataDBMSType, strPlansForExecute[i]);
                    if (nRet != 0)
                    {
                        return nRet;
                    }
                }

                // Both dated plans receive today's date. DateTime.Today has no time part, so the
                // string always ends in 00:00:00.
                nRet = ExecutePlan(strInstallPath, strInsight52DataConnectionString, strDataDBMSType, "Fix 1.2.1.1 Data for Processes", DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss"));
                if (nRet != 0)
                {
                    return nRet;
                }

                nRet = ExecutePlan(strInstallPath, strInsight52DataConnectionString, strDataDBMSType, "Calculate 2.0 Process Data", DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss"));
                if (nRet != 0)
                {
                    return nRet;
                }

                // Last upgrade-only plan. Any non-zero result returns before project import.
                nRet = ExecutePlan(strInstallPath, strInsight52DataConnectionString, strDataDBMSType, "Calculate 2.0 Data");
                if (nRet != 0)
                {
                    return nRet;
                }
            }

            // Its result becomes the method's return value. The cleanup below still runs when it
            // fails.
            nRet = ImportProjects(strInstallPath, strInsight52DataConnectionString, strDataDBMSType, strDataProvider, m_oInputParams[PARAM_SILENT_METADBCONNECTION].Value, strMetaProvider, strMetaDBMSType);

            if (nRet == 0)
            {
                // Version info is written only when the project import succeeded.
                UpdateVersionInfo(strInsight52DataConnectionString, strDataDBMSType, strDataProvider);
            }

            // Puts TimeOut back to 300 only if the upgrade raised it. The flag is reused to log
            // the result of the restore write.
            if (bNeedToRestoreTimeout)
            {
                WriteInstallLog(string.Format(Resources.InfoMsgTaskStart, Resources.TaskNameInsightRestoreTimeout));
                bNeedToRestoreTimeout = oUpdateConfig.ChangeConfigValue(Path.Combine(strInstallPath, strWcfDataServiceConfigPath), strWcfXmlPathValue, strWcfXmlPathRestoreTimeout);
                WriteInstallLog(string.Format(Resources.InfoMsgTaskFinish, Resources.TaskNameInsightRestoreTimeout, bNeedToRestoreTimeout ? 0 : 1));
            }
            // Turns off the LogQuery and Debug settings enabled earlier, then restarts IIS so the
            // service picks up the config.
            oUpdateConfig.ChangeConfigValue(Path.Combine(strInstallPath, strWcfDataServiceConfigPath), strWcfXmlPathQueryLog, "False");
            oUpdateConfig.ChangeConfigValue(Path.Combine(strInstallPath, strWcfDataServiceConfigPath), strWcfXmlPathDebug, "False");
            Exec("iisreset", "", "");

            return nRet;
        }

        /// <summary>
        /// Each name in _connectionStringParameters goes through MaskPasswordInConnString, and each
        /// name in _passwordParameters goes through MaskPassword.
        /// </summary>
        protected override void CleanUp()
        {
            foreach (string strParam in _connectionStringParameters)
            {
                MaskPasswordInConnString(strParam);
            }

            foreach (string strParam in _passwordParameters)
            {
                MaskPassword(strParam);
            }
        }

        /// <summary>
        /// Returns true only if an IIS site has the given name (case-insensitive), lists the port
        /// as text, and has a binding whose protocol matches the SSL choice. For example, site
        /// "MySite" with port "80" and only an http binding gives true for (false, "MySite", 80)
        /// and false for (true, "MySite", 80).
        /// </summary>
        private bool ValidateWebsiteInfo(bool bUseSSL, string strWebsiteName, int nPort)
        {
            bool bRet = false;
            string strProtocol = bUseSSL ? "https" : "http";

            List<WebSitesHelper.WebSiteInfo> websites = WebSitesHelper.GetWebsites();
            foreach(WebSitesHelper.WebSiteInfo website in websites)
            {
                // The port is compared as a string against website.Ports, so 80 matches "80" only.
                if (website.Name.Equals(strWebsiteName, StringComparison.InvariantCultureIgnoreCase) && website.Ports.Contains(nPort.ToString()))
                {
                    bool bIsHttpsExist = false;
                    foreach(WebSitesHelper.WebSiteBinding binding in website.Bindings)
                    {
                        // Any binding with the chosen protocol counts. The binding's port is not
                        // compared here.
                        if (strProtocol.Equals(binding.Protocol, StringComparison.InvariantCultureIgnoreCase))
                        {
                            bIsHttpsExist = true;
                            break;
                        }
                    }
                    if (bIsHttpsExist)
                    {
                        bRet = true;
                        break;
                    }
                }
            }
            return bRet;
        }
    }
}
