using System;
using System.Xml;
using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.ApplicationPoolProcessModel: the &lt;processModel&gt;
// of a pool (identity and idle time-out; IIS defaults: ApplicationPoolIdentity, 20 minutes).
namespace Microsoft.Web.Administration
{
    public sealed class ApplicationPoolProcessModel
    {
        private readonly XElement _element;

        internal ApplicationPoolProcessModel(XElement element)
        {
            _element = element;
        }

        public TimeSpan IdleTimeout
        {
            get
            {
                TimeSpan value;
                // Absent values give fixed defaults here, not the applicationPoolDefaults
                // processModel values the library uses.
                return TimeSpan.TryParse((string)_element.Attribute("idleTimeout"), out value) ? value : TimeSpan.FromMinutes(20);
            }
            set { _element.SetAttributeValue("idleTimeout", value.ToString()); }
        }

        public ProcessModelIdentityType IdentityType
        {
            get
            {
                ProcessModelIdentityType value;
                return Enum.TryParse((string)_element.Attribute("identityType"), true, out value) ? value : ProcessModelIdentityType.ApplicationPoolIdentity;
            }
            set { _element.SetAttributeValue("identityType", value.ToString()); }
        }
    }
}
