using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Insight.Tests.CaptureService
{
    /// <summary>
    /// The machine of one installer run, in a temp folder: its own registry (MONO_REGISTRY_PATH,
    /// filled with the regedit stand-in), IIS configuration (MWA_APPLICATIONHOST_CONFIG, IIS 10
    /// with the web site "Default Web Site" on http port 80) and temp folder. A program of the
    /// test output runs under mono from a copy beside its own config, as it is run from the
    /// command line; its assemblies are found in the test output (MONO_PATH).
    /// </summary>
    public sealed class InstallMachine : IDisposable
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        public InstallMachine()
        {
            Folder = Path.Combine(Path.GetTempPath(), "install-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "temp"));
            Directory.CreateDirectory(Path.Combine(Folder, "app"));
            new XElement("configuration", new XElement("system.applicationHost",
                new XElement("applicationPools", new XElement("add", new XAttribute("name", "DefaultAppPool"), new XAttribute("managedRuntimeVersion", "v4.0"))),
                new XElement("sites", new XElement("site", new XAttribute("name", "Default Web Site"), new XAttribute("id", 1),
                    new XElement("application", new XAttribute("path", "/"), new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", Path.Combine(Folder, "wwwroot")))),
                    new XElement("bindings", new XElement("binding", new XAttribute("protocol", "http"), new XAttribute("bindingInformation", "*:80:")))))))
                .Save(Path.Combine(Folder, "applicationHost.config"));
            Import(@"[HKEY_LOCAL_MACHINE\Software\Microsoft\InetStp]", @"""MajorVersion""=dword:0000000a");
        }

        public string Folder { get; }

        /// <summary>Imports a key and its values ("name"="value" lines) into the registry.</summary>
        public void Import(params string[] lines)
        {
            var file = Path.Combine(Folder, "import.reg");
            File.WriteAllLines(file, new[] { "Windows Registry Editor Version 5.00", "" }.Concat(lines));
            Assert(Run(Path.Combine(Bin, "regedit.exe"), "/s \"" + file + "\"") == 0, "regedit failed");
        }

        /// <summary>Runs a program of the test output with these appSettings in its config; returns its exit code.</summary>
        public int Run(string program, string arguments, params string[] appSettings) => Run(program, arguments, null, appSettings);

        /// <summary>The same, with section in place of its config's own section of that name.</summary>
        public int Run(string program, string arguments, XElement section, params string[] appSettings)
        {
            var exe = Path.Combine(Folder, "app", program);
            File.Copy(Path.Combine(Bin, program), exe, true);
            var config = XDocument.Load(Path.Combine(Bin, program + ".config"));
            for (var i = 0; i < appSettings.Length; i += 2)
                config.Root.Element("appSettings").Elements("add").Where(e => (string)e.Attribute("key") == appSettings[i]).Remove();
            for (var i = 0; i < appSettings.Length; i += 2)
                config.Root.Element("appSettings").Add(new XElement("add", new XAttribute("key", appSettings[i]), new XAttribute("value", appSettings[i + 1])));
            if (section != null)
                config.Root.Element(section.Name).ReplaceWith(section);
            config.Save(exe + ".config");
            return Run(exe, arguments);
        }

        private int Run(string exe, string arguments)
        {
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Folder };
            start.EnvironmentVariables["MONO_PATH"] = Bin;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            start.EnvironmentVariables["MWA_APPLICATIONHOST_CONFIG"] = Path.Combine(Folder, "applicationHost.config");
            start.EnvironmentVariables["TMPDIR"] = Path.Combine(Folder, "temp");
            start.EnvironmentVariables["PATH"] = Bin + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(start))
            {
                process.BeginOutputReadLine();
                Assert(process.WaitForExit(120000), exe + " did not end");
                return process.ExitCode;
            }
        }

        private static void Assert(bool condition, string message)
        {
            if (!condition)
                throw new InvalidOperationException(message);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
