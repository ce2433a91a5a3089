/*
 * Sets up the Studio landing page for a signed-in user. Page_Load reads debug, test and profile
 * switches from the request and reads the session-check and auto-logout settings from the
 * registered settings manager. It then makes sure a session exists through the dashboard provider.
 * Once login yields a session, it emits one startup script that seeds a client-side namespace
 * object with these values for the browser code. An expired license, reported as a WCF fault,
 * still lets the page render with a flag for the client, while any other failure is logged and
 * rethrown.
 */
using System;
using System.Configuration;
using log4net;

namespace Admin
{
    public partial class Default : Insight.DashboardSystem.PageBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Default));

        /// <summary>
        /// True when either the request's Debug parameter or the Debug app setting equals "true" in
        /// any letter case; it is written into the startup script as isDebug.
        /// </summary>
        public bool IsDebug { get; set; }

        public string ManualTest { get; set; }

        public string StringsFileName { get; set; }

        public bool ViewTest { get; set; }

        public string TestFileName { get; set; }

        public string Locale { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            Logger.Debug("Insight Studio default page loaded");
            // && binds tighter than ||, so either source alone turns debugging on, and a request
            // cannot switch off a Debug=true app setting.
            IsDebug = Request.Params["Debug"] != null && Request.Params["Debug"].ToLower() == "true" ||
                      (ConfigurationManager.AppSettings["Debug"] != null &&
                       ConfigurationManager.AppSettings["Debug"].ToLower() == "true");
            ManualTest = Request.Params["ManualTest"];
            ViewTest = Request.Params["ViewTest"] != null && Request.Params["ViewTest"].ToLower() == "true";
            TestFileName = Request.Params["TestFileName"];

            // Profile and SetupSolutionMode are plain request switches with no config fallback,
            // and only the text "true", ignoring case, sets them.
            bool profile = Request.Params["Profile"] != null && Request.Params["Profile"].ToLower() == "true";
            bool setupSolutionMode = Request.Params["SetupSolutionMode"] != null && Request.Params["SetupSolutionMode"].ToLower() == "true";
            var loginOnRefresh = IxbeDor.Insight.Common.SettingsManager.GetBoolSettings(IxbeDor.Insight.Common.SettingsManager.Instance, "Insight.Web.ReloginOnRefresh", false);

            var autoCheckSession = IxbeDor.Insight.Common.SettingsManager.GetBoolSettings(IxbeDor.Insight.Common.SettingsManager.Instance, "Insight.Web.AutoCheckSession", true);

            int autoCheckSessionInterval;
            bool isLicenseExpired = false;
            // TryParse fails on a null or non-numeric setting, so a missing key gives 5; zero or
            // negative numbers parse and pass through unchanged, and the auto-logout interval
            // below follows the same rule.
            if (!int.TryParse(IxbeDor.Insight.Common.SettingsManager.Instance.GetSetting("Insight.Web.AutoCheckSessionInterval"), out autoCheckSessionInterval))
            {
                autoCheckSessionInterval = 5;
            }

            var autoLogout = IxbeDor.Insight.Common.SettingsManager.GetBoolSettings(IxbeDor.Insight.Common.SettingsManager.Instance, "Insight.Web.AutoLogout", false);

            int autoLogoutInterval;
            if (!int.TryParse(IxbeDor.Insight.Common.SettingsManager.Instance.GetSetting("Insight.Web.AutoLogoutInterval"), out autoLogoutInterval))
            {
                autoLogoutInterval = 5;
            }

            try
            {
                // Declared outside the inner try so the license-expired path can still build the
                // script; on that path user stays null unless a call filled it before the fault.
                IxbeDor.Insight.DataDefs.AuthenticationCore.User user = null;
                Guid sessionId = Guid.Empty;
                try
                {
                    sessionId = Insight.DashboardSystem.DashboardProvider.Instance.GetSessionId(Context);
                    if (sessionId != Guid.Empty)
                    {
                        // An existing session is updated only when relogin-on-refresh is on and
                        // the request did not just come from the login page, which sets
                        // Session["IsLogin"] to "true". In the other case the marker is cleared,
                        // so only the first load after login skips the update.
                        if (loginOnRefresh && (Context.Session["IsLogin"] as string) != "true")
                        {
                            sessionId = Insight.DashboardSystem.DashboardProvider.Instance.UpdateSession(Context, IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType.Studio, sessionId, out user);
                        }
                        else
                        {
                            Context.Session["IsLogin"] = null;
                        }
                        Context.Cache[Insight.DashboardSystem.DashboardProvider.Instance.GetKey(Context)] = sessionId;
                    }
                    // Login runs on every load, whether or not a session was found above, and an
                    // empty result ends the page without any startup script.
                    sessionId =
                        Insight.DashboardSystem.DashboardProvider.Instance.Login(
                            Context, IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType.Studio, out user);
                    if (sessionId == Guid.Empty)
                    {
                        return;
                    }
                    Logger.Debug("User is logged in. Session ID = " + sessionId);
                }
                catch (System.ServiceModel.FaultException<IxbeDor.Insight.Common.LicenseException> lex)
                {
                    // Only an expired license is absorbed: the page goes on with sessionId as it
                    // stood before the fault and with isLicenseExpired set for the client.
                    if (lex.Detail.IsExpired)
                    {
                        isLicenseExpired = true;
                    }
                    else
                    {
                        Logger.Error("Couldn't login", lex);
                        throw;
                    }
                }

                var cs = this.Page.ClientScript;
                // Registration is keyed by the page type and the name StartUpScript, so the block
                // is emitted at most once per request.
                if (!cs.IsStartupScriptRegistered(GetType(), "StartUpScript"))
                {
                    // Falls back to the invariant culture name when no user came back, as on the
                    // license-expired path.
                    Locale = user != null ? user.UserCultureInfo.Locale : System.Globalization.CultureInfo.InvariantCulture.Name;
                    // Booleans are lowercased into JavaScript literals and the session id and
                    // version are quoted, while grid cell icons and supported locales are inserted
                    // as returned, so the provider must return valid script expressions. The
                    // high-availability flag is left out entirely when the license has expired.
                    cs.RegisterStartupScript(GetType(), "StartUpScript",
                        "<script type=\"text/javascript\">\r\n" +
                        "if (window.com === undefined) com = {};\r\n" +
                        "if (com.ixbedor === undefined) com.ixbedor = {};" +
                        "com.ixbedor.isDebug = " + IsDebug.ToString().ToLower() + ";" +
                        "com.ixbedor.sessionId = '" + sessionId + "';" +
                        "com.ixbedor.isProfile = " + profile.ToString().ToLower() + ";" +
                        "com.ixbedor.version = '" + IxbeDor.Insight.Common.BAMConfiguration.GetCurrentVersion() + "';" +
                        "com.ixbedor.isAzure = " + Insight.ServiceUrl.RoleEnvironmentIsAvailable.ToString().ToLower() + ";" +
                        "com.ixbedor.isLicenseExpired = " + isLicenseExpired.ToString().ToLower() + ";" +
                        "com.ixbedor.isSetupSolutionMode = " + setupSolutionMode.ToString().ToLower() + ";" +
                        "com.ixbedor.mode = '" + Insight.DashboardSystem.DashboardProvider.Instance.GetStatus() + "';" +
                        "com.ixbedor.autoCheckSession = " + autoCheckSession.ToString().ToLower() + ";" +
                        "com.ixbedor.autoCheckSessionInterval = " + autoCheckSessionInterval + ";" +
                        "com.ixbedor.autoLogout = " + autoLogout.ToString().ToLower() + ";" +
                        "com.ixbedor.autoLogoutInterval = " + autoLogoutInterval + ";" +
                        "com.ixbedor.gridCellIcons = " + Insight.DashboardSystem.DashboardProvider.Instance.GetGridCellIcons() + ";" +
                        "com.ixbedor.supportedLocales = " + Insight.DashboardSystem.DashboardProvider.Instance.GetSupportedLocales() + ";" +
                        (isLicenseExpired ? string.Empty : "com.ixbedor.isHighAvailabilityEnabled = " + Insight.DashboardSystem.DashboardProvider.Instance.IsHighAvailabilityEnabled(sessionId).ToString().ToLower() + ";") + 
                        "</script>");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a license fault that is not an expiry, is logged here and
                // rethrown for Application_Error to handle.
                Logger.Error("Couldn't login", ex);
                throw;
            }
        }
    }
}
