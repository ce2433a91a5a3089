/*
 * Prepares the Data Load Manager landing page. Page_Load collects debug, test and profile switches
 * from request parameters and reads the session-check and auto-logout settings. It then ensures a
 * session through the dashboard provider for the DataLoadManager application type. Once a session
 * id exists, it emits a single startup script that seeds a client namespace object with those
 * values, the user's locale and the current version. An empty session id ends the load without the
 * script, and any exception is logged and rethrown.
 */
using System;
using System.Configuration;
using log4net;

namespace DataLoad
{
    public partial class Default : Insight.DashboardSystem.PageBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Default));

        public bool IsDebug { get; set; }

        /// <summary>
        /// Assigned just before the script is registered and also written into it as a quoted
        /// string; it stays null when the load ends early.
        /// </summary>
        public string Locale { get; set; }

        public string ManualTest { get; set; }

        public string StringsFileName { get; set; }

        public bool ViewTest { get; set; }

        public string TestFileName { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            Logger.Debug("Data Load Manager default page loaded");
            // Either the request or the Debug app setting can turn this on, and a request value
            // cannot override a config value of true.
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
            // A missing or non-numeric setting makes TryParse fail, giving the default of 5; the
            // auto-logout interval below follows the same rule.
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
                // A found session is refreshed through UpdateSession only when relogin-on-refresh
                // is enabled and the login page did not just set Session["IsLogin"] to "true".
                // When the marker is set it is cleared instead, so the skip applies to one load
                // only.
                if (sessionId != Guid.Empty)
                {
                    if (loginOnRefresh && (Context.Session["IsLogin"] as string) != "true")
                    {
                        sessionId = Insight.DashboardSystem.DashboardProvider.Instance.UpdateSession(Context, IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType.DataLoadManager, sessionId, out user);
                    }
                    else
                    {
                        Context.Session["IsLogin"] = null;
                    }
                    Context.Cache[Insight.DashboardSystem.DashboardProvider.Instance.GetKey(Context)] = sessionId;
                }
                    // Login is called whether or not a session was found, and it assigns user when
                    // it returns; an empty Guid means no session, and the page stops with no
                    // script.
                    sessionId =
                        Insight.DashboardSystem.DashboardProvider.Instance.Login(
                            Context, IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType.DataLoadManager, out user);
                    if (sessionId == Guid.Empty)
                    {
                        return;
                    }
                    Logger.Debug("User is logged in. Session ID = " + sessionId);
                    var cs = this.Page.ClientScript;
                    // Guards against registering the script twice in one request; the key is the
                    // page type plus StartUpScript.
                    if (!cs.IsStartupScriptRegistered(GetType(), "StartUpScript"))
                    {
                        Locale = user != null ? user.UserCultureInfo.Locale : System.Globalization.CultureInfo.InvariantCulture.Name;
                        // Booleans become lowercase JavaScript literals, and the session id,
                        // locale and version are quoted. Grid cell icons are inserted as returned
                        // and must already be a valid script expression.
                        cs.RegisterStartupScript(GetType(), "StartUpScript",
                                               "<script type=\"text/javascript\">\r\n" +
                                               "if (window.com === undefined) com = {};\r\n" +
                                               "if (com.ixbedor === undefined) com.ixbedor = {};" +
                                               "com.ixbedor.isDebug = " + IsDebug.ToString().ToLower() + ";" +
                                               "com.ixbedor.sessionId = '" + sessionId + "';" +
                                               "com.ixbedor.isAzure = " + Insight.ServiceUrl.RoleEnvironmentIsAvailable.ToString().ToLower() + ";" +
                                               "com.ixbedor.isProfile = " + profile.ToString().ToLower() + ";" +
                                               "com.ixbedor.locale = '" + Locale + "';" +
                                               "com.ixbedor.autoCheckSession = " + autoCheckSession.ToString().ToLower() + ";" +
                                               "com.ixbedor.autoCheckSessionInterval = " + autoCheckSessionInterval + ";" +
                                               "com.ixbedor.autoLogout = " + autoLogout.ToString().ToLower() + ";" +
                                               "com.ixbedor.autoLogoutInterval = " + autoLogoutInterval + ";" +
                                               "com.ixbedor.gridCellIcons = " + Insight.DashboardSystem.DashboardProvider.Instance.GetGridCellIcons() + ";" +
                                               "com.ixbedor.version = '" + IxbeDor.Insight.Common.BAMConfiguration.GetCurrentVersion() + "';" +
                                               "</script>");
                    }
            }
            catch (Exception ex)
            {
                // Logs and rethrows so Application_Error decides between the logout redirect and
                // the error page.
                Logger.Error("Couldn't login", ex);
                throw;
            }
        }
    }
}
