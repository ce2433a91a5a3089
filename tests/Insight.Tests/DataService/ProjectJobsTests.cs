using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DBCore;
using Newtonsoft.Json;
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
        public void CreatingAProjectStopsAtTheLicenceCheck()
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

                // The Admin site creates it through HtmlDataService.CreateProject: ProjectProvider asks for the names of the
                // admin objects first (GetAllObjects), under the licence.
                using (var web = new WebClient())
                {
                    web.Headers[HttpRequestHeader.ContentType] = "application/json";
                    var body = JsonConvert.SerializeObject(new { sessionId = session, project, dataConnectionInfo = data.Connection, stagingConnectionInfo = data.Connection, overrideIfExists = false },
                        IxbeDor.Insight.Common.JsonConverters.SerializerSettings.JsonSerializerSettings());
                    Assert.Throws<WebException>(() => web.UploadString(_service.Site.Url + "HtmlDataService.svc/CreateProject", body));
                }
                Assert.Matches("Your license is corrupted\\.(\\s+at [^\\n]*)*?\\s+at WcfDataService\\.Code\\.Projects\\.ProjectProvider\\.CreateOrUpdateProject", _service.Log);
            }
        }
    }

    /// <summary>
    /// The data service started on an admin database that already holds a project (its repository and data databases
    /// on MariaDB, made as the service makes a new project's): a project is saved by the service only under a licence.
    /// </summary>
    public sealed class StoredProjectSite : IDisposable
    {
        public StoredProjectSite()
        {
            ConnectionManager.CreateDBFromScript(Meta.Connection, Meta.Name, false, true);
            ConnectionManager.CreateDBFromScript(Data.Connection, Data.Name, false, false);
            // As the admin database's (Web.config): not enlisted in the ambient transaction Mono's WCF leaves.
            Project = new ProjectDefinition(Guid.NewGuid(), "project " + Meta.Name)
            {
                MetaConnection = new ConnectionInformation("MySql 5", "cn", Meta.ConnectionString + "AutoEnlist=false;"),
                DataConnection = new ConnectionInformation("MySql 5", "cn", Data.ConnectionString + "AutoEnlist=false;"),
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
                    // Its publish configuration as the service's project creation saves it (ProjectProvider.SetPublishConfiguration).
                    var configuration = repository.LoadOrCreateDocument<SolutionConfiguration>();
                    configuration.DataSource = new DocumentReference<DataSource>(new DataSource("DataDB", Project.DataConnection) { Id = Guid.NewGuid() });
                    repository.SaveDocument(configuration.DataSource.Document, new AdministratorUser());
                    repository.SaveDocument(configuration, new AdministratorUser());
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

    public class ProjectExportTests : IClassFixture<StoredProjectSite>
    {
        private readonly StoredProjectSite _site;

        public ProjectExportTests(StoredProjectSite site) => _site = site;

        [Fact]
        public void TheAdministratorExportsAStoredProjectWhoseImportStopsAtTheLicence()
        {
            var client = _site.Service.Client();
            // The updater made the admin database in this process, where Insight.Password is not set: its default.
            var token = new ComponentToken(client.Login(EApplicationType.Admin, "Administrator", "password"), _site.Project.Id);

            var path = client.ExportProject(token, false);

            // The export file: a zip of the project's document file.
            using (var zip = new System.IO.Compression.ZipArchive(System.IO.File.OpenRead(path)))
                Assert.Contains(zip.Entries, entry => entry.Name == "Project_" + _site.Project.Name + ".xml");

            // Importing it back: the export's documents are brought up to date (008's XML scripts read the stored
            // project's XML), then the names of the admin objects are asked for, which needs a licence.
            var id = client.StartImportProject(token, new ImportProjectOptions { ImportPath = path });
            var result = client.GetImportResult(token, id, true);
            for (var wait = 0; !result.IsFailed && !result.IsCompleted && wait < 60; wait++)
            {
                Thread.Sleep(1000);
                result = client.GetImportResult(token, id, true);
            }
            Assert.True(result.IsFailed);
            Assert.Contains("Your license is corrupted.", result.Messages);
        }
    }
}
