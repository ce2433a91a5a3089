using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.Configuration: a configuration file (or the
// &lt;location&gt; of a site in it) whose sections are addressed by path, e.g.
// "system.webServer/staticContent".
namespace Microsoft.Web.Administration
{
    public sealed class Configuration
    {
        private readonly XElement _root;

        internal Configuration(XElement root)
        {
            _root = root;
        }

        public ConfigurationSection GetSection(string sectionPath)
        {
            return new ConfigurationSection(ServerManager.Element(_root, sectionPath.Split('/')));
        }
    }
}
