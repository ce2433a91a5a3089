using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Insight.Tests
{
    /// <summary>
    /// A Windows service of the test output started as it is started here: mono-service --no-daemon
    /// on a copy of its exe in a temp folder, beside its config with these appSettings; its
    /// assemblies are found in the test output (MONO_PATH). Ready once its port takes connections;
    /// disposing sends SIGTERM (mono-service then calls OnStop) and removes the folder.
    /// </summary>
    public sealed class MonoService : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public MonoService(string program, int port, params string[] appSettings)
        {
            Folder = Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File.Copy(Path.Combine(Bin, program), Path.Combine(Folder, program));
            var config = XDocument.Load(Path.Combine(Bin, program + ".config"));
            var settings = config.Root.Element("appSettings");
            for (var i = 0; i < appSettings.Length; i += 2)
            {
                settings.Elements("add").Where(e => (string)e.Attribute("key") == appSettings[i]).Remove();
                settings.Add(new XElement("add", new XAttribute("key", appSettings[i]), new XAttribute("value", appSettings[i + 1])));
            }
            config.Save(Path.Combine(Folder, program + ".config"));

            var start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Folder + "/service.lock -d:" + Folder + " " + program)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["MONO_PATH"] = Bin;
            _process = Process.Start(start);
            _process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            for (var deadline = DateTime.Now.AddSeconds(60); !Listens(port); Thread.Sleep(200))
            {
                if (_process.HasExited || DateTime.Now > deadline)
                    throw new InvalidOperationException(program + " does not listen on port " + port + ":\n" + Output);
            }
        }

        public string Folder { get; }

        /// <summary>What the service wrote to stdout and stderr (its log).</summary>
        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        private static bool Listens(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
                if (!_process.WaitForExit(30000))
                    _process.Kill();
            }
            Directory.Delete(Folder, true);
        }
    }
}
