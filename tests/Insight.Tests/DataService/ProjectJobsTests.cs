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

        /// <summary>
        /// The administrator adds a project whose repository and data databases are on MariaDB, and the
        /// service updates them as it updates a project.
        /// </summary>
        private ProjectDefinition CreateProject(DataServiceProxy client, Guid session, TestDatabase meta, TestDatabase data)
        {
            ConnectionManager.CreateDBFromScript(meta.Connection, meta.Name, false, true);
            ConnectionManager.CreateDBFromScript(data.Connection, data.Name, false, false);
            var project = new ProjectDefinition(Guid.NewGuid(), "project " + meta.Name)
            {
                MetaConnection = meta.Connection,
                DataConnection = data.Connection,
                ProjectRootDirectory = meta.Name,
                FileParserRootDirectory = meta.Name
            };
            client.SaveGlobalObject(session, project);
            client.Update(new ComponentToken(session, project.Id));
            return project;
        }

        [Fact]
        public void AProjectIsCreatedOnMariaDbAndItsPublishingIsRefusedWithoutALicence()
        {
            var client = _service.Client();
            var session = client.Login(EApplicationType.Admin, "Administrator", DataServiceSite.Password);
            using (var meta = new TestDatabase())
            using (var data = new TestDatabase())
            {
                var project = CreateProject(client, session, meta, data);

                Assert.Contains(client.GetObjects(session, typeof(ProjectDefinition), null), p => p.Id == project.Id);
                Assert.Equal(DBVersion.GetVersionByType(EDBType.RepositoryDb), DBVersion.GetCurrentVersion(meta.Connection));
                // Publishing is the designer's (and the file processor's) job; their login needs a licence, and
                // the licence service here always refuses.
                Assert.ThrowsAny<FaultException>(() => client.Login(EApplicationType.Designer, "Administrator", DataServiceSite.Password));
                Assert.ThrowsAny<FaultException>(() => client.Login(EApplicationType.FileProcessor, "Administrator", DataServiceSite.Password));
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
                ProjectRootDirectory = Meta.Name,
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

        [Fact]
        public void AnExportedProjectIsImportedBack()
        {
            var client = _site.Service.Client();
            // The updater made the admin database in this process, where Insight.Password is not set: its default.
            var session = client.Login(EApplicationType.Admin, "Administrator", "password");
            var token = new ComponentToken(session, _site.Project.Id);
            try
            {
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
            catch (FaultException<ExceptionDetail> e) { System.IO.File.WriteAllText("/tmp/h10g-fault.txt", e.Detail.Type + "\n" + e.Detail.StackTrace + "\n" + e.Detail.InnerException); throw; }
        }
    }
}
