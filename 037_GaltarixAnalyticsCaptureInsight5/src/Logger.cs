/*
 * Static wrapper over a log4net logger named "Installer": LogMessage writes at Info level,
 * LogMessage_Debug at Debug level, and LogMessage_Console also echoes the text to the console.
 */
using System;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	public class Logger
	{
		private static readonly ILog _log = LogManager.GetLogger("Installer");

		public static void LogMessage_Console(string message)
		{
			LogMessage(message);
			Console.WriteLine(message);
		}

		/// <summary>
		/// The file the first log4net file appender writes to, or null when none is configured.
		/// </summary>
		public static string LogFilePath
		{
			get
			{
				foreach (IAppender appender in _log.Logger.Repository.GetAppenders())
				{
					var fileAppender = appender as FileAppender;
					if (fileAppender != null)
						return fileAppender.File;
				}
				return null;
			}
		}

		public static void LogMessage_Debug(string message)
		{
			_log.Debug(message);
		}

		public static void LogMessage(string message)
		{
			_log.Info(message);
		}

		public static void LogMessage(string message, params object[] list)
		{
			// message is a composite format string whose placeholders are filled from list.
			_log.InfoFormat(message, list);
		}
	}
}
