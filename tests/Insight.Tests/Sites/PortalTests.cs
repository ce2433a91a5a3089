using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Insight.Tests.CaptureService;
using Insight.Tests.DataService;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.Storage.Repository;
using Xunit;

namespace Insight.Tests.Sites
{
    /// <summary>
    /// The Insight portal (036) and its sites served from their built site folders (nginx + fastcgi-mono-server4).
    /// </summary>
    public class PortalTests : IClassFixture<DataServiceSite>, IDisposable
    {
        private readonly string _site = Path.Combine(Path.GetTempPath(), "portal-" + Guid.NewGuid().ToString("N"));
        private readonly DataServiceSite _service;

        public PortalTests(DataServiceSite service) => _service = service;

        public void Dispose()
        {
            if (Directory.Exists(_site))
                Directory.Delete(_site, true);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The built site of project (the portal by default), its HTML data service address set to htmlServiceUrl.</summary>
        private WebSite Serve(string htmlServiceUrl, string dataServiceUrl = null, string project = "Insight")
        {
            var configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Name;
            Copy(Path.Combine(ListenerTests.Root, "036_Insight/src", project, "bin", configuration, "site"), _site);
            // Another site is the root application with the portal's files in its Insight folder, as start.sh serves it.
            if (project != "Insight")
                Copy(Path.Combine(ListenerTests.Root, "036_Insight/src/Insight/bin", configuration, "site"), _site + "/Insight");
            var config = XDocument.Load(Path.Combine(_site, "Web.config"));
            config.Root.Element("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == "HtmlServiceUrl")
                .SetAttributeValue("value", htmlServiceUrl);
            config.Root.Element("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == "DataServiceUrl")
                .SetAttributeValue("value", dataServiceUrl ?? htmlServiceUrl);
            config.Save(Path.Combine(_site, "Web.config"));
            // the code's paths are Windows paths ("Common\Resources")
            return new WebSite(_site, project == "Insight" ? "/Insight" : "/", new Dictionary<string, string> { { "MONO_IOMAP", "all" } });
        }

        private static void Copy(string built, string folder)
        {
            foreach (var file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file.Replace(built, folder)));
                File.Copy(file, file.Replace(built, folder));
            }
        }

        /// <summary>The portal (or the site of project) on the started data service.</summary>
        private WebSite ServeOnTheDataService(string project = "Insight") =>
            Serve(_service.Site.Url + "HtmlDataService.svc", _service.Site.Url + "DataService.svc", project);

        /// <summary>A GET, or a form POST when body is given, with the browser's cookies; redirects followed.</summary>
        private static string Send(string url, CookieContainer cookies, string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var writer = new StreamWriter(request.GetRequestStream()))
                    writer.Write(body);
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return response.ResponseUri.AbsolutePath + "\n" + reader.ReadToEnd();
        }

        /// <summary>Logs in through the login control as a browser does: its form's hidden fields, user name and password.</summary>
        private static string LogIn(WebSite site, CookieContainer cookies, string password, string page = "Login.aspx", string more = "")
        {
            var fields = Regex.Matches(Send(site.Url + page, cookies), "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").Cast<Match>()
                .Select(field => field.Groups[1].Value + "=" + Uri.EscapeDataString(field.Groups[2].Value));
            return Send(site.Url + page, cookies, string.Join("&", fields) + "&_userName=Administrator&_password=" + Uri.EscapeDataString(password) + more);
        }

        [Fact]
        public void TheServiceHandlerRetriesOnceAndAnswersAnErrorWhenTheDataServiceIsDown()
        {
            using (var site = Serve("http://127.0.0.1:" + FreePort() + "/WcfDataService/HtmlDataService.svc"))
            using (var client = new WebClient())
            {
                try { client.DownloadString(site.Url + "Global.asax"); } catch (WebException) { } // starts the application

                var watch = Stopwatch.StartNew();
                var error = Assert.Throws<WebException>(() => client.DownloadString(site.Url + "serviceHandler.ashx/GetStatus?x=1"));

                // No response at all: logged, one retry a second later, then the client is told of the failure.
                Assert.True(watch.ElapsedMilliseconds >= 1000, site.Log);
                Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)error.Response).StatusCode);
            }
        }

        [Fact]
        public void TheServiceHandlerForwardsTheSessionAndClientIpToTheDataServiceAndReturnsItsAnswer()
        {
            var service = new HttpListener();
            var url = "http://127.0.0.1:" + FreePort() + "/WcfDataService/HtmlDataService.svc";
            service.Prefixes.Add(url + "/");
            service.Start();
            var answered = Task.Run(() =>
            {
                var context = service.GetContext();
                var request = context.Request;
                var body = Encoding.UTF8.GetBytes("{\"status\":\"Published\"}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                return request.Url.PathAndQuery + " " + request.Headers["Insight_SessionId"] + " " + request.Headers["X_ForwardClientIp"];
            });
            using (var site = Serve(url))
            using (var client = new WebClient())
            {
                var sessionId = Guid.NewGuid();
                client.Headers.Add(HttpRequestHeader.Cookie, "Insight_SessionInfo={\"SessionID\":\"" + sessionId + "\"}");
                client.Headers.Add("X-Forwarded-For", "127.0.0.2");

                var body = client.DownloadString(site.Url + "serviceHandler.ashx/GetStatus?x=1");

                Assert.Equal("{\"status\":\"Published\"}", body);
                Assert.Equal("/WcfDataService/HtmlDataService.svc/GetStatus?x=1 " + sessionId + " 127.0.0.2", answered.Result);
            }
            service.Close();
        }

        [Fact]
        public void TheResourceHandlerBuildsTheClientStringsFromTheResourceFiles()
        {
            using (var site = Serve("http://127.0.0.1:" + FreePort() + "/"))
            using (var client = new WebClient())
            {
                var script = client.DownloadString(site.Url + "Resources.js");

                Assert.Contains("text/javascript", client.ResponseHeaders[HttpResponseHeader.ContentType]);
                Assert.Contains("com.ixbedor.strings = {\n  \"pageNames\": {}", script.Replace("\r", ""));
                Assert.Contains("\"DataLoadManager\": \"Data Load Manager\"", script);
            }
        }

        [Fact]
        public void TheLoginControlRefusesAnEmptyPasswordAndLetsTheAdministratorIn()
        {
            using (var site = ServeOnTheDataService())
            {
                var cookies = new CookieContainer();

                var refused = LogIn(site, cookies, "");
                Assert.StartsWith("/Insight/Login.aspx\n", refused);
                Assert.Contains("<div class=\"message\">Incorrect username/password combination.</div>", refused);
                // The login form's logo, the image of the application type it logs in to.
                var logo = Regex.Match(refused, "<div class=\"logo\"><img [^>]*src=\"([^\"]+)\"").Groups[1].Value;
                Assert.Equal("/Insight/Images/Logo/Admin.png", logo);
                using (var client = new WebClient())
                {
                    client.DownloadData(new Uri(new Uri(site.Url), logo));
                    Assert.Equal("image/png", client.ResponseHeaders[HttpResponseHeader.ContentType]);
                }

                Assert.StartsWith("/Insight/Admin/Default.aspx\n", LogIn(site, cookies, DataServiceSite.Password));
            }
        }

        [Fact]
        public void TheLoginControlTellsThatTheNewPasswordAndItsConfirmationDiffer()
        {
            using (var site = ServeOnTheDataService())
            {
                var page = LogIn(site, new CookieContainer(), DataServiceSite.Password, "Login.aspx?changepassword=1", "&_newPassword=new1&_confirmPassword=new2");

                // The form is shown again with its message; the password is not changed.
                Assert.StartsWith("/Insight/Login.aspx\n", page);
                Assert.Contains("The passwords you typed do not match", page);
            }
        }

        [Fact]
        public void TheAdminPageShowsTheExpiredLicenceWhenNoLicenceIsInstalled()
        {
            using (var site = ServeOnTheDataService())
            {
                var cookies = new CookieContainer();
                LogIn(site, cookies, DataServiceSite.Password);

                // No licence here (a licence-server stand-in refuses): the administrator is let in to install one.
                Assert.Contains("com.ixbedor.isLicenseExpired = true;", Send(site.Url + "Admin/Default.aspx", cookies));
            }
        }

        [Theory]
        [InlineData("InsightViewer")]
        [InlineData("Studio")]
        public void TheViewerAndStudioPagesTellThatTheirApplicationIsNotLicensed(string project)
        {
            using (var site = ServeOnTheDataService(project))
            {
                // An anonymous visit logs in to the service, whose licence check refuses the application: the error page says so.
                var page = Send(site.Url + "Default.aspx", new CookieContainer());
                Assert.Contains("<div class=\"error-message\">Current application is not available with your license.", page);
            }
        }

        [Theory]
        [InlineData("InsightViewer")]
        [InlineData("Studio")]
        public void TheViewerAndStudioPagesDropTheReloadFlagWhenItIsTheFirstOfSeveralParameters(string project)
        {
            using (var site = ServeOnTheDataService(project))
            {
                // The page logs out and redirects once to itself without the flag, then logs in as on a plain visit.
                var page = Send(site.Url + "Default.aspx?reloadOnSessionExpired=1&Debug=false", new CookieContainer());
                Assert.Contains("<div class=\"error-message\">Current application is not available with your license.", page);
            }
        }

        [Fact]
        public void AnAdminPrintRequestWithAMalformedSessionIdIsTakenAsAPlainVisit()
        {
            using (var site = ServeOnTheDataService("Admin"))
            {
                // No session is found for it, so the page logs in as on a plain visit: the licence refuses the application.
                var page = Send(site.Url + "Default.aspx?Print=true&SessionId=not-a-session", new CookieContainer());
                Assert.Contains("<div class=\"error-message\">Current application is not available with your license.", page);
            }
        }

        [Fact]
        public void TheFontDataHandlerTellsAClientThatItsFontsAreCurrent()
        {
            using (var site = ServeOnTheDataService())
            {
                var cookies = new CookieContainer();
                LogIn(site, cookies, DataServiceSite.Password);
                // Read after the portal's login, which may load the service's model and so change its time.
                var client = _service.Client();
                var changed = client.LoadModelChangeTime(client.Login(EApplicationType.Admin, "Administrator", DataServiceSite.Password));

                // The ETag is the service's model change time: the fonts are not loaded again.
                var request = (HttpWebRequest)WebRequest.Create(site.Url + "FontDataHandler.ashx?fontFamily=Portal%20Sans&fontId=" + Guid.NewGuid());
                request.CookieContainer = cookies;
                request.Headers[HttpRequestHeader.IfNoneMatch] = changed.ToString();
                var response = (HttpWebResponse)Assert.Throws<WebException>(() => request.GetResponse()).Response;
                Assert.Equal(HttpStatusCode.NotModified, response.StatusCode);
            }
        }
    }
}
