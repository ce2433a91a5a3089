using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.SiteCollection: the &lt;sites&gt; element of
// applicationHost.config.
namespace Microsoft.Web.Administration
{
    public sealed class SiteCollection : IEnumerable<Site>
    {
        private readonly ServerManager _manager;
        private readonly XElement _element;

        internal SiteCollection(ServerManager manager, XElement element)
        {
            _manager = manager;
            _element = element;
        }

        public bool AllowsAdd
        {
            get { return true; }
        }

        public int Count
        {
            get { return _element.Elements("site").Count(); }
        }

        /// <summary>
        /// The site of that name, or null.
        /// </summary>
        public Site this[string name]
        {
            get
            {
                var site = _element.Elements("site").FirstOrDefault(s => (string)s.Attribute("name") == name);
                return site == null ? null : new Site(site, _element);
            }
        }

        public Site this[int index]
        {
            get { return new Site(_element.Elements("site").ElementAt(index), _element); }
        }

        /// <summary>
        /// A site with an http binding on all addresses ("*:port:"), a root application in the
        /// default application pool and its root virtual directory at physicalPath.
        /// </summary>
        public Site Add(string name, string physicalPath, int port)
        {
            // IIS rejects a duplicate site name; this stub adds a second site with it.
            var ids = _element.Elements("site").Select(s => (long?)s.Attribute("id") ?? 0).ToList();
            var element = new XElement("site",
                new XAttribute("name", name),
                new XAttribute("id", (ids.Count == 0 ? 0 : ids.Max()) + 1),
                new XElement("bindings", new XElement("binding", new XAttribute("protocol", "http"), new XAttribute("bindingInformation", "*:" + port + ":"))));
            _element.Add(element);
            var site = new Site(element, _element);
            site.Applications.Add("/", physicalPath);
            return site;
        }

        public void Remove(Site site)
        {
            site.Element.Remove();
        }

        public IEnumerator<Site> GetEnumerator()
        {
            return _element.Elements("site").Select(s => new Site(s, _element)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
