using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using Newtonsoft.Json;
using Xunit;

namespace Insight.Tests.DataService
{
    /// <summary>
    /// The data service's jobs as its clients run them over HTTP. Every application that runs these jobs
    /// logs in only under a licence, and the licence service here (stubs/) refuses every licence, so each
    /// job is refused at its login ("Your license is corrupted.") and its operation without such a session.
    /// The Admin application, which logs in without a licence, is not among the types these operations allow.
    /// </summary>
    public class DataJobsTests : IClassFixture<DataServiceSite>
    {
        private readonly DataServiceSite _service;

        public DataJobsTests(DataServiceSite service) => _service = service;

        /// <summary>The application's login is refused by the licence check, not by the password.</summary>
        private void AssertLicenceRefused(EApplicationType application)
        {
            var refused = Assert.Throws<FaultException<LicenseException>>(() => _service.Client().Login(application, "Administrator", DataServiceSite.Password));
            Assert.Equal(LicenseException.CorruptedLicenseMessage, refused.Message);
        }

        /// <summary>An HtmlDataService operation as the web clients call it (036's serviceHandler passes their JSON
        /// body of named arguments on), with the session no licensed login gave: refused as an unknown session.</summary>
        private void AssertHtmlRefused(string operation, object arguments)
        {
            var settings = IxbeDor.Insight.Common.JsonConverters.SerializerSettings.JsonSerializerSettings();
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                var body = JsonConvert.SerializeObject(arguments, settings);
                var refused = Assert.Throws<WebException>(() => web.UploadString(_service.Site.Url + "HtmlDataService.svc/" + operation, body));
                Assert.Contains("UnknownSessionException", new StreamReader(refused.Response.GetResponseStream()).ReadToEnd());
            }
        }

        /// <summary>A DataService (SOAP) operation as 014's client calls it, with that session: refused as expired.</summary>
        private static void AssertSoapRefused(Action operation) =>
            Assert.Contains("Session expired", Assert.ThrowsAny<FaultException>(operation).Message);

        private static ComponentToken NoSession => new ComponentToken(Guid.NewGuid(), Guid.NewGuid());

        [Fact]
        public void BrowsingADataSourceIsRefusedWithoutALicence()
        {
            AssertLicenceRefused(EApplicationType.AdminServer);
            using (var data = new TestDatabase())
            {
                AssertHtmlRefused("TestConnection", new { token = NoSession, connection = data.Connection });
                AssertHtmlRefused("GetTableNames", new { token = NoSession, connectionInfo = data.Connection, schemas = new string[0], tableMask = "%" });
                AssertHtmlRefused("GetTableFields", new { token = NoSession, connection = data.Connection, table = "Users", id = Guid.Empty });
                AssertHtmlRefused("GetTableRecords", new { token = NoSession, connectionInfo = data.Connection, schemas = new string[0], tableMask = "%" });
            }
        }

        [Fact]
        public void SavingLoadingListingAndDeletingADocumentIsRefusedWithoutALicence()
        {
            AssertLicenceRefused(EApplicationType.Studio);
            var client = _service.Client();
            var document = new RecordDocument { Id = Guid.NewGuid(), Name = "jobs" };
            // Sent as DocumentBase, so the JSON names its type ("$type") as the web client's does.
            AssertHtmlRefused("SaveDocument", new { token = NoSession, document = (DocumentBase)document });
            AssertSoapRefused(() => client.LoadDocument(NoSession, document.Id, "Record"));
            AssertSoapRefused(() => client.GetDescriptorsByCategoryies(NoSession, new[] { "Record" }));
            AssertHtmlRefused("DeleteDocument", new { token = NoSession, documentId = document.Id });
        }

        [Fact]
        public void ExportingToExcelAndPrintingAReportToPdfIsRefusedWithoutALicence()
        {
            AssertLicenceRefused(EApplicationType.Html);
            AssertSoapRefused(() => _service.Client().ExportToExcel(NoSession, null, null, null));
            AssertHtmlRefused("ExportToExcel", new { token = NoSession });
            AssertHtmlRefused("PrintReport", new { token = NoSession, reportId = Guid.NewGuid() });
        }

        [Fact]
        public void SchedulingAReportEMailAndProcessingAnAlertIsRefusedWithoutALicence()
        {
            AssertLicenceRefused(EApplicationType.Scheduler);
            // The scheduler service's own calls (014's contract; DataServiceProxy does not wrap these two).
            var client = ProxyFactory.CreateClientChannel<IComponentDataService>(_service.Site.Url + "DataService.svc");
            var token = NoSession;
            AssertSoapRefused(() => client.GenerateAndDistributeReport(token, Guid.NewGuid(), token.ProjectId, null, null, null));
            AssertSoapRefused(() => client.ProcessAlert(token, Guid.NewGuid(), token.ProjectId, null));
        }
    }
}
