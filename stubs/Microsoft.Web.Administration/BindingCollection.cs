using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.BindingCollection: the &lt;bindings&gt; of a site.
namespace Microsoft.Web.Administration
{
    public sealed class BindingCollection : IEnumerable<Binding>
    {
        private readonly XElement _element;

        internal BindingCollection(XElement element)
        {
            _element = element;
        }

        public int Count
        {
            get { return _element.Elements("binding").Count(); }
        }

        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            var element = new XElement("binding", new XAttribute("protocol", bindingProtocol), new XAttribute("bindingInformation", bindingInformation));
            _element.Add(element);
            return new Binding(element);
        }

        public IEnumerator<Binding> GetEnumerator()
        {
            return _element.Elements("binding").Select(b => new Binding(b)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
