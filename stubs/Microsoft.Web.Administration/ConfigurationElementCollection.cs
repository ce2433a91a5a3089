using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.ConfigurationElementCollection: the child elements of
// a section.
namespace Microsoft.Web.Administration
{
    public sealed class ConfigurationElementCollection : IEnumerable<ConfigurationElement>
    {
        private readonly XElement _element;

        internal ConfigurationElementCollection(XElement element)
        {
            _element = element;
        }

        public int Count
        {
            get { return _element.Elements().Count(); }
        }

        /// <summary>
        /// A new element of that name, not yet in the collection (see Add).
        /// </summary>
        public ConfigurationElement CreateElement(string elementTagName)
        {
            return new ConfigurationElement(new XElement(elementTagName));
        }

        public ConfigurationElement Add(ConfigurationElement element)
        {
            // There is no duplicate-key check here, while the library throws on a duplicate entry.
            _element.Add(element.Element);
            return element;
        }

        public IEnumerator<ConfigurationElement> GetEnumerator()
        {
            return _element.Elements().Select(e => new ConfigurationElement(e)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
