/*
 * Writes a plain-text installation log. The constructor picks the path, creates its folder and
 * starts a fresh file with a table of exit codes and a start line. Every later write appends one
 * timestamped entry. The public constants are the level prefixes and message texts that callers
 * pass in, and several of them hold string.Format placeholders. The level helpers add a prefix and
 * funnel into WriteLineToLog, while WrongParameter bundles a standard three-line failure record.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using PADService;

namespace Installer
{
	public class InstallLogger
	{
        /// <summary>
        /// Directory part of the chosen log path, so when no path is given it is the folder of the
        /// default file; Program stores it in the registry when no license-client value exists.
        /// </summary>
        public string LogDir { get { return Path.GetDirectoryName(LogPath); } }

        #region Output codes
        private string LogPath = null;

		/// <summary>
		/// Fixed culture for timestamps, so log lines are formatted the same whatever locale the
		/// installer runs under.
		/// </summary>
		private const string culture = "en-US";

        private const string DefaultPath = "C:\\temp\\DORVOLINWebAgentInstall.log";

		/// <summary>
		/// Written at the top of every new log so a reader can match the process exit code; the
		/// numbers agree with the values returned by Program.Main and
		/// SilentInstallWorker.SilentInstall.
		/// </summary>
		private const string outputCodes =
									@"
--------------------------------------------
-                                          -
-  0 - successfull installation            -
-  1 - can not initialize log file         -
-  2 - unsupported exception               -
-  3 - input parameters fail               -
-  4 - test connection fail                -
-  5 - main installation fail              -
-  6 - can't update over version < 2.0     -
-                                          -
--------------------------------------------
";
		#endregion Output codes
		#region Log Messages
		public const string SEPARATE_SYMBOLS = "********** ";
		public const string ERROR = "[ERROR] ";
		public const string WARNING = "[WARNING] ";
		public const string INFO = "[INFO] ";

		public const string START_INSTALLATION = "Installation started.";
		public const string END_SUCCESS_INSTALLATION = "Installation has completed successfully.";
		public const string END_ERROR_INSTALLATION = "Issue occurred during installation, which has been cancelled.";

		public const string START_MAIN_INSTALLATION = "Main installation started.";
		public const string END_MAIN_INSTALLATION = "Main installation finished.";

		public const string START_PREPARE_PARAMETERS = "Preparation of installation parameters started.";
		public const string END_PREPARE_PARAMETERS = "Preparation of installation parameters finished.";

		public const string START_READ_PARAMETERS = "Start reading parameters in configuration file.";
		public const string END_SUCCESS_READ_PARAMETERS = "All parameters have been read successfully.";
		public const string NULL_PARAMETER = "The following parameter for installation is missing: \"{0}\".";
		public const string EMPTY_PARAMETER = "The following parameter for installation is empty: \"{0}\".";
		public const string CANNOT_READ_PARAMETER = "Cannot read the following parameter: \"{0}\".";
		public const string WRONG_PARAMETERS = "The input parameters for the installation are incorrect. Please verify the installation parameters in the configuration file.";
		public const string INCORRECT_PROVIDER = "\"{0}\" must be \"sql\" or \"odp\".";
		public const string INCORRECT_DBNAME = "\"{0}\" must be \"Oracle\" or \"MS SQL Server\".";
		public const string INVALID_DBNAME = "Invalid DBName parameter for \"{0}\". Value must be \"{1}\" or \"{2}\".";

		public const string START_TEST_DB_CONNECTIONS = "Database connection testing is started.";
		public const string END_SUCCESS_TEST_DB_CONNECTIONS = "Database connection testing is finished.";
		public const string START_TEST_DB_CONNECTION = "Start test connection to \"{0}\".";
		public const string SUCCESS_TEST_DB_CONNECTION = "Connection to \"{0}\" has succeeded.";
		public const string ERROR_TEST_DB_CONNECTION = "Connection to \"{0}\" has failed.";
		public const string ERROR_TEST_LICENSING_SERVER_CONNECTION = "Connection to \"{0}\" license server has failed ({1}).";

		public const string ERROR_MISSING_LICENSING_SERVER = "At least one license server must be specified.";
		public const string WARN_MISSING_LICENSING_SERVER = "No license servers configured. License views will not display data unless license server configured.";
		public const string CONFIRM_MISSING_LICENSING_SERVER = @"No license servers configured. License views will not display data unless license server configured. Do you want to continue?";
		public const string WRONG_CONNECTION_PARAMETERS = "Connection parameters are invalid.";
		public const string INVALID_GALTARIX_CAPTURE_CONNECTION_STRING_PRESET = @"Invalid Galtarix Capture database connection string preset, which must be one of the following: ""Preset KC 11.0"", ""Preset KC 10.2"", ""Preset KC 10.1"", ""Preset KC 10.0"", ""Preset KC 9.0"". Please verify the ""{0}"" connection string parameter in the configuration file.";
		#endregion Log Messages

		/// <summary>
		/// A null, empty or whitespace path falls back to DefaultPath. FileMode.Create truncates
		/// any log already at that path, so the file holds only this run's lines.
		/// </summary>
		public InstallLogger(string logPath)
		{
            LogPath = string.IsNullOrWhiteSpace(logPath) ? DefaultPath : logPath;
            var logDir = Path.GetDirectoryName(LogPath);

            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }

            using (FileStream fs = new FileStream(LogPath, FileMode.Create, FileAccess.Write))
			using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
			{
				CultureInfo ci = new CultureInfo(culture);
				sw.WriteLine(outputCodes + Environment.NewLine + Environment.NewLine + DateTime.Now.ToString(ci) + " " + INFO + SEPARATE_SYMBOLS + START_INSTALLATION);
			}
		}

		/// <summary>
		/// Opens, appends and closes the file on every call, so each line is on disk when the call
		/// returns and no handle is held between writes, at the cost of one file open per line.
		/// </summary>
		public void WriteLineToLog(string textLine)
		{
			using (FileStream fs = new FileStream(LogPath, FileMode.Append, FileAccess.Write))
			using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
			{
				CultureInfo ci = new CultureInfo(culture);
				sw.WriteLine(DateTime.Now.ToString(ci) + " " + textLine);
			}
		}

		public void WriteInfoToLog(string textLine)
		{
			WriteLineToLog(INFO + textLine);
		}

		public void WriteErrorToLog(string textLine)
		{
			WriteLineToLog(ERROR + textLine);
		}

		public void WriteWarnToLog(string textLine)
		{
			WriteLineToLog(WARNING + textLine);
		}

		/// <summary>
		/// Logs the generic wrong-parameters error, then the specific reason, then the cancellation
		/// line. It always returns true, so a check method can return its result directly as "this
		/// parameter is wrong".
		/// </summary>
		public bool WrongParameter(string textLine)
		{
			WriteErrorToLog(WRONG_PARAMETERS);
			WriteErrorToLog(textLine);
			WriteInfoToLog(SEPARATE_SYMBOLS + END_ERROR_INSTALLATION);
			return true;
		}
	}
}
