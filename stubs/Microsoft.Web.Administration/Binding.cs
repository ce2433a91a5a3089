using System.Net;
using System.Xml.Linq;

// Stand-in for Microsoft.Web.Administration.Binding: one &lt;binding&gt; of a site, whose
// binding information reads "address:port:host" ("*:80:" = port 80 on every address).
namespace Microsoft.Web.Administration
{
    public sealed class Binding
    {
        private readonly XElement _element;

        internal Binding(XElement element)
        {
            _element = element;
        }

        public string Protocol
        {
            get { return (string)_element.Attribute("protocol"); }
            set { _element.SetAttributeValue("protocol", value); }
        }

        public string BindingInformation
        {
            get { return (string)_element.Attribute("bindingInformation"); }
            set { _element.SetAttributeValue("bindingInformation", value); }
        }

        public string Host
        {
            get
            {
                var parts = (BindingInformation ?? "").Split(':');
                return parts.Length > 2 ? parts[2] : "";
            }
        }

        /// <summary>
        /// The address and port of the binding; "*" (or an empty address) is every address.
        /// Null when the binding information has no port (non-HTTP protocols).
        /// </summary>
        public IPEndPoint EndPoint
        {
            get
            {
                var parts = (BindingInformation ?? "").Split(':');
                int port;
                if (parts.Length < 2 || !int.TryParse(parts[1], out port))
                    return null;
                IPAddress address;
                if (parts[0] == "*" || parts[0] == "" || !IPAddress.TryParse(parts[0], out address))
                    address = IPAddress.Any;
                return new IPEndPoint(address, port);
            }
        }

        public override string ToString()
        {
            return Protocol + " " + BindingInformation;
        }
    }
}
