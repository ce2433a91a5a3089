/*
 * Runs an unattended install from the application settings. The constructor reads every setting
 * into the InstallWorker fields, and SilentInstall checks them before calling the shared Install;
 * a failure on a fresh install is followed by an uninstall. Validation walks the parameters, IIS
 * sites, each database and each license server in turn, stopping at the first problem. It returns
 * the exit code listed in the logger's table: 3 for bad input and 4 for a failed database
 * connection. The check helpers return true when a value is wrong and log through WrongParameter
 * as they do.
 */
using System;
using System.Configuration;
using System.Linq;
using PADService;
using Installer.Controls;

namespace Installer
{
	public class SilentInstallWorker : InstallWorker
	{
        /// <summary>
        /// Raw WebSites setting, kept so Validate can tell an explicit site list from one taken
        /// over from the existing instance.
        /// </summary>
        public readonly string WebSiteSetting;

        private const string InstallationDirectorySettingName = "InstallDirectory";
		private const string ProtocolSettingName = "HTTPS";
		private const string WebSitesSettingName = "WebSites";
		private const string AppPoolsSettingName = "AppPools";
		private const string LoginSettingName = "Login";
		private const string PasswordSettingName = "Password";

		/// <summary>
		/// For the folder, the existing instance's path wins over the InstallDirectory setting. For
		/// sites, the WebSites setting wins, and the existing list is used only when the setting is
		/// empty. Example: WebSites "A;B" gives two sites, and an empty setting with existing sites
		/// "A|B" gives the same two.
		/// </summary>
		public SilentInstallWorker(string existingInstancePath, string existingInstanceSites)
		{
			InstallationDirectory = string.IsNullOrEmpty(existingInstancePath) 
				? ConfigurationManager.AppSettings[InstallationDirectorySettingName] 
				: existingInstancePath;
			Protocol = ConfigurationManager.AppSettings[ProtocolSettingName];
			WebSiteSetting = ConfigurationManager.AppSettings[WebSitesSettingName];
			WebSites = string.IsNullOrEmpty(WebSiteSetting) 
				? string.IsNullOrEmpty(existingInstanceSites) ? null : existingInstanceSites.Split('|') 
				: WebSiteSetting.Split(';');
			// AppPools is matched to WebSites by index. With no AppPools setting, each pool is
			// taken from the IIS site of the same name; otherwise the ';'-separated list is copied
			// position by position and extra entries are dropped. Any slot still empty gets
			// IISHelper.DefaultAppPool, so sites "A;B;C" with AppPools "P1" yield P1 followed by
			// the default pool twice.
			if (WebSites != null && WebSites.Length > 0)
			{
				var appPool = ConfigurationManager.AppSettings[AppPoolsSettingName];
				AppPools = new string[WebSites.Length];
				if (string.IsNullOrEmpty(appPool))
				{
					var websites = IISHelper.GetWebSiteList(null);
					for (var i = 0; i < AppPools.Length; i++)
					{
						var portal = websites.FirstOrDefault(x => x.Name == WebSites[i]);
						if (portal != null)
						{
							AppPools[i] = portal.AppPool;
						}
					}
				}
				else
				{
					var appPools = appPool.Split(';');
					Array.Copy(appPools, AppPools, Math.Min(appPools.Length, AppPools.Length));
				}

				for (var i = 0; i < AppPools.Length; i++)
				{
					if (string.IsNullOrEmpty(AppPools[i]))
					{
						AppPools[i] = IISHelper.DefaultAppPool;
					}
				}
			}

			// A missing Master or InsightData connection string leaves the field null; Validate
			// rejects that on a fresh install and accepts it on update.
			StagingDB = ReadDBConfiguration("Master");
            InsightDataDB = ReadDBConfiguration("InsightData");
            KCDB = ReadKCDB();

            Login = ConfigurationManager.AppSettings[LoginSettingName];
			Password = ConfigurationManager.AppSettings[PasswordSettingName];

			LicServers = LicServerInfo.GetLicSvrs(ConfigurationManager.AppSettings["LicenseServers"]);
		}

		/// <summary>
		/// Builds one numbered database entry from the base settings plus its DBTimeZone and
		/// DBServer settings, then passes the connection string and time zone through the
		/// base-class helpers together with their setting names. Returns null when the entry's
		/// connection-string setting is absent.
		/// </summary>
		private DBItem ReadKCDBConfiguration(string connectionPrefix)
        {
			var db = ReadDBConfiguration(connectionPrefix);
			if (db == null)
			{
				return null;
			}

			string timeZoneNameSetting = connectionPrefix + "DBTimeZone";
			db.TimeZone = ConfigurationManager.AppSettings[timeZoneNameSetting];
			db.Server = ConfigurationManager.AppSettings[connectionPrefix + "DBServer"];
            db.ConnectionString = Installer.InstallWorker.GetPresetConnectionString(db.ConnectionString, db.Server, connectionPrefix + "DBConnectionString");

            db.TimeZone = GetTimeZoneInfo(db.TimeZone, timeZoneNameSetting);
			return db;
        }

		/// <summary>
		/// Returns null only when the connection-string setting is missing; an empty value is still
		/// passed to CryptoManager.Decrypt. Name and provider are read as they are and may be null.
		/// </summary>
		private DBItem ReadDBConfiguration(string connectionPrefix)
		{
			string connectionString = ConfigurationManager.AppSettings[connectionPrefix + "DBConnectionString"];
			if (connectionString == null)
			{
				return null;
			}

			connectionString = CryptoManager.Decrypt(connectionString, InsightKeyFile);
			return new DBItem(connectionString, ConfigurationManager.AppSettings[connectionPrefix + "DBName"],
				ConfigurationManager.AppSettings[connectionPrefix + "DBProviderName"], null, null);
		}

		/// <summary>
		/// Formats only when arguments are given, so a message that contains literal braces but no
		/// arguments never reaches string.Format, which would throw on it.
		/// </summary>
		public override void WriteMessage(string message, params object[] p)
		{
			var mes = p != null && p.Length > 0 ? string.Format(message, p) : message;
			Logger.WriteLineToLog(mes);
		}

		/// <summary>
		/// Returns 0 on success, Validate's code (3 or 4) when checking fails, or 5 when Install
		/// throws. Validation failures return before anything is installed, and after an install
		/// failure UnInstall is called only when no instance existed before.
		/// </summary>
		public int SilentInstall(bool update)
		{
			try
			{
				var code = Validate(update);
				if (code != 0)
				{
					return code;
				}

				Install(update, ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath);
				return 0;
			}
			catch (Exception e)
			{
				Logger.WriteErrorToLog("Installation failed." + Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace);
                if (!HasInstanceExisted)
                {
                    SilentUninstall();
                }
                return 5;
			}
		}

		/// <summary>
		/// Logs and swallows uninstall errors, so the caller still returns 5 for the original
		/// failure.
		/// </summary>
		private void SilentUninstall()
		{
			try
			{
				UnInstall(false);
			}
			catch (Exception e)
			{
				Logger.WriteErrorToLog(e.Message + Environment.NewLine + e.StackTrace);
			}
		}

		/// <summary>
		/// Checks run in a fixed order and stop at the first failure. A fresh install requires
		/// Protocol, InstallDirectory, WebSites and Login to be non-blank, and Password to be
		/// present though possibly empty. An update may omit all of them.
		/// </summary>
		private int Validate(bool update)
		{
			Logger.WriteInfoToLog(InstallLogger.START_READ_PARAMETERS);

			if (!update)
			{
				if (ParameterAbsentOrEmpty(Protocol, ProtocolSettingName) || ParameterAbsentOrEmpty(InstallationDirectory, InstallationDirectorySettingName) ||
					ParameterAbsentOrEmpty(WebSiteSetting, WebSitesSettingName) || ParameterAbsentOrEmpty(Login, LoginSettingName) || ParameterAbsent(Password, PasswordSettingName))
				{
					return 3;
				}
			}

			// Protocol holds the HTTPS setting, which is parsed as a bool and rewritten to a
			// scheme name: "true" or "True" becomes "https", "false" becomes "http", and anything
			// else fails with 3. An update with no setting leaves Protocol null.
			if (!update || Protocol != null)
			{
				bool isHttps;
				if (bool.TryParse(Protocol, out isHttps))
				{
					Protocol = isHttps ? "https" : "http";
				}
				else
				{
					Logger.WrongParameter(string.Format(InstallLogger.CANNOT_READ_PARAMETER, ProtocolSettingName));
					return 3;
				}
			}

			// check exist websites; an update whose instance names no site needs the WebSites setting
			if (WebSites == null && ParameterAbsentOrEmpty(WebSiteSetting, WebSitesSettingName))
			{
				return 3;
			}
			// Each configured site must match an IIS site name exactly, compared case-sensitively;
			// the first one not found ends validation with 3.
			var websites = IISHelper.GetWebSiteList(Protocol);
			foreach (var website in WebSites)
			{
				var    exist   = false;
				foreach (var w in websites)
				{
					if (w.Name == website)
					{
						exist = true;
						break;
					}
				}
				if (!exist)
				{
					Logger.WrongParameter(InstallLogger.ERROR + string.Format("Website \"{0}\" does not exist in IIS.", website));
					return 3;
				}
			}

			int returnCode = DBConnectionWrong(update, "Master", StagingDB);
			if (returnCode != 0)
			{
				return returnCode;
			}

			returnCode = DBConnectionWrong(update, "InsightData", InsightDataDB);
			if (returnCode != 0)
			{
				return returnCode;
			}

            // For each numbered entry, the Sys database is checked first and then its Stats
            // database if one is configured. A fresh install needs at least one entry; an update
            // may have none.
            if (KCDB != null && KCDB.Count > 0)
            {
                for (int i = 0; i < KCDB.Count; i++)
                {
                    returnCode = KCDBConnectionWrong(update, Setting.GetKCDBPrefix(i), KCDB[i].Sys);
                    if (returnCode != 0)
                    {
                        return returnCode;
                    }

                    if (KCDB[i].Stats != null)
                    {
                        returnCode = KCDBConnectionWrong(update, Setting.GetRKCDBPrefix(i), KCDB[i].Stats);
                        if (returnCode != 0)
                        {
                            return returnCode;
                        }
                    }
                }
            }
            else if (!update)
            {
                Logger.WrongParameter(string.Format(InstallLogger.NULL_PARAMETER, "KCDBConnectionString"));
                return 3;
            }

            // Having no license server is only a warning, but every configured server must pass
            // CheckConnection; the first exception stops validation with 3.
            if (LicServers.Count <= 0)
            {
                InstallWorker.Logger.WriteWarnToLog(InstallLogger.WARN_MISSING_LICENSING_SERVER);
            }

            foreach (LicServerInfo licServer in LicServers)
            {
                try
                {
                    licServer.CheckConnection();
                }
                catch (Exception exception)
                {
                    InstallWorker.Logger.WrongParameter(string.Format(InstallLogger.ERROR_TEST_LICENSING_SERVER_CONNECTION,
                        licServer.ServerName, exception.Message));

                    return 3;
                }
            }

			Logger.WriteInfoToLog(InstallLogger.END_SUCCESS_READ_PARAMETERS);

			return 0;
		}

		/// <summary>
		/// Strict check for Master and InsightData. On update an absent entry is accepted.
		/// Otherwise the name, provider and connection string must all be non-blank, the name and
		/// provider must be allowed values that match each other, and the connection must open.
		/// Returns 3 for a settings problem and 4 for a failed connection.
		/// </summary>
		private int DBConnectionWrong(bool update, string prefix, DBItem db)
		{
			if (update && db == null)
			{
				return 0;
			}

			string dbName = prefix + "DBName";
			string dbProviderName = prefix + "DBProviderName";
			string connectionString = prefix + "DBConnectionString";

			if (db == null)
			{
				Logger.WrongParameter(string.Format(InstallLogger.NULL_PARAMETER, connectionString));
				return 3;
			}

			if (ParameterAbsentOrEmpty(db.Name, dbName)
				|| ParameterAbsentOrEmpty(db.Provider, dbProviderName)
				|| ParameterAbsentOrEmpty(db.ConnectionString, connectionString))
			{
				return 3;
			}

			if (DBNameWrong(db.Name, dbName)		// DBName must be or "Oracle" or "MS SQL Server"
				|| DBProviderWrong(db.Provider, dbProviderName)		// DBProviderName must be or "sql" or "odp"
				|| DBProviderAndNameMismatch(db.Name, dbName, db.Provider))
			{
				return 3;
			}

			if (!TestConnection(db.Name, prefix, db.ConnectionString))
			{
				return 4;
			}

			return 0;
		}

		/// <summary>
		/// Looser check for numbered entries: the connection string only has to exist, and the name
		/// and provider may be missing if DBServer is set. Example: no DBName, no DBProviderName
		/// and DBServer "srv" pass the checks below, which accept null, and reach TestConnection
		/// with a null name.
		/// </summary>
		private int KCDBConnectionWrong(bool update, string prefix, DBItem db)
		{
			if (update && db == null)
			{
				return 0;
			}

			string dbName = prefix + "DBName";
			string dbProviderName = prefix + "DBProviderName";
			string connectionString = prefix + "DBConnectionString";
			string dbServer = prefix + "DBServer";

			if (db == null)
			{
				Logger.WrongParameter(string.Format(InstallLogger.NULL_PARAMETER, connectionString));
				return 3;
			}

			if (ParameterAbsent(db.ConnectionString, connectionString))
			{
				return 3;
			}

			if (ParameterAbsentOrEmpty(db.Name, dbName) || ParameterAbsentOrEmpty(db.Provider, dbProviderName))
			{
				if (ParameterAbsentOrEmpty(db.Server, dbServer))
				{
					return 3;
				}
			}

			if (DBNameWrong(db.Name, dbName)        // DBName must be or "Oracle" or "MS SQL Server"
				|| DBProviderWrong(db.Provider, dbProviderName)     // DBProviderName must be or "sql" or "odp"
				|| DBProviderAndNameMismatch(db.Name, dbName, db.Provider))			// DBName and DBProviderName must be correlate
			{
				return 3;
			}

			if (!TestConnection(db.Name, prefix, db.ConnectionString))
			{
				return 4;
			}

			return 0;
		}

		/// <summary>
		/// Logs and returns true only for null; an empty string counts as present.
		/// </summary>
		private bool ParameterAbsent(string value, string setting)
		{
			if (value != null)
			{
				return false;
			}
			return Logger.WrongParameter(string.Format(InstallLogger.NULL_PARAMETER, setting));
		}

		/// <summary>
		/// Treats null, empty and whitespace-only values alike; callers run ParameterAbsent first,
		/// so null gets the "missing" message instead.
		/// </summary>
		private bool ParameterEmpty(string value, string setting)
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				return false;
			}
			return Logger.WrongParameter(string.Format(InstallLogger.EMPTY_PARAMETER, setting));
		}

		private bool ParameterAbsentOrEmpty(string value, string setting)
		{
			return ParameterAbsent(value, setting) || ParameterEmpty(value, setting);
		}

		/// <summary>
		/// Null is accepted because presence is checked separately; any other value must be exactly
		/// "sql" or "odp", compared case-sensitively.
		/// </summary>
		private bool DBProviderWrong(string provider, string providerName)
		{
			if (provider == null || provider == "sql" || provider == "odp")
			{
				return false;
			}
			return Logger.WrongParameter(string.Format(InstallLogger.INCORRECT_PROVIDER, providerName));
		}

		private bool DBNameWrong(string dbName, string dbNameSettingName)
		{
			if (dbName == null || dbName == "Oracle" || dbName == "MS SQL Server")
			{
				return false;
			}
			return Logger.WrongParameter(string.Format(InstallLogger.INCORRECT_DBNAME, dbNameSettingName));
		}

		/// <summary>
		/// "Oracle" requires "odp" and "MS SQL Server" requires "sql"; any other name, including
		/// null, passes this check.
		/// </summary>
		private bool DBProviderAndNameMismatch(string dbName, string setting, string provider)
		{
			if (dbName == "Oracle" && provider != "odp")
			{
				return Logger.WrongParameter(string.Format("Invalid DBName parameter for \"{0}\" . It must be \"{1}\" for \"{2}\"", setting
					, "odp", dbName));
			}
			if (dbName == "MS SQL Server" && provider != "sql")
			{
				return Logger.WrongParameter(string.Format("Invalid DBName parameter for \"{0}\" . It must be \"{1}\" for \"{2}\"", setting
					, "sql", dbName));
			}
			return false;
		}

		/// <summary>
		/// Treats the connection as good when constructing a DB with the string does not throw. On
		/// failure it writes its own error lines and the cancellation line, and callers turn false
		/// into exit code 4.
		/// </summary>
		private bool TestConnection(string dbName, string dbNameCommon, string connectionString)
		{
			try
			{
				Logger.WriteInfoToLog(string.Format(InstallLogger.START_TEST_DB_CONNECTION, dbNameCommon));
				DB db = new DB(connectionString, dbName);
				Logger.WriteInfoToLog(string.Format(InstallLogger.SUCCESS_TEST_DB_CONNECTION, dbNameCommon));
				return true;
			}
			catch (Exception exception)
			{
				Logger.WriteErrorToLog(InstallLogger.WRONG_CONNECTION_PARAMETERS);
				Logger.WriteErrorToLog(string.Format(InstallLogger.ERROR_TEST_DB_CONNECTION, dbNameCommon) + Environment.NewLine + exception.Message + Environment.NewLine + exception.StackTrace);
				Logger.WriteInfoToLog(InstallLogger.SEPARATE_SYMBOLS + InstallLogger.END_ERROR_INSTALLATION);
				return false;
			}
		}

        /// <summary>
        /// Reads entries 0, 1, 2 and so on until one has no connection-string setting, so numbering
        /// must be contiguous: with only entries 0 and 2 configured, only entry 0 is read. Each
        /// entry's Stats database may be null.
        /// </summary>
        private System.Collections.Generic.List<KCDBItem> ReadKCDB()
        {
            System.Collections.Generic.List<KCDBItem> kcdb = new System.Collections.Generic.List<KCDBItem>();

            for (int i = 0; ; i++)
            {
                var db = ReadKCDBConfiguration(PADService.Setting.GetKCDBPrefix(i));
                if (db == null)
                {
                    break;
                }

                var rdb = ReadKCDBConfiguration(PADService.Setting.GetRKCDBPrefix(i));

                kcdb.Add(new KCDBItem(db, rdb));
            }

            return kcdb;
        }
	}
}
