using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.ConfigurationSection: a section of a configuration
// file.
namespace Microsoft.Web.Administration
{
    public sealed class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement element)
            : base(element)
        {
        }

        /// <summary>
        /// The child elements of the section (&lt;add&gt;, &lt;mimeMap&gt; …).
        /// </summary>
        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(Element);
        }
    }
}
