using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.ConfigurationAttribute: one attribute of a
// configuration element.
namespace Microsoft.Web.Administration
{
    public sealed class ConfigurationAttribute
    {
        private readonly XElement _element;

        internal ConfigurationAttribute(XElement element, string name)
        {
            _element = element;
            Name = name;
        }

        public string Name { get; private set; }

        public object Value
        {
            // This always gives text or null, while the library gives schema-typed values.
            get { return (string)_element.Attribute(Name); }
            set { _element.SetAttributeValue(Name, value); }
        }
    }
}
