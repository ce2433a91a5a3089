using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.Application: one &lt;application&gt; of a site.
namespace Microsoft.Web.Administration
{
    public sealed class Application
    {
        private readonly Site _site;

        internal Application(XElement element, Site site)
        {
            Element = element;
            _site = site;
        }

        internal XElement Element { get; private set; }

        public string Path
        {
            get { return (string)Element.Attribute("path"); }
            set { Element.SetAttributeValue("path", value); }
        }

        /// <summary>
        /// The application's own pool, else the site's default pool.
        /// </summary>
        public string ApplicationPoolName
        {
            get { return (string)Element.Attribute("applicationPool") ?? _site.DefaultApplicationPool; }
            set { Element.SetAttributeValue("applicationPool", value); }
        }

        public IList<VirtualDirectory> VirtualDirectories
        {
            // A new list each call, so adding to it changes nothing in the file, unlike the
            // library's VirtualDirectoryCollection.Add.
            get { return Element.Elements("virtualDirectory").Select(v => new VirtualDirectory(v)).ToList(); }
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
