/*
 * Runs a hidden child process with both output streams redirected, logs what it writes and returns
 * its exit code. StartProcess only launches the process and leaves the streams to its caller,
 * while RunProcess drains them, waits for exit and reads ExitCode.
 */
using System.Diagnostics;
using log4net;

namespace Ixbedor.Insight.InstallManager.Common
{
    public class ProcessManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ProcessManager));

        public static int RunProcess(string path)
        {
            return RunProcess(path, string.Empty);
        }

        public static Process StartProcess(string path, string args)
        {
            var process = new Process
            {
                StartInfo =
                {
                    FileName = path,
                    Arguments = args,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            process.Start();
            return process;
        }

        public static int RunProcess(string path, string args)
        {
            _logger.Info("Run process " + path + " " + args);
            var process = StartProcess(path, args);
            // Standard output is read asynchronously while standard error is read to the end. This
            // way a child that fills one pipe while this code waits on the other cannot stall both
            // sides.
            var outputReading = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEnd();
            if (!string.IsNullOrEmpty(error))
            {
                _logger.Error("Standart Error Stream from the process:\n" + error);
            }
            var message = outputReading.Result;
            if (!string.IsNullOrEmpty(message))
            {
                _logger.Info("Standart Output Stream from the process:\n" + message);
            }
            // ExitCode is only available after the process has exited.
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
