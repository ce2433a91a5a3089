/*
 * Configuration section handler that returns the section's XML node as is and leaves parsing to
 * the caller.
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
