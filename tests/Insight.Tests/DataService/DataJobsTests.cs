using System;
using System.Net;
using System.ServiceModel;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DBCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Insight.Tests.DataService
{
    /// <summary>
    /// The data service's jobs as the Admin application runs them over HTTP, logged in as the sites log in (014's
    /// DataServiceProxy), on an admin database that holds a project: the Admin site's calls go to HtmlDataService in JSON
    /// (036's serviceHandler passes their body of named arguments on), documents go through the proxy (SOAP).
    /// </summary>
    public class DataJobsTests : IClassFixture<StoredProjectSite>
    {
        private readonly StoredProjectSite _site;

        public DataJobsTests(StoredProjectSite site) => _site = site;

        /// <summary>The Admin application's session; the updater made the admin database in the test, so its default password.</summary>
        private Guid Login(DataServiceProxy client) => client.Login(EApplicationType.Admin, "Administrator", "password");

        /// <summary>An HtmlDataService operation as the Admin site calls it: its answer, or the WebException of a refusal.</summary>
        private string Html(string operation, object arguments)
        {
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                return web.UploadString(_site.Service.Site.Url + "HtmlDataService.svc/" + operation,
                    JsonConvert.SerializeObject(arguments, IxbeDor.Insight.Common.JsonConverters.SerializerSettings.JsonSerializerSettings()));
            }
        }

        [Fact]
        public void TheAdminsLicenceFileIsRefusedByItsSignatureCheck()
        {
            var token = new ComponentToken(Login(_site.Service.Client()), Guid.Empty);

            // A made-up licence file: the licence manager (InstallLicense) verifies its signature, refuses it and saves nothing.
            Assert.Throws<WebException>(() => Html("SaveLicense", new { token, license = new byte[] { 1, 2, 3, 4 } }));
            Assert.Matches("Your license is corrupted\\.\\s+at IxbeDor\\.Insight\\.DataDefs\\.LicenseManagement\\.InsightLicenseManager\\.InstallLicense", _site.Service.Log);
            Assert.Equal("[]", Html("GetLicenses", new { token }));
        }

        [Fact]
        public void TheAdminBrowsesTheTablesOfADataSource()
        {
            var token = new ComponentToken(Login(_site.Service.Client()), Guid.Empty);
            using (var data = new TestDatabase())
            {
                TestDatabase.Execute("CREATE TABLE Orders (Id INT PRIMARY KEY, Customer VARCHAR(40))", data.ConnectionString);

                // TestConnection answers no error text for a data source it reaches.
                Assert.Equal("null", Html("TestConnection", new { token, connection = data.Connection }));
                Assert.Contains(data.Name + ".Orders", Html("GetTableNames", new { token, connectionInfo = data.Connection, schemas = new[] { data.Name }, tableMask = "%" }));
                var fields = Html("GetTableFields", new { token, connection = data.Connection, table = "Orders", id = Guid.Empty });
                Assert.Contains("\"Id\":\"Id\"", fields);
                Assert.Contains("\"Id\":\"Customer\"", fields);
            }
        }

        [Fact]
        public void TheAdminSavesListsAndDeletesADocumentThroughTheProxy()
        {
            var client = _site.Service.Client();
            var token = new ComponentToken(Login(client), _site.Project.Id);
            // A derived metric as the service's forecast builder makes one (ForecastDocumentBuilder): a name and a result format.
            var document = new DerivedMetric { Id = Guid.NewGuid(), Name = "orders", ResultFormat = new InsightObjectReference<Format>(Guid.Empty, "Number") };

            client.SaveDocument(token, document);

            Assert.Contains(client.GetDescriptorsByCategoryies(token, new[] { "MetricDerived" }), descriptor => descriptor.Id == document.Id && descriptor.Name == "orders");
            Assert.Equal("orders", client.LoadDocument(token, document.Id, "MetricDerived").Name);

            // A delete as 014's RemoteDocumentStorage sends it (035's DeleteDocumentNew): list and load no longer find the document.
            ProxyFactory.CreateClientChannel<IComponentDataService>(_site.Service.Site.Url + "DataService.svc").DeleteDocumentNew(token, document.Id);
            Assert.DoesNotContain(client.GetDescriptorsByCategoryies(token, new[] { "MetricDerived" }), descriptor => descriptor.Id == document.Id);
            Assert.Contains("does not exists", Assert.Throws<FaultException<ExceptionDetail>>(() => client.LoadDocument(token, document.Id, "MetricDerived")).Message);
        }

        [Fact]
        public void TheAdminSiteReadsItsModel()
        {
            // As the Admin site asks for it after its login: the admin objects (the stored project among them) and no verified licence.
            var model = JObject.Parse(Html("GetModel", new { sessionId = Login(_site.Service.Client()), applicationType = EApplicationType.Admin, tenantId = (string)null }));
            Assert.Contains(model["Data"]["Projects"], project => (string)project["Name"] == _site.Project.Name);
            Assert.Equal("EMailNotificationsSettings", (string)model["Data"]["EMailSettings"]["Name"]);
            Assert.Equal("NodeOptimizationPlan", (string)model["Data"]["NodeOptimizationPlan"]["Name"]);
            Assert.False((bool)model["License"]["Verified"]);
        }

        [Fact]
        public void TheInstallManagerReadsTheTenantModeFromInsightApi()
        {
            // 017's install step asks so (InstallProgress, through 032's InsightApiClient).
            Assert.False(new InsightApiClient(_site.Service.Site.Url + "InsightApi.svc").IsMultiTenantMode());
        }

        [Fact]
        public void DataServiceExtDescribesTheProjectsOfTheAdmin()
        {
            // Its contract (014's IDataServiceExt) through 014's channel factory.
            var client = ProxyFactory.CreateClientChannel<WcfDataService.IDataServiceExt>(_site.Service.Site.Url + "DataServiceExt.svc");
            Assert.Contains(client.GetProjectsDescriptions(Login(_site.Service.Client())), project => project.ProjectId == _site.Project.Id && project.ProjectName == _site.Project.Name);
        }

        [Fact]
        public void DataServiceExtAnswersTheConnectionsOfAStoredProject()
        {
            // As 037's fix installation asks for them: the meta database's and the data source's of its publish configuration.
            var client = ProxyFactory.CreateClientChannel<WcfDataService.IDataServiceExt>(_site.Service.Site.Url + "DataServiceExt.svc");
            var definition = client.GetProjectDefinition(Login(_site.Service.Client()), _site.Project.Id);
            Assert.Equal(_site.Project.MetaConnection.ConnectionString, CryptoManager.Decrypt(definition.MetaConnection.ConnectionString));
            Assert.Equal(_site.Project.DataConnection.ConnectionString, CryptoManager.Decrypt(definition.DataConnection.ConnectionString));
        }

        [Fact]
        public void AMapZoomsToATallNarrowAreaByItsHeight()
        {
            // As the geo provider zooms a map of 512 x 512 pixels to its data (MapZoomHelper): an area one degree wide,
            // from 40 degrees south to 40 degrees north, spans a quarter of the map's height, so its height decides.
            Assert.Equal(3, WcfDataService.Code.MapZoomHelper.GetZoom(
                new IxbeDor.Insight.DataDefs.SpatialTypes.GeometryPoint(512, 512), new IxbeDor.Insight.DataDefs.SpatialTypes.GeometryRect(0, -40, 1, 40)));
        }

        [Fact]
        public void AMetricGroupTakesTheIntervalOfItsDailyMetric()
        {
            // As the project model lists a project's metric groups (DocumentDataProvider.GetMetricGroups): a group of one
            // metric stored by day is calculated by day.
            using (var meta = new TestDatabase())
            using (var storage = new IxbeDor.Insight.Storage.Repository.DirectDocumentStorage(meta.Connection))
            {
                ConnectionManager.CreateDBFromScript(meta.Connection, meta.Name, false, true);
                var user = new AdministratorUser();
                var metric = new StandardMetric { Id = Guid.NewGuid(), Name = "Daily", ResultFormat = new InsightObjectReference<Format>(Guid.NewGuid(), "Number"),
                    StorageSettings = new DocumentStorageSettings { Granulation = { InitialInterval = ETimeInterval.Day1 } } };
                var group = new IxbeDor.Insight.DataDefs.MetricGroup.MetricGroupDocument { Id = Guid.NewGuid(), Name = "Group" };
                group.Metrics.Add(new IxbeDor.Insight.DataDefs.Components.MetricSeries { Metric = new DocumentReference<Metric>(metric.Id, metric.Name) });
                storage.SaveDocument(metric, user);
                storage.SaveDocument(group, user);
                var groups = WcfDataService.Code.DocumentDataProvider.GetMetricGroups(new IxbeDor.Insight.DataDefs.Project.ProjectStorageHolder(storage, _site.Project), user);
                Assert.Equal(ETimeInterval.Day1, Assert.Single(groups).CalculationInterval.IntervalType);
            }
        }

        [Fact]
        public void AStageWhoseStepPassesFailsAndPassesAgainStaysMixed()
        {
            // As a test run merges the steps it receives (TestRun.ProcessStep): the main query passes, fails, then passes again.
            var results = new WcfDataService.Code.Testing.TestSimpleResults();
            results.StartTest(false, "Record");
            foreach (var error in new[] { null, new Exception("failed"), null })
                results.TestStepPased(new TestStepPassed(new TestQueryExecutionArgs("query", error, "SELECT 1", null, ETestResult.Passed, 0)), false);
            Assert.Equal(TestStepState.errorMessage, results.TestStages["ExecutingMainQuery"].State);
        }

        [Fact]
        public void TheDataProcessingServiceIsDisposedWithTheServiceWhenNoMasterNodeWasMade()
        {
            // As ServiceProvider.Dispose ends its components before it stops its timer.
            var type = typeof(WcfDataService.Code.DocumentDataProvider).Assembly.GetType("WcfDataService.Code.DataProcessingService");
            var service = (IDisposable)Activator.CreateInstance(type, new object[] { null });
            service.Dispose();
        }
    }
}
