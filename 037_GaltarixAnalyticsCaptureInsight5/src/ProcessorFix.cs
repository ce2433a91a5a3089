/*
 * Drives the silent fix installation. ReadParams builds the project and install-folder parameters
 * from the config file. ValidateParams checks them and confirms that the project's current version
 * lies within the configured applied-version range. Install applies the patch and reimports
 * projects. GetProjectConnInfo fetches the project's data and meta connection details from the web
 * data service once and caches them in fields, and both ValidateParams and Install call it.
 * VersionHelper reads and writes the version row in the data database's Info table and parses
 * four-part version strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web;
using Galtarix.Analytics.Capture.Insight54.InstallUtility54.Properties;
using IxbeDor.Insight.DBCore;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
    /// <summary>
    /// Process the fix installation silently
    /// </summary>
    public class ProcessorFix : ProcessorBase
    {
        /// <summary>
        /// Set only in ValidateParams, from the Info table or the install-folder fallback; it stays
        /// null if validation ends before the version step, and Install then parses that null.
        /// </summary>
        private string m_strCurrentProjectVersion;

        /// <summary>
        /// Connection details for the project's data and meta databases, filled by
        /// GetProjectConnInfo; an empty data connection string means they have not been fetched
        /// yet.
        /// </summary>
        private string m_strDataDBConnectionString;
        private string m_strDataDBName;
        private string m_strDataDBProviderName;
        private string m_strMetaDBConnectionString;
        private string m_strMetaDBName;
        private string m_strMetaDBProviderName;


        private string m_strInsightPassword;

        private string m_strInsightLogin;

        /// <summary>
        /// These apply when IIS has no data service application with a configured service URL;
        /// otherwise the constructor replaces both.
        /// </summary>
        private string m_strProtocol = "http";
        private string m_strPort = "80";

        public ProcessorFix(WriteInstallLogDelegate oWriteInstallLog, string strConfigFile)
            : base(oWriteInstallLog, strConfigFile)
        {
            // A null result leaves the http and 80 defaults in place.
            Uri url = WebSitesHelper.GetWcfDataServiceUrl();
            if (url != null)
            {
                m_strProtocol = url.Scheme;
                m_strPort = url.Port.ToString();
            }
        }

        protected override void ReadParams()
        {
            m_oInputParams = new Dictionary<string, IInputParam>();

            // When the config file omits them, the login defaults to Administrator and the
            // password to "password".
            m_strInsightPassword = GetAppSetting(m_strConfigFile, PARAM_SILENT_INSIGHTPASSWORD, "password", false);
            m_strInsightLogin = GetAppSetting(m_strConfigFile, PARAM_SILENT_INSIGHTLOGIN, "Administrator", true);

            string strCurrentParam = PARAM_SILENT_PROJECTNAME;
            string strValue = GetAppSetting(m_strConfigFile, strCurrentParam, string.Empty, true);

            // Stored under the same key that GetProjectConnInfo later uses to read back the
            // project name.
            m_oInputParams.Add(strCurrentParam, new InputParamProject(strCurrentParam, strValue, m_strInsightLogin, m_strInsightPassword, true, false, m_strProtocol, m_strPort, string.Empty, string.Empty));

            // The install path comes from the previous installation, not from the config file, and
            // Install reads it back by this key.
            m_oInputParams.Add(PARAM_SILENT_INSTALLPATH, new InputParamFolder(PARAM_SILENT_INSTALLPATH, PreviousInsight54InstallPath, false));
        }

        protected override bool ValidateParams()
        {
            bool bRes = true;
            Dictionary<string, string> dicInvalidParams = new Dictionary<string, string>();
            // Every parameter is checked rather than stopping at the first failure, so all invalid
            // values are logged together.
            foreach (string strKey in m_oInputParams.Keys)
            {
                if (!m_oInputParams[strKey].Validate())
                {
                    AddInvalidParam(dicInvalidParams, strKey, m_oInputParams[strKey].Value);
                    bRes = false;
                }
            }

            foreach (string key in dicInvalidParams.Keys)
            {
                WriteInstallLog(string.Format(Resources.ErrMsgInvalidParamValue, key, dicInvalidParams[key]));
            }


            // The version check only runs once the parameters are valid, because it needs the
            // project name to fetch the connection details.
            if (bRes)
            {
                GetProjectConnInfo();
                m_strCurrentProjectVersion = VersionHelper.GetVersion(m_strDataDBConnectionString, m_strDataDBName, m_strDataDBProviderName, PreviousInsight54InstallPath);

                Version oVersion = null;
                Version oMinVersion = null;
                Version oMaxVersion = null;

                if (!(VersionHelper.TryParse(m_strCurrentProjectVersion, out oVersion) 
                    && VersionHelper.TryParse(m_oFixInstallationConfigSection.AppliedVersion.Min, out oMinVersion) 
                    && VersionHelper.TryParse(m_oFixInstallationConfigSection.AppliedVersion.Max, out oMaxVersion)
                    && oVersion.CompareTo(oMinVersion) >= 0)
                    || oMaxVersion.CompareTo(oVersion) < 0)
                {
                    WriteInstallLog(Resources.ErrMsgInvalidCurrentVersionFix);
                    bRes = false;
                }
            }

            // At most one .msp patch may sit in the bin folder; having none is allowed.
            if (Directory.GetFiles(Path.Combine(m_strExecutingDir, BIN_FOLDER), "*.msp").Length > 1)
            {
                WriteInstallLog(Resources.ErrMsgTooManyMsp);
                bRes = false;
            }

            return bRes;
        }

        private void GetProjectConnInfo()
        {
            // Acts as a cache: once the data connection string is set, later calls make no service
            // request.
            if (string.IsNullOrEmpty(m_strDataDBConnectionString))
            {
                InsightInfo oInsightInfo = new InsightInfo(m_strProtocol, m_strPort);
                Ixbedor.Insight.Web.DataServiceExt.ProjectDef prjDef = oInsightInfo.GetProjectDef(m_strInsightLogin, m_strInsightPassword, m_oInputParams[PARAM_SILENT_PROJECTNAME].Value);
                // If the definition or either connection is missing, the fields stay empty, and
                // Install reports the failure to get connection strings.
                if ((prjDef != null) && (prjDef.DataConnection != null) && (prjDef.MetaConnection != null))
                {
                    // Connection strings arrive encrypted and are decrypted with the key file
                    // named in the data service's web.config.
                    m_strDataDBConnectionString = CryptoManager.Decrypt(prjDef.DataConnection.ConnectionString, WebSitesHelper.GetCustomKeyFile());
                    m_strDataDBName = prjDef.DataConnection.DatabaseTypeName;
                    m_strDataDBProviderName = prjDef.DataConnection.ProviderName;
                    
                    m_strMetaDBConnectionString = CryptoManager.Decrypt(prjDef.MetaConnection.ConnectionString, WebSitesHelper.GetCustomKeyFile());
                    m_strMetaDBName = prjDef.MetaConnection.DatabaseTypeName;
                    m_strMetaDBProviderName = prjDef.MetaConnection.ProviderName;
                }
            }
        }

        protected override int Install()
        {
            // Relative to the install path; every web.config edit below targets the data service's
            // configuration.
            string strWebconfigPath = @"WcfDataService\Web.config";
            string strTimeout = "TimeOut";
            string strLogQuery = "LogQuery";
            string strDebug = "Debug";

            // The service timeout is raised to this value while projects are imported, then set
            // back to 300.
            string strInsightServiceTimeout = "1000000";
            string strInsightServiceTimeoutNormal = "300";

            bool bErr = false;

            string strInstallPath = m_oInputParams[PARAM_SILENT_INSTALLPATH].Value;
            int nFinalRes = 0;

            // Path of the import/export executable under the install folder.
            m_strInsightUtilImportExport = Path.Combine(strInstallPath, @"ImportExport\Ixbedor.Insight.ImportExport.EntryPoint.exe");

            Directory.CreateDirectory(m_strTmpWorkingDir);
            // The patch step runs only when a patch file name is set.
            if (!string.IsNullOrEmpty(m_strInsightPatchFile))
            {
                // Services are stopped before patching and started again in reverse order, whether
                // or not msiexec succeeds.
                StopService(INSIGHT_SHEDULER_SERVICE);
                StopService(INSIGHT_BRIDGE_SERVICE);

                CopyFile(Path.Combine(m_strExecutingDir, BIN_FOLDER + m_strInsightPatchFile), Path.Combine(m_strTmpWorkingDir, m_strInsightPatchFile), true, true);

                // /p applies the .msp to the installed product and /qn runs it without UI; a
                // non-zero exit code is returned only after the services are restarted.
                nFinalRes = Exec("msiexec", string.Format("/p \"{0}\" /qn", Path.Combine(m_strTmpWorkingDir, m_strInsightPatchFile)), Resources.TaskNameInsightUpdate, true, true, true);
                
                StartService(INSIGHT_BRIDGE_SERVICE);
                StartService(INSIGHT_SHEDULER_SERVICE);

                    if (nFinalRes != 0)
                    {
                        return nFinalRes;
                    }
            }

            // The import step runs only when the fix configuration lists projects; with none, the
            // patch result (0 at this point) is returned.
            if (m_oFixInstallationConfigSection.ImportProjects.Count > 0)
            {
                // Reuses the details cached during validation when they are present.
                GetProjectConnInfo();
                if (!string.IsNullOrEmpty(m_strDataDBConnectionString)
                    && !string.IsNullOrEmpty(m_strMetaDBConnectionString))
                {
                    UpdateConfig oUpdateConfig = new UpdateConfig();

                    WriteInstallLog(string.Format(Resources.InfoMsgTaskStart, Resources.TaskNameInsightUpdateTimeout));
                    // ChangeConfigValue returns true on success, so bErr is true when the timeout
                    // was raised, and the logged status is 0 for success and 1 for failure.
                    bErr = oUpdateConfig.ChangeConfigValue(Path.Combine(strInstallPath, strWebconfigPath), strTimeout, strInsightServiceTimeout, false);
                    WriteInstallLog(string.Format(Resources.InfoMsgTaskFinish, Resources.TaskNameInsightUpdateTimeout, (bErr) ? 0 : 1));

                    //Turn on LogQuery and Debug in web.config
                    oUpdateConfig.ChangeConfigValue(Path.Combine(strInstallPath, strWebconfigPath), strLogQuery, "True", false);
                    oUpdateConfig.ChangeConfigValue(Path.Combine(strInstallPath, strWebconfigPath), strDebug, "True", false);

                    Version curVersion = null;
                    // A failed parse leaves curVersion null, and the null is passed on to the
                    // import.
                    VersionHelper.TryParse(m_strCurrentProjectVersion, out curVersion);

                    nFinalRes = ImportProjects(strInstallPath, m_strDataDBConnectionString, m_strDataDBName, m_strDataDBProviderName, m_strMetaDBConnectionString, m_strMetaDBName, m_strMetaDBProviderName, curVersion);
                    // Version info is written only after a successful import.
                    if (nFinalRes == 0)
                    {
                        nFinalRes = UpdateVersionInfo(m_strDataDBConnectionString, m_strDataDBName, m_strDataDBProviderName);
                    }

                    // The timeout is restored only if raising it succeeded; otherwise it was never
                    // changed.
                    if (bErr)
                    {

                        WriteInstallLog(string.Format(Resources.InfoMsgTaskStart, Resources.TaskNameInsightRestoreTimeout));
                        bErr = oUpdateConfig.ChangeConfigValue(Path.Combine(strInstallPath, strWebconfigPath), strTimeout, strInsightServiceTimeoutNormal, false);
                        WriteInstallLog(string.Format(Resources.InfoMsgTaskFinish, Resources.TaskNameInsightRestoreTimeout, (bErr) ? 0 : 1));
                    }

                    //Turn off LogQuery and Debug in web.config
                    oUpdateConfig.ChangeConfigValue(Path.Combine(strInstallPath, strWebconfigPath), strLogQuery, "False", false);
                    // Both flags are reset whatever the import and version update returned.
                    oUpdateConfig.ChangeConfigValue(Path.Combine(strInstallPath, strWebconfigPath), strDebug, "False", false);

                }
                else
                {
                    // Without both connection strings the import cannot run, so 1 is returned as a
                    // failure code.
                    nFinalRes = 1;
                    WriteInstallLog(Resources.ErrMsgGetConnStrFailed);
                }
            }

            return nFinalRes;
        }

        protected override void CleanUp()
        {
       }
    }

    /// <summary>
    /// Reads, writes and parses the project version kept in the Info table of the data database.
    /// </summary>
    internal class VersionHelper
    {
        internal static string GetVersion(string strDataDBConnectionString, string strDataDBName, string strDataDBProviderName, string strPreviousInsight54InstallPath)
        {
        string strVersion = null;
        // Any database failure is swallowed so that the install-folder fallback below applies.
        try
        {
            // The query is skipped when any connection detail is blank.
            if (!(string.IsNullOrWhiteSpace(strDataDBConnectionString)
                || string.IsNullOrWhiteSpace(strDataDBName)
                || string.IsNullOrWhiteSpace(strDataDBProviderName)))
            {
                IxbeDor.Insight.DBCore.ConnectionInformation cInfo = new IxbeDor.Insight.DBCore.ConnectionInformation(strDataDBName, strDataDBProviderName, strDataDBConnectionString);

                IxbeDor.Insight.DBCore.SQLLayer.Select oSelect = new IxbeDor.Insight.DBCore.SQLLayer.Select("Info");
                oSelect.AddColumn("Version");
                oSelect.AddColumn("__IsValidValue");

                // Only the first row is read.
                System.Data.IDataReader oReader = IxbeDor.Insight.DatabaseManager.SQLQueryExecutor.ExecuteReaderWithCloseConnection(cInfo, oSelect);
                    if(oReader != null && oReader.Read())
                {
                    object oVersion = oReader.GetValue(0);
                    object oIsValidValue = oReader.GetValue(1);
                    oReader.Dispose();
                        if (oVersion != System.DBNull.Value && oIsValidValue != System.DBNull.Value)
                        {
                            bool bVal = false;
                            int nVal = 0;
                            // The validity flag is accepted as a boolean or a number: "True"
                            // parses as bool and "1" as int, while 0, "False" or any other value
                            // leaves the version unset.
                            bool.TryParse(oIsValidValue.ToString(), out bVal);
                            int.TryParse(oIsValidValue.ToString(), out nVal);
                        if (bVal || nVal == 1)
                        {
                            strVersion = oVersion.ToString();
                        }
                    }
                }
            }
        }
        catch
        {
        }

            if (strVersion == null)
            {
                if (!string.IsNullOrEmpty(strPreviousInsight54InstallPath) && System.IO.Directory.Exists(strPreviousInsight54InstallPath))
                {
                    strVersion = "2.0.0.0";
                }
            }

        return strVersion;
    }

    /// <summary>
    /// Update version info in Info table
    /// </summary>
    internal static int UpdateVersion(string strDataDBConnectionString, string strDataDBName, string strDataDBProviderName)
    {
        // The version written is the product version of this installer's own assembly.
        FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
        if (!(string.IsNullOrWhiteSpace(strDataDBConnectionString)
            || string.IsNullOrWhiteSpace(strDataDBName)
            || string.IsNullOrWhiteSpace(strDataDBProviderName)))
        {
            IxbeDor.Insight.DBCore.ConnectionInformation cInfo = new IxbeDor.Insight.DBCore.ConnectionInformation(strDataDBName, strDataDBProviderName, strDataDBConnectionString);

            IxbeDor.Insight.DBCore.SQLLayer.Update oUpdate = new IxbeDor.Insight.DBCore.SQLLayer.Update("Info");
            oUpdate.AddColumn("Time", System.Data.DbType.DateTime, DateTime.UtcNow);
            oUpdate.AddColumn("Version", System.Data.DbType.String, fvi.ProductVersion);
            oUpdate.AddColumn("__IsValidValue", System.Data.DbType.Byte, 1);
            int nResult = IxbeDor.Insight.DatabaseManager.SQLQueryExecutor.ExecuteNonQuery(cInfo, oUpdate);
            // Returns install-style codes: 0 when at least one row changed, and 1 when no row
            // changed or a connection detail is blank.
            if (nResult > 0)
            {
                return 0;
            }
        }
        return 1;
    }

        /// <summary>
        /// Try to parse version string to Version object
        /// </summary>
        /// <param name="strVersion">String to parse</param>
        /// <param name="oVersion">DTO object</param>
        /// <returns>True if parse is success</returns>
        internal static bool TryParse(string strVersion, out Version oVersion)
    {
            oVersion = null;
            if (!string.IsNullOrWhiteSpace(strVersion))
        {
                string[] strArr = strVersion.Split('.');
                if (strArr.Length >= 4)
                {
                    int nMajor, nMinor, nBuild, nMinorRevision;
                    if (int.TryParse(strArr[0], out nMajor) && int.TryParse(strArr[1], out nMinor) && int.TryParse(strArr[2], out nBuild) && int.TryParse(strArr[3], out nMinorRevision))
                    {
                        oVersion = new Version(string.Format("{0}.{1}.{2}.{3}", nMajor, nMinor, nBuild, nMinorRevision));
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
