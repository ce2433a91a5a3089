/*
 * Holds default English texts for the logout page, covering an explicit logout, an expired session
 * and a link back to the dashboard.
 */
namespace Insight.DashboardSystem.Resources
{
    public class LogoutControl
    {
        public string YouAreLogout = "You have been logged out.";
        public string BackToDashboard = "Back to Dashboard";
        public string SessionExpired = "Your session has expired.";
        public string ThankForUse = "Thank you for using Galtarix Dashboard!";
        public string Logo = "Logo";
    }
}
