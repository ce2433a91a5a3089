/*
 * Lists the page types and holds default English page names, including a two-placeholder title
 * format, as public fields that ResourceHelper.GetValue looks up by enum name.
 */
namespace Insight.DashboardSystem
{
    public enum EPageType
    {
        Unknown,
        Default,
        Login,
        Error,
        Logout,
        MTConsole
    }
}

namespace Insight.DashboardSystem.Resources
{
    public class PageNames : IResource<EPageType>
    {
        public string PageNameFormat = "Insight {0} {1}";
        public string Error = "Error";
        public string Login = "Login";
        public string Logout = "Logout";
    }
}
