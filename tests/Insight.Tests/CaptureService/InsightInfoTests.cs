using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt;
using Insight.Tests.DataService;
using IxbeDor.Insight.DBCore;
using Xunit;

namespace Insight.Tests.CaptureService
{
    /// <summary>
    /// The install utility (037) asks the started data service about Insight as its wizard and fix installation do
    /// (InsightInfo, through its own DataServiceExt proxy on http://localhost:port/WcfDataService/DataServiceExt.svc).
    /// </summary>
    public class InsightInfoTests : IClassFixture<StoredProjectSite>
    {
        private readonly StoredProjectSite _site;

        public InsightInfoTests(StoredProjectSite site) => _site = site;

        [Fact]
        public void TheUtilityFindsInsightListsTheProjectsOfTheAdminAndReadsAProjectsConnections()
        {
            // InsightInfo is the program's own (internal) class.
            var type = typeof(ProjectDefinition).Assembly.GetType("Galtarix.Analytics.Capture.Insight54.InstallUtility54.InsightInfo");
            var info = Activator.CreateInstance(type, "http", new Uri(_site.Service.Site.Url).Port.ToString());

            // Its probe logs in with an empty login: the service answers (a refusal), so Insight exists.
            Assert.Equal("Exists", type.GetMethod("InsightServiceExists").Invoke(info, null).ToString());
            // It logs in as the Admin application (no licence needed); the updater made the admin database in the test, so
            // the administrator's default password.
            var projects = (ProjectDefinition[])type.GetMethod("GetProjects").Invoke(info, new object[] { "Administrator", "password" });
            var stored = Assert.Single(projects, project => project.Id == _site.Project.Id.ToString() && project.Name == _site.Project.Name);
            // The wizard fills its database settings from the project's connections (the service sends the meta database's).
            Assert.Equal(_site.Project.MetaConnection.ConnectionString, stored.MetaConnection.ConnectionString);

            // The fix installation reads the project's two connections so (ProcessorFix.GetProjectConnInfo), encrypted.
            var definition = (ProjectDef)type.GetMethod("GetProjectDef").Invoke(info, new object[] { "Administrator", "password", _site.Project.Name });
            Assert.Equal(_site.Project.MetaConnection.ConnectionString, CryptoManager.Decrypt(definition.MetaConnection.ConnectionString));
            Assert.Equal(_site.Project.DataConnection.ConnectionString, CryptoManager.Decrypt(definition.DataConnection.ConnectionString));
        }

        [Fact]
        public void ASilentFixInstallationReadsTheInstalledVersionFromTheDataDatabaseAndGoesOnToItsImport()
        {
            // The data database's version row, as the capture install's database step keeps it (there on MS SQL/Oracle).
            TestDatabase.Execute("CREATE TABLE Info (Version VARCHAR(50), __IsValidValue TINYINT, Time DATETIME)", _site.Data.ConnectionString);
            TestDatabase.Execute("INSERT INTO Info (Version, __IsValidValue) VALUES ('3.0.0.0', 1)", _site.Data.ConnectionString);
            using (var machine = new InstallMachine())
            {
                // The installed Insight: its folder in the registry; its data service an IIS application whose Web.config
                // names the protocol and port of the site (the fix asks the service there).
                var insight = Path.Combine(machine.Folder, "Insight");
                Directory.CreateDirectory(Path.Combine(insight, "WcfDataService"));
                new XElement("configuration", new XElement("appSettings", new XElement("add", new XAttribute("key", "Insight.DataFileProcessor.DataFileProcessorServiceUrl"),
                    new XAttribute("value", "http://127.0.0.1:" + new Uri(_site.Service.Site.Url).Port + "/DataFileProcessorService/DataService.svc")))).Save(Path.Combine(insight, "WcfDataService/Web.config"));
                var iis = XDocument.Load(Path.Combine(machine.Folder, "applicationHost.config"));
                iis.Descendants("site").Single().Add(new XElement("application", new XAttribute("path", "/WcfDataService"),
                    new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", Path.Combine(insight, "WcfDataService")))));
                iis.Save(Path.Combine(machine.Folder, "applicationHost.config"));
                machine.Import(@"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\10.0\VC\VCRedist\x64]", @"""Installed""=dword:00000001");
                machine.Import(@"[HKEY_LOCAL_MACHINE\SOFTWARE\Ixbedor\Insight 5.4.0\InstallManager]", "\"InstallDirectory\"=\"" + insight + "\"");
                // The fix package: its project file in Bin; its config the versions it applies to (without 2.0.0.0, the
                // version an unread Info table leaves) and the project it imports.
                Directory.CreateDirectory(Path.Combine(machine.Folder, "app/Bin"));
                File.WriteAllText(Path.Combine(machine.Folder, "app/Bin/Fix.zip"), "");
                var fix = XElement.Parse(@"<FixInstallationConfigSection><AppliedVersion min=""3.0.0.0"" max=""3.0.9.9"" />
                    <ImportProjects><add zipFileName=""Fix.zip"" projectVersion=""3.0.1.0"" /></ImportProjects></FixInstallationConfigSection>");
                var config = Path.Combine(machine.Folder, "install.xml");
                new XElement("install", new XElement("silent_projectname", _site.Project.Name),
                    new XElement("silent_insightlogin", "Administrator"), new XElement("silent_insightpassword", "password")).Save(config);

                var code = machine.Run("Galtarix.Analytics.Capture.Insight54.InstallUtility54.exe", "-silent -config:\"" + config + "\"", fix, "PatchMode", "1");
                // The working folder the failed import leaves (the fix removes it only after a successful run).
                Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Galtarix", "Galtarix.Analytics.Capture.Insight54.InstallUtility54"), true);

                var log = File.ReadAllText(Path.Combine(machine.Folder, "app/InstallUtility.log"));
                Assert.DoesNotContain("This fix does not apply to the installed version.", log);
                Assert.Contains("Task \"Set the data service time-out for the update\" started.", log);
                // The import runs the installed Insight's ImportExport program, which is not here.
                Assert.Contains("Task \"Import the project Fix.zip\" started.", log);
                Assert.NotEqual(0, code);
            }
        }
    }
}
