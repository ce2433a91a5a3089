/*
 * Starts the data service site for real over HTTP and checks its login, logout and authorization
 * answers through both the service's own proxy and raw JSON requests. DataServiceSite builds a
 * fresh admin database, lets a caller fill it, copies the built site into a temporary folder and
 * rewrites its Web.config to point there before the web server starts. DataServiceTests shares one
 * such site across all its tests through the class fixture. Each test logs in on its own, so
 * sessions are not shared, and Dispose removes the site, the database and the folder in that
 * order.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Xml.Linq;
using Insight.Tests.CaptureService;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DBCore;
using Xunit;

namespace Insight.Tests.DataService
{
    /// <summary>
    /// The data service (012) served from its built site folder by nginx + fastcgi-mono-server4, its
    /// admin database on MariaDB made as the installer makes it (the service updates it at its start).
    /// </summary>
    public sealed class DataServiceSite : IDisposable
    {
        public const string Password = "secret";
        /// <summary>
        /// The admin database the service reads through its Web.config; disposed after the site is
        /// stopped.
        /// </summary>
        private readonly TestDatabase _admin = new TestDatabase();
        /// <summary>
        /// Unique per fixture, so parallel runs never copy into the same site folder; it holds both
        /// the site copy and the service's file root.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dataservice-" + Guid.NewGuid().ToString("N"));

        public DataServiceSite() : this(null)
        {
        }

        /// <param name="prepare">what the admin database holds before the service starts</param>
        internal DataServiceSite(Action<TestDatabase> prepare)
        {
            FileDataProvider.SetCurrentAssemblyPath(AppDomain.CurrentDomain.BaseDirectory, false);
            ConnectionManager.CreateInsightDBFromScript(_admin.Connection, _admin.Name, false);
            // Runs after the database script and before the site starts, so what it stores is
            // already there when the service updates the database at its start.
            prepare?.Invoke(_admin);
            // The last folder of the test output path names the build configuration, e.g.
            // bin/Debug gives "Debug", so the site copy is taken from bin/Debug/site of the
            // service project.
            var configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Name;
            var built = Path.Combine(ListenerTests.Root, "012_WcfDataService/bin", configuration, "site");
            foreach (var file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                // Maps each built path onto the copy, e.g. built/bin/a.dll becomes
                // _folder/site/bin/a.dll; the folder is made first because File.Copy does not
                // create missing directories.
                Directory.CreateDirectory(Path.GetDirectoryName(file.Replace(built, _folder + "/site")));
                File.Copy(file, file.Replace(built, _folder + "/site"));
            }
            var config = XDocument.Load(Path.Combine(_folder, "site/Web.config"));
            foreach (var setting in config.Root.Element("appSettings").Elements("add"))
            {
                var key = (string)setting.Attribute("key");
                // AutoEnlist=false is a MySQL connector option that keeps the service's admin
                // connections out of any ambient transaction.
                if (key == "Insight.Admin.MasterDBConnectionString") setting.SetAttributeValue("value", _admin.ConnectionString + "AutoEnlist=false;");
                if (key == "Insight.Password") setting.SetAttributeValue("value", Password);
                // Every setting ending in either suffix gets the same folder, inside _folder, so
                // all the service's files go where Dispose deletes them.
                if (key.EndsWith("FileRootDirectory") || key.EndsWith("TempDataSourceFile")) setting.SetAttributeValue("value", _folder + "/files");
            }
            config.Save(Path.Combine(_folder, "site/Web.config"));
            // The site is created last, after Web.config is saved, so the service reads the
            // rewritten settings.
            Site = new WebSite(_folder + "/site", "/WcfDataService");
        }

        public WebSite Site { get; }

        /// <summary>
        /// A new proxy on each call, on the DataService.svc endpoint under the site's base URL.
        /// </summary>
        public DataServiceProxy Client() => new DataServiceProxy("MyBinding", Site.Url + "DataService.svc", 600);

        /// <summary>What the service logged (its log4net file).</summary>
        public string Log => File.ReadAllText(Path.Combine(_folder, "site/App_Data/Logs/dataservice.log"));

        public void Dispose()
        {
            // The site goes first so the service no longer holds the database or the folder's
            // files when they are removed.
            Site.Dispose();
            _admin.Dispose();
            Directory.Delete(_folder, true);
        }
    }

    /// <summary>
    /// One DataServiceSite for all tests of this class; the tests keep no shared state besides it.
    /// </summary>
    public class DataServiceTests : IClassFixture<DataServiceSite>
    {
        /// <summary>
        /// The web login's application pair: without a licence (the licence service refuses) only the
        /// administration application logs in (UserBuilder.CheckLicenses); the others get the licence fault.
        /// </summary>
        private const string Admin = "{\"key\":\"application\",\"value\":\"Admin\"}";

        private readonly DataServiceSite _service;

        public DataServiceTests(DataServiceSite service) => _service = service;

        [Fact]
        public void TheAdministratorLogsInAndOutAndAWrongPasswordIsRefused()
        {
            var client = _service.Client();
            // A wrong password is refused with a fault before any session exists.
            Assert.ThrowsAny<FaultException>(() => client.Login(EApplicationType.Admin, "Administrator", "wrong"));

            var session = client.Login(EApplicationType.Admin, "Administrator", DataServiceSite.Password);
            Assert.NotEqual(Guid.Empty, session);
            // The session is known, but without a licence its calls get the licence fault.
            Assert.Contains("license", Assert.ThrowsAny<FaultException>(() => client.GetObjects(session, typeof(InsightUser), null).ToList()).Message);

            // The logout needs both the login parameters and a token for the session; the empty
            // project id is what the admin login uses here.
            client.Logout(ParametersDictionary.CreateLoginParameters(EApplicationType.Admin, "Administrator", null), new ComponentToken(session, Guid.Empty));
            // The same call that got the licence fault now gets the expiry fault, which shows the
            // logout ended the session.
            Assert.Contains("Session expired", Assert.ThrowsAny<FaultException>(() => client.GetObjects(session, typeof(InsightUser), null).ToList()).Message);
        }

        [Fact]
        public void TheWebLoginAnswersAnAuthorizationHeaderRefusesAWrongPasswordAndItsLogoutEndsTheSession()
        {
            using (var web = new WebClient())
            {
                // Content-Type is set again before each upload so every body goes out as JSON,
                // whatever Headers holds after the previous request.
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                var url = _service.Site.Url + "Authentication.svc/";
                // Refused with the fault (Mono's webHttp answers a WebFaultException with 500, not its 403).
                Assert.Throws<WebException>(() => web.UploadString(url + "Login", "[{\"key\":\"LOGIN\",\"value\":\"Administrator\"},{\"key\":\"PASSWORD\",\"value\":\"wrong\"}," + Admin + "]"));

                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                var answer = web.UploadString(url + "Login", "[{\"key\":\"LOGIN\",\"value\":\"Administrator\"},{\"key\":\"PASSWORD\",\"value\":\"" + DataServiceSite.Password + "\"}," + Admin + "]");
                // The pattern takes the scheme prefix and the 36 characters of a textual GUID;
                // Value is empty when there is no match, which the next assert catches.
                var authorization = System.Text.RegularExpressions.Regex.Match(answer, "InsightAuth auth=[0-9a-f-]{36}").Value;
                Assert.NotEmpty(authorization);
                Assert.Contains("\"UserName\":\"Administrator\"", answer);

                // The session answers HtmlDataService until its logout ends it (then: an unknown session).
                var session = "{\"sessionId\":\"" + authorization.Substring("InsightAuth auth=".Length) + "\"}";
                // The session body holds just the GUID, the header value with its "InsightAuth
                // auth=" prefix cut off.
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                Assert.Equal("[]", web.UploadString(_service.Site.Url + "HtmlDataService.svc/GetAllNamedUsers", session));
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Logout takes the whole header value, prefix included, with no parameters.
                web.UploadString(url + "Logout", "{\"parameters\":[],\"authorization\":\"" + authorization + "\"}");
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                var refused = Assert.Throws<WebException>(() => web.UploadString(_service.Site.Url + "HtmlDataService.svc/GetAllNamedUsers", session));
                // The error body is read from the failed response to find the exception name the
                // service reports.
                Assert.Contains("UnknownSessionException", new StreamReader(refused.Response.GetResponseStream()).ReadToEnd());
            }
        }

        [Fact]
        public void MetricsMartTakesTheAuthorizationHeaderWithItsValueInQuotes()
        {
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                var answer = web.UploadString(_service.Site.Url + "Authentication.svc/Login", "[{\"key\":\"LOGIN\",\"value\":\"Administrator\"},{\"key\":\"PASSWORD\",\"value\":\"" + DataServiceSite.Password + "\"}," + Admin + "]");
                // Group 1 keeps only the GUID, without the prefix, so the test can build the
                // header both with and without quotes.
                var session = System.Text.RegularExpressions.Regex.Match(answer, "InsightAuth auth=([0-9a-f-]{36})").Groups[1].Value;
                // The project name does not exist; the test checks only that both header forms get
                // the same answer, and DownloadString throws if the bare form is refused.
                var url = _service.Site.Url + "MetricsMartDataService.svc/NoSuchProject/Records/Orders";

                // The documented form (as the challenge writes its fields): auth="<session>", answered as the bare value is.
                web.Headers[HttpRequestHeader.Authorization] = "InsightAuth auth=" + session;
                var bare = web.DownloadString(url);
                web.Headers[HttpRequestHeader.Authorization] = "InsightAuth auth=\"" + session + "\"";
                Assert.Equal(bare, web.DownloadString(url));
            }
        }

        [Fact]
        public void TheAdministratorListsTheServerFilesThroughHtmlDataService()
        {
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                var answer = web.UploadString(_service.Site.Url + "Authentication.svc/Login", "[{\"key\":\"LOGIN\",\"value\":\"Administrator\"},{\"key\":\"PASSWORD\",\"value\":\"" + DataServiceSite.Password + "\"}," + Admin + "]");
                var session = System.Text.RegularExpressions.Regex.Match(answer, "InsightAuth auth=([0-9a-f-]{36})").Groups[1].Value;

                // The administrator holds the full right (CheckFileRight's project gate); the folder is still empty.
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The container is sent as its enum's integer value; the empty directory is the
                // root of the server file folder.
                Assert.Equal("[]", web.UploadString(_service.Site.Url + "HtmlDataService.svc/GetDirectoryItems", "{\"token\":{\"SessionId\":\"" + session
                    + "\",\"ProjectId\":\"" + Guid.Empty + "\"},\"directory\":\"\",\"includeFiles\":true,\"ext\":null,\"container\":" + (int)EStorageContainerType.ServerFile + "}"));
            }
        }

        [Fact]
        public void MetricsMartChallengesAnAnonymousRequest()
        {
            using (var web = new WebClient())
            {
                // Without an Authorization header the request fails; the response is cast to read
                // its status and challenge header.
                var anonymous = (HttpWebResponse)Assert.Throws<WebException>(() => web.DownloadString(_service.Site.Url + "MetricsMartDataService.svc/NoSuchProject/Records/Orders")).Response;
                Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
                Assert.Equal("InsightAuth application=\"WebService\", realm=\"Insight\"", anonymous.Headers["WWW-Authenticate"]);
            }
        }
    }
}
