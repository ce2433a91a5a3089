/*
 * Registers or removes a web application under a named IIS site, choosing between two IIS APIs
 * from the major version in the registry. Versions below 7 go through the ADSI metabase at
 * IISPath, and 7 and up go through ServerManager. GetWebSiteList uses the same version split to
 * list the sites for a site picker. Every call re-reads the registry version, and each method
 * opens its own connection.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using Microsoft.Web.Administration;
using Microsoft.Win32;

namespace Installer
{
    class IisSetup
    {
     
        const string IISPath = "IIS://localhost/W3SVC";

        const string IISRegKey = @"Software\Microsoft\InetStp";

        static string DefaultAppPool
        {
            get
            {
                // Only version 7 gets "ASP.NET v4.0"; version 8 and below 7 fall back to
                // "DefaultAppPool".
                return IISVersion == 7 ? "ASP.NET v4.0" : "DefaultAppPool";
            }
        }

        public static int IISVersion
        {
            get
            {
                // Returns 0 when the key or the MajorVersion value is absent, which callers treat
                // as IIS not installed.
                using (var key = Registry.LocalMachine.OpenSubKey(IISRegKey))
                {
                    if (key != null)
                    {
                        var majorVersion = key.GetValue("MajorVersion");
                        if (majorVersion != null)
                        {
                            return (int) majorVersion;
                        }
                    }
                }
                return 0;
            }
        }

        public static void RegisterVirtualDirectory(string webSite, string webDirectoryName, string applicationPath, bool delete)
        {
            // Any version other than 5 to 8, including 0, makes this a silent no-op.
            switch (IISVersion)
            {
                case 05:
                case 06:
                    RegistrationIn6IIS(webSite, webDirectoryName, applicationPath, delete);
                    break;
                case 07:
                case 08:
                    RegistrationIn7IIS(webSite, webDirectoryName, applicationPath, delete);
                    break;
            }
        }

        public static WebSiteInfo[] GetWebSiteList(string protocol)
        {
            var result = new List<WebSiteInfo>();

            // This branch also runs for 0; the protocol argument is ignored here, and sites that
            // throw while being read are skipped.
            if (IISVersion < 7)
            {
                var iisWeb = new DirectoryEntry(IISPath);
                foreach (DirectoryEntry site in iisWeb.Children)
                {
                    try
                    {
                        if (site.SchemaClassName == "IIsWebServer")
                            result.Add(new WebSiteInfo(site.Name, site.Properties["ServerBindings"].Value.ToString())); 
                    }
                    catch
                    {}
                }
            }
            else
            {
                var servermgr = new ServerManager();
                foreach (Site site in servermgr.Sites)
                {
                    try
                    {
                        var bindings = site.Bindings;
                        // Only the first binding with the requested protocol is reported, and
                        // sites without one are left out of the list.
                        var binding = bindings.Where(b => b.Protocol == protocol).FirstOrDefault();
                        if (binding != null)
                        {
                            result.Add(new WebSiteInfo(site.Name, binding.BindingInformation.ToString()));
                        }
                    }
                    catch
                    {}
                }
            }

            return result.ToArray();
        }

        private static void RegistrationIn7IIS(string webSite, string webDirectoryName, string applicationPath, bool delete)
        {
            var mgr = new ServerManager();
            var vd = mgr.Sites[webSite];
            if (vd == null) throw new Exception(string.Format("Web site [{0}] not found", webSite));
            // Any existing application at "/name" is removed first, so registering again replaces
            // it. For a delete only that removal is committed.
            var app = vd.Applications[string.Format("/{0}", webDirectoryName)];
            if (app != null)
            {
                vd.Applications.Remove(app);
            }
            if (delete)
            {
                mgr.CommitChanges();
                return;
            }
            app = vd.Applications.Add(string.Format("/{0}", webDirectoryName), applicationPath);
            // The application pool is chosen by the version check in DefaultAppPool, for example
            // "ASP.NET v4.0" on IIS 7.
            app.ApplicationPoolName = DefaultAppPool;
            mgr.CommitChanges();
        }

        private static void RegistrationIn6IIS(string webSite, string webDirectoryName, string applicationPath, bool delete)
        {
            var uiWebSiteId = WebSiteId(webSite);
            // An unmatched site name falls back to site id "1".
            if (uiWebSiteId.Equals(string.Empty))
                uiWebSiteId = "1";
            var w = new DirectoryEntry($"{IISPath}/{uiWebSiteId}");
            var r = w.Children.Find("Root", "IIsWebVirtualDir");
            // Find throws when the virtual directory does not exist yet; the empty catch lets
            // registration continue in that case.
            try
            {
                var d = r.Children.Find(webDirectoryName, "IIsWebVirtualDir");
                r.Children.Remove(d);
                r.CommitChanges();
                w.CommitChanges();
            }
            catch (Exception)
            {
            }
            if (delete)
            {
                return;
            }
            DirectoryEntry vDir = r.Children.Add(webDirectoryName, "IIsWebVirtualDir");
            vDir.Properties["AccessRead"][0] = true;
            vDir.Properties["Path"][0] = applicationPath;
            vDir.Properties["AuthNTLM"][0] = true;
            vDir.Properties["Authanonymous"][0] = true;
            vDir.Properties["AppFriendlyName"][0] = webDirectoryName;
            vDir.Properties["AccessScript"][0] = true;
            vDir.Properties["DefaultDoc"][0] = "Default.aspx,Default.htm,Default.asp,index.htm,iisstart.htm";
            // AppCreate turns the new virtual directory into an application, and AppCreate3 then
            // assigns the pool.
            vDir.Invoke("AppCreate", true);

            object[] args = new object[] { 0, DefaultAppPool, false };
            vDir.Invoke("AppCreate3", args); //Application protection: 0-lo, 1-med/pl, 2-hi/iso
            vDir.CommitChanges();

            r.CommitChanges();
            w.CommitChanges();
        }

        static string WebSiteId(string webSiteName)
        {
            var allSites = new DirectoryEntry(IISPath);
            foreach (DirectoryEntry w in allSites.Children)
            {
                // Sites are matched by ServerComment, the display name, and the first match wins;
                // the metabase key name is returned as the id.
                if (w.SchemaClassName == "IIsWebServer" && webSiteName == w.Properties["ServerComment"].Value.ToString())
                {
                    return w.Name;
                }
            }
            return string.Empty;
        }
    }
}
