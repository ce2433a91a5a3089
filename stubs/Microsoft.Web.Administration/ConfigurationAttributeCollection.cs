using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.ConfigurationAttributeCollection: the attributes of a
// configuration element.
namespace Microsoft.Web.Administration
{
    public sealed class ConfigurationAttributeCollection
    {
        private readonly XElement _element;

        internal ConfigurationAttributeCollection(XElement element)
        {
            _element = element;
        }

        public ConfigurationAttribute this[string attributeName]
        {
            get { return new ConfigurationAttribute(_element, attributeName); }
        }
    }
}
