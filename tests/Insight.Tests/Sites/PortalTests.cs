using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Insight.Tests.CaptureService;
using Xunit;

namespace Insight.Tests.Sites
{
    /// <summary>
    /// The Insight portal (036) served from its built site folder, its data service address on a
    /// port of this machine where nothing listens.
    /// </summary>
    public class PortalTests : IDisposable
    {
        private readonly string _site = Path.Combine(Path.GetTempPath(), "portal-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_site))
                Directory.Delete(_site, true);
        }

        [Fact]
        public void TheServiceHandlerRetriesOnceAndAnswersEmptyWhenTheDataServiceIsDown()
        {
            var configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Name;
            var built = Path.Combine(ListenerTests.Root, "036_Insight/src/Insight/bin", configuration, "site");
            foreach (var file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file.Replace(built, _site)));
                File.Copy(file, file.Replace(built, _site));
            }
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var config = XDocument.Load(Path.Combine(_site, "Web.config"));
            config.Root.Element("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == "HtmlServiceUrl")
                .SetAttributeValue("value", "http://127.0.0.1:" + closedPort + "/WcfDataService/HtmlDataService.svc");
            config.Save(Path.Combine(_site, "Web.config"));

            using (var site = new WebSite(_site, "/Insight"))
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
    }
}
