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

                // Creating from the designer (HtmlDataService.CreateProject) and publishing (HtmlDataService.Publish, the
                // file processor's) need their sessions, whose login needs a licence.
                foreach (var application in new[] { EApplicationType.Designer, EApplicationType.FileProcessor })
                    Assert.Contains("licen", Assert.ThrowsAny<FaultException>(() => client.Login(application, "Administrator", DataServiceSite.Password)).Message, StringComparison.OrdinalIgnoreCase);
            }
        }

        [Fact]
        public void TheDashboardViewerLoginIsRefusedWithoutALicence()
        {
            // Dashboard data is read in a viewer session (036's DashboardProvider logs in as Viewer); the viewer's
            // login needs a licence, and the licence service here always refuses.
            var client = _service.Client();
            var refusal = Assert.ThrowsAny<FaultException>(() => client.Login(EApplicationType.Viewer, "Administrator", DataServiceSite.Password));
            Assert.Contains("licen", refusal.Message, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The data service with one project in its admin database (its repository and data databases on MariaDB),
    /// stored there before the service starts: a project's save through the service needs a licence.
    /// </summary>
    public sealed class StoredProjectSite : IDisposable
    {
        public StoredProjectSite()
        {
            ConnectionManager.CreateDBFromScript(Meta.Connection, Meta.Name, false, true);
            ConnectionManager.CreateDBFromScript(Data.Connection, Data.Name, false, false);
            Project = new ProjectDefinition(Guid.NewGuid(), "project " + Meta.Name)
            {
                MetaConnection = Meta.Connection,
                DataConnection = Data.Connection,
                FileParserRootDirectory = Meta.Name
            };
            Service = new DataServiceSite(admin =>
            {
                DBVersionUpdater.SimpleUpdateInsightBase(admin.Connection);
                using (var storage = new IxbeDor.Insight.Storage.Repository.InsightDirectDocumentStorage(admin.Connection))
                using (var repository = new IxbeDor.Insight.Storage.Repository.DirectDocumentStorage(Meta.Connection))
                {
                    storage.SaveDocument(Project, new AdministratorUser());
                    // As the service makes a new project's databases (ProjectProvider.UpdateMetaDb/UpdateDataDb).
                    DBVersionUpdater.SimpleUpdateRepositoryBase(Project.Id, Meta.Connection, new UpdaterContext(new AdministratorUser(), storage));
                    DBVersionUpdater.SimpleUpdateDeployBase(Project.Id, Data.Connection, new UpdaterContext(new AdministratorUser(), storage, repository));
                }
            });
        }

        public TestDatabase Meta { get; } = new TestDatabase();

        public TestDatabase Data { get; } = new TestDatabase();

        public ProjectDefinition Project { get; }

        public DataServiceSite Service { get; }

        public void Dispose()
        {
            Service.Dispose();
            Meta.Dispose();
            Data.Dispose();
        }
    }

    public class ProjectExportImportTests : IClassFixture<StoredProjectSite>
    {
        private readonly StoredProjectSite _site;

        public ProjectExportImportTests(StoredProjectSite site) => _site = site;

        /// <summary>
        /// Null once a project loaded from the admin database has its ProjectRootDirectory (PROJECTS holds no such column).
        /// </summary>
        private const string Pending = "StartImportProject stores the file under the project's root folder, which is null for a project loaded from the admin database (issue 9, notes 012.md h10g)";

        [Fact(Skip = Pending)]
        public void AnExportedProjectIsImportedBack()
        {
            var client = _site.Service.Client();
            // The updater made the admin database in this process, where Insight.Password is not set: its default.
            var session = client.Login(EApplicationType.Admin, "Administrator", "password");
            var token = new ComponentToken(session, _site.Project.Id);
            var path = client.ExportProject(token, false);
            Assert.True(System.IO.File.Exists(path));

            var operation = client.StartImportProject(token, new ImportProjectOptions { ImportPath = path, Overwrite = true });
            var result = client.GetImportResult(token, operation, true);
            for (var i = 0; i < 120 && !result.IsCompleted; i++)
            {
                Thread.Sleep(500);
                result = client.GetImportResult(token, operation, true);
            }
            Assert.True(result.IsCompleted);
            Assert.False(result.IsFailed, string.Join("; ", result.Messages));
        }
    }
}
