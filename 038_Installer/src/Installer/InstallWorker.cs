/*
 * Installs, upgrades and removes a web application under IIS on Windows, using a zip archive
 * embedded as a resource in the running assembly. A concrete subclass supplies WriteMessage for
 * progress text and fills the public fields before it calls Install or UnInstall. Install extracts
 * the archive and registers one virtual directory per site. It then rewrites the appSettings and
 * binding security of web.config. Finally it writes an Install.reg for the uninstall registry
 * entry, plus batch, reg and VBScript files that undo the installation. An upgrade backs up
 * web.config, runs the uninstall in update mode, and merges the backup's settings into the new
 * config; an existing installation is found by exporting its uninstall registry key with regedit
 * and parsing the text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

using LicServerInfo = Installer.Controls.LicServerInfo;

# region ReSharper Disable

// ReSharper disable. InconsistentNaming
// ReSharper disable UnusedMember.Local
// ReSharper disable ConditionIsAlwaysTrueOrFalse
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable UnusedMember.Global
// ReSharper disable UnusedVariable

#endregion

namespace Installer
{
	/// <summary>
	/// Callers set the public fields before Install. WebSites and AppPools are read with the same
	/// index, so AppPools needs at least as many entries as WebSites.
	/// </summary>
	public abstract class InstallWorker
	{
		/// <summary>
		/// Besides display, this name forms the uninstall registry key path and is written as
		/// DisplayName.
		/// </summary>
		public const string ProgramName = "DORVOLIN Web Agent";
		/// <summary>
		/// Written as DisplayVersion and read back by GetExistingInstance; UpdateIsAllowed rejects
		/// any version that starts with "1.".
		/// </summary>
		public const string ProgramVersion = "2.1";

		/// <summary>
		/// Name of the IIS application created under each site; the uninstall batch deletes the
		/// application with this name from every registered site.
		/// </summary>
		public const string IISFolderName = "GaltarixAnalyticsForCapture";
		public const string UninstallString = "UninstallString";
		public const string InstallLocation = "InstallLocation"; // In registry, not a default installation path

		/// <summary>
		/// These three names are used twice: beside the installed files for the registered
		/// uninstaller, and in the temp folder when UnInstall rebuilds the files to run them.
		/// </summary>
		public const string UninstallBat = "Uninstall.bat";
		public const string UninstallReg = "Uninstall.reg";
		public const string UninstallVBS = "Uninstall.vbs";

		public const string WebConfig = "web.config";
		/// <summary>
		/// Listed files that end with this suffix survive the pre-extraction cleanup and an
		/// update-mode uninstall, which is how the web.config backup outlives the upgrade.
		/// </summary>
		public const string ArchivedFilePostfix = ".old";
		public static readonly string UninstallRegistryKey = string.Format(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0}", ProgramName);

		/// <summary>
		/// Maps a subfolder of InstallationDirectory to the files it holds; the empty key is the
		/// folder itself. Install deletes these files before extracting, and the uninstall batch
		/// gets one del line per file and one rd line per folder.
		/// </summary>
		public static readonly Dictionary<string, string[]> Files = new Dictionary<string, string[]>
		{
			{ "API", new string[] { "api.svc", "Web.config" } },
			{
				"Bin", new string[]
				{
					"IxbeDor.Insight.ApplicationResources.dll", "Ixbedor.Insight.BridgeService.Common.dll",
					"IxbeDor.Insight.Common.dll", "IxbeDor.Insight.DataBaseManager.dll", "IxbeDor.Insight.DataDefs.dll",
					"IxbeDor.Insight.DBCore.dll", "IxbeDor.Insight.Storage.dll", "API.dll", "log4net.dll", "MySql.Data.dll",
					"PADService.dll", "QueryTemplates.xml", "ACLicInf.dll", "KSALicClnt.DLL", "KSALicenseCommon.dll",
					"KSALicSrvInf.dll", "Galtarix.Licensing.Activation.dll", "Galtarix.Licensing.SharedData.dll"
				}
			},
			{
				"", new string[]
				{
					"eventListener.svc", "Global.asax", "Web.config", "Web.config.new", "Web.config.old", "Insight.snk",
					"Install.reg", "Uninstall.reg", "Uninstall.vbs", "Uninstall.bat"
				}
			}
		};

		/// <summary>
		/// Registry value that holds the '|'-joined site list, so uninstall knows where the IIS
		/// application was registered.
		/// </summary>
		public const string WebSiteProperty = "WebSite";
		public const string DisplayVersionProperty = "DisplayVersion";
		public const string GaltarixCaptureDBSourceACSystem = "ACSystem";

		public const string GaltarixCaptureDBUserSa = "sa";

		/// <summary>
		/// GetPresetConnectionString reads indexes 1 to 5, one per preset branch.
		/// </summary>
		public static readonly string[] GaltarixCaptureDBPasswords = new[] { "", "<KC_11_0_SA_PASSWORD>", "<KC_10_2_SA_PASSWORD>", "<KC_10_1_SA_PASSWORD>", "<KC_10_0_SA_PASSWORD>", "<KC_9_0_SA_PASSWORD>" };

		public static readonly string[] GaltarixCaptureDBServers = new[]
		{
			"",
			@"localhost\GaltarixCap2014",
			@"localhost\GaltarixCap2012",
			@"localhost\KOFAXCAPTURE",
			@"localhost\KOFAXCAP2008R2",
			@"localhost\ASCENTCAPTURE"
		};

		/// <summary>
		/// Created on first use of Logger.
		/// </summary>
		private static InstallLogger _logger = null;

		public string InstallationDirectory;
		/// <summary>
		/// "https" selects Transport security on the service binding; any other value gives None.
		/// </summary>
		public string Protocol;
		/// <summary>
		/// Login and Password are stored in web.config only as hashes; Login is lower-cased first,
		/// so its case does not matter.
		/// </summary>
		public string Login;
		public string Password;
		/// <summary>
		/// Key file passed to Crypt and Decrypt for database connection strings; Install reloads it
		/// from the installer's own app settings.
		/// </summary>
		public string InsightKeyFile;
		public string[] WebSites;
		public string[] AppPools;
		/// <summary>
		/// On an update with a changed key file, any database field still null (or an empty KCDB)
		/// is refilled from the old config so it can be re-encrypted.
		/// </summary>
		public DBItem StagingDB;
		public DBItem InsightDataDB;
		public List<KCDBItem> KCDB;
		public List<LicServerInfo> LicServers;
		/// <summary>
		/// Cleared at the end of UnInstall; no method here sets it to true.
		/// </summary>
		public static bool HasInstanceExisted = false;

		/// <summary>
		/// If CreateLog fails, _logger stays null and null is returned; the next access tries
		/// again.
		/// </summary>
		public static InstallLogger Logger
		{
			get
			{
				if (_logger == null)
				{
					CreateLog();
				}
				return _logger;
			}
		}

		/// <summary>
		/// Turns off System32 redirection for the calling thread, so a 32-bit installer launches
		/// the 64-bit system tools; Run32 calls it before each process start.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

		public abstract void WriteMessage(string message, params object[] p);

		/// <summary>
		/// Log path comes from the LogFilePath app setting; any exception from the logger
		/// constructor is swallowed and reported as false.
		/// </summary>
		public static bool CreateLog()
		{
			try
			{
				_logger = new InstallLogger(ConfigurationManager.AppSettings["LogFilePath"]);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Order matters: back up and uninstall (update only), clean, extract, register IIS, merge
		/// configs (update only), patch web.config, then registry and uninstall files. silentConfig
		/// is an optional XML path whose appSettings override keys already in the old config.
		/// </summary>
		public void Install(bool update, string silentConfig)
		{
			Logger.WriteInfoToLog("Main installation started.");

			InsightKeyFile = ConfigurationManager.AppSettings["Insight.KeyFile"];
			if (!string.IsNullOrEmpty(InsightKeyFile))
			{
				// The decoded bytes are not kept; decoding only makes Install throw early when the
				// key file cannot be read or is not Base64 text.
				Convert.FromBase64String(File.ReadAllText(InsightKeyFile));
			}

			var tempPath = Path.Combine(InstallationDirectory, "_zip");
			var configPath = Path.Combine(InstallationDirectory, WebConfig);
			var oldConfigPath = configPath + ArchivedFilePostfix;
			// The copy comes first because UnInstall(true) keeps only ".old" files, so the backup
			// survives while the rest is deleted.
			if (update)
			{
				WriteMessage(@"Backing up old config to ""{0}""", oldConfigPath);
				File.Copy(configPath, oldConfigPath, true);

				UnInstall(true);
			}

			WriteMessage(@"Creating installation folder: ""{0}""", InstallationDirectory);
			try
			{
				// Leftover listed files are removed because ZipFile.ExtractToDirectory throws when
				// a destination file already exists. Failures here are swallowed, so a missing or
				// locked file does not stop the install.
				if (Directory.Exists(InstallationDirectory))
				{
					foreach (var fileGroup in Files)
					{
						if (Directory.Exists(Path.Combine(InstallationDirectory, fileGroup.Key)))
						{
							foreach (var file in fileGroup.Value)
							{
								var path = Path.Combine(InstallationDirectory, fileGroup.Key, file);
								if (File.Exists(path) && !file.EndsWith(ArchivedFilePostfix))
								{
									File.Delete(path);
								}
							}
						}
					}
				}

				Directory.CreateDirectory(InstallationDirectory);
			}
			catch { }
			Thread.Sleep(2000);

			WriteMessage("Copying and decompressing files");
			// GetBinaryResource returns null when no "files" entry exists, and buffer.Length then
			// throws.
			var buffer = GetBinaryResource("files");
			using (var writer = File.Create(tempPath))
			{
				writer.Write(buffer, 0, buffer.Length);
			}

			ZipFile.ExtractToDirectory(tempPath, InstallationDirectory);
			File.Delete(tempPath);

			WriteMessage(@"Creating IIS virtual folder ""{0}""", IISFolderName);
			string allSites = null;
			// allSites joins the site names with '|', so sites "A" and "B" give "A|B". It stays
			// null when WebSites is empty, and CreateUninstallFiles then writes no appcmd lines.
			for (var i = 0; i < WebSites.Length; i++)
			{
				if (allSites == null)
				{
					allSites = WebSites[i];
				}
				else
				{
					allSites += "|" + WebSites[i];
				}
				IISHelper.RegisterVirtualDirectory(WebSites[i], AppPools[i], IISFolderName, InstallationDirectory, false);
			}

			string oldInsightKeyFile = null;
			if (update)
			{
				Thread.Sleep(2000);

				// The freshly extracted config is copied to ".new". The old config is then the
				// base: new keys missing from it are appended with their new values, existing old
				// values are kept, and the result overwrites web.config.
				var newConfigPath = configPath + ".new";
				WriteMessage(@"Merging old & new config to ""{0}""", newConfigPath);
				File.Copy(configPath, newConfigPath, true);
				var oldConfig = new XmlDocument();
				var newConfig = new XmlDocument();
				oldConfig.Load(oldConfigPath);
				newConfig.Load(newConfigPath);

				oldInsightKeyFile = GetAppSettingsConfigSection(oldConfig, "Insight.KeyFile");
				if (oldInsightKeyFile == null)
				{
					// An absent key file becomes "" rather than null, so any configured key file
					// counts as a change below and forces database settings to be re-read.
					oldInsightKeyFile = "";
				}

				var appXpath = "configuration/appSettings/add";
				var oldApp = oldConfig.SelectNodes(appXpath);
				foreach (XmlNode newApp in newConfig.SelectNodes(appXpath))
				{
					var found = false;
					foreach (XmlNode oldSet in oldApp)
					{
						if (oldSet.Attributes["key"].Value == newApp.Attributes["key"].Value)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						var addElement = oldConfig.CreateElement("add");
						var addAttr = oldConfig.CreateAttribute("key");
						addAttr.Value = newApp.Attributes["key"].Value;
						addElement.Attributes.Append(addAttr);
						addAttr = oldConfig.CreateAttribute("value");
						addAttr.Value = newApp.Attributes["value"].Value;
						addElement.Attributes.Append(addAttr);
						oldConfig.SelectSingleNode("configuration/appSettings").AppendChild(addElement);
					}
				}

				// Only keys that match an entry in oldApp are applied; keys that appear only in
				// the silent config are ignored.
				if (silentConfig != null)
				{
					var silentConfigXml = new XmlDocument();
					silentConfigXml.Load(silentConfig);
					foreach (XmlNode silentApp in silentConfigXml.SelectNodes(appXpath))
					{
						var found = false;
						foreach (XmlNode oldSet in oldApp)
						{
							if (oldSet.Attributes["key"].Value == silentApp.Attributes["key"].Value)
							{
								found = true;
								break;
							}
						}
						if (found)
						{
							SetAppSettingsConfigSection(oldConfig, silentApp.Attributes["key"].Value, silentApp.Attributes["value"].Value);
						}
					}
				}

				oldConfig.Save(configPath);
			}

			WriteMessage(@"Updating ""{0}""", configPath);
			var doc1 = new XmlDocument();
			doc1.Load(configPath);

			var securityNode = doc1.SelectSingleNode(@"configuration/system.serviceModel/bindings/basicHttpBinding/binding/security");
			if (securityNode != null && securityNode.Attributes != null)
			{
				// "Transport" for https and "None" otherwise. A missing mode attribute is added.
				if (securityNode.Attributes["mode"] == null)
					securityNode.Attributes.Append(doc1.CreateAttribute("mode"));
				securityNode.Attributes["mode"].Value = (Protocol == "https" ? "Transport" : "None");
			}

			// Credentials are written on a fresh install, a silent upgrade, or when a login was
			// entered. Otherwise a plain upgrade keeps the merged old hashes.
			if (!update || silentConfig != null || !string.IsNullOrEmpty(Login))
			{
				if (!string.IsNullOrWhiteSpace(Login))
				{
					SetAppSettingsConfigSection(doc1, "Login", PADService.CryptoManager.CryptHash(Login.ToLower()));
				}

				if (Password != null)
				{
					SetAppSettingsConfigSection(doc1, "Password", PADService.CryptoManager.CryptHash(Password));
				}
			}

			if (InsightKeyFile != null)
			{
				SetAppSettingsConfigSection(doc1, "Insight.KeyFile", InsightKeyFile);

				// The old key file decrypts the old connection strings.
				// SetDBConnectionConfigSection then encrypts them again with the new
				// InsightKeyFile.
				if (update && oldInsightKeyFile != InsightKeyFile)
				{
					var oldDoc = new XmlDocument();
					oldDoc.Load(oldConfigPath);

					if (StagingDB == null)
					{
						StagingDB = ReadDBConfiguration(oldDoc, "Master", oldInsightKeyFile);
					}

					if (InsightDataDB == null)
					{
						InsightDataDB = ReadDBConfiguration(oldDoc, "InsightData", oldInsightKeyFile);
					}

					if (KCDB == null || KCDB.Count == 0)
					{
						if (KCDB == null)
						{
							KCDB = new List<KCDBItem>();
						}

						// Reads prefixes for indexes 0, 1, 2… and stops at the first index without
						// a system connection string; the statistics entry for an index may be
						// null.
						var i = 0;
						while (true)
						{
							var syskcdb = ReadKCDBConfiguration(oldDoc, PADService.Setting.GetKCDBPrefix(i), oldInsightKeyFile);
							if (syskcdb == null)
							{
								break;
							}

							var statskcdb = ReadKCDBConfiguration(oldDoc, PADService.Setting.GetRKCDBPrefix(i), oldInsightKeyFile);

							KCDB.Add(new KCDBItem(syskcdb, statskcdb));
							i++;
						}
					}
				}
			}

			// Always rewritten, even on update, from LicServers.
			SetAppSettingsConfigSection(doc1, "LicenseServers", LicServerInfo.GetConfigString(LicServers));

			if (StagingDB != null)
			{
				SetDBConnectionConfigSection(doc1, "Master", StagingDB);
			}

			if (InsightDataDB != null)
			{
				SetDBConnectionConfigSection(doc1, "InsightData", InsightDataDB);
			}

			if (KCDB != null && KCDB.Count > 0)
			{
				// On update, the indexed entries are removed before being rewritten so stale
				// higher indexes disappear. For example, if the old config had indexes 0 to 2 and
				// KCDB has one item, the entries for 1 and 2 do not remain. Removal stops at the
				// first index where none of the four system settings exist.
				if (update)
				{
					var appSettings = doc1.SelectSingleNode("configuration/appSettings");
					for (var i = 0; i < int.MaxValue; i++)
					{
						if (!RemoveDBConnectionConfigSection(appSettings, PADService.Setting.GetKCDBPrefix(i)))
						{
							break;
						}

						RemoveDBConnectionConfigSection(appSettings, PADService.Setting.GetRKCDBPrefix(i));
					}
				}

				for (var i = 0; i < KCDB.Count; i++)
				{
					SetDBConnectionConfigSection(doc1, PADService.Setting.GetKCDBPrefix(i), KCDB[i].Sys);
				}

				for (var i = 0; i < KCDB.Count; i++)
				{
					if (KCDB[i].Stats != null)
					{
						SetDBConnectionConfigSection(doc1, PADService.Setting.GetRKCDBPrefix(i), KCDB[i].Stats);
					}
				}
			}

			doc1.Save(configPath);

			// The registry entry and uninstall files go into the installation folder, where the
			// registered UninstallString finds the VBScript.
			CreateRegistryKeys(allSites);
			CreateUninstallFiles(false, Path.Combine(InstallationDirectory, UninstallReg), Path.Combine(InstallationDirectory, UninstallBat), Path.Combine(InstallationDirectory, UninstallVBS), allSites);
			Logger.WriteInfoToLog("********** Installation has completed successfully.");
		}

		/// <summary>
		/// Builds fresh uninstall files in the temp folder from the registered site list and runs
		/// the batch. In update mode ".old" files are kept and the folder is not deleted.
		/// </summary>
		public void UnInstall(bool update)
		{
			WriteMessage(@"Determining uninstallation parameters");
			var uninstallRegFilePath = Path.Combine(Path.GetTempPath(), UninstallReg);
			var uninstallBatFilePath = Path.Combine(Path.GetTempPath(), UninstallBat);
			var uninstallVbsFilePath = Path.Combine(Path.GetTempPath(), UninstallVBS);

			string webSites;
			string version;
			GetExistingInstance(out webSites, out version);
			CreateUninstallFiles(update, uninstallRegFilePath, uninstallBatFilePath, uninstallVbsFilePath, webSites);

			WriteMessage(@"Uninstalling");
			// Run32 does not wait for the batch, so the fixed pause below is the only delay before
			// the folder is checked.
			Run32(uninstallBatFilePath, null);

			if (!update)
			{
				WriteMessage(@"Checking for any folders or files left");
				Thread.Sleep(2000);

				if (Directory.Exists(InstallationDirectory))
				{
					try
					{
						Directory.Delete(InstallationDirectory, true);
					}
					catch (Exception e)
					{
						WriteMessage(string.Format(@"Uninstall completed. Some files couldn't be removed due to following exception: ""{0}""", e.Message));
						// The original exception text is only shown through WriteMessage; the
						// thrown exception carries a generic message.
						throw new Exception(@"Uninstall failed");
					}
				}
			}

			HasInstanceExisted = false;
			WriteMessage(@"Uninstall completed successfully.");
		}

		/// <summary>
		/// Extends ReadDBConfiguration with time zone and server, then expands a preset connection
		/// string. The preset check runs on the decrypted value, and an unknown time zone ends up
		/// null.
		/// </summary>
		DBItem ReadKCDBConfiguration(XmlDocument document, string connectionPrefix, string keyFile)
		{
			var result = ReadDBConfiguration(document, connectionPrefix, keyFile);
			if (result == null)
			{
				return null;
			}

			var timeZoneSetting = connectionPrefix + "DBTimeZone";
			result.TimeZone = GetAppSettingsConfigSection(document, timeZoneSetting);
			result.Server = GetAppSettingsConfigSection(document, connectionPrefix + "DBServer");
			result.ConnectionString = GetPresetConnectionString(result.ConnectionString, result.Server, connectionPrefix + "DBConnectionString");

			result.TimeZone = GetTimeZoneInfo(result.TimeZone, timeZoneSetting);

			return result;
		}

		/// <summary>
		/// Non-preset values, including null, pass through unchanged. A preset value becomes a full
		/// connection string for the matching named instance on server, using "localhost" when
		/// server is blank. An unrecognised preset throws, naming the setting given in
		/// connectionPrefix.
		/// </summary>
		protected static string GetPresetConnectionString(string value, string server, string connectionPrefix)
		{
			// Updates Galtarix Capture database settings from an existing preset.
			if ((value != null) && value.StartsWith("Preset KC "))
			{
				if (string.IsNullOrWhiteSpace(server))
				{
					server = "localhost";
				}

				if (value == "Preset KC 11.0")
				{
					return string.Format("Data Source={0}\\kofaxcap2014; Initial Catalog={1}; User Id={2}; Password={3};", server,
						GaltarixCaptureDBSourceACSystem, GaltarixCaptureDBUserSa, GaltarixCaptureDBPasswords[1]);
				}

				if (value == "Preset KC 10.2")
				{
					return string.Format("Data Source={0}\\kofaxcap2012; Initial Catalog={1}; User Id={2}; Password={3};", server,
						GaltarixCaptureDBSourceACSystem, GaltarixCaptureDBUserSa, GaltarixCaptureDBPasswords[2]);
				}

				if (value == "Preset KC 10.1")
				{
					return string.Format("Data Source={0}\\KOFAXCAPTURE; Initial Catalog={1}; User Id={2}; Password={3};", server,
						GaltarixCaptureDBSourceACSystem, GaltarixCaptureDBUserSa, GaltarixCaptureDBPasswords[3]);
				}

				if (value == "Preset KC 10.0")
				{
					return string.Format("Data Source={0}\\KOFAXCAP2008R2; Initial Catalog={1}; User Id={2}; Password={3};", server,
						GaltarixCaptureDBSourceACSystem, GaltarixCaptureDBUserSa, GaltarixCaptureDBPasswords[4]);
				}

				if (value == "Preset KC 9.0")
				{
					return string.Format("Data Source={0}\\ASCENTCAPTURE; Initial Catalog={1}; User Id={2}; Password={3};", server,
						GaltarixCaptureDBSourceACSystem, GaltarixCaptureDBUserSa, GaltarixCaptureDBPasswords[5]);
				}

				throw new Exception(string.Format(@"Invalid Galtarix Capture database connection string preset, which must be one of the following: ""Preset KC 11.0"", ""Preset KC 10.2"", ""Preset KC 10.1"", ""Preset KC 10.0"", ""Preset KC 9.0"". Please verify the ""{0}"" connection string parameter in the configuration file.", connectionPrefix));
			}

			// Return the actual connection string
			return value;
		}

		/// <summary>
		/// Returns null when the connection string setting is absent, which callers use as
		/// end-of-list or not configured. Name and provider may be null.
		/// </summary>
		DBItem ReadDBConfiguration(XmlDocument document, string connectionPrefix, string keyFile)
		{
			var connectionString = GetAppSettingsConfigSection(document, connectionPrefix + "DBConnectionString");

			if (connectionString == null)
			{
				return null;
			}

			connectionString = PADService.CryptoManager.Decrypt(connectionString, keyFile);

			return new DBItem(connectionString, GetAppSettingsConfigSection(document, connectionPrefix + "DBName"), GetAppSettingsConfigSection(document, connectionPrefix + "DBProviderName"));
		}

		/// <summary>
		/// Null, empty and integer strings are returned as they are. Any other string must be a
		/// system time zone id; if lookup fails the error is logged and null is returned, and
		/// SetDBConnectionConfigSection then leaves the time zone setting unwritten.
		/// </summary>
		protected string GetTimeZoneInfo(string str, string setting)
		{
			if (string.IsNullOrEmpty(str))
			{
				return str;
			}

			int tmp;
			if (int.TryParse(str, out tmp))
			{
				// Backward compat.
				return str;
			}

			try
			{
				var zone = TimeZoneInfo.FindSystemTimeZoneById(str);
				return zone.Id;
			}
			catch (Exception e)
			{
				Logger.WrongParameter("Cannot read the following parameter: \"{0}\"." + setting + "." + Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace);
				return null;
			}
		}

		/// <summary>
		/// Returns the value of the first matching add element, or null when no such key exists.
		/// </summary>
		public static string GetAppSettingsConfigSection(XmlDocument d, string name)
		{
			var node = d.SelectSingleNode(@"configuration/appSettings/add[@key='" + name + "']");
			if (node != null)
			{
				return node.Attributes["value"].Value;
			}
			return null;
		}

		/// <summary>
		/// Scans every manifest resource as a resource set and returns the first entry whose key
		/// matches, cast to a byte array; null if none matches.
		/// </summary>
		byte[] GetBinaryResource(string resource)
		{
			var assembly = Assembly.GetExecutingAssembly();
			foreach (var allResources in assembly.GetManifestResourceNames())
			{
				var resourceSet = new ResourceSet(assembly.GetManifestResourceStream(allResources));
				var resSetEnum = resourceSet.GetEnumerator();
				while (resSetEnum.MoveNext())
				{
					if (((string) resSetEnum.Key) == resource)
					{
						return (byte[]) resSetEnum.Value;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// All four removals run before the result is combined, so every setting for the prefix is
		/// removed. True means at least one existed, which ends the cleanup loop in Install.
		/// </summary>
		bool RemoveDBConnectionConfigSection(XmlNode appSettings, string prefix)
		{
			var connectionStringFound = RemoveAppSettingsConfigSection(appSettings, prefix + "DBConnectionString");
			var dbNameFound = RemoveAppSettingsConfigSection(appSettings, prefix + "DBName");
			var dbProviderNameFound = RemoveAppSettingsConfigSection(appSettings, prefix + "DBProviderName");
			var dbTimeZoneFound = RemoveAppSettingsConfigSection(appSettings, prefix + "DBTimeZone");
			return connectionStringFound || dbNameFound || dbProviderNameFound || dbTimeZoneFound;
		}

		bool RemoveAppSettingsConfigSection(XmlNode appSettings, string childKeyName)
		{
			var existingNode = appSettings.SelectSingleNode(@"add[@key='" + childKeyName + "']");
			if (existingNode != null)
			{
				appSettings.RemoveChild(existingNode);
			}
			return existingNode != null;
		}

		/// <summary>
		/// Updates the existing key or appends a new add element; this needs a
		/// configuration/appSettings node to exist.
		/// </summary>
		void SetAppSettingsConfigSection(XmlDocument d, string name, string value)
		{
			var node = d.SelectSingleNode(@"configuration/appSettings/add[@key='" + name + "']");
			if (node == null)
			{
				node = d.CreateElement("add");

				var keyAttribute = d.CreateAttribute("key");
				var valueAttribute = d.CreateAttribute("value");
				keyAttribute.Value = name;
				node.Attributes.Append(keyAttribute);
				node.Attributes.Append(valueAttribute);

				d.SelectSingleNode("configuration/appSettings").AppendChild(node);
			}

			node.Attributes["value"].Value = value;
		}

		void SetDBConnectionConfigSection(XmlDocument xml, string prefix, DBItem i)
		{
			// The connection string is always encrypted with the current InsightKeyFile before it
			// is written.
			SetDBConnectionConfigSection(xml, prefix, i.Name, i.Provider, PADService.CryptoManager.Crypt(i.ConnectionString, InsightKeyFile), i.TimeZone);
		}

		/// <summary>
		/// A null time zone leaves any existing DBTimeZone entry untouched rather than clearing it.
		/// </summary>
		void SetDBConnectionConfigSection(XmlDocument xml, string prefix, string dbName, string provider, string connectionString, string timeZone)
		{
			SetAppSettingsConfigSection(xml, prefix + "DBConnectionString", connectionString);
			SetAppSettingsConfigSection(xml, prefix + "DBName", dbName);
			SetAppSettingsConfigSection(xml, prefix + "DBProviderName", provider);

			if (timeZone != null)
			{
				SetAppSettingsConfigSection(xml, prefix + "DBTimeZone", timeZone);
			}
		}

		/// <summary>
		/// Writes a .reg file in the installation folder and imports it silently. Backslashes are
		/// doubled because .reg string values use them as escapes, and UninstallString runs the
		/// VBScript through cscript.
		/// </summary>
		void CreateRegistryKeys(string webSites)
		{
			WriteMessage(string.Format(@"Updating registry key ""{0}""", ProgramName));

			var filePath = Path.Combine(InstallationDirectory, "Install.reg");

			using (var file = File.CreateText(filePath))
			{
				file.WriteLine(@"Windows Registry Editor Version 5.00");
				file.WriteLine();
				file.WriteLine(@"[HKEY_LOCAL_MACHINE\{0}]", UninstallRegistryKey);

				file.WriteLine(@"""DisplayName""=""{0}""", ProgramName);
				file.WriteLine(@"""Publisher""=""{0}""", "Galtarix, Inc.");
				file.WriteLine(@"""InstallLocation""={0}", "\"" + InstallationDirectory.Replace(@"\", @"\\") + "\"");
				file.WriteLine(@"""DisplayVersion""=""{0}""", ProgramVersion);
				file.WriteLine(@"""UninstallString""=""cscript //Nologo \""{0}\""""",
					Path.Combine(InstallationDirectory, UninstallVBS).Replace(@"\", @"\\"));
				file.WriteLine(@"""{0}""=""{1}""", WebSiteProperty, webSites);
			}

			Run32(GetRegeditPath(), string.Format(@"/s ""{0}""", filePath));
		}

		/// <summary>
		/// The .reg file deletes the whole uninstall key; the leading minus in the key header means
		/// removal. The batch removes the IIS application from each site, imports that file,
		/// deletes each listed file and removes each folder. The VBScript asks for confirmation
		/// before running the batch.
		/// </summary>
		void CreateUninstallFiles(bool update, string reg, string bat, string vbs, string webSites)
		{
			WriteMessage(@"Preparing uninstallation instructions");

			using (var file = File.CreateText(reg))
			{
				file.WriteLine(@"Windows Registry Editor Version 5.00");
				file.WriteLine();
				file.WriteLine(@"[-HKEY_LOCAL_MACHINE\{0}]", UninstallRegistryKey);
			}

			using (var file = File.CreateText(bat))
			{
				if (webSites != null)
				{
					foreach (var webSite in webSites.Split('|'))
					{
						file.WriteLine(@"""{0}\inetsrv\appcmd.exe"" delete app ""{1}/{2}""",
							Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), webSite, IISFolderName);
					}
				}

				file.WriteLine(@"regedit /s ""{0}""", reg);

				foreach (var fileGroup in Files)
				{
					foreach (var fileName in fileGroup.Value)
					{
						if (!update || !fileName.EndsWith(ArchivedFilePostfix))
						{
							file.WriteLine(@"del /F /Q ""{0}""", Path.Combine(InstallationDirectory, fileGroup.Key, fileName));
						}
					}
					file.WriteLine(@"rd ""{0}""", Path.Combine(InstallationDirectory, fileGroup.Key));
				}
			}

			using (var file = File.CreateText(vbs))
			{
				file.WriteLine(@"set shell = createobject(""wscript.shell"")");
				file.WriteLine(@"x = msgbox(""Do you want to uninstall DORVOLIN Web Agent?"", 1, ""DORVOLIN Web Agent"")");
				// The tripled quotes produce a path wrapped in literal quotes, so a batch path
				// with spaces still runs.
				file.WriteLine(@"if x = 1 then shell.run """"""{0}""""""", bat);
			}
		}

		/// <summary>
		/// Null means no installation was found and gives false; "2.1" gives true and "1.5" gives
		/// false.
		/// </summary>
		public static bool UpdateIsAllowed(string version)
		{
			return version != null && !version.StartsWith("1.");
		}

		/// <summary>
		/// Exports the uninstall key to a temp .reg file and returns InstallLocation with its
		/// doubled backslashes undone. The site list and version go out through the out parameters.
		/// Everything is null if no export file appears after the two-second pause.
		/// </summary>
		public static string GetExistingInstance(out string webSites, out string version)
		{
			var tempPath = Path.Combine(Path.GetTempPath(), "Export.reg");
			if (File.Exists(tempPath))
			{
				File.Delete(tempPath);
			}

			Run32(GetRegeditPath(), string.Format(@"/s /e ""{0}"" ""HKEY_LOCAL_MACHINE\{1}""", tempPath, UninstallRegistryKey));
			Thread.Sleep(2000);

			webSites = version = null;

			var path = (string) null;
			if (!File.Exists(tempPath))
			{
				return path;
			}

			using (var file = File.OpenText(tempPath))
			{
				var installLocationPrefix = string.Format(@"""{0}""=""", InstallLocation);
				var webSitePrefix = string.Format(@"""{0}""=""", WebSiteProperty);
				var versionPrefix = string.Format(@"""{0}""=""", DisplayVersionProperty);

				// Reading stops once path and site list are both found, so version is set only if
				// its line comes before that point.
				while ((path == null || webSites == null) && !file.EndOfStream)
				{
					var line = file.ReadLine();
					if (line.StartsWith(installLocationPrefix))
					{
						path = line.Substring(installLocationPrefix.Length, line.Length - installLocationPrefix.Length - 1).Replace(@"\\", @"\");
					}
					else if (line.StartsWith(webSitePrefix))
					{
						// The trailing closing quote is cut off: the line "WebSite"="A|B" gives
						// A|B.
						webSites = line.Substring(webSitePrefix.Length, line.Length - webSitePrefix.Length - 1);
					}
					else if (line.StartsWith(versionPrefix))
					{
						version = line.Substring(versionPrefix.Length, line.Length - versionPrefix.Length - 1);
					}
				}
			}
			File.Delete(tempPath);
			return path;
		}

		static string GetRegeditPath()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "regedit.exe");
		}

		/// <summary>
		/// Starts the process hidden and returns without waiting for it to exit. UseShellExecute
		/// must be false for CreateNoWindow to apply.
		/// </summary>
		static void Run32(string path, string args)
		{
			var ptr = new IntPtr();
			Wow64DisableWow64FsRedirection(ref ptr);

			var psi = new ProcessStartInfo(path);
			if (!string.IsNullOrEmpty(args))
			{
				psi.Arguments = args;
			}
			psi.CreateNoWindow = true;
			psi.UseShellExecute = false;
			Process.Start(psi);
		}
	}
}
