/*
 * Returns the configuration section's raw XmlNode unchanged, so readers of the section receive
 * unparsed XML.
 */
using System.Configuration;
using System.Xml;

namespace PADService
{
    public class TimeAdjustmentRulesConfigurationSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            return section;
        }
    }
}
