/*
 * Queries the local IIS configuration through ServerManager. It lists application pools and sites
 * with their http and https ports. It also scans applications whose path contains /WcfDataService
 * or /Insight to find their web.config files, and reads from them the data service URL, the admin
 * config path and the key file used to decrypt project connection strings. Each query opens its
 * own ServerManager and returns the first match in site, application and virtual directory order.
 */
using Microsoft.Web.Administration;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
    /// <summary>
    /// Utility to manipulate websites and application pools
    /// </summary>
    internal class WebSitesHelper
    {
        /// <summary>
        /// Get a list of app pools .NET 4
        /// </summary>
        public static List<string> GetApplicationPools()
        {
            List<string> list = new List<string>();
            ServerManager serverManager = new ServerManager();

            foreach (ApplicationPool appPool in serverManager.ApplicationPools)
            {
                // Pools on CLR 1.x to 3.x are skipped; v4.0 pools and pools with no managed
                // runtime, whose version string is empty, are kept.
                if (appPool.ManagedRuntimeVersion.StartsWith("v1.")
                    || appPool.ManagedRuntimeVersion.StartsWith("v2.")
                    || appPool.ManagedRuntimeVersion.StartsWith("v3.")
                    ) continue;

                list.Add(appPool.Name);
            }

            return list;
        }

        /// <summary>
        /// Web site info
        /// </summary>
        internal class WebSiteInfo
        {
            public string Name { get; private set; }

            public List<WebSiteBinding> Bindings { get; private set; }

            public WebSiteBinding HttpBinding
            {
                get
                {
                    return GetBindings("http");
                }
            }

            public WebSiteBinding HttpsBinding
            {
                get
                {
                    return GetBindings("https");
                }
            }

            private WebSiteBinding GetBindings(string protocol)
            {
                // Returns the first binding whose protocol matches case-insensitively, or null
                // when the site has none.
                return Bindings.FirstOrDefault(c => string.Compare(c.Protocol, protocol, System.StringComparison.OrdinalIgnoreCase) == 0);
            }

            public List<string> Ports
            {
                get
                {
                    // Flattens ports across protocols: http [80, 8080] and https [443] give "80",
                    // "8080", "443".
                    List<string> ports = new List<string>();
                    foreach (WebSiteBinding binding in this.Bindings)
                    {
                        ports.AddRange(binding.Ports);
                    }
                    return ports;
                }
            }

            internal WebSiteInfo(string name, Dictionary<string, List<int>> bindings)
            {
                this.Name = name;
                // One WebSiteBinding per protocol key, holding every port collected for it.
                this.Bindings = bindings.Keys.Select(c => new WebSiteBinding(c, bindings[c])).ToList();
            }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Site binding type
        /// </summary>
        internal class WebSiteBinding
        {
            public string Protocol { get; private set; }
            public List<string> Ports { get; private set; }

            internal WebSiteBinding(string protocol, List<int> ports)
            {
                this.Protocol = protocol;
                // Ports are held as strings for display and comparison with entered text.
                Ports = ports.Select(c => c.ToString()).ToList();
            }

            public override string ToString()
            {
                return Protocol;
            }
        }

        /// <summary>
        /// List all web sites NET 4
        /// </summary>
        internal static List<WebSiteInfo> GetWebsites()
        {
            int[] defaultPorts = new int[] { 80, 443 };

            string defaultPortsOnly = ConfigurationManager.AppSettings["DefaultPortsOnly"];
            bool onlyDefaultPorts = false;
            if (!string.IsNullOrEmpty(defaultPortsOnly))
            {
                // Only "true" or "false", in any case, parse; any other text means all ports are
                // listed.
                if (!bool.TryParse(defaultPortsOnly, out onlyDefaultPorts))
                {
                    onlyDefaultPorts = false;
                }
            }

            List<WebSiteInfo> infos = new List<WebSiteInfo>();
            ServerManager serverManager = new ServerManager();
            foreach (Site site in serverManager.Sites)
            {
                Dictionary<string, List<int>> bindings = new Dictionary<string, List<int>>();
                foreach (Binding binding in site.Bindings)
                {
                    // Bindings with other protocols, such as net.tcp, are ignored.
                    if (binding.Protocol.Equals("http", StringComparison.InvariantCultureIgnoreCase) || binding.Protocol.Equals("https", StringComparison.InvariantCultureIgnoreCase))
                    {
                        int port = binding.EndPoint.Port;
                        // With DefaultPortsOnly true, a site bound to http:8080 and https:443
                        // keeps only https 443.
                        if (onlyDefaultPorts && !defaultPorts.Contains(port))
                        {
                            continue;
                        }

                        // Groups by protocol text as written; the dictionary is case-sensitive, so
                        // "HTTP" and "http" would form separate groups.
                        if (!bindings.ContainsKey(binding.Protocol))
                        {
                            bindings.Add(binding.Protocol, new List<int>());
                        }
                        bindings[binding.Protocol].Add(port);
                    }
                }

                // Sites left with no http or https ports are omitted.
                if (bindings.Count > 0)
                {
                    infos.Add(new WebSiteInfo(site.Name, bindings));
                }
            }

            return infos;
        }

        internal static Uri GetWcfDataServiceUrl()
        {
            ServerManager serverManager = new ServerManager();
            foreach (Site site in serverManager.Sites)
            {
                foreach (Application app in site.Applications)
                {
                    // Substring match, so a path like "/Insight/WcfDataService" also qualifies.
                    if (!app.Path.Contains("/WcfDataService")) continue;

                    foreach (VirtualDirectory vd in app.VirtualDirectories)
                    {
                        string webConfig = Path.Combine(vd.PhysicalPath, "Web.config");
                        if (!File.Exists(webConfig)) continue;
                       
                        string strValue = UpdateConfig.GetConfigValue(webConfig, "DataFileProcessorServiceUrl");
                        if (string.IsNullOrEmpty(strValue))
                        {
                            // Falls back to the prefixed key name when the plain key is absent or
                            // empty.
                            strValue = UpdateConfig.GetConfigValue(webConfig, "Insight.DataFileProcessor.DataFileProcessorServiceUrl");
                        }

                        if (string.IsNullOrEmpty(strValue)) continue;

                        Uri svcUrl = new Uri(strValue);
                        return new Uri(string.Format("{0}://localhost:{1}{2}", svcUrl.Scheme, svcUrl.Port, app.Path));
                    }
                }
            }

            return null;
        }

        internal static string GetInsightAdminConfig()
        {
            ServerManager serverManager = new ServerManager();
            foreach (Site site in serverManager.Sites)
            {
                foreach (Application app in site.Applications)
                {
                    if (!app.Path.Contains("/Insight")) continue;

                    foreach (VirtualDirectory vd in app.VirtualDirectories)
                    {
                        // The admin config sits in an Admin subfolder of the application's
                        // physical path.
                        string webConfig = Path.Combine(vd.PhysicalPath, "Admin","web.config");
                        if (!File.Exists(webConfig)) continue;

                        return webConfig;
                    }
                }
            }

            return string.Empty;
        }

        internal static string GetCustomKeyFile()
        {
            ServerManager serverManager = new ServerManager();
            foreach (Site site in serverManager.Sites)
            {
                foreach (Application app in site.Applications)
                {
                    if (!app.Path.Contains("/WcfDataService")) continue;

                    foreach (VirtualDirectory vd in app.VirtualDirectories)
                    {
                        string webConfig = Path.Combine(vd.PhysicalPath, "web.config");
                        if (!File.Exists(webConfig)) continue;

                        // The first non-empty Insight.KeyFile value found is returned; an empty
                        // string means none was found.
                        string strValue = UpdateConfig.GetConfigValue(webConfig, "Insight.KeyFile");
                        if (!string.IsNullOrEmpty(strValue))
                        {
                            return strValue;
                        }
                    }
                }
            }

            return string.Empty;
        }
    }
}
