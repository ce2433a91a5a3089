/*
 * Describes an existing web site by name with its list of port bindings, each given as a type and
 * a port number. Ports starts as an empty list, so it is never null unless null is assigned.
 */
namespace Ixbedor.Insight.InstallManager.Model
{
    using System.Collections.Generic;

    public class WebSiteDefinition
    {
        public WebSiteDefinition()
        {
        }

        public string WebSiteName { get; set; }

        public List<PortDefinition> Ports
        {
            get
            {
                return _ports;
            }
            set
            {
                _ports = value;
            }
        }
        List<PortDefinition> _ports = new List<PortDefinition>();
    }

    public class PortDefinition
    {
        public PortDefinition()
        {
        }

        public string PortType { get; set; }

        public int Port { get; set; }
    }
}
