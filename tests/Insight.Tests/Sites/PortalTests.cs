using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Insight.Tests.CaptureService;
using Xunit;

namespace Insight.Tests.Sites
{
    /// <summary>
    /// The Insight portal (036) served from its built site folder (nginx + fastcgi-mono-server4).
    /// </summary>
    public class PortalTests : IDisposable
    {
        private readonly string _site = Path.Combine(Path.GetTempPath(), "portal-" + Guid.NewGuid().ToString("N"));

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

        /// <summary>The built portal, its HTML data service address set to htmlServiceUrl.</summary>
        private WebSite Serve(string htmlServiceUrl)
        {
            var configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Name;
            var built = Path.Combine(ListenerTests.Root, "036_Insight/src/Insight/bin", configuration, "site");
            foreach (var file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file.Replace(built, _site)));
                File.Copy(file, file.Replace(built, _site));
            }
            var config = XDocument.Load(Path.Combine(_site, "Web.config"));
            config.Root.Element("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == "HtmlServiceUrl")
                .SetAttributeValue("value", htmlServiceUrl);
            config.Save(Path.Combine(_site, "Web.config"));
            // the code's paths are Windows paths ("Common\Resources")
            return new WebSite(_site, "/Insight", new Dictionary<string, string> { { "MONO_IOMAP", "all" } });
        }

        [Fact]
        public void TheServiceHandlerRetriesOnceAndAnswersEmptyWhenTheDataServiceIsDown()
        {
            using (var site = Serve("http://127.0.0.1:" + FreePort() + "/WcfDataService/HtmlDataService.svc"))
            using (var client = new WebClient())
            {
                try { client.DownloadString(site.Url + "Global.asax"); } catch (WebException) { } // starts the application

                var watch = Stopwatch.StartNew();
                var body = client.DownloadString(site.Url + "serviceHandler.ashx/GetStatus?x=1");

                // No response at all: logged, one retry a second later, then nothing is written.
                Assert.True(watch.ElapsedMilliseconds >= 1000, site.Log);
                Assert.Equal("", body);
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
    }
}
