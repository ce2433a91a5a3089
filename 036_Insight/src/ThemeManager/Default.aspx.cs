/*
 * Builds the Theme Manager landing page. Page_Load gathers request switches and the session-check
 * and auto-logout settings, then ensures a session through the dashboard provider for the
 * ThemeManager application type. Once a session exists, it emits one startup script with these
 * values, the supported locales and the provider's culture info. Locale prefers a valid culture
 * name from the request over the user's own, and any exception is logged and rethrown.
 */
using System;
using System.Configuration;
using log4net;

namespace ThemeManager
{
    public partial class Default : Insight.DashboardSystem.PageBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Default));

        public bool IsDebug { get; set; }

        public string ManualTest { get; set; }

        public string StringsFileName { get; set; }

        public bool ViewTest { get; set; }

        public string TestFileName { get; set; }
        
        public string Locale { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            Logger.Debug("Insight Studio default page loaded");
            // Either the request or the Debug app setting suffices, compared ignoring case.
            IsDebug = Request.Params["Debug"] != null && Request.Params["Debug"].ToLower() == "true" ||
                      (ConfigurationManager.AppSettings["Debug"] != null &&
                       ConfigurationManager.AppSettings["Debug"].ToLower() == "true");
            ManualTest = Request.Params["ManualTest"];
            ViewTest = Request.Params["ViewTest"] != null && Request.Params["ViewTest"].ToLower() == "true";
            TestFileName = Request.Params["TestFileName"];

            bool profile = Request.Params["Profile"] != null && Request.Params["Profile"].ToLower() == "true";
            var loginOnRefresh = IxbeDor.Insight.Common.SettingsManager.GetBoolSettings(IxbeDor.Insight.Common.SettingsManager.Instance, "Insight.Web.ReloginOnRefresh", false);

            var autoCheckSession = IxbeDor.Insight.Common.SettingsManager.GetBoolSettings(IxbeDor.Insight.Common.SettingsManager.Instance, "Insight.Web.AutoCheckSession", true);

            int autoCheckSessionInterval;
            // Defaults to 5 when the setting is absent or not an integer, and the auto-logout
            // interval uses the same fallback.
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
                var sessionId = Insight.DashboardSystem.DashboardProvider.Instance.GetSessionId(Context);
                IxbeDor.Insight.DataDefs.AuthenticationCore.User user;
                if (sessionId != Guid.Empty)
                {
                    // Refreshes an existing session only when relogin-on-refresh is on and the
                    // login page has not just set Session["IsLogin"]; a set marker is cleared so
                    // it is honoured once.
                    if (loginOnRefresh && (Context.Session["IsLogin"] as string) != "true")
                    {
                        sessionId = Insight.DashboardSystem.DashboardProvider.Instance.UpdateSession(Context, IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType.ThemeManager, sessionId, out user);
                    }
                    else
                    {
                        Context.Session["IsLogin"] = null;
                    }
                    // Cached under the provider's per-context key before Login runs.
                    Context.Cache[Insight.DashboardSystem.DashboardProvider.Instance.GetKey(Context)] = sessionId;
                }
                    // Login follows on every load and assigns user; Guid.Empty stops the page
                    // before any script is registered.
                    sessionId =
                        Insight.DashboardSystem.DashboardProvider.Instance.Login(
                            Context, IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType.ThemeManager, out user);
                    if (sessionId == Guid.Empty)
                    {
                        return;
                    }
                    Logger.Debug("User is logged in. Session ID = " + sessionId);
                var cs = this.Page.ClientScript;
                    
                    // Emitted at most once per request, keyed by page type and StartUpScript.
                    if (!cs.IsStartupScriptRegistered(GetType(), "StartUpScript"))
                    {
                        var requestedLocale = Request.Params["locale"];
                        // A request locale wins when .NET recognizes it as a culture, such as
                        // ?locale=fr-FR. An unrecognized name falls through to the user's culture,
                        // or to the invariant name when there is no user.
                        Locale = IsCultureName(requestedLocale) ? requestedLocale : (user != null ? user.UserCultureInfo.Locale : System.Globalization.CultureInfo.InvariantCulture.Name);
                        // Locale is not written into this script, while supportedLocales and
                        // cultureInfo come straight from the provider unquoted, so they must be
                        // valid script expressions.
                        cs.RegisterStartupScript(GetType(), "StartUpScript",
                                               "<script type=\"text/javascript\">\r\n" +
                                               "if (window.com === undefined) com = {};\r\n" +
                                               "if (com.ixbedor === undefined) com.ixbedor = {};" +
                                               "com.ixbedor.isDebug = " + IsDebug.ToString().ToLower() + ";" +
                                               "com.ixbedor.sessionId = '" + sessionId + "';" +
                                               "com.ixbedor.isProfile = " + profile.ToString().ToLower() + ";" +
                                               "com.ixbedor.version = '" + IxbeDor.Insight.Common.BAMConfiguration.GetCurrentVersion()+ "';" +
                                               "com.ixbedor.autoCheckSession = " + autoCheckSession.ToString().ToLower() + ";" +
                                               "com.ixbedor.autoCheckSessionInterval = " + autoCheckSessionInterval + ";" +
                                               "com.ixbedor.autoLogout = " + autoLogout.ToString().ToLower() + ";" +
                                               "com.ixbedor.autoLogoutInterval = " + autoLogoutInterval + ";" +
                                               "com.ixbedor.gridCellIcons = " + Insight.DashboardSystem.DashboardProvider.Instance.GetGridCellIcons() + ";" +
                                               "com.ixbedor.supportedLocales = " + Insight.DashboardSystem.DashboardProvider.Instance.GetSupportedLocales() + ";" +
                                               "com.ixbedor.cultureInfo = " + Insight.DashboardSystem.DashboardProvider.Instance.GetCultureInfo() + ";" +
                                               "</script>");
                    }
                
            }
            catch (Exception ex)
            {
                // Logged and rethrown for Application_Error to handle.
                Logger.Error("Couldn't login", ex);
                throw;
            }
        }

        /// <summary>
        /// Null is rejected up front; any other name counts as a culture exactly when
        /// GetCultureInfo accepts it without throwing CultureNotFoundException.
        /// </summary>
        private static bool IsCultureName(string name)
        {
            if (name == null)
            {
                return false;
            }
            try
            {
                System.Globalization.CultureInfo.GetCultureInfo(name);
                return true;
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                return false;
            }
        }
    }
}
