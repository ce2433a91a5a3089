/*
 * Defines the abstract base for the installer utility's processors. Process runs a fixed sequence:
 * a registry check for the Visual C++ 2010 SP1 redistributable, then the derived class's
 * ReadParams, a log of the parameters with secrets masked, ValidateParams and Install, then
 * CleanUp, and finally removal of the temporary working directory. ReadParams fills
 * m_oInputParams, and LogParameters, ImportProjects, ImportProject, ExecutePlan and the masking
 * helpers all index into it, so it must be filled before they run. External tools and service
 * commands go through Exec, which logs their output and turns error text into a non-zero result.
 * Static helpers read or write one XML element of a config file and read connection-string
 * attributes and a registry install path.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using IxbeDor.Insight.DataBaseManager;
using Microsoft.Web.Administration;
using System.Configuration;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Xml;
using Galtarix.Analytics.Capture.Insight54.InstallUtility54.Properties;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	/// <summary>Processor interface</summary>
	public abstract class ProcessorBase
	{
		#region Parameters
		/// <summary>Administration database connection string</summary>
		public const string PARAM_SILENT_ADMINDBCONNECTION = "silent_admindbconnection";

		/// <summary>Data database connection string</summary>
		public const string PARAM_SILENT_DATADBCONNECTION = "silent_datadbconnection";

		/// <summary>Meta database connection string</summary>
		public const string PARAM_SILENT_METADBCONNECTION = "silent_metadbconnection";

		/// <summary>Galtarix Capture database connection string</summary>
		public const string PARAM_SILENT_KCDBCONNECTION = "silent_kcdbconnection";

		/// <summary>User to run schedule, scheduler and import/export processes</summary>
		public const string PARAM_SILENT_INSIGHTSERVICEACCOUNT = "silent_insightserviceaccount";

		/// <summary>The password of the account to run schedule, scheduler and import/export processes</summary>
		public const string PARAM_SILENT_INSIGHTSERVICEPASSWORD = "silent_insightservicepassword";

		/// <summary>Port for web site</summary>
		public const string PARAM_SILENT_PORT = "silent_port";

		/// <summary>Secured web site (SSL)</summary>
		public const string PARAM_SILENT_USESSL = "silent_usessl";

		/// <summary>Web site name for Galtarix Insight</summary>
		public const string PARAM_SILENT_WEBSITENAME = "silent_websitename";

		/// <summary>User name of IIS application pool id</summary>
		public const string PARAM_SILENT_POOLNAME = "silent_poolname";

		/// <summary>Authentication mode for viewer site</summary>
		public const string PARAM_SILENT_VIEWERAUTHENTICATIONMODE = "silent_viewerauthenticationmode";

		/// <summary>Project name</summary>
		public const string PARAM_SILENT_PROJECTNAME = "silent_projectname";

		/// <summary>Galtarix Capture Login</summary>
		public const string PARAM_SILENT_INSIGHTLOGIN = "silent_insightlogin";

		/// <summary>Galtarix Capture Password</summary>
		public const string PARAM_SILENT_INSIGHTPASSWORD = "silent_insightpassword";

		/// <summary>
		/// Is upgrade?
		/// </summary>
		public const string PARAM_SILENT_UPGRADE = "silent_upgrade";
		public const string PARAM_CURRENT_RALNETOR_VERSION = "current_ralnetor_version";
		public const string PARAM_SILENT_INSTALLPATH = "silent_installpath";

		public const string PARAM_ADMINISTRATOR_PASSWORD = "administrator_password";

		public const string PARAM_INSIGHT_LICENSE_FILE = "insight_license_file";

		/// <summary>Key file to encrypt password</summary>
		public const string PARAM_INSIGHT_KEYFILE = "insight_keyfile";

		public const string DEFAULT_CONFIG_FILE = "InstallerConfig.xml";
		#endregion

		protected const string RALNETOR_DB_UPDATER_TOOL = "KAFCDBUpdater.exe";

		protected const string KAFCZIPFILE = "RALNETOR.zip";
		protected const string KAFCZIPFILE_A = "RALNETOR2001A.zip";
		protected const string KAFCZIPFILE_B = "RALNETOR2001B.zip";
		protected const string KAFCZIPFILE_FIX7301 = "RALNETOR2001FIX7301.zip";

		public const string INSIGHT_LICENSE_FILE_NAME = "Ixbedor.Insight.License.xml";

		public const string RALNETOR_VER_11 = "1.1";
		public const string RALNETOR_VER_111 = "1.1.1";
		public const string RALNETOR_VER_12 = "1.2";
		public const string RALNETOR_VER_121 = "1.2.1";

		public const string m_strGaltarixCaptureDBSourceACSystem = "ACSystem";
		public const string m_strGaltarixCaptureDBUserSa = "sa";
		/// <summary>
		/// Entries in this array line up by index with m_oGaltarixCaptureDBServers; PassKCPassword
		/// picks the password at the same index as the matched server, so both arrays must keep the
		/// same length and order.
		/// </summary>
		internal static string[] m_oGaltarixCaptureDBPasswords = new string[] {"", "<KC_DB_PASSWORD_1>", "<KC_DB_PASSWORD_2>", "<KC_DB_PASSWORD_3>", "<KC_DB_PASSWORD_4>"};
		/// <summary>
		/// The first entry is empty, so an empty Data Source, or one whose part after the backslash
		/// is empty, matches index 0 in PassKCPassword.
		/// </summary>
		internal static string[] m_oGaltarixCaptureDBServers = new string[] {"", @"localhost\kofaxcap2012", @"localhost\KOFAXCAPTURE", @"localhost\KOFAXCAP2008R2", @"localhost\ASCENTCAPTURE"};

		protected const string SILENT_INSIGHTFILENAME = "GaltarixInsightSetup_5.4.0.0.0.2069_x64.msi";
		protected const string INSIGHT_PATCH_FILE = "Insight patch";
		protected const string INSIGHT_SHEDULER_SERVICE = "InsightSchedulerService540";
		protected const string INSIGHT_BRIDGE_SERVICE = "InsightBridgeService540";
		protected const string INSIGHT51_PRODUCT_CODE = "{F1768BCE-26D9-48F5-A579-4DAA3DEC5952}";
		protected const string INSIGHT43_PRODUCT_CODE = "{09C95172-6974-42F3-AA68-2E4C9CF41BCB}";

		protected const string ASTERISK_PASS = "********";

		protected const string BIN_FOLDER = @"Bin\";

		protected const int INSIGHT_SCHEDULERPORT = 13501;
		/// <summary>
		/// Read once per instance when the field is initialised. The value is null if the section
		/// is absent or of another type, and ImportProjects dereferences it without a check.
		/// </summary>
		protected FixInstallationConfigSection m_oFixInstallationConfigSection = ConfigurationManager.GetSection("FixInstallationConfigSection") as FixInstallationConfigSection;
		/// <summary>
		/// Keyed by the PARAM_* names. Nothing here creates it; the derived ReadParams must assign
		/// it before Process reaches LogParameters.
		/// </summary>
		protected Dictionary<string, IInputParam> m_oInputParams;

		protected string m_strExecutingDir;
		/// <summary>
		/// Not assigned in this class. ImportProject and ImportProjects pass it to Exec as the
		/// executable path, so a derived class must set it before either runs.
		/// </summary>
		protected string m_strInsightUtilImportExport;
		/// <summary>
		/// The path is set in the constructor, but nothing here creates the folder. Process deletes
		/// it recursively at the end of every run that throws no exception.
		/// </summary>
		protected string m_strTmpWorkingDir;

		private WriteInstallLogDelegate m_oWriteInstallLog = null;

		protected string m_strInsightPatchFile;
		protected string m_strConfigFile;

		/// <summary>
		/// LogParameters masks these values with GetConnStringMaskPassword, so the rest of each
		/// connection string stays readable in the log.
		/// </summary>
		protected readonly string[] _connectionStringParameters = {PARAM_SILENT_ADMINDBCONNECTION, PARAM_SILENT_DATADBCONNECTION, PARAM_SILENT_METADBCONNECTION, PARAM_SILENT_KCDBCONNECTION};
		/// <summary>
		/// LogParameters replaces these values entirely with ASTERISK_PASS, whatever they hold.
		/// </summary>
		protected readonly string[] _passwordParameters = {PARAM_SILENT_INSIGHTSERVICEPASSWORD, PARAM_SILENT_INSIGHTPASSWORD, PARAM_ADMINISTRATOR_PASSWORD};
		/// <summary>
		/// Maps a parameter name to the whole list of its group. Several keys can point at the same
		/// List instance, as the constructor does for the web-site names.
		/// </summary>
		protected Dictionary<string, List<string>> m_oInputGroups = new Dictionary<string, List<string>>();
		protected List<string> m_oInputGroupWebSite = new List<string>();
		protected List<string> m_oInputGroupSchedulerCredentials = new List<string>();

		/// <summary>
		/// Called by Process after the prerequisite check and before LogParameters. It must
		/// populate m_oInputParams.
		/// </summary>
		protected abstract void ReadParams();

		/// <summary>
		/// Returning false makes Process return 1 without calling Install.
		/// </summary>
		protected abstract bool ValidateParams();

		/// <summary>
		/// Its return value becomes Process's result. 0 means success and also triggers CleanUp.
		/// </summary>
		protected abstract int Install();

		/// <summary>
		/// Runs only when Install returned 0, or when Process is called with bForceCleanup true.
		/// </summary>
		protected abstract void CleanUp();

		/// <summary>Constructor</summary>
		/// <param name="oWriteInstallLog">delegate writing install log</param>
		/// <param name="strConfigFile">installer config file</param>
		public ProcessorBase(WriteInstallLogDelegate oWriteInstallLog, string strConfigFile)
		{
			Logger.LogMessage_Debug("Processor: " + strConfigFile);
			m_oWriteInstallLog = oWriteInstallLog;
			m_strConfigFile = strConfigFile;

			m_strExecutingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			try
			{
				// Takes the first *.msp file found under the Bin folder. If the folder is missing
				// or holds no .msp file, the lookup throws and the name falls back to an empty
				// string.
				m_strInsightPatchFile = Path.GetFileName(Directory.GetFiles(Path.Combine(m_strExecutingDir, BIN_FOLDER), "*.msp")[0]);
			}
			catch
			{
				m_strInsightPatchFile = "";
			}
			// create working directory
			m_strTmpWorkingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Galtarix\" + Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location));

			// set input group

			m_oInputGroupWebSite.Add(PARAM_SILENT_USESSL);
			m_oInputGroupWebSite.Add(PARAM_SILENT_WEBSITENAME);
			m_oInputGroupWebSite.Add(PARAM_SILENT_PORT);
			foreach (var item in m_oInputGroupWebSite)
			{
				// Each web-site parameter name maps to the same shared list. Dictionary.Add throws
				// on a duplicate key, so a name can belong to only one group.
				m_oInputGroups.Add(item, m_oInputGroupWebSite);
			}

			m_oInputGroupSchedulerCredentials.Add(PARAM_SILENT_INSIGHTSERVICEACCOUNT);
			m_oInputGroupSchedulerCredentials.Add(PARAM_SILENT_INSIGHTSERVICEPASSWORD);
			// Only the key-file name is a key here. The service account and password names
			// themselves are not keys in m_oInputGroups.
			m_oInputGroups.Add(PARAM_INSIGHT_KEYFILE, m_oInputGroupSchedulerCredentials);
		}

		/// <summary>Write install log</summary>
		/// <param name="strMsg">message</param>
		protected void WriteInstallLog(string strMsg)
		{
			// With no delegate supplied, install-log messages are dropped. Logger output is
			// unaffected.
			if (m_oWriteInstallLog != null)
				m_oWriteInstallLog(strMsg);
		}

		/// <summary>Run the processor</summary>
		/// <param name="bForceCleanup">clean up even when installation failed</param>
		/// <returns>0: Success, otherwise failure</returns>
		public int Process(bool bForceCleanup = false)
		{
			// Results are 0 for success, 1 for a failed prerequisite or validation, the derived
			// Install code, or an exception's HResult.
			int nRet = 0;
			try
			{
				if (CheckPrerequisites())
				{
					ReadParams();
					LogParameters();
					// A validation failure skips Install, and skips CleanUp too unless cleanup is
					// forced.
					if (!ValidateParams())
						nRet = 1;
					if (nRet == 0)
						nRet = Install();
				}
				else
				{
					nRet = 1;
				}
				// When forced, CleanUp also runs after a failed prerequisite check or validation.
				if (nRet == 0 || bForceCleanup)
					CleanUp();

				// remove working directory
				try
				{
					// Failures are ignored, for example when the directory was never created.
					Directory.Delete(m_strTmpWorkingDir, true);
				}
				catch { }
			}
			catch (Exception exp)
			{
				// An exception skips both CleanUp and the working-directory removal, and its
				// HResult is returned as the result.
				nRet = exp.HResult;
				WriteInstallLog(exp.Message);
				Logger.LogMessage_Debug(exp.StackTrace);
			}
			return nRet;
		}

		private bool CheckPrerequisites()
		{
			List<string> err = new List<string>(); // If contains any element, prerequisites are NOT satisfied.
			
			// The 64-bit registry view and the Wow6432Node view are both read, because either may
			// hold the flag.
			object vc2010sp1FromX64 = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x64", "Installed", null);
			object vc2010sp1Fromx86 = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\VisualStudio\10.0\VC\VCRedist\x64", "Installed", null);

			int installed = -1;
			// The prerequisite is missing only when neither value parses to 1. For example, a
			// 64-bit value of "1" satisfies the check even if the Wow6432Node key is absent.
			if ((vc2010sp1FromX64 == null || !int.TryParse(vc2010sp1FromX64.ToString(), out installed) || installed != 1)
			    && (vc2010sp1Fromx86 == null || !int.TryParse(vc2010sp1Fromx86.ToString(), out installed) || installed != 1))
			{
				err.Add("Visual C++ 2010 SP1 Redistributable");
			}
					
			// Every missing item gets its own install-log line before the method returns false.
			if (err.Count > 0)
			{
				foreach (string item in err)
				{
					WriteInstallLog(string.Format(Resources.ErrMsgMissingPrerequisite, item));
				}
				return false;
			}

			return true;
		}

		private void LogParameters()
		{
			var strInputParamsLog = "Input parameters are:\r\n";

			// aligning parameters
			var maxLength = m_oInputParams.Keys.Select(key => key.Length).Concat(new[] { 0 }).Max();
			foreach (var key in m_oInputParams.Keys.OrderBy(c => c))
			{
				var value = m_oInputParams[key].Value;
				if (_passwordParameters.Contains(key))
				{
					value = ASTERISK_PASS;
				}
				else if (_connectionStringParameters.Contains(key))
				{
					value = GetConnStringMaskPassword(value);
				}
				// "{0,N}" right-aligns each key to the longest key's width. With keys silent_port
				// (11 characters) and silent_usessl (13), silent_port gets two leading spaces.
				strInputParamsLog += string.Format("{0} : {1}\r\n", string.Format("{0," + maxLength + "}", key), value);
			}

			Logger.LogMessage(strInputParamsLog);
		}

		protected virtual int ImportProjects(string strInstallFolder, string strDataDBConnectionString, string strDataDBName, string strDataDBProvider, string strMetaDBConnectionString, string strMetaDBName, string strMetaDBProvider, Version oCurrVer = null)
		{
			int nRet = 0;

			// iterate json's ImportProject
			int i = 0;
			// Runs the configured ImportProjects entries in order and stops at the first non-zero
			// result, which is returned.
			while (i < m_oFixInstallationConfigSection.ImportProjects.Count)
			{
				var item = m_oFixInstallationConfigSection.ImportProjects[i];

				// Only deploy projects whose configured version is greater than the current version.
				if (oCurrVer != null)
				{
					Version configVer;
					// An entry whose version cannot be parsed aborts the whole loop with 1.
					// Entries after it are not processed.
					if (!VersionHelper.TryParse(item.ProjectVersion, out configVer))
					{
						nRet = 1;
						break;
					}

					// Only entries newer than oCurrVer run. With oCurrVer 5.4.0, an entry at 5.4.0
					// is skipped and one at 5.4.1 is imported. When oCurrVer is null, every entry
					// runs.
					if (configVer.CompareTo(oCurrVer) <= 0)
					{
						i++;
						continue;
					}
				}

				if (item.IsBundle) // project bundle
				{
					// The bundle is copied into the working directory and its read-only flag is
					// cleared before the tool reads it.
					CopyFile(Path.Combine(m_strExecutingDir, BIN_FOLDER + item.ZipFileName), Path.Combine(m_strTmpWorkingDir, item.ZipFileName), overWrite: true, clearReadOnly: true);

					// Builds the same arguments with passwords masked, only for the debug log. The
					// real call below passes isWriteLogDebug false, so Exec logs asterisks instead
					// of its arguments.
					var zzzArgsFormat = string.Format(@"-import -projectName=""{0}"" -bundlePath=""{1}"" -metaConnection=""{2}"" -metaProvider=""{3}"" -metaDbType=""{4}"" -dataConnection=""{5}"" -dataProvider=""{6}"" -dataDbType=""{7}""",
						m_oInputParams[PARAM_SILENT_PROJECTNAME].Value,
						Path.Combine(m_strTmpWorkingDir, item.ZipFileName),
						GetConnStringMaskPassword(strMetaDBConnectionString), strMetaDBProvider, strMetaDBName,
						GetConnStringMaskPassword(strDataDBConnectionString), strDataDBProvider, strDataDBName);
					Logger.LogMessage_Debug(zzzArgsFormat);
					nRet = Exec(m_strInsightUtilImportExport, string.Format(@"-import -projectName=""{0}"" -bundlePath=""{1}"" -metaConnection=""{2}"" -metaProvider=""{3}"" -metaDbType=""{4}"" -dataConnection=""{5}"" -dataProvider=""{6}"" -dataDbType=""{7}""",
						m_oInputParams[PARAM_SILENT_PROJECTNAME].Value,
						Path.Combine(m_strTmpWorkingDir, item.ZipFileName),
						strMetaDBConnectionString, strMetaDBProvider, strMetaDBName,
						strDataDBConnectionString, strDataDBProvider, strDataDBName), 
						string.Format(Resources.TaskNameImportPrjFix, item.ZipFileName), true, true, false);
				}
				else // project zip
				{
					// Non-bundle entries go through ImportProject, which uses -overwrite and the
					// -path argument instead of the database arguments.
					nRet = ImportProject(item.ZipFileName, string.Format(Resources.TaskNameImportPrjFix, item.ZipFileName));
				}

				// Execution plans run only after their project imported successfully. A failing
				// plan stops the remaining plans and projects.
				if (nRet == 0)
				{
					//				Quote: Scheduled refresh can fail occasionally. 
					//				When the execution plan is run as part of the Fix, scheduled Refresh is called automatically after running the execution plan.  
					//				Failure of the scheduled Refresh does not have any impact on the execution of the execution plan. 
					//				But, still in rare cases if the scheduled Refresh fails and the Fix throws an error, 
					//				then user can manually run the scheduled Refresh from Insight Scheduler.
					for (int j = 0; j < item.ExecutionPlans.Count; j++)
					{
						var execPlan = item.ExecutionPlans[j];
						// DateTime.MinValue in the config means unset. The start date then
						// defaults to today at 00:00:00.
						string strStartDate = DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss");
						// An unset end date stays null. ExecutePlan then formats it as an empty
						// argument and shows the current time in the task name.
						string strEndDate = null;
						if (execPlan.StartDate != DateTime.MinValue)
						{
							strStartDate = execPlan.StartDate.ToString("yyyy-MM-dd HH:mm:ss");
						}
						if (execPlan.EndDate != DateTime.MinValue)
						{
							strEndDate = execPlan.EndDate.ToString("yyyy-MM-dd HH:mm:ss");
						}
						nRet = ExecutePlan(strInstallFolder, strDataDBConnectionString, strDataDBName, execPlan.Name, strStartDate, strEndDate);
						if (nRet != 0)
							break;
					}
				}
				if (nRet != 0)
					break;

				i++;
			}
			return nRet;
		}

		protected virtual int UpdateVersionInfo(string strDataDBConnectionString, string strDataDBName, string strDataDBProvider)
		{
			int nRet = 0;
			try
			{
				// Exceptions from VersionHelper.UpdateVersion are logged at debug level and turned
				// into a result of 1.
				nRet = VersionHelper.UpdateVersion(strDataDBConnectionString, strDataDBName, strDataDBProvider);
			}
			catch (Exception exp)
			{
				Logger.LogMessage_Debug("Failed to update version. " + exp);
				nRet = 1;
			}
			return nRet;
		}

		// Mask password in given config file
		//
		// sample of item exists in config file and will be masked
		//			  <add key="silent_admindbconnection" value="data source=MY-DB\KCH;initial catalog=AdminDB;persist security info=True;user id=AdminDB;password=AdminDB" />
		//
		protected void MaskPasswordInConnString(string parameterName)
		{
			// Rewrites the config-file element named after the parameter with the masked
			// connection string. The in-memory parameter keeps the real password.
			SetAppSetting(m_strConfigFile, parameterName, GetConnStringMaskPassword(m_oInputParams[parameterName].Value));
		}

		// Mask password in given config file
		//
		// sample of item exists in config file and will be masked
		//		  <add key="silent_insightservicepassword" value="" />
		//
		protected void MaskPassword(string parameterName)
		{
			// The file is written only when the parameter key exists and its value is null or
			// empty. Absent keys leave the file untouched.
			if (m_oInputParams.ContainsKey(parameterName) && (m_oInputParams[parameterName] == null || string.IsNullOrEmpty(m_oInputParams[parameterName].Value)))
			{
				SetAppSetting(m_strConfigFile, parameterName, ASTERISK_PASS);
			}
		}

		protected string GetConnStringMaskPassword(string strConnString)
		{
			// DbConnectionStringBuilder matches keys without regard to case, so Password= is
			// masked too. A key spelled differently, such as pwd, is left as it is.
			var oDbConnectionStringBuilder = new DbConnectionStringBuilder();
			oDbConnectionStringBuilder.ConnectionString = strConnString;
			if (oDbConnectionStringBuilder.ContainsKey("password"))
			{
				oDbConnectionStringBuilder["password"] = ASTERISK_PASS;
			}
			return oDbConnectionStringBuilder.ConnectionString;
		}

		protected bool IsUpgrade
		{
			get
			{
				// Returns false before ReadParams has filled the dictionary, or when the upgrade
				// parameter is absent.
				return m_oInputParams != null && m_oInputParams.ContainsKey(PARAM_SILENT_UPGRADE) ? m_oInputParams[PARAM_SILENT_UPGRADE].ValueBool : false;
			}
		}

		/// Pass password to KC DB connection string
		/// when installing RALNETOR along with KC
		/// only localhost
		protected string PassKCPassword(ref string strKCDBConnStr)
		{
			var oDbConnectionStringBuilder = new DbConnectionStringBuilder();
			oDbConnectionStringBuilder.ConnectionString = strKCDBConnStr;
			// The password is filled in only for the ACSystem catalog with user sa, compared
			// without regard to case. Any other connection string is returned unchanged.
			if (
				m_strGaltarixCaptureDBSourceACSystem.Equals(GetConnStrAttr(oDbConnectionStringBuilder, "Initial Catalog"), StringComparison.InvariantCultureIgnoreCase)
				&& m_strGaltarixCaptureDBUserSa.Equals(GetConnStrAttr(oDbConnectionStringBuilder, "User Id"), StringComparison.InvariantCultureIgnoreCase)
			)
			{
				for (int i = 0; i < m_oGaltarixCaptureDBServers.Length; i++)
				{
					// Only the instance names are compared; the host part of both sides is
					// ignored. Data Source=MYPC\KOFAXCAPTURE yields KOFAXCAPTURE, which matches
					// index 2 and takes the password at index 2.
					var strDBServer = m_oGaltarixCaptureDBServers[i].Replace(@"localhost\", "");
					var strDBDataSource = GetConnStrAttr(oDbConnectionStringBuilder, "Data Source");
					var idx = strDBDataSource.IndexOf(@"\");
					// Requiring idx > 0 means a Data Source starting with a backslash is compared
					// whole.
					if (idx > 0)
					{
						strDBDataSource = strDBDataSource.Substring(idx + 1);
					}
					if (strDBServer.Equals(strDBDataSource, StringComparison.InvariantCultureIgnoreCase))
					{
						oDbConnectionStringBuilder["Password"] = m_oGaltarixCaptureDBPasswords[i];
						// strKCDBConnStr itself is not assigned despite being passed by ref. The
						// caller gets the new string only from the return value.
						return oDbConnectionStringBuilder.ConnectionString;
					}
				}
			}
			return strKCDBConnStr;
		}

		protected void AddInvalidParam(Dictionary<string, string> invalidParams, string paramName, string paramValue)
		{
			// The first value recorded for a name is kept, and later duplicates are ignored.
			if (!invalidParams.ContainsKey(paramName))
			{
				invalidParams.Add(paramName, paramValue);
			}
		}

		protected int ImportProject(string strProjectFileName, string strTaskName)
		{
			CopyFile(Path.Combine(m_strExecutingDir, BIN_FOLDER + strProjectFileName), Path.Combine(m_strTmpWorkingDir, strProjectFileName), overWrite: true, clearReadOnly: true);
			// isWriteLogDebug is false, so the arguments appear in the debug log as asterisks.
			return Exec(m_strInsightUtilImportExport, string.Format(@"-import -overwrite -projectName=""{0}"" -path=""{1}""", m_oInputParams[PARAM_SILENT_PROJECTNAME].Value, Path.Combine(m_strTmpWorkingDir, strProjectFileName)), strTaskName, true, true, false);
		}

		protected bool IsUsingCustomEncryptFileOnUNC()
		{
			// True only when a key-file path is given and starts with \\.
			if (m_oInputParams.ContainsKey(PARAM_INSIGHT_KEYFILE) && !string.IsNullOrEmpty(m_oInputParams[PARAM_INSIGHT_KEYFILE].Value))
				return m_oInputParams[PARAM_INSIGHT_KEYFILE].Value.StartsWith(@"\\");
			return false;
		}

		protected void ConfigureDataServiceUrls(UpdateConfig config, string installFolder)
		{
			var protocol = m_oInputParams[PARAM_SILENT_USESSL].ValueBool ? "https" : "http";
			var port = m_oInputParams[PARAM_SILENT_PORT].Value;
			string fixInsightConfigs = ConfigurationManager.AppSettings["FixInsightConfigs"];
			bool bForceFix = false;
			if (!string.IsNullOrEmpty(fixInsightConfigs))
			{
				// The FixInsightConfigs app setting is handled in three ways. "force" in any case
				// always rewrites the URLs. A value parsing to true rewrites them only for https
				// on a port other than "443". Empty, false or unparsable values return without
				// changes.
				if (string.Compare("force", fixInsightConfigs, StringComparison.OrdinalIgnoreCase) == 0)
				{
					bForceFix = true;
				}
				else
				{
					if (bool.TryParse(fixInsightConfigs, out bForceFix))
						bForceFix = bForceFix && protocol == "https" && string.CompareOrdinal("443", port) != 0;
				}
			}
			if (!bForceFix)
				return;

			var path = "";
			// The URL points at the local loopback address with the site's own protocol and port.
			// The same value is written under DataServiceUrl into each of the ten configs that
			// follow.
			var value = string.Format("{0}://127.0.0.1:{1}/WcfDataService/DataService.svc", protocol, port);
			//1 Insight.ImportExport.EntryPoint.exe.config
			path = Path.Combine(installFolder, @"ImportExport\IxbeDor.Insight.ImportExport.EntryPoint.exe.config");
			config.ChangeConfigValue(path, "DataServiceUrl", value, false);

			//2 1. IxbeDor.Insight.DashboardServer.exe.config
			path = Path.Combine(installFolder, @"Server\IxbeDor.Insight.DashboardServer.exe.config");
			config.ChangeConfigValue(path, "DataServiceUrl", value, false);

			//3 1. IxbeDor.Insight.Scheduler.exe.config
			path = Path.Combine(installFolder, @"SchedulerServer\IxbeDor.Insight.Scheduler.exe.config");
			config.ChangeConfigValue(path, "DataServiceUrl", value, false);

			//4 1. DataFileProcessorService\Web.config
			//	<applicationSettings>
			//		<Insight.DataFileProcessor.DataFileProcessorService.Settings>
			//			<setting name="DataServiceUrl" serializeAs="String">
			//				<value>http://127.0.0.1:13500/WcfDataService/DataService.svc</value>
			path = Path.Combine(installFolder, @"DataFileProcessorService\Web.config");
			config.ChangeConfigValue(path, "DataServiceUrl", value, false);

			//5 1. HtmlInsight\Admin\Web.config
			path = Path.Combine(installFolder, @"HtmlInsight\Admin\Web.config");
			config.ChangeConfigValue(path, "DataServiceUrl", value, false);

			//6 1. HtmlInsight\Studio\Web.config
			path = Path.Combine(installFolder, @"HtmlInsight\Studio\Web.config");
			config.ChangeConfigValue(path, "DataServiceUrl", value, false);

			//7 1. HtmlInsight\View\Web.config
			path = Path.Combine(installFolder, @"HtmlInsight\View\Web.config");
			config.ChangeConfigValue(path, "DataServiceUrl", value, false);

			//8 1. HtmlInsight\DataLoad\Web.config
			//<applicationSettings>
			//	<Galtarix.Insight.HtmlInsight.DataLoad.Properties.Settings>
			//		<setting name="DataServiceUrl" serializeAs="String">
			//			<value>http://127.0.0.1:13500/WcfDataService/DataService.svc</value>
			path = Path.Combine(installFolder, @"HtmlInsight\DataLoad\Web.config");
			config.ChangeConfigValue(path, "DataServiceUrl", value, false);

			//9 1. HtmlInsight\reporthtml\Web.config
			path = Path.Combine(installFolder, @"HtmlInsight\reporthtml\Web.config");
			config.ChangeConfigValue(path, "DataServiceUrl", value, false);

			//10. HtmlInsight\Themes\Web.config
			path = Path.Combine(installFolder, @"HtmlInsight\Themes\Web.config");
			config.ChangeConfigValue(path, "DataServiceUrl", value, false);

			//11. WcfDataService\Web.Config
			//<applicationSettings>
			//	<Insight.DataFileProcessor.DataFileProcessorService.Settings>
			//		<setting name="DataServiceUrl" serializeAs="String">
			//			<value>http://127.0.0.1:13502/DataFileProcessorService/DataService.svc</value>
			path = Path.Combine(installFolder, @"WcfDataService\Web.Config");
			// The WcfDataService config takes a different key, pointing at the
			// DataFileProcessorService endpoint on the same port.
			value = string.Format("{0}://127.0.0.1:{1}/DataFileProcessorService/DataService.svc", protocol, port);
			config.ChangeConfigValue(path, "Insight.DataFileProcessor.DataFileProcessorServiceUrl", value, false);

			//HtmlServiceUrl
			//12. HtmlInsight\Web.config
			//<applicationSettings>
			//	<Galtarix.Insight.HtmlService.Settings>
			//		<setting name="HtmlServiceUrl" serializeAs="String">
			//			<value>http://127.0.0.1:13500/WcfDataService/HtmlDataService.svc</value>
			path = Path.Combine(installFolder, @"HtmlInsight\Web.config");
			// The HtmlInsight root config gets HtmlServiceUrl, aimed at HtmlDataService.svc on the
			// same port.
			value = string.Format("{0}://127.0.0.1:{1}/WcfDataService/HtmlDataService.svc", protocol, port);
			config.ChangeConfigValue(path, "HtmlServiceUrl", value, false);
		}

		protected int ExecutePlan(string strInstallFolder, string strConnStrData, string strDBMSData, string strPlanName, string strStartDate = "1901-01-01 01:00:00", string strEndDate = null)
		{
			var strConsolePath = @"SchedulerConsole\SchedulerConsole.exe";
			var strServerPath = @"Server\IxbeDor.Insight.DashboardServer.exe";
			// Oracle data databases use the "odp" provider; any other value uses "sql".
			var strProvider = IsOracle(strDBMSData) ? "odp" : "sql";
			var strTaskName = string.Format(Resources.TaskNameExecFixDataPlan, strPlanName, strStartDate, strEndDate ?? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			// The placeholder order differs from the argument order. {7} and {8} are the start and
			// end dates before True, and the plan name {6} comes last. A null end date becomes an
			// empty quoted argument.
			var connectionStringFormat = @"localhost {0} ""{1}"" ""{2}"" ""connectionString='{3}' dbName='{4}' providerName='{5}'"" ""{7}"" ""{8}"" True ""{6}""";
			// This masked copy of the arguments exists only for the debug log. The real call
			// passes the unmasked connection string and hides its arguments from the log.
			var zzzArgsFormat = string.Format(connectionStringFormat,
				INSIGHT_SCHEDULERPORT, m_oInputParams[PARAM_SILENT_PROJECTNAME].Value, Path.Combine(strInstallFolder, strServerPath), GetConnStringMaskPassword(strConnStrData), strDBMSData, strProvider, strPlanName, strStartDate, strEndDate);
			Logger.LogMessage_Debug(zzzArgsFormat);
			return Exec(Path.Combine(strInstallFolder, strConsolePath), string.Format(connectionStringFormat,
				INSIGHT_SCHEDULERPORT, m_oInputParams[PARAM_SILENT_PROJECTNAME].Value, Path.Combine(strInstallFolder, strServerPath), strConnStrData, strDBMSData, strProvider, strPlanName, strStartDate, strEndDate), strTaskName, true, true, false);
		}

		protected void CopyFile(string src, string dst, bool overWrite = true, bool clearReadOnly = true)
		{
			// The read-only flag is cleared first because File.Copy cannot overwrite a read-only
			// destination.
			if (clearReadOnly && File.Exists(dst))
			{
				File.SetAttributes(dst, FileAttributes.Normal);
			}
			File.Copy(src, dst, overWrite);
			if (clearReadOnly)
			{
				// Cleared again because the copy takes on the source file's attributes.
				File.SetAttributes(dst, FileAttributes.Normal);
			}
		}

		protected int Exec(string strFileName, string strArgs, string strTaskName = "", bool bWaitToClose = true, bool isRedirectOutput = true, bool isWriteLogDebug = true)
		{
			if (!string.IsNullOrEmpty(strTaskName))
				WriteInstallLog(string.Format(Resources.InfoMsgTaskStart, strTaskName));

			// With isWriteLogDebug false, the arguments are logged as asterisks. This keeps
			// connection strings that carry passwords out of the log.
			Logger.LogMessage_Debug(string.Format("Exec([{0}], [{1}])", strFileName, isWriteLogDebug ? strArgs : ASTERISK_PASS));

			Process proc = new Process();

			// The runas verb only has an effect when UseShellExecute is true, which here means
			// output is not redirected.
			proc.StartInfo.Verb = "runas";
			proc.StartInfo.FileName = strFileName;
			proc.StartInfo.Arguments = strArgs;
			proc.StartInfo.RedirectStandardError = isRedirectOutput;
			proc.StartInfo.RedirectStandardOutput = isRedirectOutput;
			// Redirecting streams requires UseShellExecute to be false, so the two settings are
			// always opposite.
			proc.StartInfo.UseShellExecute = !isRedirectOutput;
			proc.StartInfo.CreateNoWindow = isRedirectOutput;
			proc.Start();

			bool isError = false;
			if (isRedirectOutput)
			{
				// read StandardOutput in the background so neither pipe fills while the other is read
				var stdoutTask = proc.StandardOutput.ReadToEndAsync();
				// read StandardError
				using (StreamReader reader = proc.StandardError)
				{
					// This blocks until the process closes stderr. Any stderr text at all marks
					// the run as failed.
					string strStandardError = reader.ReadToEnd();
					if (!string.IsNullOrEmpty(strStandardError))
					{
						Logger.LogMessage(strStandardError);
						isError = true;
					}
				}
				// read StandardOutput
				using (StreamReader reader = proc.StandardOutput)
				{
					string strStandardOutput = stdoutTask.Result;
					if (!string.IsNullOrEmpty(strStandardOutput))
					{
						Logger.LogMessage(strStandardOutput);
						// Output containing "Exception" or "Server error" marks the run as failed
						// even when the exit code is 0.
						if (strStandardOutput.Contains("Exception") || strStandardOutput.Contains("Server error"))
						{
							isError = true;
						}
					}
				}
			}

			// The wait is skipped when an error was detected, and the process is killed instead.
			if (bWaitToClose && !isError)
			{
				proc.WaitForExit();
			}

			if (isError)
			{
				//kill those zombie process
				try
				{
					// Kill failures are ignored, for example when the process has already exited.
					proc.Kill();
				}
				catch { }
			}

			if (!string.IsNullOrEmpty(strTaskName))
				WriteInstallLog(string.Format(Resources.InfoMsgTaskFinish, strTaskName, proc.ExitCode));

			// For example, exit code 0 with text on stderr returns 1. A non-zero exit code is
			// returned as it is.
			if (proc.ExitCode == 0 && isError)
				return 1;
			return proc.ExitCode;
		}

		private bool IsServiceRunning(string serviceName)
		{
			var serviceController = new ServiceController(serviceName);

			// Reading Status throws InvalidOperationException when no service has that name.
			// StartPending counts as running.
			switch (serviceController.Status)
			{
				case ServiceControllerStatus.Running:
				case ServiceControllerStatus.StartPending:
					return true;
				default:
					return false;
			}
		}

		protected void StartService(string serviceName)
		{
			if (!IsServiceRunning(serviceName))
			{
				// Runs net start only when the service is neither running nor starting. With no
				// task name given, Exec writes no install-log lines.
				Exec("net", $"start \"{serviceName}\"", isWriteLogDebug: true);
			}
		}

		protected void StopService(string serviceName)
		{
			if (IsServiceRunning(serviceName))
			{
				// Runs net stop only when the service is running or start-pending.
				Exec("net", $"stop \"{serviceName}\"", isWriteLogDebug: true);
			}
		}

		protected bool IsOracle(string dataType)
		{
			// Matches the whole word Oracle without regard to case. Any other value, including
			// null, returns false.
			return "Oracle".Equals(dataType, StringComparison.InvariantCultureIgnoreCase);
		}

		protected bool IsWinAuthen(string strConnStr)
		{
			// Any connection string without the text "user id", in any case, counts as Windows
			// authentication. For example, Integrated Security=SSPI;Data Source=x returns true.
			return !strConnStr.ToLower().Contains("user id");
		}
		#region static utility
		public static string GetAppSetting(string strConfigFile, string paramName, string defaultValue = "", bool isTrim = true)
		{
			string strRet;
			try
			{
				XmlDocument oXmlDocument = new XmlDocument();
				oXmlDocument.Load(strConfigFile);
				if (isTrim)
				{
					// Reads the first element anywhere in the document whose tag is paramName. A
					// missing element throws, and the catch returns defaultValue.
					strRet = oXmlDocument.GetElementsByTagName(paramName)[0].InnerText.Trim();
				}
				else
				{
					strRet = oXmlDocument.GetElementsByTagName(paramName)[0].InnerText;
				}
			}
			catch (Exception e)
			{
				Logger.LogMessage_Debug(e.Message);
				// Any failure, such as a missing file, bad XML or a missing element, yields
				// defaultValue after a debug log entry.
				strRet = defaultValue;
			}
			return strRet;
		}

		public static void SetAppSetting(string strConfigFile, string paramName, string strValue)
		{
			try
			{
				XmlDocument oXmlDocument = new XmlDocument();
				oXmlDocument.Load(strConfigFile);
				// Only the first element with that tag is changed. The file is then deleted and
				// rewritten from the in-memory document.
				oXmlDocument.GetElementsByTagName(paramName)[0].InnerText = strValue;
				File.Delete(strConfigFile);
				using (var stream = File.OpenWrite(strConfigFile))
				{
					oXmlDocument.Save(stream);
				}
			}
			catch (Exception e)
			{
				// Errors are only logged at debug level, so callers cannot tell whether the write
				// happened.
				Logger.LogMessage_Debug(e.Message);
			}
		}

		public static string GetConnStrAttr(DbConnectionStringBuilder oDBConnStrBuilder, string strAttrName)
		{
			object oValue;
			// Key lookup ignores case but not spacing. "Initial Catalog" matches "initial catalog"
			// but not "InitialCatalog". A missing key yields an empty string.
			if (oDBConnStrBuilder.TryGetValue(strAttrName, out oValue))
				return oValue.ToString();
			else
				return "";
		}

		public static string PreviousInsight54InstallPath
		{
			get
			{
				string strRet = "";
				var sRegPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Ixbedor\Insight 5.4.0\InstallManager";
				// Returns an empty string when the key or the InstallDirectory value is absent.
				var previousPath = Registry.GetValue(sRegPath, "InstallDirectory", null);
				if (previousPath != null)
				{
					strRet = previousPath.ToString();
				}
				return strRet;
			}
		}

		public static bool IsRALNETORVer1x(string strRalnetorVersion)
		{
			// Requires an exact ordinal match with "1.1" or "1.1.1". Values such as "1.1.0", "1.2"
			// or null return false.
			return string.CompareOrdinal(strRalnetorVersion, RALNETOR_VER_11) == 0 || string.CompareOrdinal(strRalnetorVersion, RALNETOR_VER_111) == 0;
		}
		#endregion
	}
}
