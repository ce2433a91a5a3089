using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DBCore;
using Xunit;

namespace Insight.Tests.DataService
{
    /// <summary>
    /// Project jobs of the data service over HTTP, as its own client (014's DataServiceProxy) asks for them:
    /// the project's databases on MariaDB.
    /// </summary>
    public class ProjectJobsTests : IClassFixture<DataServiceSite>
    {
        private readonly DataServiceSite _service;

        public ProjectJobsTests(DataServiceSite service) => _service = service;

        [Fact]
        public void CreatingAndPublishingAProjectIsRefusedWithoutALicence()
        {
            var client = _service.Client();
            var session = client.Login(EApplicationType.Admin, "Administrator", DataServiceSite.Password);
            using (var meta = new TestDatabase())
            using (var data = new TestDatabase())
            {
                // The administrator adds the project (its databases on MariaDB); the service saves admin objects only
                // under a licence (InsightServiceProvider.SaveObject: GetSession(sessionId, true)), and the licence
                // service here always refuses.
                var project = new ProjectDefinition(Guid.NewGuid(), "project " + meta.Name) { MetaConnection = meta.Connection, DataConnection = data.Connection };
                var refusal = Assert.ThrowsAny<FaultException>(() => client.SaveGlobalObject(session, project));
                Assert.Contains("licen", refusal.Message, StringComparison.OrdinalIgnoreCase);

                // Creating from the designer (HtmlDataService.CreateProject), publishing (HtmlDataService.Publish, the
                // file processor's) and reading dashboard data (036's DashboardProvider logs in as Viewer) need their
                // sessions, whose login needs a licence.
                foreach (var application in new[] { EApplicationType.Designer, EApplicationType.FileProcessor, EApplicationType.Viewer })
                    Assert.Contains("licen", Assert.ThrowsAny<FaultException>(() => client.Login(application, "Administrator", DataServiceSite.Password)).Message, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
