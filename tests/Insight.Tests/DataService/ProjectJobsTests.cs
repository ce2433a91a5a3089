using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.DataService;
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
        public void AnExportedProjectIsImportedBack()
        {
            var client = _service.Client();
            var session = client.Login(EApplicationType.Admin, "Administrator", DataServiceSite.Password);
            using (var meta = new TestDatabase())
            using (var data = new TestDatabase())
            {
                var token = new ComponentToken(session, CreateProject(client, session, meta, data).Id);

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

        [Fact]
        public void Debug()
        {
            try { _service.Client().Login(EApplicationType.Admin, "Administrator", DataServiceSite.Password); }
            finally { System.IO.File.WriteAllText("/tmp/h10g-site.log", _service.Site.Log + "\n" + _service.Site.Folder); }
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
}
