// Stand-in for MasterDevs.ChromeDevTools.CommandAttribute: names the DevTools method a command class
// is sent as (e.g. "Page.captureScreenshot").
using System;

namespace MasterDevs.ChromeDevTools
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class CommandAttribute : Attribute
    {
        public CommandAttribute(string methodName)
        {
            MethodName = methodName;
        }

        public string MethodName { get; }
    }
}
