using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Linq;
using Microsoft.Web.Administration;

namespace Installer
{
    class IISHelper
    {
        private const string IISPath = "IIS://localhost/W3SVC"; // The root of the IIS entry
        private const string IISRegKey = @"Software\Microsoft\InetStp";

        /// <summary>
        /// Only IIS 7 exactly gets "ASP.NET v4.0"; versions 8 to 10, and 0 when IIS is not
        /// detected, get "DefaultAppPool".
        /// </summary>
        public static string DefaultAppPool { get { return IISVersion == 7 ? "ASP.NET v4.0" : "DefaultAppPool"; } }

        public static int IISVersion
        {
            // Returns 0 when the InetStp key or its MajorVersion value is absent; the value is
            // unboxed as int, so it must be stored as a DWORD.
            get
            {
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(IISRegKey))
                {
                    if (registryKey != null)
                    {
                        object versionValue = registryKey.GetValue("MajorVersion");
                        if (versionValue != null)
                            return (int)versionValue;
                    }
                }
                return 0;
            }
        }
        public static void RegisterVirtualDirectory(string webSite, string appPool, string webDirectoryName, string applicationPath, bool delete)
        {
            // Any other version, including 0 when IIS is not detected, matches no case and the
            // method returns without doing anything.
            switch (IISVersion)
            {
                case 5:
                case 6:
                    RegistrationIn6IIS(webSite, appPool, webDirectoryName, applicationPath, delete);
                    return;
                case 7:
                case 8:
                case 9:
                case 10:
                    RegistrationIn7IIS(webSite, appPool, webDirectoryName, applicationPath, delete);
                    return;
            }
        }

        public static string[] GetAppPoolList()
        {
            // Versions below 7, including 0, read the metabase AppPools node and return every
            // child pool's name, sorted.
            if (IISVersion < 7)
            {
                return (from c in
                            (from DirectoryEntry entry in
                                 new DirectoryEntry(string.Concat(IISPath, "/AppPools")).Children
                             select new { entry, Properties = entry.Properties })
                        orderby c.entry.Name
                        select c.entry.Name).ToArray();
            }
            // Only pools whose managed runtime version starts with "v4." are listed, so a "v2.0"
            // pool or a pool with no managed code is left out.
            return (from p in new ServerManager().ApplicationPools.Where(p => p.ManagedRuntimeVersion.StartsWith("v4."))
                    orderby p.Name
                    select p.Name).ToArray();
        }

        /// <summary>
        /// The protocol filter applies only on IIS 7 and later; the metabase branch ignores it and
        /// reports a null pool for each site.
        /// </summary>
        public static WebSiteInfo[] GetWebSiteList(string protocol)
        {
            List<WebSiteInfo> infoList = new List<WebSiteInfo>();
            if (IISVersion < 7)
            {
                using (DirectoryEntry entry = new DirectoryEntry(IISPath))
                {
                    foreach (DirectoryEntry child in entry.Children)
                    {
                        // A site whose ServerBindings cannot be read is skipped silently rather
                        // than failing the whole list.
                        try
                        {
                            if (child.SchemaClassName == "IIsWebServer")
                                infoList.Add(new WebSiteInfo(child.Name, child.Properties["ServerBindings"].Value.ToString(), null));
                        }
                        catch { }
                    }
                }
            }
            else
            {
                foreach (Site site in new ServerManager().Sites)
                {
                    try
                    {
                        Microsoft.Web.Administration.Binding binding;
                        // With no protocol given, the first binding is taken; a site with no
                        // bindings gets null here and is reported with an empty binding string.
                        if (string.IsNullOrEmpty(protocol))
                            binding = site.Bindings.FirstOrDefault();
                        else
                        {
                            // With a protocol such as "https", sites with no binding for that
                            // protocol are left out of the result.
                            binding = site.Bindings.Where(i => i.Protocol == protocol).FirstOrDefault();
                            if (binding == null)
                                continue;
                        }

                        // The pool reported is the one used by the application at this fixed path,
                        // or DefaultAppPool when the site has no such application.
                        Microsoft.Web.Administration.Application application = site.Applications.FirstOrDefault(i => i.Path == "/GaltarixAnalyticsForCapture");
                        infoList.Add(new WebSiteInfo(site.Name, binding == null ? "" : binding.BindingInformation.ToString(), application == null ? DefaultAppPool : application.ApplicationPoolName));
                    }
                    catch { }
                }
            }
            return infoList.ToArray();
        }


        private static void RegistrationIn7IIS(string webSite, string appPool, string webDirectoryName, string applicationPath, bool delete)
        {
            using (ServerManager iisManager = new ServerManager())
            {
                Site site = iisManager.Sites[webSite];
                if (site == null)
                    throw new Exception(string.Format("Web site [{0}] not found", webSite));

                try
                {
                    // The application path is "/" plus webDirectoryName. Removing it first and
                    // then adding it again means a repeated install replaces both the physical
                    // path and the pool.
                    Microsoft.Web.Administration.Application application = site.Applications[string.Format("/{0}", webDirectoryName)];
                    if (application != null)
                        site.Applications.Remove(application);

                    if (!delete)
                    {
                        application = site.Applications.Add(string.Format("/{0}", webDirectoryName), applicationPath);
                        application.ApplicationPoolName = appPool;
                    }
                    // Changes are committed on delete as well, so the removal is persisted. Any
                    // error is rethrown to the caller.
                    iisManager.CommitChanges();
                }
                catch 
                {
                    throw;
                }
            }
        }
        private static void RegistrationIn6IIS(string webSite, string appPool, string webDirectoryName, string applicationPath, bool delete)
        {
            // Sites are matched by id or ServerComment; when no site has that name, the site with id "1"
            // is used instead.
            string site = WebSiteId(webSite);
            // An empty result means no site matched, so the site with id "1" is used.
            if (site.Equals(string.Empty))
                site = "1";

            using (DirectoryEntry website = new DirectoryEntry(string.Format("{0}/{1}", IISPath, site)))
            {
                // Virtual directories are created under the site's Root virtual directory.
                DirectoryEntry rootfolder = website.Children.Find("Root", "IIsWebVirtualDir");
                // Failures while removing an old entry are swallowed, so installation still goes
                // on to the add step.
                try
                {
                    DirectoryEntry newVDir = rootfolder.Children.Find(webDirectoryName, "IIsWebVirtualDir");
                    if (newVDir != null)
                        rootfolder.Children.Remove(newVDir);

                    rootfolder.CommitChanges();
                    website.CommitChanges();
                }
                catch {}

                if (delete)
                    return;

                // If an entry with this name survived the failed removal above, this add can
                // throw, and that exception is not caught.
                DirectoryEntry newVFDir = rootfolder.Children.Add(webDirectoryName, "IIsWebVirtualDir");
                newVFDir.Properties["AccessRead"][0] = true;
                newVFDir.Properties["Path"][0] = applicationPath;
                newVFDir.Properties["AuthNTLM"][0] = true;
                newVFDir.Properties["Authanonymous"][0] = true;
                newVFDir.Properties["AppFriendlyName"][0] = webDirectoryName;
                newVFDir.Properties["AccessScript"][0] = true;
                newVFDir.Properties["DefaultDoc"][0] = "Default.aspx,Default.htm,Default.asp,index.htm,iisstart.htm";
                // AppCreate marks the directory as an application; AppCreate3 then assigns it to
                // the pool named by appPool.
                newVFDir.Invoke("AppCreate", new object[] { true });
                object[] @params = new object[3] { 0, appPool, false };
                newVFDir.Invoke("AppCreate3", @params);
                // Changes are committed from the new directory outward to the site.
                newVFDir.CommitChanges();
                rootfolder.CommitChanges();
                website.CommitChanges();
            }
        }
        /// <summary>
        /// Returns the metabase name, which is the site id, of the first web server whose name or
        /// ServerComment matches exactly and case-sensitively. Returns "" when no site matches.
        /// </summary>
        private static string WebSiteId(string webSiteName)
        {
            using (DirectoryEntry iisRoot = new DirectoryEntry(IISPath))
            {
                foreach (DirectoryEntry child in iisRoot.Children)
                {
                    if (child.SchemaClassName == "IIsWebServer" && (webSiteName == child.Name || webSiteName == child.Properties["ServerComment"].Value.ToString()))
                    {
                        return child.Name;
                    }
                }
            }

            return "";
        }

    }
}
