using System;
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
    }
}
