using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.ServerManager: the entry point to the IIS
// configuration. Here the configuration is the XML file applicationHost.config: the path given
// to the constructor, else the file named by the environment variable MWA_APPLICATIONHOST_CONFIG,
// else <CommonApplicationData>/IIS/config/applicationHost.config. A missing file is an IIS with
// no site and no pool. Changes are kept in memory until CommitChanges writes the file.
namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        public const string ConfigPathVariable = "MWA_APPLICATIONHOST_CONFIG";

        private readonly string _path;
        private readonly XDocument _document;
        private SiteCollection _sites;
        private ApplicationPoolCollection _pools;

        public ServerManager()
            : this(DefaultConfigPath())
        {
        }

        public ServerManager(string applicationHostConfigurationPath)
        {
            _path = applicationHostConfigurationPath;
            _document = File.Exists(_path) ? XDocument.Load(_path) : new XDocument(new XElement("configuration"));
        }

        public static string DefaultConfigPath()
        {
            var path = Environment.GetEnvironmentVariable(ConfigPathVariable);
            if (!string.IsNullOrEmpty(path))
                return path;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IIS", "config", "applicationHost.config");
        }

        public SiteCollection Sites
        {
            get { return _sites ?? (_sites = new SiteCollection(this, Element(Root, "system.applicationHost", "sites"))); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return _pools ?? (_pools = new ApplicationPoolCollection(Element(Root, "system.applicationHost", "applicationPools"))); }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(Root);
        }

        /// <summary>
        /// The configuration of a site: the sections under &lt;location path="siteName"&gt;.
        /// </summary>
        public Configuration GetWebConfiguration(string siteName)
        {
            var location = Root.Elements("location").FirstOrDefault(l => (string)l.Attribute("path") == siteName);
            if (location == null)
            {
                location = new XElement("location", new XAttribute("path", siteName));
                Root.Add(location);
            }
            return new Configuration(location);
        }

        public void CommitChanges()
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(_path));
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            _document.Save(_path);
        }

        public void Dispose()
        {
        }

        internal XElement Root
        {
            get { return _document.Root; }
        }

        internal static XElement Element(XElement parent, params string[] names)
        {
            var current = parent;
            foreach (var name in names)
            {
                var next = current.Element(name);
                if (next == null)
                {
                    next = new XElement(name);
                    current.Add(next);
                }
                current = next;
            }
            return current;
        }
    }
}
