using System;
using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.ConfigurationElement: an element of a configuration
// section, whose attributes are read and set by name.
namespace Microsoft.Web.Administration
{
    public class ConfigurationElement
    {
        internal ConfigurationElement(XElement element)
        {
            Element = element;
        }

        internal XElement Element { get; private set; }

        public ConfigurationAttributeCollection Attributes
        {
            get { return new ConfigurationAttributeCollection(Element); }
        }

        /// <summary>
        /// The attribute's value as text (null when absent); booleans are written as IIS writes
        /// them ("true"/"false").
        /// </summary>
        public object this[string attributeName]
        {
            get { return (string)Element.Attribute(attributeName); }
            set { Element.SetAttributeValue(attributeName, value is bool ? ((bool)value ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)); }
        }
    }
}
