// Stand-in for MasterDevs.ChromeDevTools.SupportedByAttribute: the browser a command is known to
// work with. Informational only.
using System;

namespace MasterDevs.ChromeDevTools
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
    public class SupportedByAttribute : Attribute
    {
        public SupportedByAttribute(string browser)
        {
            Browser = browser;
        }

        public string Browser { get; }
    }
}
