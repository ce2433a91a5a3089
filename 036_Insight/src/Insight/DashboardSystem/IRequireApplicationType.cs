/*
 * Declares the three kinds of resource file, and an interface for objects whose application type
 * can be read and assigned.
 */
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace Insight.DashboardSystem
{
    public enum EResourceFileType
    {
        Strings,
        Enums,
        Properties
    }

    public interface IRequireApplicationType
    {
        EApplicationType ApplicationType { get; set; }
    }
}
