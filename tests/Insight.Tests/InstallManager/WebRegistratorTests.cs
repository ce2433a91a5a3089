/*
 * Registers three web directories through WebRegistrator against a throwaway IIS configuration,
 * then reads the result back with Microsoft.Web.Administration's ServerManager. The constructor
 * writes a minimal applicationHost.config into a unique temp folder, points the ServerManager
 * config path variable at it and sets the shared model to IIS 10. The registrations therefore go
 * to this file and not to the machine's configuration. Dispose clears the variable and deletes the
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ixbedor.Insight.InstallManager.Common;
using Ixbedor.Insight.InstallManager.Model;
using Microsoft.Web.Administration;
using Xunit;

namespace Insight.Tests.InstallManager
{
    /// <summary>
    /// A full install's registration of the web directories in IIS 10 (InstallProgress.SqlWorkerDoWork), on an
    /// IIS whose configuration holds the default site and pool and ASP.NET 4's ISAPI restriction, not yet allowed.
    /// </summary>
    [Collection("InstallationModel")]
    public class WebRegistratorTests : IDisposable
    {
        private readonly InstallationModel _model = InstallationModel.Instance;
        /// <summary>
        /// A fresh GUID keeps each instance's configuration and physical paths apart.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "im-iis-" + Guid.NewGuid().ToString("N"));

        public WebRegistratorTests()
        {
            Directory.CreateDirectory(_folder);
            // The file holds one pool (DefaultAppPool, v4.0), the Default Web Site (id 1) with its
            // root application at wwwroot and a binding on port 80, and a single ASP.NET 4 ISAPI
            // restriction that is not allowed.
            new XElement("configuration",
                new XElement("system.applicationHost",
                    new XElement("applicationPools", new XElement("add", new XAttribute("name", "DefaultAppPool"), new XAttribute("managedRuntimeVersion", "v4.0"))),
                    new XElement("sites", new XElement("site", new XAttribute("name", "Default Web Site"), new XAttribute("id", 1),
                        new XElement("application", new XAttribute("path", "/"), new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", Path.Combine(_folder, "wwwroot")))),
                        new XElement("bindings", new XElement("binding", new XAttribute("protocol", "http"), new XAttribute("bindingInformation", "*:80:")))))),
                new XElement("system.webServer", new XElement("security", new XElement("isapiCgiRestriction",
                    new XElement("add", new XAttribute("path", @"%windir%\Microsoft.NET\Framework64\v4.0.30319\aspnet_isapi.dll"), new XAttribute("allowed", "false"), new XAttribute("description", "ASP.NET v4.0.30319"))))))
                .Save(Path.Combine(_folder, "applicationHost.config"));
            // Without this, ServerManager would use the real IIS configuration of the machine.
            Environment.SetEnvironmentVariable(ServerManager.ConfigPathVariable, Path.Combine(_folder, "applicationHost.config"));
            // As the splash page reads the machine: IIS 10.
            _model.WebDirectoryContext.IISVersion = WebDirContext.IIS_VERSION_10;
            // The physical paths below are built under this folder, so the asserts can compare
            // them against _folder.
            _model.InstallDirectory = _folder;
        }

        public void Dispose()
        {
            // The variable is cleared before the folder is deleted, so nothing later in the
            // process points at a missing file.
            Environment.SetEnvironmentVariable(ServerManager.ConfigPathVariable, null);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TheDataServiceAndTheSitesAreRegisteredInTheirApplicationPools()
        {
            var dirs = _model.VirtualDirs;
            // The data service's virtual directory name becomes the /WcfDataService application
            // with one virtual directory.
            WebRegistrator.RegisterVirtualDirectory(dirs.ComponentDataServiceName, Path.Combine(_model.InstallDirectory, dirs.ComponentDataServiceName));
            // The admin site is registered under the nested /Insight/Admin path, with its files
            // under HtmlInsight\Admin.
            WebRegistrator.RegisterVirtualDirectory(dirs.InsightAdminHtmlName, Path.Combine(_model.InstallDirectory, "HtmlInsight\\Admin"));
            WebRegistrator.RegisterVirtualDirectory(dirs.DataFileProcessorServiceName, Path.Combine(_model.InstallDirectory, dirs.DataFileProcessorServiceName));

            // A new ServerManager reads the file as the three registrations left it.
            var iis = new ServerManager();
            var site = iis.Sites["Default Web Site"];
            Assert.Equal(Path.Combine(_folder, "WcfDataService"), site.Applications["/WcfDataService"].VirtualDirectories.Single().PhysicalPath);
            Assert.Equal(Path.Combine(_folder, "HtmlInsight\\Admin"), site.Applications["/Insight/Admin"].VirtualDirectories.Single().PhysicalPath);
            // The sites share the ASP.NET 4 pool (created, run as Network Service); the file processor service has its own.
            Assert.Equal("ASP.NET v4.0", site.Applications["/WcfDataService"].ApplicationPoolName);
            Assert.Equal("ASP.NET v4.0", site.Applications["/Insight/Admin"].ApplicationPoolName);
            Assert.Equal("DataFileProcessorAppPool", site.Applications["/DataFileProcessorService"].ApplicationPoolName);
            Assert.Equal("v4.0", iis.ApplicationPools["ASP.NET v4.0"].ManagedRuntimeVersion);
            Assert.Equal(ProcessModelIdentityType.NetworkService, iis.ApplicationPools["ASP.NET v4.0"].ProcessModel.IdentityType);
            // The file processor's own pool is expected to run as LocalSystem, unlike the shared
            // pool's Network Service.
            Assert.Equal(ProcessModelIdentityType.LocalSystem, iis.ApplicationPools["DataFileProcessorAppPool"].ProcessModel.IdentityType);
            // The site serves .amap files, and ASP.NET 4 is allowed to run.
            Assert.Single(iis.GetWebConfiguration("Default Web Site").GetSection("system.webServer/staticContent").GetCollection(), m => (string)m["fileExtension"] == ".amap");
            // The one restriction entry must be flipped to allowed; the value is lower-cased so
            // that a Boolean rendered as "True" still matches.
            Assert.Equal("true", iis.GetApplicationHostConfiguration().GetSection("system.webServer/security/isapiCgiRestriction").GetCollection().Single()["allowed"].ToString().ToLowerInvariant());
        }
    }
}
