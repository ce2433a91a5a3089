/*
 * Configures IIS for the installer through Microsoft.Web.Administration's ServerManager and
 * through external tools. It reads the IIS version from the registry and the W3SVC service state,
 * and runs aspnet_regiis, DISM, ServicemodelReg and cacls. It registers and removes applications
 * under a configured site and application pool, and lists the pools and sites. Most operations
 * branch on WebDirContext.IISVersion and do nothing for values other than the three known
 * constants. The shared static WebDirContext is both read and changed here: registration may
 * replace the site name, the pool name and the CreateWebSite/CreateAppPool flags, and later
 * unregistration relies on those values. Each operation opens its own ServerManager, and nothing
 * it changes takes effect until CommitChanges.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using log4net;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using Ixbedor.Insight.InstallManager.Model;
using System.IO;
using Ixbedor.Insight.InstallManager.Resources;

namespace Ixbedor.Insight.InstallManager.Common
{
    public class WebRegistrator
    {
        /// <summary>
        /// These static fields are set once, when the class is first used. WebDirContext keeps the
        /// context object that Model held at that moment, while some methods below read
        /// Model.WebDirectoryContext each time.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(WebRegistrator));
        private static readonly InstallationModel Model = InstallationModel.Instance;
        private static readonly WebDirContext WebDirContext = Model.WebDirectoryContext;

        /// <summary>
        /// The key is opened under HKEY_LOCAL_MACHINE by GetIisVersion, which reads its
        /// MajorVersion value.
        /// </summary>
        private const string IisRegKey = @"Software\Microsoft\InetStp";
        
        /// <summary>
        /// These arguments are passed to aspnet_regiis.exe by both PrepareIis and WcfFix.
        /// </summary>
        private const string ProcArgs = "-iru";
        /// <summary>
        /// Only PrepareIis uses these DISM arguments; /all also enables any parent features the
        /// named feature needs.
        /// </summary>
        private const string dismAspNetArgs = "/online /enable-feature /featurename:IIS-ASPNET45 /all";
        private const string dismWcfActivationArgs = "/online /enable-feature /featurename:WCF-HTTP-Activation45 /all";

        /// <summary>
        /// The extern call fills the struct that is passed by reference. GetOSVersionInfo is the
        /// only caller shown and does not read the returned value.
        /// </summary>
        [DllImport("kernel32.Dll")]
        public static extern short GetVersionEx(ref OSVERSIONINFO o);

        /// <summary>
        /// The fields are marshalled in declaration order with these exact types, so reordering or
        /// resizing them breaks the native call. The extended fields from wServicePackMajor onward
        /// are filled only because dwOSVersionInfoSize is set to this struct's full size.
        /// </summary>
        public struct OSVERSIONINFO
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public UInt16 wServicePackMajor;
            public UInt16 wServicePackMinor;
            public UInt16 wSuiteMask;
            /// <summary>
            /// PrepareIis compares this value with 1, which is VER_NT_WORKSTATION.
            /// </summary>
            public Byte wProductType;
            public Byte wReserved;
        }

        /// <summary>
        /// Throws NullReferenceException if the configured site does not exist, because the Sites
        /// indexer then yields null.
        /// </summary>
        public static string[] GetAllInsightApps()
        {
            // Keeps applications whose path contains "<InsightHtmlName>/" and strips the
            // "/<InsightHtmlName>/" prefix. For example, with the name "X", "/X/Sales" becomes
            // "Sales". Replace removes every occurrence of the prefix, not only the first one.
            return new ServerManager().Sites[WebDirContext.WebSiteName].Applications.Where(a => a.Path.Contains($"{Model.VirtualDirs.InsightHtmlName}/")).Select(a => a.Path.Replace($"/{Model.VirtualDirs.InsightHtmlName}/", "")).ToArray();
        }

        public static List<ViewDefinition> GetViews()
        {
            Site site = new ServerManager().Sites[WebDirContext.WebSiteName];
            // These names are compared with each application path after its leading slash is
            // removed. They therefore have to be in the same slash-free form, such as "X/Admin",
            // to be excluded.
            List<string> predefinedApps = new List<string>() { Model.VirtualDirs.InsightAdminHtmlName, Model.VirtualDirs.InsightDataLoadHtmlName, Model.VirtualDirs.InsightReportHtmlName, Model.VirtualDirs.InsightStudioHtmlName, Model.VirtualDirs.InsightThemeManagerHtmlName, Model.VirtualDirs.InsightViewHtmlName };
            // Each view is built from the application path. "/X/Sales" gives the name "Sales" and
            // the path "X/Sales", with status StatusComplete and true.
            return site.Applications.Where(a => a.Path.Contains($"{Model.VirtualDirs.InsightHtmlName}/")).Where(a => !predefinedApps.Contains(a.Path.Substring(1))).Select(a => new ViewDefinition(a.Path.Replace($"/{Model.VirtualDirs.InsightHtmlName}/", ""), Resource.StatusComplete, a.Path.Substring(1), true)).ToList();
        }

        /// <summary>
        /// Returns the IIS major version from the registry, or 0 when the key or the MajorVersion
        /// value is missing.
        /// </summary>
        public static int GetIisVersion()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(IisRegKey))
            {
                if (key != null)
                {
                    var iisMajorVersion = key.GetValue("MajorVersion");
                    // The cast needs a DWORD value; a value stored as any other type throws
                    // InvalidCastException, which is not caught here.
                    if (iisMajorVersion != null) return (int)iisMajorVersion;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns true only when W3SVC reports Running. Stopped, starting or paused states give
        /// false, and so does any exception, such as the service not being installed, which is also
        /// logged.
        /// </summary>
        public static bool IsIISRunning()
        {
            bool result = false;
            try
            {
            ServiceController svc = new ServiceController("W3SVC");

                if (svc.Status == ServiceControllerStatus.Running)
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Check IIS Running", e);
            }
            return result;
        }

        /// <summary>
        /// Get OS version
        /// </summary>
        /// <returns></returns>
        public static OSVERSIONINFO GetOSVersionInfo()
        {
            // The size field has to be set before the call; the API uses it to tell which layout
            // it was given.
            OSVERSIONINFO osVersionInfo = new OSVERSIONINFO() { dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFO)) };
            GetVersionEx(ref osVersionInfo);
            return osVersionInfo;
        }

        /// <summary>
        /// Prepear IIS:
        ///     1. Reinstall ASP.Net 4.0
        ///     2. Command
        ///         DISM /online /enable-feature /featurename:IIS-ASPNET45 /all
        ///     3. Command
        ///         DISM /online /enable-feature /featurename:WCF-HTTP-Activation45 /all
        /// </summary>
        public static void PrepareIis()
        {
            Logger.Debug("PrepearIIS: re-register aspnet use latest version of .net");
            var iisVersion = WebDirContext.IISVersion;
            // Only the three known IIS version constants do any work; any other version leaves IIS
            // untouched.
            switch (iisVersion)
            {
                case WebDirContext.IIS_VERSION_7_32:
                    {
                        // aspnet_regiis is run once with each value of GetFrameworkPath's first
                        // argument. A path that does not exist on disk is skipped rather than
                        // treated as an error.
                        var path = FrameworkManager.GetFrameworkPath(false, FrameworkManager.FrameworkVersion.Forth) + "\\aspnet_regiis.exe";
                        if (System.IO.File.Exists(path))
                        {
                            ProcessManager.RunProcess(path, ProcArgs);
                        }
                        path = FrameworkManager.GetFrameworkPath(true, FrameworkManager.FrameworkVersion.Forth) + "\\aspnet_regiis.exe";
                        if (System.IO.File.Exists(path))
                        {
                            ProcessManager.RunProcess(path, ProcArgs);
                        }
                    }
                    break;
                case WebDirContext.IIS_VERSION_7_64:
                case WebDirContext.IIS_VERSION_10:
                    {
                        var osInfo = GetOSVersionInfo();
                        // DISM runs when the OS major version is below 10, or when the product
                        // type is a workstation. For example, a major version of 6 runs it, and a
                        // major version of 10 with product type 3 skips it.
                        if (osInfo.dwMajorVersion < 10 || osInfo.wProductType == 1/*VER_NT_WORKSTATION*/)
                        {
                            // The path is built as %windir%\system32\dism.exe; if the file is not
                            // there, neither feature is enabled.
                            string dismPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "system32"), "dism.exe");
                            if (File.Exists(dismPath))
                            {
                                Logger.Debug($"Run {dismPath} with {dismAspNetArgs} arguments");
                                // The two features are enabled one after the other, ASP.NET first,
                                // and the result of neither run is checked here.
                                ProcessManager.RunProcess(dismPath, dismAspNetArgs);
                                Logger.Debug($"Run {dismPath} with {dismWcfActivationArgs} arguments");
                                ProcessManager.RunProcess(dismPath, dismWcfActivationArgs);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Register virtual directory
        /// </summary>
        /// <param name="webDirectoryName">Web directory (Name of application)</param>
        /// <param name="applicationPath">Physical path to application</param>
        public static void RegisterVirtualDirectory(string webDirectoryName, string applicationPath)
        {
            Logger.Debug("RegisterVirtualDirectory");
            var iisVersion = WebDirContext.IISVersion;

            // Only the three known versions register anything; any other version returns without
            // doing anything or logging.
            switch (iisVersion)
            {
                case WebDirContext.IIS_VERSION_7_32:
                case WebDirContext.IIS_VERSION_7_64:
                case WebDirContext.IIS_VERSION_10:
                    RegistrationIn7Iis(webDirectoryName, applicationPath);
                    break;
            }
        }

        /// <summary>
        /// Removes the application and then, unless onlyApp is true, the site and the pool the
        /// installer created once nothing else uses them. All removals are made on one
        /// ServerManager and written together by the final CommitChanges.
        /// </summary>
        private static void UnRegistrationIn7Iis(string webDirectoryName, bool onlyApp)
        {
            Logger.Debug($"UnRegistration {webDirectoryName}");
            var serverManager = new ServerManager();

            // 1. delete virtual dir
            Logger.Debug("Delete only virtual directory " + webDirectoryName);
            // Falls back to the default site when the configured site is missing. If both are
            // missing, webSite is null and the next line throws.
            var webSite = serverManager.Sites[WebDirContext.WebSiteName] ?? serverManager.Sites[WebDirContext.DefaultSiteName];
            // Applications are keyed by their path with a leading slash, for example "/Sales".
            var app = webSite.Applications[$"/{webDirectoryName}"];
            if (app != null)
            {
                webSite.Applications.Remove(app);
            }

            // 2. delete web site if it isn't default and doesn't contain any virtual directory
            if (!onlyApp && WebDirContext.CreateWebSite && !WebDirContext.WebSiteName.Equals(WebDirContext.DefaultSiteName))
            {
                Logger.Debug("Delete web site - " + WebDirContext.WebSiteName);
                // && binds tighter than ||, so this reads as "only the root application is left,
                // or no application is left". The removal above has already changed the in-memory
                // collection, so the application just removed is not counted.
                if (webSite.Applications.Count == 1 && webSite.Applications[0].Path == "/" || webSite.Applications.Count == 0)
                {
                    serverManager.Sites.Remove(webSite);
                }
            }

            // 3. delete application pool if it isn't default and doesn't contain any web site
            if (!onlyApp && WebDirContext.CreateAppPool && !WebDirContext.ApplicationPoolName.Equals(WebDirContext.DefaultAppPool))
            {
                Logger.Debug("Delete application pool - " + WebDirContext.ApplicationPoolName);
                var ap = serverManager.ApplicationPools[WebDirContext.ApplicationPoolName];
                if (ap != null)
                {
                    var apps = new List<Application>();
                    foreach (var site in serverManager.Sites)
                    {
                        // This looks for applications in every site that still use the pool. One
                        // reference anywhere keeps the pool.
                        apps.AddRange(site.Applications.Where(application => application.ApplicationPoolName == WebDirContext.ApplicationPoolName));
                    }

                    if (apps.Count == 0)
                    {
                        serverManager.ApplicationPools.Remove(ap);
                    }
                }
                else
                {
                    Logger.Debug($"Application Pool {WebDirContext.ApplicationPoolName} is already deleted.");
                }
            }

            // Until this single commit, every removal above exists only in memory; an exception
            // before it leaves IIS unchanged.
            serverManager.CommitChanges();
        }

        /// <summary>
        /// Unregister virtual directory
        /// </summary>
        /// <param name="webDirectoryName"></param>
        public static void UnRegisterVirtualDirectory(string webDirectoryName, bool onlyApp)
        {
            // When onlyApp is true, only the application is removed and the site and pool stay.
            // Unknown IIS versions do nothing.
            var iisVersion = WebDirContext.IISVersion;
            switch (iisVersion)
            {
                case WebDirContext.IIS_VERSION_7_32:
                case WebDirContext.IIS_VERSION_7_64:
                case WebDirContext.IIS_VERSION_10:
                    UnRegistrationIn7Iis(webDirectoryName, onlyApp);
                    break;
            }
        }

        /// <summary>
        /// AllowsAdd tells whether the IIS configuration lets new application pools be added.
        /// </summary>
        public static bool IsAppPoolSupportInIIS7()
        {
            return new ServerManager().ApplicationPools.AllowsAdd;
        }

        /// <summary>
        /// Returns false for unknown versions and also when the check throws; the exception is
        /// logged, not rethrown.
        /// </summary>
        public static bool IsAppPoolSupport(int iisVersion)
        {
            var result = false;
            try
            {
                switch (iisVersion)
                {
                    case WebDirContext.IIS_VERSION_7_32:
                    case WebDirContext.IIS_VERSION_7_64:
                    case WebDirContext.IIS_VERSION_10:
                        result = IsAppPoolSupportInIIS7();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Check application pool supporting in IIS ver.{0}", iisVersion), ex);
            }
            return result;
        }

        /// <summary>
        /// Only changes the given configuration object; the caller's CommitChanges is what writes
        /// it. Exceptions are logged and swallowed, so registration carries on without the mapping.
        /// </summary>
        private static void SetMimeTypeInIis7(Configuration configuration)
        {
            try
            {
                Logger.Info("Set mime type in IIS7");

                var section = configuration.GetSection("system.webServer/staticContent");
                ConfigurationElementCollection staticContentMime = section.GetCollection();
                ConfigurationElement amapMimeMap = null;
                // The scan makes sure that a later run does not add a second .amap entry to the
                // collection.
                foreach (ConfigurationElement item in staticContentMime)
                {
                    if (item["fileExtension"].ToString() == ".amap")
                    {
                        amapMimeMap = item;
                    }
                }

                if (amapMimeMap == null)
                {
                    ConfigurationElement mimeMap = staticContentMime.CreateElement("mimeMap");
                    mimeMap["fileExtension"] = ".amap";
                    mimeMap["mimeType"] = "octet/stream";
                    staticContentMime.Add(mimeMap);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing fileExtension attribute in an existing entry,
                // ends up here and leaves the collection unchanged.
                Logger.Error("Set mime type in IIS7", ex);
            }
        }
   
        /// <summary>
        /// Creates or reuses the application pool, then the site and the application, then adds the
        /// .amap MIME mapping and enables ASP.NET ISAPI. The pool, site and application are
        /// committed first, then the MIME and ISAPI changes are committed at the end.
        /// </summary>
        private static void RegistrationIn7Iis(string webDirectoryName, string applicationPath)
        {
            Logger.Debug($"Registration {webDirectoryName} in IIS7");
            var serverManager = new ServerManager();
            // The DataFileProcessor service gets its own pool name and, if the pool is created
            // below, the LocalSystem identity. Every other application uses the configured pool
            // with NetworkService.
            var applicationPoolName = webDirectoryName == Model.VirtualDirs.DataFileProcessorServiceName ? "DataFileProcessorAppPool" : WebDirContext.ApplicationPoolName;
            var appPool = serverManager.ApplicationPools[applicationPoolName];
            if (appPool == null)
            {
                if (serverManager.ApplicationPools.AllowsAdd)
                {
                    Logger.Debug($"Creating new {applicationPoolName} application pool.");
                    appPool = serverManager.ApplicationPools.Add(applicationPoolName);
                    appPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                    appPool.ManagedRuntimeVersion = "v4.0";
                    // An idle timeout of zero turns off idle shutdown, so worker processes are not
                    // stopped after a period of inactivity.
                    appPool.ProcessModel.IdleTimeout = TimeSpan.FromMinutes(0);
                    appPool.ProcessModel.IdentityType = webDirectoryName == Model.VirtualDirs.DataFileProcessorServiceName ? ProcessModelIdentityType.LocalSystem : ProcessModelIdentityType.NetworkService;
                    // The flag records that the installer created the pool; UnRegistrationIn7Iis
                    // checks it before deleting the pool.
                    if (!WebDirContext.CreateAppPool)
                    {
                        WebDirContext.CreateAppPool = true;
                    }
                }
                else
                {
                    Logger.Debug("The IIS doesn't allow to adding new application pool, using default " + WebDirContext.DefaultAppPool);
                    // This changes the shared context, so later registrations and unregistration
                    // also use the default pool. The flag cleared below stops unregistration from
                    // treating the default pool as installer-owned.
                    WebDirContext.ApplicationPoolName = WebDirContext.DefaultAppPool;
                    // The lookup uses the default name that was just assigned. Applications are
                    // then bound to that default pool.
                    applicationPoolName = WebDirContext.DefaultAppPool;
                    appPool = serverManager.ApplicationPools[applicationPoolName];

                    if (appPool == null)
                    {
                        throw new Exception($"It is impossible to using application pools. The creating new application pools is denied and the default {WebDirContext.DefaultAppPool} application pool doesn't exist.");
                    }

                    if (WebDirContext.CreateAppPool)
                    {
                        WebDirContext.CreateAppPool = false;
                    }
                }
            }
            else
            {
                // An existing pool only gets its idle timeout changed. The change is written by
                // the CommitChanges inside CreateWebSiteIn7Iis, which uses this same
                // ServerManager.
                appPool.ProcessModel.IdleTimeout = TimeSpan.FromMinutes(0);
            }

            // Pool changes made above are committed together with the site and application by this
            // call.
            CreateWebSiteIn7Iis(serverManager, applicationPoolName, webDirectoryName, applicationPath);
            // A new ServerManager loads the configuration as just committed, including any site
            // that CreateWebSiteIn7Iis has created.
            serverManager = new ServerManager();

            // WebSiteName may have been replaced with the default site name inside
            // CreateWebSiteIn7Iis, so this reads the configuration of the site actually used.
            var configuration = serverManager.GetWebConfiguration(WebDirContext.WebSiteName);
            if (configuration != null)
            {
                SetMimeTypeInIis7(configuration);
                // SetIsapiIn7Iis edits this same ServerManager's applicationHost configuration, so
                // the one commit below writes both the MIME and ISAPI changes.
                SetIsapiIn7Iis(serverManager);
            }
            serverManager.CommitChanges();
        }

        /// <summary>
        /// Create web site and path for app in IIS7
        /// </summary>
        /// <param name="serverManager"></param>
        /// <param name="appPoolName">application pool name</param>
        /// <param name="webDirectoryName"></param>
        /// <param name="applicationPath"></param>
        private static void CreateWebSiteIn7Iis(ServerManager serverManager, string appPoolName, string webDirectoryName, string applicationPath)
        {
            Logger.Debug("CreateWebSiteIn7IIS");

            // If the configured site is missing, it is created, or the default site is used when
            // adding is not allowed.
            var site = serverManager.Sites[WebDirContext.WebSiteName];
            if (site == null)
            {
                Logger.Debug($"Creating new {WebDirContext.WebSiteName} web site.");

                if (serverManager.Sites.AllowsAdd)
                {
                    // The new site serves %SystemDrive%\inetpub\wwwroot and is bound to
                    // WebDirContext.Port.
                    site = serverManager.Sites.Add(WebDirContext.WebSiteName, "%SystemDrive%\\inetpub\\wwwroot", WebDirContext.Port);
                    // Applications added to the new site later use this pool by default.
                    site.ApplicationDefaults.ApplicationPoolName = appPoolName;
                    if (!WebDirContext.CreateWebSite)
                    {
                        WebDirContext.CreateWebSite = true;
                    }
                }
                else
                {
                    Logger.Debug("The IIS doesn't allow to adding new web site, using default " + WebDirContext.DefaultSiteName);
                    // This overwrites the shared site name, so the configuration lookup in
                    // RegistrationIn7Iis and any later unregistration target the default site.
                    WebDirContext.WebSiteName = WebDirContext.DefaultSiteName;
                    site = serverManager.Sites[WebDirContext.WebSiteName];

                    if (site == null)
                    {
                        throw new Exception($"It is impossible to using web sites. The creating new web site is denied and the default {WebDirContext.DefaultSiteName} web site doesn't exist.");
                    }

                    if (WebDirContext.CreateWebSite)
                    {
                        WebDirContext.CreateWebSite = false;
                    }
                }
            }

            // An existing application at the same path is removed first, so running registration
            // again replaces its physical path and pool rather than failing on a duplicate path.
            var app = site.Applications[$"/{webDirectoryName}"];
            if (app != null)
            {
                Logger.Warn($"The virtual directory {webDirectoryName} is already exist. Application path = {app.Path}. The directory will be removed");
                site.Applications.Remove(app);
            }

            Logger.Debug($"Creating new {webDirectoryName} virtual directory.");
            app = site.Applications.Add($"/{webDirectoryName}", applicationPath);
            app.ApplicationPoolName = appPoolName;
            // Commits here, and RegistrationIn7Iis commits again using a new ServerManager.
            serverManager.CommitChanges();
        }

        /// <summary>
        /// Set isapi (Enable ASP.net v4.0) in IIS 7
        /// </summary>
        /// <param name="serverManager"></param>
        private static void SetIsapiIn7Iis(ServerManager serverManager)
        {
            // Does not commit anything; the caller's CommitChanges writes the changes. An
            // exception here is not caught, and the caller's final commit then does not run.
            Logger.Debug("SetIsapiIn7IIS");

            // The restriction list lives in applicationHost.config, not in a site's web.config.
            var isapiCgi = serverManager.GetApplicationHostConfiguration().GetSection("system.webServer/security/isapiCgiRestriction");
            var isapiCollection = isapiCgi.GetCollection();

            foreach (var item in isapiCollection)
            {
                var itemDescription = item.Attributes["description"].Value.ToString();
                var allowed = bool.Parse(item.Attributes["allowed"].Value.ToString());

                // Enables every entry whose description contains "ASP.NET", with a case-sensitive
                // match. Entries that are already allowed are left untouched.
                if ((itemDescription.Contains("ASP.NET")) && !allowed)
                {
                    item["allowed"] = true;
                }
            }
        }

        /// <summary>
        /// WCF fixing - MSDN example
        /// </summary>
        public static void WcfFix()
        {
            // All steps run in order inside one try block, so the first exception skips the
            // remaining steps; it is logged and never rethrown.
            try
            {
                Logger.Info("WCF fixing");
                const string ServicemodelRegArgs = "-ia -nologo";

                var winFolder = Model.WebDirectoryContext.WindowsFolder;

                // register services 3.0, 4.0
                Logger.Debug("Prepare ServicemodelReg.exe for x86");
                // ServicemodelReg.exe is run with "-ia -nologo" from each framework path that
                // exists on disk.
                var fileNameExe = FrameworkManager.GetFrameworkPath(false, FrameworkManager.FrameworkVersion.Forth) + "\\ServicemodelReg.exe";
                var arguments = "";
                if (System.IO.File.Exists(fileNameExe))
                {
                    arguments = ServicemodelRegArgs;
                    ProcessManager.RunProcess(fileNameExe, arguments);
                }

                Logger.Debug("Prepare ServicemodelReg.exe for 64bit");
                fileNameExe = FrameworkManager.GetFrameworkPath(true, FrameworkManager.FrameworkVersion.Forth) + "\\ServicemodelReg.exe";
                if (System.IO.File.Exists(fileNameExe))
                {
                    arguments = ServicemodelRegArgs;
                    ProcessManager.RunProcess(fileNameExe, arguments);
                }

                // register WCF 3.5
                fileNameExe = string.Concat(winFolder, "\\Microsoft.NET\\Framework\\v3.5\\WFServicesReg.exe");
                arguments = "/c";
                // Unlike the other tools here, WFServicesReg.exe is run without first checking
                // that the file exists.
                ProcessManager.RunProcess(fileNameExe, arguments);

                // reinstall aspnet 
                Logger.Debug("re-register aspnet use latest version of .net");
                fileNameExe = FrameworkManager.GetFrameworkPath(false, FrameworkManager.FrameworkVersion.Forth) + "\\aspnet_regiis.exe";
                if (System.IO.File.Exists(fileNameExe))
                {
                    arguments = ProcArgs;
                    ProcessManager.RunProcess(fileNameExe, arguments);
                }

                fileNameExe = FrameworkManager.GetFrameworkPath(true, FrameworkManager.FrameworkVersion.Forth) + "\\aspnet_regiis.exe";
                if (System.IO.File.Exists(fileNameExe))
                {
                    arguments = ProcArgs;
                    ProcessManager.RunProcess(fileNameExe, arguments);
                }

                // iisreset runs last so that IIS restarts after all the registrations above.
                fileNameExe = "iisreset";
                arguments = string.Empty;
                ProcessManager.RunProcess(fileNameExe, arguments);
            }
            catch (Exception ex)
            {
                Logger.Error("WCF fixing", ex);
            }
        }

	    /// <summary>
	    /// Builds RunCacls.bat in the install directory and runs it to grant full control on the
	    /// application's Web.Config. Failures are only logged.
	    /// </summary>
	    public static void RunCacls(string appName)
        {
            try
            {
                InstallationModel model = InstallationModel.Instance;

                string batPath = Path.Combine(model.InstallDirectory, "RunCacls.bat");
                if (File.Exists(batPath))
                {
                    File.Delete(batPath);
                }

                StreamWriter writer = File.CreateText(batPath);
                // The target is <InstallDirectory>\<appName>\Web.Config.
                string path = Path.Combine(model.InstallDirectory, $"{appName}\\Web.Config");

                // "echo y|" answers the confirmation prompt from cacls. /E edits the existing ACL
                // instead of replacing it and gives both accounts full control. Each "%" in the
                // path is doubled so that the batch file does not treat it as a variable
                // reference.
                writer.Write("echo y| cacls \"{0}\" /E /grant \"Network Service\":F \"IIS_IUSRS\":F", path.Replace("%", "%%"));
                writer.Close();

                Logger.Info($"Run cacls utility for {appName}");

                // A non-zero exit code is only logged as a warning and does not stop the
                // installer.
                var exitCode = ProcessManager.RunProcess(batPath);
                if (exitCode != 0)
                {
                    Logger.Warn($"Exit code of CALCS for {appName} is {exitCode}");
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Run cacls utility for {appName}", ex);
            }
        }

        /// <summary>
        /// GetApplicationPools
        /// </summary>
        public static List<string> GetApplicationPoolList()
        {
            Logger.Debug("GetApplicationPools");
            var result = new List<string>();
            var iisVersion = Model.WebDirectoryContext.IISVersion;
            // Unknown IIS versions give an empty list.
            switch (iisVersion)
            {
                case WebDirContext.IIS_VERSION_7_32:
                case WebDirContext.IIS_VERSION_7_64:
                case WebDirContext.IIS_VERSION_10:
                    result = GetApplicationPools7Iis();
                    break;
            }
            return result;
        }
        /// <summary>
        /// GetApplicationPools - IIS7
        /// </summary>
        private static List<string> GetApplicationPools7Iis()
        {
            Logger.Debug("GetApplicationPools7IIS");
            return new ServerManager().ApplicationPools.Select(appPool => appPool.Name).ToList();
        }

        /// <summary>
        /// Get web site list
        /// </summary>
        public static void GetWebSiteList()
        {
            Logger.Debug("GetWebSiteList");

            // The result is stored in AvailableSites rather than returned. When the version is 0,
            // which GetIisVersion returns when IIS is not found, the previous list is left
            // unchanged. A nonzero version outside the three constants stores an empty list.
            if (Model.WebDirectoryContext.IISVersion != 0)
            {
                List<WebSiteDefinition> sites = new List<WebSiteDefinition>();
                int iisVersion = Model.WebDirectoryContext.IISVersion;
                switch (iisVersion)
                {
                    case WebDirContext.IIS_VERSION_7_32:
                    case WebDirContext.IIS_VERSION_7_64:
                    case WebDirContext.IIS_VERSION_10:
                        sites = GetSites7Iis();
                        break;
                }
                Model.WebDirectoryContext.AvailableSites = sites;
            }
        }

        /// <summary>
        /// Get web sites from IIS
        /// </summary>
        private static List<WebSiteDefinition> GetSites7Iis()
        {
            Logger.Debug("GetSites7IIS");
            // Lists each site that has at least one http or https binding, with its ports and
            // protocols.
            var serverManager = new ServerManager();
            var siteCollection = serverManager.Sites;
            var result = new List<WebSiteDefinition>();
            foreach (var site in siteCollection)
            {
                if (site != null)
                {
                    try
                    {
                        Logger.Debug($"Web site name : {site.Name}");
                        WebSiteDefinition siteDef = new WebSiteDefinition()
                        {
                            WebSiteName = site.Name
                        };
                        // Contains("http") already matches "https", so every binding whose
                        // protocol contains "http" is included.
                        foreach (var binding in site.Bindings.Where(b => b.Protocol.Contains("http") || b.Protocol.Contains("https")))
                        {
                            PortDefinition portDef = new PortDefinition();
                            var bindingInformation = binding.BindingInformation;
                            Logger.Debug($"Web site binding information : {bindingInformation}");
                            // BindingInformation has the form "IP:port:host", so the port is the
                            // text between the first and last colon.
                            var indexBegin = bindingInformation.IndexOf(":") > 0 ? bindingInformation.IndexOf(":") : 0;
                            var indexEnd = bindingInformation.LastIndexOf(":") > 0 ? bindingInformation.LastIndexOf(":") : 0;
                            var length = indexEnd > indexBegin ? indexEnd - indexBegin : 1;
                            // Worked examples: "*:8080:" has colons at 1 and 6, giving length 5
                            // and Substring(2, 4) = "8080". A string with no colon gives
                            // Substring(1, 0), an empty string.
                            bindingInformation = bindingInformation.Substring(indexBegin + 1, length - 1);
                            int port;
                            // Text that cannot be parsed, including an empty port, falls back to
                            // port 80.
                            if (!Int32.TryParse(bindingInformation, out port))
                            {
                                port = 80;
                            }
                            portDef.Port = port;
                            portDef.PortType = binding.Protocol;

                            Logger.Debug($"Web site port : {port}");
                            Logger.Debug($"Web site protocol : {binding.Protocol}");
                            siteDef.Ports.Add(portDef);
                        }

                        // Sites without any http binding are left out of the result.
                        if (siteDef.Ports.Count > 0)
                        {
                            result.Add(siteDef);
                            Logger.Debug($"Web site {site.Name} is added");
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error in one site is logged and that site is skipped; the remaining
                        // sites are still listed.
                        Logger.Error("GetSites7IIS", ex);
                    }
                }
            }
            return result;
        }

    }
}
