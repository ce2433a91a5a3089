using System.Linq;
using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.Site: one &lt;site&gt; of applicationHost.config.
namespace Microsoft.Web.Administration
{
    public sealed class Site
    {
        private readonly XElement _sites;

        internal Site(XElement element, XElement sites)
        {
            Element = element;
            _sites = sites;
        }

        internal XElement Element { get; private set; }

        public string Name
        {
            get { return (string)Element.Attribute("name"); }
            set { Element.SetAttributeValue("name", value); }
        }

        /// <summary>
        /// Id is read-only here, while in Microsoft.Web.Administration it can also be set; a site
        /// without an id attribute reads as 0.
        /// </summary>
        public long Id
        {
            get { return (long?)Element.Attribute("id") ?? 0; }
        }

        public BindingCollection Bindings
        {
            get { return new BindingCollection(ServerManager.Element(Element, "bindings")); }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(Element, this); }
        }

        /// <summary>
        /// The site's own &lt;applicationDefaults&gt;; an application without a pool of its own
        /// runs in that pool, else in the pool of the sites' defaults.
        /// </summary>
        public ApplicationDefaults ApplicationDefaults
        {
            get { return new ApplicationDefaults(ServerManager.Element(Element, "applicationDefaults")); }
        }

        internal string DefaultApplicationPool
        {
            get
            {
                var own = Element.Element("applicationDefaults");
                var pool = own == null ? null : (string)own.Attribute("applicationPool");
                if (pool == null)
                {
                    var defaults = _sites.Element("applicationDefaults");
                    pool = defaults == null ? null : (string)defaults.Attribute("applicationPool");
                }
                return pool ?? "DefaultAppPool";
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
