using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.ApplicationCollection: the applications of a site.
namespace Microsoft.Web.Administration
{
    public sealed class ApplicationCollection : IEnumerable<Application>
    {
        private readonly XElement _site;
        private readonly Site _owner;

        internal ApplicationCollection(XElement site, Site owner)
        {
            _site = site;
            _owner = owner;
        }

        public int Count
        {
            get { return _site.Elements("application").Count(); }
        }

        /// <summary>
        /// The application at that path ("/Name"), or null.
        /// </summary>
        public Application this[string path]
        {
            get
            {
                var element = _site.Elements("application").FirstOrDefault(a => string.Equals((string)a.Attribute("path"), path, System.StringComparison.OrdinalIgnoreCase));
                return element == null ? null : new Application(element, _owner);
            }
        }

        public Application this[int index]
        {
            get { return new Application(_site.Elements("application").ElementAt(index), _owner); }
        }

        /// <summary>
        /// An application at path whose root virtual directory is physicalPath.
        /// </summary>
        public Application Add(string path, string physicalPath)
        {
            if (this[path] != null)
                throw new System.InvalidOperationException(string.Format("Cannot add duplicate collection entry of type 'application' with unique key attribute 'path' set to '{0}'", path));
            var element = new XElement("application", new XAttribute("path", path),
                new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath)));
            var bindings = _site.Element("bindings");
            if (bindings != null)
                bindings.AddBeforeSelf(element);
            else
                _site.Add(element);
            return new Application(element, _owner);
        }

        public void Remove(Application application)
        {
            application.Element.Remove();
        }

        public IEnumerator<Application> GetEnumerator()
        {
            return _site.Elements("application").Select(a => new Application(a, _owner)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
