/*
 * Holds default English texts for error pages. Some contain HTML line breaks, and some have {0} or
 * {1} placeholders to be filled with string.Format.
 */
namespace Insight.DashboardSystem.Resources
{
    public class ErrorControl
    {
        public string LicenseExpired = "The license has expired.<br/>You can manage licenses in the ";
        public string ManageTool = "Administration tool.";
        public string BackToDashboard = "Back to Dashboard";
        public string HtmlNotSupported = "Your browser, \"{0}\" version: {1}, is not compatible with HTML5.";
        public string BackTo = "Back to {0}";
        public string Logo = "Logo";
        public string LicenseNotAllowedApplication = "Current application is not available with your license.<br/>Please contact your administrator.";
        public string UnableToLogIn = "Unable to log in to \"{0}\"";
    }
}
