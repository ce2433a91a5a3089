using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.ApplicationDefaults: the &lt;applicationDefaults&gt;
// element of a site.
namespace Microsoft.Web.Administration
{
    public sealed class ApplicationDefaults
    {
        private readonly XElement _element;

        internal ApplicationDefaults(XElement element)
        {
            _element = element;
        }

        public string ApplicationPoolName
        {
            get { return (string)_element.Attribute("applicationPool"); }
            set { _element.SetAttributeValue("applicationPool", value); }
        }
    }
}
