using System.IO;
using System.Xml.Linq;
using Xunit;

namespace Insight.Tests.CaptureService
{
    /// <summary>
    /// The install utility (037) in its silent mode: -silent -config:"file", the file holding the
    /// installation parameters; exit code and InstallUtility.log (beside the program) are its answer.
    /// </summary>
    public class InstallUtilityTests
    {
        [Fact]
        public void ASilentInstallThatCannotReachItsCaptureDatabaseFailsWithCode1AndLogsWhy()
        {
            using (var machine = new InstallMachine())
            {
                machine.Import(@"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x64]", @"""Installed""=dword:00000001");
                const string database = "Data Source=127.0.0.1;User Id=insight;Password=insight;Connect Timeout=2;Initial Catalog=";
                var config = Path.Combine(machine.Folder, "install.xml");
                new XElement("install",
                    new XElement("silent_upgrade", "false"),
                    new XElement("silent_admindbconnection", database + "InsightAdmin"),
                    new XElement("silent_datadbconnection", database + "InsightData"),
                    new XElement("silent_metadbconnection", database + "InsightMeta"),
                    new XElement("silent_kcdbconnection", database + "Capture"),
                    new XElement("silent_usessl", "false"),
                    new XElement("silent_websitename", "Default Web Site"),
                    new XElement("silent_port", "80"),
                    new XElement("silent_viewerauthenticationmode", "Insight"),
                    new XElement("silent_projectname", "Capture"),
                    new XElement("silent_insightlogin", "admin"),
                    new XElement("silent_insightpassword", "secret"),
                    new XElement("administrator_password", "secret"),
                    new XElement("silent_installpath", Path.Combine(machine.Folder, "Insight"))).Save(config);

                // The capture database is always connected to (MS SQL Server or Oracle; neither runs
                // here) and no Insight licence file is given: the run stops before its install steps.
                Assert.Equal(1, machine.Run("Galtarix.Analytics.Capture.Insight54.InstallUtility54.exe", "-silent -config:\"" + config + "\""));
                var log = File.ReadAllText(Path.Combine(machine.Folder, "app/InstallUtility.log"));
                Assert.DoesNotContain("Missing prerequisite", log);
                Assert.Contains("Invalid value of parameter \"silent_kcdbconnection\"", log);
                Assert.Contains("Invalid value of parameter \"insight_license_file\": \"\"", log);
                Assert.Contains("The installation has failed.", log);
                Assert.False(Directory.Exists(Path.Combine(machine.Folder, "Insight")));
            }
        }
    }
}
