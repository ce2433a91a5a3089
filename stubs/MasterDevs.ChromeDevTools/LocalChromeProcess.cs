// Stand-in for MasterDevs.ChromeDevTools.LocalChromeProcess: a browser process this program started;
// disposing it ends the process, then runs the cleanup given (e.g. removing the profile folder).
using System;
using System.Diagnostics;

namespace MasterDevs.ChromeDevTools
{
    public class LocalChromeProcess : RemoteChromeProcess
    {
        private readonly Action disposeUserDirectory;

        public LocalChromeProcess(Uri remoteDebuggingUri, Action disposeUserDirectory, Process process)
            : base(remoteDebuggingUri)
        {
            this.disposeUserDirectory = disposeUserDirectory;
            Process = process;
        }

        public Process Process { get; set; }

        public override void Dispose()
        {
            base.Dispose();
            try
            {
                if (Process != null && !Process.HasExited)
                {
                    Process.Kill();
                    Process.WaitForExit();
                }
            }
            catch (InvalidOperationException)
            {
                // The process has already exited.
            }
            disposeUserDirectory?.Invoke();
        }
    }
}
