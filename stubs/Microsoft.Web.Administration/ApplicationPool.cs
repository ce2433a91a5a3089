using System;
using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.ApplicationPool: one pool (&lt;add name=...&gt; under
// &lt;applicationPools&gt;). IIS's defaults apply to what the file leaves out: runtime v4.0,
// integrated pipeline.
namespace Microsoft.Web.Administration
{
    public sealed class ApplicationPool
    {
        internal ApplicationPool(XElement element)
        {
            Element = element;
        }

        internal XElement Element { get; private set; }

        public string Name
        {
            get { return (string)Element.Attribute("name"); }
        }

        public string ManagedRuntimeVersion
        {
            // An absent attribute gives a fixed default here, while the library falls back to
            // applicationPoolDefaults.
            get { return (string)Element.Attribute("managedRuntimeVersion") ?? "v4.0"; }
            set { Element.SetAttributeValue("managedRuntimeVersion", value); }
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            get
            {
                ManagedPipelineMode mode;
                return Enum.TryParse((string)Element.Attribute("managedPipelineMode"), true, out mode) ? mode : ManagedPipelineMode.Integrated;
            }
            set { Element.SetAttributeValue("managedPipelineMode", value.ToString()); }
        }

        public ApplicationPoolProcessModel ProcessModel
        {
            get { return new ApplicationPoolProcessModel(ServerManager.Element(Element, "processModel")); }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
