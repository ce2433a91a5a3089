/*
 * Authenticates the user for the viewer's alert message page and passes the session id and a debug
 * flag to the browser in a startup script. On load it reads flags from the request and the app
 * settings. It takes any session id the DashboardProvider already knows, may refresh it, and
 * caches it under the provider's key, then logs in again through the provider. If login gives an
 * empty session id, the load ends without a script. Any exception is logged and rethrown.
 */
using System;
using System.Configuration;
using System.Globalization;
using Insight.DashboardSystem;
using log4net;

namespace InsightViewer
{
    public class AlertMessageView : PageBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (Default));
        
        public bool IsDebug { get; set; }
		public string Locale { get; set; }
        public bool ViewTest { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            Logger.Debug("Alert message view page loaded");
            // Flag values are lowercased before comparing, so "TRUE" and "True" also count; a
            // missing parameter gives false.
            ViewTest = Request.Params["ViewTest"] != null && Request.Params["ViewTest"].ToLower() == "true";
            // Debug is on when either the Debug request parameter or the Debug app setting is
            // "true".
            IsDebug = (Request.Params["Debug"] != null && Request.Params["Debug"].ToLower() == "true") ||
                      (ConfigurationManager.AppSettings["Debug"] != null && ConfigurationManager.AppSettings["Debug"].ToLower() == "true");
            var autoReloadOnSessonExpired = ConfigurationManager.AppSettings["ReloginOnRefresh"] != null && ConfigurationManager.AppSettings["ReloginOnRefresh"].ToLower() == "true";
            try
            {
                var sessionId = DashboardProvider.Instance.GetSessionId(Context);
                IxbeDor.Insight.DataDefs.AuthenticationCore.User user;
                if (sessionId != Guid.Empty)
                {
                    // UpdateSession runs only when relogin-on-refresh is configured and the
                    // IsLogin session marker is not "true", as the login pages set it; otherwise
                    // the marker is cleared, so the next load can take the update path.
                    if (autoReloadOnSessonExpired && Context.Session["IsLogin"] as string != "true")
                    {
                        sessionId = DashboardProvider.Instance.UpdateSession(Context, IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType.Viewer, sessionId, out user);
                    }
                    else 
                    {
                        Context.Session["IsLogin"] = null;
                    }
                    // Caches the session id, which UpdateSession may have replaced, under the key
                    // the provider computes for this context.
                    Context.Cache[DashboardProvider.Instance.GetKey(Context)] = sessionId;
                }
                // Login runs whether or not the block above ran; its result replaces sessionId,
                // and its user output replaces any user from UpdateSession.
                sessionId = DashboardProvider.Instance.Login(Context, IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType.Viewer, out user);

                if (sessionId == Guid.Empty)
                {
                    return;
                }

                Logger.Debug("User is logged in. Session ID = " + sessionId);

                var cs = Page.ClientScript;

                if (!cs.IsStartupScriptRegistered(GetType(), "StartUpScript"))
                {
                    // With no user, Locale falls back to the invariant culture's name.
                    Locale = (user == null) ? CultureInfo.InvariantCulture.Name : user.UserCultureInfo.Locale;
                    // A fixed key on this page type keeps the script to a single registration; the
                    // debug flag is lowercased so it becomes a JavaScript boolean literal.
                    cs.RegisterStartupScript(GetType(), "StartUpScript",
                        "<script type=\"text/javascript\">\r\n" +
                        "if (window.com === undefined) com = {};\r\n" +
                        "if (com.ixbedor === undefined) com.ixbedor = {};\r\n" +
                        "com.ixbedor.isDebug = " + IsDebug.ToString().ToLower() +
                        ";com.ixbedor.sessionId = '" + sessionId + "';</script>");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Couldn't login", ex);
                throw;
            }
        }
    }
}
