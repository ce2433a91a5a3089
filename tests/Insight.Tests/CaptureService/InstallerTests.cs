/*
 * Runs the listener's installer in a fresh InstallMachine and checks its exit code, its
 * install.log and the files it leaves. Install puts SilentInstall=true and a log path ahead of
 * each test's own key/value pairs, and Run writes them all into the copied Installer.exe.config.
 * Installed registers an earlier 2.1 listener under the uninstall registry key, so a later run is
 * an update rather than a fresh install.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Insight.Tests.CaptureService
{
    /// <summary>
    /// The listener's installer (038) run silently (SilentInstall=true in Installer.exe.config), as
    /// it is run from the command line; its exit code and log are its answer.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each fact, so every test gets its own registry,
        /// IIS file and folders.
        /// </summary>
        private readonly InstallMachine _machine = new InstallMachine();

        public void Dispose() => _machine.Dispose();

        private string Target => Path.Combine(_machine.Folder, "target");

        /// <summary>
        /// The file is read again on each use, so an assertion always sees the log as the finished
        /// run left it.
        /// </summary>
        private string Log => File.ReadAllText(Path.Combine(_machine.Folder, "install.log"));

        /// <summary>
        /// Settings are key/value pairs in order, and the test's pairs follow the silent flag and
        /// the log path.
        /// </summary>
        private int Install(params string[] settings) =>
            _machine.Run("Installer.exe", "", new[] { "SilentInstall", "true", "LogFilePath", Path.Combine(_machine.Folder, "install.log") }.Concat(settings).ToArray());

        /// <summary>The listener 2.1 installed in Target, registered as the installer registers it (on webSite).</summary>
        private void Installed(string webSite = "Default Web Site")
        {
            Directory.CreateDirectory(Target);
            File.Copy(Path.Combine(ListenerTests.Root, "039_PADService/Web/web.config"), Path.Combine(Target, "web.config"));
            // The uninstall entry points at Target, with version 2.1 and the given web site. The
            // copied listener web.config gives an update a file to back up as web.config.old.
            _machine.Import(@"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\DORVOLIN Web Agent]",
                "\"InstallLocation\"=\"" + Target + "\"", "\"DisplayVersion\"=\"2.1\"", "\"WebSite\"=\"" + webSite + "\"");
        }

        [Fact]
        public void ALicenceServerThatRefusesStopsTheInstallWithCode3()
        {
            Installed();
            Assert.Equal(3, Install("LicenseServers", "127.0.0.1:27000"));
            Assert.Contains("Connection to \"127.0.0.1\" license server has failed (The licence server 127.0.0.1:27000 refused", Log);
            // No web.config.old means the refusal stopped the run before the backup that the
            // update test below finds.
            Assert.False(File.Exists(Path.Combine(Target, "web.config.old")));
        }

        /// <summary>
        /// No instance is registered, so every fresh-install setting is passed. Connect Timeout=2
        /// keeps the failing MS SQL connection test to about two seconds.
        /// </summary>
        private int FreshInstall(string webSite) =>
            Install("InstallDirectory", Target, "HTTPS", "false", "WebSites", webSite, "Login", "capture", "Password", "secret",
                "MasterDBConnectionString", "Data Source=127.0.0.1;Initial Catalog=padstage;User Id=pad;Password=pad;Connect Timeout=2;", "MasterDBName", "MS SQL Server", "MasterDBProviderName", "sql");

        [Fact]
        public void AFreshInstallStopsAtTheConnectionTestOfTheStageDatabaseWithCode4()
        {
            // The installer tests MS SQL Server or Oracle databases only; neither runs here.
            Assert.Equal(4, FreshInstall("Default Web Site"));
            Assert.Contains("Connection to \"Master\" has failed", Log);
            // The install folder is not created when the database test fails.
            Assert.False(Directory.Exists(Target));
        }

        [Fact]
        public void AFreshInstallWithAWindowsLoginStopsAtTheConnectionTestOfTheStageDatabaseWithCode4()
        {
            // Integrated security: no password, and no ';' after the last value.
            Assert.Equal(4, Install("InstallDirectory", Target, "HTTPS", "false", "WebSites", "Default Web Site", "Login", "capture", "Password", "secret",
                "MasterDBConnectionString", "Data Source=127.0.0.1;Initial Catalog=padstage;Integrated Security=true;Connect Timeout=2", "MasterDBName", "MS SQL Server", "MasterDBProviderName", "sql"));
            Assert.Contains("Connection to \"Master\" has failed", Log);
        }

        [Fact]
        public void AWebSiteThatIisLacksStopsTheInstallWithCode3BeforeTheDatabaseTest()
        {
            Assert.Equal(3, FreshInstall("No Such Site"));
            Assert.Contains("Website \"No Such Site\" does not exist in IIS.", Log);
            // The web site is checked before the database, so no connection is tried.
            Assert.DoesNotContain("Connection to \"Master\"", Log);
        }

        [Fact]
        public void AnUpdateWithoutLicenceServerBacksUpItsSettingsThenFailsToStartTheWindowsUninstallBatchWithCode5()
        {
            Installed();
            // Only the silent flag and the log path are set, and the update works from the
            // registered instance.
            Assert.Equal(5, Install());
            Assert.Contains("No license servers configured", Log);
            Assert.Equal(File.ReadAllText(Path.Combine(Target, "web.config")), File.ReadAllText(Path.Combine(Target, "web.config.old")));
            // The batch is written to the machine's temp folder (TMPDIR) before starting it fails,
            // and the comparison ignores case.
            Assert.Contains("del /F /Q \"" + Target + "/web.config\"", File.ReadAllText(Path.Combine(_machine.Folder, "temp/Uninstall.bat")), StringComparison.OrdinalIgnoreCase);
            Assert.Contains("Installation failed.", Log);
        }

        [Fact]
        public void AnUpdateOfAnInstanceOnNoWebSiteWithNoWebSitesSettingStopsWithCode3()
        {
            // WebSite is registered as an empty string, and no WebSites setting is given.
            Installed("");
            Assert.Equal(3, Install());
            Assert.Contains("The following parameter for installation is empty: \"WebSites\".", Log);
        }
    }
}
