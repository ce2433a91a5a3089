/*
 * Entry point that decides how the installer runs. It creates the log, relaunches itself elevated
 * when the user is not an administrator, and makes sure the license-client registry value exists.
 * It then either runs a configuration-driven silent install or opens the Main form, depending on
 * the SilentInstall app setting. The return value is the process exit code, matching the table the
 * logger writes, and any exception escaping these steps is logged and shown in an error box.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;
using PADService;

namespace Installer
{
	internal class Program
	{
		[STAThread]
		private static int Main()
		{
			try
			{
				// This must come first, since later steps and the catch block write through
				// InstallWorker.Logger; a failed log setup exits with code 1.
				bool success = InstallWorker.CreateLog();
				if (!success)
				{
					return 1;
				}

				if (!IsAdministrator())
				{
					// Starts a second copy of this executable with the runas verb, which asks
					// Windows for elevation, and this copy exits with -1 without installing
					// anything.
					ProcessStartInfo process = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName);
					process.Verb = "runas";
					Process.Start(process);
					return -1;
				}

				bool isSilentInstall;
				// A missing or unparsable setting, such as "yes", means an interactive install.
				if (!bool.TryParse(ConfigurationManager.AppSettings["SilentInstall"], out isSilentInstall))
				{
					isSilentInstall = false;
				}

				// SAL registry will be initialized with default values
				InitSALRegistryIfNeeded();

				if (isSilentInstall)
				{
					string existingInstanceSites;
					string existingVersion;
					string existingInstancePath = InstallWorker.GetExistingInstance(out existingInstanceSites, out existingVersion);
					bool isUpdateAllowed = InstallWorker.UpdateIsAllowed(existingVersion);

					// Recorded before validation so that SilentInstall can decide whether a failed
					// install is followed by an uninstall.
					InstallWorker.HasInstanceExisted = existingInstancePath != null;
					// Refuses only when a version was found and UpdateIsAllowed rejected it; with
					// no existing version the flow goes on to the silent install.
					if (existingVersion != null && !isUpdateAllowed)
					{
						InstallWorker.Logger.WriteErrorToLog(string.Format("Installed RALNETOR version ({0}) is older than 2.0. Update is not allowed, please uninstall the existing instance first.", existingVersion));
						return 6;
					}

					var installer = new SilentInstallWorker(existingInstancePath, existingInstanceSites);
					return installer.SilentInstall(isUpdateAllowed);
				}

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new Main());
				return 0;
			}
			catch (Exception e)
			{
				if (InstallWorker.Logger != null)
				{
					InstallWorker.Logger.WriteInfoToLog(InstallLogger.SEPARATE_SYMBOLS + InstallLogger.END_ERROR_INSTALLATION);
					InstallWorker.Logger.WriteErrorToLog(e.ToString());
				}

				// The elevation error is rethrown rather than shown, so it leaves Main as an
				// unhandled exception.
				if (e.Message == "The requested operation requires elevation")
				{
					throw e;
				}

				// Matched by message text, this case shows a fixed explanation about
				// administrative rights instead of the raw exception.
				if (e.Message == "The operation was canceled by the user")
				{
					ErrorBox.Show(null, "Listener Web Service Installer Error", "Installation can't run without administrative privileges", "");
				}
				else
				{
					ErrorBox.Show(null, "Listener Web Service Installer Error", e.Message, e.ToString());
				}
				return 2;
			}
		}

		private static bool IsAdministrator()
		{
			var identity = WindowsIdentity.GetCurrent();
			var principal = new WindowsPrincipal(identity);
			return principal.IsInRole(WindowsBuiltInRole.Administrator);
		}

		/// <summary>
		/// Looks for the license-client value in the 64-bit registry view first, then in the 32-bit
		/// one. Only when both are empty does it create the key in the 32-bit view, pointing at the
		/// log folder. An existing value that names a missing directory only produces a warning.
		/// </summary>
		private static void InitSALRegistryIfNeeded()
		{
			string path = ReadRegistry(RegistryView.Registry64);
			if (string.IsNullOrEmpty(path))
			{
				path = ReadRegistry(RegistryView.Registry32);
			}

			if (string.IsNullOrEmpty(path))
			{
				CreateRegistry(RegistryView.Registry32, InstallWorker.Logger.LogDir);
				return;
			}

			if (!System.IO.Directory.Exists(path))
			{
				InstallWorker.Logger.WriteWarnToLog("SAL configuration directory is invalid.");
			}
		}

		private const string GALTARIX_REGKEY = "SOFTWARE\\Galtarix";
		private const string LICENSE_CLIENT_REGKEY = @"SOFTWARE\Galtarix\SALicClient";
		private const string LICENSE_CLIENT_SERVERLOCFILE_REGKEY = "SharedLicenseServerFileUnc";

		/// <summary>
		/// Creates both keys under HKLM in the given view and stores the directory there; any
		/// failure is logged and reported as false instead of being thrown.
		/// </summary>
		private static bool CreateRegistry(RegistryView registryView, string strLogDir)
		{
			try
			{
				using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
				{
					using (RegistryKey galtarix = root.CreateSubKey(GALTARIX_REGKEY))
					{
						using (RegistryKey foundKey = root.CreateSubKey(LICENSE_CLIENT_REGKEY))
						{
							// Set our value
							foundKey.SetValue(LICENSE_CLIENT_SERVERLOCFILE_REGKEY, strLogDir);
						}
					}
					return true;
				}
			}
			catch (Exception ex)
			{
				InstallWorker.Logger.WriteErrorToLog("Create SAL registry failed. " + ex.Message);
			}
			return false;
		}

		/// <summary>
		/// Returns null when the key is missing, when the value is not a string, or when the read
		/// throws, so the caller treats all three as "not set".
		/// </summary>
		private static string ReadRegistry(RegistryView registryView)
		{
			try
			{
				using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
				{
					using (RegistryKey foundKey = root.OpenSubKey(LICENSE_CLIENT_REGKEY))
					{
						if (foundKey == null)
						{
							return null;
						}
						return foundKey.GetValue(LICENSE_CLIENT_SERVERLOCFILE_REGKEY) as string;
					}
				}
			}
			catch (Exception ex)
			{
				InstallWorker.Logger.WriteErrorToLog("Read SAL registry failed. " + ex.Message);
			}
			return null;
		}
	}
}
