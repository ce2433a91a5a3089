using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.VirtualDirectory: one &lt;virtualDirectory&gt; of an
// application.
namespace Microsoft.Web.Administration
{
    public sealed class VirtualDirectory
    {
        private readonly XElement _element;

        internal VirtualDirectory(XElement element)
        {
            _element = element;
        }

        public string Path
        {
            get { return (string)_element.Attribute("path"); }
            set { _element.SetAttributeValue("path", value); }
        }

        /// <summary>
        /// The folder as configured, with %VARIABLES% expanded.
        /// </summary>
        public string PhysicalPath
        {
            get { return System.Environment.ExpandEnvironmentVariables((string)_element.Attribute("physicalPath") ?? ""); }
            set { _element.SetAttributeValue("physicalPath", value); }
        }
    }
}
