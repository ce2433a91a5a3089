/*
 * Base page for admin screens. On load it resolves the dashboard session and user, and it sends
 * tenant admins whose license has expired to MTConsole.aspx. It then writes the browser-side
 * constants, but only while the startup script key is not yet registered. GetSessionId runs first
 * and fills SessionId, which WriteClientProperties then passes to the high-availability and status
 * queries. When no session or no user is found, the page loads normally and no constants are
 * written.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using log4net;

namespace Insight.DashboardSystem
{
    public class DefaultAdminPage : PageBase
    {
        private const string StartupScriptKey = "StartUpScript";
        protected readonly ILog Logger;

        public DefaultAdminPage()
        {
            // GetType() gives the runtime type, so log entries carry the name of the derived page,
            // such as Insight.Admin.Default, not this base class.
            Logger = LogManager.GetLogger(GetType());
        }

        /// <summary>Raises the <see cref="E:System.Web.UI.Control.Load" /> event.</summary>
        /// <param name="e">The <see cref="T:System.EventArgs" /> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                User user;
                // SessionId has to be assigned here, before WriteClientProperties runs, because
                // that method passes SessionId to DashboardProvider.
                SessionId = GetSessionId(out user);
                // An empty Guid or a null user means nobody is logged in. The base load still runs
                // so the page lifecycle continues, just without constants.
                if (SessionId == Guid.Empty || user == null)
                {
                    base.OnLoad(e);
                    return;
                }
                Logger.Debug("User is logged in. Session ID = " + SessionId);
                // The redirect applies only to tenant admins with an expired license. The check is
                // skipped on the MTConsole page itself, since that page is the redirect target.
                if (user.IsTenantAdmin && user.IsLicenseExpired && PageType != EPageType.MTConsole)
                {
                    Response.Redirect("MTConsole.aspx");
                }
                // This guard keeps the constants from being written a second time when the script
                // key is already registered for this page type.
                if (!Page.ClientScript.IsStartupScriptRegistered(GetType(), StartupScriptKey))
                {
                    WriteClientProperties(user);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Couldn't login", ex);
                // The bare throw rethrows the original exception with its stack trace after it has
                // been logged.
                throw;
            }

            base.OnLoad(e);
        }

        private void WriteClientProperties(User user)
        {
            // The locale is chosen in order: the request locale first, then the user's culture
            // locale, then the invariant culture name. The user is never null on this path because
            // OnLoad returned early for a null user.
            Locale = RequestLocale ?? (user != null ? user.UserCultureInfo.Locale : System.Globalization.CultureInfo.InvariantCulture.Name);
            bool isAzure = ServiceUrl.RoleEnvironmentIsAvailable;
            bool isLicenseExpired = user.IsLicenseExpired;
            bool isSetupSolutionMode = !String.IsNullOrEmpty(Request.Params["SetupSolutionMode"]);
            bool autoCheckSession = SettingsManager.GetBoolSettings(SettingsManager.Instance, "Insight.Web.AutoCheckSession", true);
            int autoCheckSessionInterval;
            // A missing or non-numeric setting falls back to 5. For example, a value of "abc"
            // makes TryParse fail and yields 5. The autoLogoutInterval below follows the same
            // rule.
            if (!Int32.TryParse(SettingsManager.Instance.GetSetting("Insight.Web.AutoCheckSessionInterval"), out autoCheckSessionInterval))
                autoCheckSessionInterval = 5;
            bool autoLogout = SettingsManager.GetBoolSettings(SettingsManager.Instance, "Insight.Web.AutoLogout", false);
            int autoLogoutInterval;
            if (!Int32.TryParse(SettingsManager.Instance.GetSetting("Insight.Web.AutoLogoutInterval"), out autoLogoutInterval))
                autoLogoutInterval = 5;
            var gridCellIcons = DashboardProvider.Instance.GetGridCellIcons();
            var supportedLocales = DashboardProvider.Instance.GetSupportedLocales();
            var locale = Locale;
            // Because of the short-circuit &&, IsHighAvailabilityEnabled is not called at all when
            // the license has expired, and the flag is false.
            var isHighAvailabilityEnabled = !isLicenseExpired && DashboardProvider.Instance.IsHighAvailabilityEnabled(SessionId);
            // Multi-tenant admin mode means a tenant admin who has no tenant id, where an empty or
            // whitespace-only id counts as none.
            var isMultiTenantAdminMode = user.IsTenantAdmin && string.IsNullOrWhiteSpace(user.TenantId);
            // Each Add appends one com-namespace assignment, in call order. The overload is chosen
            // by static type: bools become lowercase literals, ints become bare numbers, floats
            // use invariant formatting, arrays, enumerables and dictionaries become JSON, and
            // anything else is quoted and JavaScript-escaped.
            constants.Add("manualTest", ManualTest);
            constants.Add("isAzure", isAzure);
            constants.Add("isLicenseExpired", isLicenseExpired);
            constants.Add("isSetupSolutionMode", isSetupSolutionMode);
            constants.Add("autoCheckSession", autoCheckSession);
            constants.Add("autoCheckSessionInterval", autoCheckSessionInterval);
            constants.Add("autoLogout", autoLogout);
            constants.Add("autoLogoutInterval", autoLogoutInterval);
            constants.Add("gridCellIcons", gridCellIcons);
            constants.Add("supportedLocales", supportedLocales);
            constants.Add("locale", locale);
            constants.Add("isHighAvailabilityEnabled", isHighAvailabilityEnabled);
            constants.Add("isMultiTenantAdminMode", isMultiTenantAdminMode);
            constants.Add("mode", DashboardProvider.Instance.GetStatus(SessionId, null));
            
        }
        /// <summary>
        /// If the provider already holds a session id, this may refresh it through UpdateSession,
        /// and it caches that id under the provider's key. Either way, the value returned and the
        /// user come from Login, which runs in every case.
        /// </summary>
        private Guid GetSessionId(out User user)
        {
            var relogin = SettingsManager.GetBoolSettings(SettingsManager.Instance, "Insight.Web.ReloginOnRefresh", false);
            var sessionId = DashboardProvider.Instance.GetSessionId(Context);
            if (sessionId != Guid.Empty)
            {
                // A refresh happens only when ReloginOnRefresh is on and the IsLogin flag set by
                // LoginControl.FillParameters is not "true". After a fresh login the flag is
                // cleared, so the next refresh does go through UpdateSession.
                if (relogin && Context.Session["IsLogin"] as string != "true")
                {
                    sessionId = DashboardProvider.Instance.UpdateSession(Context, ApplicationType, sessionId, out user);
                }
                else
                {
                    Context.Session["IsLogin"] = null;
                }
                Context.Cache[DashboardProvider.Instance.GetKey(Context)] = sessionId;
            }
            return DashboardProvider.Instance.Login(Context, ApplicationType, out user);
        }
    }
}
