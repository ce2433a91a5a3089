/*
 * Starts a headless Chrome with remote debugging enabled for snapshot rendering. Create first
 * resolves the executable path and uses WMI to find an earlier Chrome started from that path with
 * the same debugging port and a user-data-dir. It kills that process and deletes its profile
 * directory so the port is free. It then launches a new browser with a fresh temporary profile and
 * blocks until the debugging /json endpoint answers. The returned LocalChromeProcess gets a
 * callback that deletes the temporary profile directory.
 */
using MasterDevs.ChromeDevTools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using  log4net;
using System.ServiceModel;
using Newtonsoft.Json;
using System.Web.Hosting;
using IxbeDor.Insight.Common;


namespace IxbeDor.Insight.DataFileProcessor.Service
{
	internal class ChromeProcessFactory
	{
		private readonly PdfSettingManager settingsManager;
		private readonly ILog logger;

		private class ChromiumInfo
		{
			private readonly ILog log;
			private readonly Process process;
			private readonly DirectoryInfo userDataDirInfo;
			public  ChromiumInfo(int port, string chromePath, ILog log)
			{
				this.log = log;
				// Escapes the path for a WQL string literal: C:\Chrome\chrome.exe becomes
				// C:\\Chrome\\chrome.exe, and a single quote becomes \'.
				chromePath = chromePath.Replace("\\", "\\\\").Replace("'", "\\'");
				var query = $"SELECT ProcessId, CommandLine FROM Win32_Process WHERE ExecutablePath = '{chromePath}'";
				using (var searcher = new ManagementObjectSearcher(query))
				using (var moc = searcher.Get())
				{
					// A process matches only if its parsed remote-debugging-port equals port and
					// it has a non-blank user-data-dir. A missing port counts as "0". Quotes
					// around the directory are trimmed, and only the first match is used.
					var mo = moc.Cast<ManagementBaseObject>().Select(wmo => new
						{
							wmo,
							args = ParseCommandLine(wmo["CommandLine"]?.ToString())
						})
						.Where(c => int.Parse(c.args.GetValueOrDefault(RemotePortParam, "0")) == port)
						.Select(c => new
						{
							ProcessId = Convert.ToInt32(c.wmo["ProcessId"]),
							DataDir = c.args.GetValueOrDefault(UserDataParam, "").Trim().Trim('\"', '\'')
						})
						.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c.DataDir));

					// With no match, process and userDataDirInfo stay null, so Exists is false and
					// Kill does nothing.
					if (mo == null) return;
					process = Process.GetProcessById(mo.ProcessId);
					userDataDirInfo = new DirectoryInfo(mo.DataDir);

					return;
				}
			}
			/// <summary>
			/// False when no process was found or it has already exited.
			/// </summary>
			public bool Exists => process?.HasExited == false;
			public void Kill()
			{
				// Each step is wrapped on its own, so a failed kill is logged and the profile
				// deletion still runs.
				SafeExec(() =>
				{
					process?.Kill();
					process?.WaitForExit();
				});
				SafeExec(() => { userDataDirInfo?.Delete(true); });
			}

			private static Dictionary<string, string> ParseCommandLine(string commandLine)
			{
				if (commandLine == null) return null;
				// Example: "chrome.exe --remote-debugging-port=9222 --headless" splits into
				// "chrome.exe ", "remote-debugging-port=9222 " and "headless". Skip(1) drops the
				// executable. Values keep their trailing space, and "headless" maps to null.
				return commandLine.Split(new[] { "--" }, StringSplitOptions.RemoveEmptyEntries)
					.Skip(1)
					.Select(s => s.Split('='))
					.ToDictionary(s => s[0], s => s.Length > 1 ? s[1]:null);
			}

			private void SafeExec(Action action)
			{
				try
				{
					action.Invoke();
				}
				catch (Exception e)
				{
					log.Error(e);
				}
			}
		}

		private const string RemotePortParam = "remote-debugging-port";
		private const string UserDataParam = "user-data-dir";

		public ChromeProcessFactory(PdfSettingManager settingsManager,ILog logger)
		{
			this.settingsManager = settingsManager;
			this.logger = logger;
		}

		private string GetChromePath()
		{
			var chromeRelPath = settingsManager.ChromePath;
			// Tries the setting relative to the application's physical path first, then as given.
			// The first existing file wins; if neither exists, FileNotFoundException is thrown.
			return new[]{ Path.Combine( HostingEnvironment.ApplicationPhysicalPath??"",chromeRelPath), chromeRelPath }
					.Select(Path.GetFullPath)
					.FirstOrDefault(File.Exists) 
				?? throw new FileNotFoundException(string.Format("Chrome path: '{0}' not found",chromeRelPath));
		}

		public LocalChromeProcess Create()
		{
			var port = settingsManager.ChromeDebuggingPort;
			var chromePath = GetChromePath();
			var chromiumInfo = new ChromiumInfo(port, chromePath, logger);
			if (chromiumInfo.Exists)
			{
				chromiumInfo.Kill();
			}
			return CreateChromeProcess(port, chromePath);
		}

		private LocalChromeProcess CreateChromeProcess(int portNumber, string chromePath)
		{
			// Each launch gets its own randomly named temp directory as its profile.
			var dirInfo = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

			var arguments = new[]
			{
				$"--{RemotePortParam}={portNumber}",
				$"--{UserDataParam}=\"{dirInfo.FullName}\"",
				"--bwsi",
				"--no-first-run",
				"--headless",
				"--disable-gpu",
				"--proxy-server='direct://'",
				"--proxy-bypass-list=*",
				"--disable-local-storage",
				"--disable-databases",
				"--ignore-certificate-errors",
				settingsManager.AdditionalArguments
			};

			var remoteUri = new Uri($"http://localhost:{portNumber}");

			var startInfo = new ProcessStartInfo(chromePath, string.Join(" ", arguments))
			{
				EnvironmentVariables =
				{
					["CHROME_LOG_FILE"] = $"{dirInfo.FullName}\\chrome_debug.log" ,
					["GOOGLE_API_KEY"] = "no",
					["GOOGLE_DEFAULT_CLIENT_ID"] = "no",
					["GOOGLE_DEFAULT_CLIENT_SECRET "] = "no"
				},
				UseShellExecute = false
			};

			var chromeProcess = Process.Start(startInfo);

			// Blocks until the browser's debugging endpoint responds, or throws if the browser
			// exits first.
			WaitForChromeStart(remoteUri, chromeProcess);

			logger.Info($"Create new chrome process on {portNumber} port");

			var cleaner = new StubbornDirectoryCleaner();
			// Deletion of the temporary profile directory is handed to LocalChromeProcess as a
			// callback.
			return new LocalChromeProcess(remoteUri, () => cleaner.Delete(dirInfo), chromeProcess);
		}

		private static void WaitForChromeStart(Uri remoteUri, Process chromeProcess)
		{
			var httpClient = new HttpClient { BaseAddress = remoteUri };
			string json = null;
			while (string.IsNullOrEmpty(json))
			{
				// Polls every 500 ms until the /json endpoint answers; connection refusals are
				// swallowed while the started browser runs, so one that exits fails here.
				if (chromeProcess.HasExited)
					throw new InvalidOperationException($"Chrome exited with code {chromeProcess.ExitCode} before answering on {remoteUri}");
				Thread.Sleep(500);
				try
				{
					json = httpClient.GetStringAsync("/json").Result;
				}
				catch (AggregateException e) when (GetInnerMostException(e) is SocketException)
				{
				}
			}

			httpClient.Dispose();
		}

		/// <summary>
		/// Follows the InnerException chain to its deepest exception, so a SocketException wrapped
		/// by HttpClient inside the AggregateException is still recognised.
		/// </summary>
		private static Exception GetInnerMostException(Exception e)
		{
			while (e.InnerException != null)
				e = e.InnerException;
			return e;
		}

	}

}
