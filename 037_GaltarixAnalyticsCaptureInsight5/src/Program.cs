/*
 * Entry point of the installer. Given exactly a silent switch and a config switch, it attaches to
 * the parent console and runs a fix or a major install processor, chosen by the PatchMode app
 * setting, then exits with that processor's result. With any other arguments it opens the matching
 * Windows Forms installer. Processor log output reaches the console through WriteInstallLog.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Galtarix.Analytics.Capture.Insight54.InstallUtility54.Properties;
using System.Configuration;
using System.Runtime.InteropServices;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
    static class Program
    {
        /// <summary>
        /// Win32 value that tells AttachConsole to use the console of the parent process.
        /// </summary>
        private const uint ATTACH_PARENT_PROCESS = 0xFFFFFFFF;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // It is neccessary to configure because Logger is referenced in some 3d-party libraries
            log4net.Config.XmlConfigurator.Configure();
            IxbeDor.Insight.Common.GlobalServiceProvider.RegisterService<IxbeDor.Insight.Common.ISettingsManager>(new IxbeDor.Insight.Common.FileConfigurationSettingsManager());
            // Both switches may start with - or / in any case; \b requires the word to end there,
            // so "/silentx" is rejected while "/config:..." matches.
            if (args.Length == 2 && Regex.IsMatch(args[0], @"[-/]silent\b", RegexOptions.IgnoreCase)
                && Regex.IsMatch(args[1], @"[-/]config\b", RegexOptions.IgnoreCase))
            {
                // A Windows Forms process has no console of its own; attaching lets Console output
                // reach the command prompt that started it.
                AttachConsole(ATTACH_PARENT_PROCESS);

                Console.WriteLine("");
                Logger.LogMessage_Console(Resources.InfoMsgSetupStart);
                Console.WriteLine("");

                int ret = -1;
                try
                {
                    // Drops the first eight characters, the length of "/config:", so
                    // /config:"C:\setup.config" becomes C:\setup.config once the quotes are
                    // trimmed.
                    string configFile = args[1].Substring(8);
                    configFile = configFile.Trim('"');

                    // To check if this is a fix installation

                    int patchMode = 0;
                    // PatchMode comes from this program's own config, not the silent config file;
                    // only the value 1 selects a fix, and a missing or unparsable value means
                    // major.
                    if (int.TryParse(ConfigurationManager.AppSettings["PatchMode"], out patchMode) && patchMode == 1)
                    {//fix

                        ProcessorFix oFixProcessor = new ProcessorFix(new WriteInstallLogDelegate(WriteInstallLog), configFile);
                        ret = oFixProcessor.Process(false);
                    }
                    else
                    {//major
                        ProcessorMajor oMajorProcessor = new ProcessorMajor(new WriteInstallLogDelegate(WriteInstallLog), configFile);
                        ret = oMajorProcessor.Process(false);
                    }
                }
                catch (Exception ex)
                {
                    // The exception's HResult becomes the process exit code.
                    ret = ex.HResult;
                    Logger.LogMessage_Console(ex.Message);
                    Logger.LogMessage_Debug(ex.StackTrace);
                }
                Console.WriteLine("");
                Logger.LogMessage_Console((ret == 0) ? Resources.InfoMsgSetupFinish : Resources.InfoMsgSetupFinishFailed);
                Console.WriteLine("");
                Console.WriteLine(string.Format(Resources.InfoMsgLogFile, Logger.LogFilePath));

                // The exit code tells the calling script whether setup succeeded.
                Environment.Exit(ret);
                FreeConsole();
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                int patchMode = 0;
                // The same PatchMode rule chooses between the fix form and the main form.
                if (int.TryParse(ConfigurationManager.AppSettings["PatchMode"], out patchMode) && patchMode == 1)
                    Application.Run(new frmInstallFix());
                else
                    Application.Run(new frmMain());
            }
        }

        /// <summary>
        /// Target of the delegate handed to the processors, sending each install message to the
        /// console log.
        /// </summary>
        private static void WriteInstallLog(string strMsg)
        {
            Logger.LogMessage_Console(strMsg);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(uint dwProcessId);
        [DllImport("kernel32.dll")]
        private static extern bool FreeConsole();
    }
}
