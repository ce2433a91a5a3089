using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.ApplicationPoolCollection: the
// &lt;applicationPools&gt; element of applicationHost.config.
namespace Microsoft.Web.Administration
{
    public sealed class ApplicationPoolCollection : IEnumerable<ApplicationPool>
    {
        private readonly XElement _element;

        internal ApplicationPoolCollection(XElement element)
        {
            _element = element;
        }

        public bool AllowsAdd
        {
            get { return true; }
        }

        public int Count
        {
            get { return _element.Elements("add").Count(); }
        }

        /// <summary>
        /// The pool of that name, or null.
        /// </summary>
        public ApplicationPool this[string name]
        {
            get
            {
                var pool = _element.Elements("add").FirstOrDefault(p => (string)p.Attribute("name") == name);
                return pool == null ? null : new ApplicationPool(pool);
            }
        }

        public ApplicationPool Add(string name)
        {
            if (this[name] != null)
                throw new System.InvalidOperationException(string.Format("Cannot add duplicate collection entry of type 'add' with unique key attribute 'name' set to '{0}'", name));
            var element = new XElement("add", new XAttribute("name", name));
            _element.Add(element);
            return new ApplicationPool(element);
        }

        public void Remove(ApplicationPool pool)
        {
            pool.Element.Remove();
        }

        public IEnumerator<ApplicationPool> GetEnumerator()
        {
            return _element.Elements("add").Select(p => new ApplicationPool(p)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
