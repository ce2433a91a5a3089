/*
 * Builds the Studio's main page. It reads request flags and Insight.Web settings, copies single
 * sign-on claims into session state, and then takes one of three paths: a logout-and-reload
 * request, a relogin request, or authentication for the Studio application. On successful login it
 * emits a startup script that configures the com.ixbedor client object, including the viewer's
 * path and the locale. Redirect branches end the request. An empty login id ends the load without
 * a script, and any exception in the login branch is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Security.Authentication;
using System.Security.Claims;
using System.Threading;
using System.Web.Security;
using System.Web.UI;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Insight.DashboardSystem;
using log4net;
using Microsoft.IdentityModel.Claims;
using Microsoft.Ajax.Utilities;
using Configuration = IxbeDor.Insight.Common.BAMConfiguration;

namespace Studio
{
    public class Default : PageBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Default));
        public bool IsDebug { get; set; }
        public string Locale { get; set; }
        /// <summary>
        /// An optional locale request value; when present it takes precedence over the user's
        /// locale in the client script.
        /// </summary>
        public string RequestLocale 
        {
            get { return Request["locale"]; }
        }
        public string ManualTest
        {
            get { return Request["ManualTest"]; }
        }
        public bool ViewTest { get; set; }
        public bool AutoTest { get; set; }

    	protected void Page_Load(object sender, EventArgs e)
        {
            Logger.Debug("Insight Studio default page loaded");
            IsDebug = (Request.Params["Debug"] != null && Request.Params["Debug"].ToLower() == "true") ||
                      (ConfigurationManager.AppSettings["Debug"] != null && ConfigurationManager.AppSettings["Debug"].ToLower() == "true");
            // Flags count as true only for the value "true", in any letter case.
            ViewTest = (Request.Params["ViewTest"] != null && Request.Params["ViewTest"].ToLower() == "true");
            // AutoTest skips the provider login and uses a random session id.
            AutoTest = (Request.Params["AutoTest"] != null && Request.Params["AutoTest"].ToLower() == "true");
            var isProfile = Request.Params["Profile"] != null && Request.Params["Profile"].ToLower() == "true";
            // Relogin on refresh is off by default; session checking is on by default.
            var autoReloginOnRefresh = SettingsManager.GetBoolSettings(SettingsManager.Instance, "Insight.Web.ReloginOnRefresh", false);
            var isCheckSession = SettingsManager.GetBoolSettings(SettingsManager.Instance, "Insight.Web.AutoCheckSession", true);
            int checkSessionInterval;
            // A missing or non-integer interval falls back to 5 and is passed to the client
            // unchanged.
            if (!int.TryParse(SettingsManager.Instance.GetSetting("Insight.Web.AutoCheckSessionInterval"), out checkSessionInterval))
            {
                checkSessionInterval = 5;
            }
            var isLogout = SettingsManager.GetBoolSettings(SettingsManager.Instance, "Insight.Web.AutoLogout", false);
            int logoutInterval;
            if (!int.TryParse(SettingsManager.Instance.GetSetting("Insight.Web.AutoLogoutInterval"), out logoutInterval))
            {
                logoutInterval = 5;
            }

            // Runs before the branches so the claim values are in session state for both logout
            // handling and login.
            LoadSSO();

            if (Request.QueryString["reloadOnSessionExpired"] != null)
            {
                // A reloadOnSessionExpired request signs out of the dashboard and Forms
                // authentication, then reloads without the marker.
                DashboardProvider.Instance.Logout(Context, ApplicationType);
                FormsAuthentication.SignOut();
                var url = Request.Url.AbsoluteUri;
                // The three replacements cover each position of the marker:
                // "&reloadOnSessionExpired=1" after another parameter,
                // "?reloadOnSessionExpired=1&" first of several (leaving "?"), and
                // "?reloadOnSessionExpired=1" alone; for example, ?reloadOnSessionExpired=1&a=2
                // becomes ?a=2.
                url = url.Replace("&reloadOnSessionExpired=1", "").Replace("?reloadOnSessionExpired=1&", "?").Replace("?reloadOnSessionExpired=1", "");
                Response.Redirect(url, true);
            }
            else if (Request.QueryString["relogin"] != null)
            {
                // A relogin request logs out of the dashboard only and reloads.
                DashboardProvider.Instance.Logout(Context, ApplicationType);
                var url = Request.Url.AbsoluteUri;
                // With other parameters, only the "&relogin=1" form is removed; as the only
                // parameter, the "?relogin=1" form is removed.
                url = url.Replace((Request.QueryString.Count > 1) ? "&relogin=1" : "?relogin=1", "");
                Response.Redirect(url, true);
            }
            else
            {
                try
                {
                    var sessionId = Guid.Empty;
                    // An explicit SessionId request value takes precedence over the provider's
                    // stored id; a value that is not a GUID throws into the catch below.
                    if (Context.Request["SessionId"] != null)
                    {
                        sessionId = new Guid(Context.Request["SessionId"]);
                    }
                    if (sessionId == Guid.Empty)
                    {
                        sessionId = DashboardProvider.Instance.GetSessionId(Context);
                    }
                    User user = null;
                    if (sessionId != Guid.Empty)
                    {
                        // UpdateSession runs only if relogin-on-refresh is on and a login page has
                        // not just set the marker; otherwise the marker is cleared.
                        if (autoReloginOnRefresh && Context.Session["IsLogin"] as string != "true")
                        {
                            sessionId = DashboardProvider.Instance.UpdateSession(Context, IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType.Studio, sessionId, out user);
                        }
                        else
                        {
                            Context.Session["IsLogin"] = null;
                        }
                        Context.Cache[DashboardProvider.Instance.GetKey(Context)] = sessionId;
                    }
                    // Login's result replaces the id from the block above; in auto-test mode user
                    // keeps whatever UpdateSession set, or null.
                    sessionId = AutoTest? Guid.NewGuid() : DashboardProvider.Instance.Login(Context, IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType.Studio, out user);

                    if (sessionId == Guid.Empty)
                    {
                        return;
                    }

                    Logger.Debug("User is logged in. Session ID = " + sessionId);

                    var cs = Page.ClientScript;

                    if (!cs.IsStartupScriptRegistered(GetType(), "StartUpScript"))
                    {
                        // ViewerUrl must be an absolute URI, because the Uri constructor throws on
                        // a missing or relative value; only its path reaches the client.
                        var viewerUrl = ConfigurationManager.AppSettings["ViewerUrl"];
                        // Locale comes from the request value, then the user's locale, then the
                        // invariant culture name; it is JavaScript-string-encoded because it can
                        // come from the request.
                        Locale = RequestLocale ?? ((user != null) ? user.UserCultureInfo.Locale : CultureInfo.InvariantCulture.Name);
                        cs.RegisterStartupScript(GetType(), "StartUpScript",
                            "<script type=\"text/javascript\">\r\n" +
                            "if (window.com === undefined) com = {};\r\n" +
                            "if (com.ixbedor === undefined) com.ixbedor = {};" +
                            "com.ixbedor.viewerPath = '" + (new Uri(viewerUrl)).AbsolutePath + "'" +
                            ";com.ixbedor.isDebug = " + IsDebug.ToString().ToLower() +
							";com.ixbedor.sessionId = '" + sessionId + "'" +
							";com.ixbedor.isProfile = " + isProfile.ToString().ToLower() +
							";com.ixbedor.locale = '" + System.Web.HttpUtility.JavaScriptStringEncode(Locale) + "'" +
                            ";com.ixbedor.systemSessionId = '" + Context.Session.SessionID + "'" +
							";com.ixbedor.version = '" + Configuration.GetCurrentVersion() + "'" +
							";com.ixbedor.autoCheckSession = " + isCheckSession.ToString().ToLower() +
							";com.ixbedor.autoCheckSessionInterval = " + checkSessionInterval +
							";com.ixbedor.autoLogout = " + isLogout.ToString().ToLower() +
							";com.ixbedor.autoLogoutInterval = " + logoutInterval +
							";com.ixbedor.gridCellIcons = " + DashboardProvider.Instance.GetGridCellIcons()+
                            ";com.ixbedor.supportedLocales = " + DashboardProvider.Instance.GetSupportedLocales() +
							";com.ixbedor.stylePriorityId = 'CCD571BAF1A49CB80A9AA9A2CA45DCF';" +
                            "</script>");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Couldn't login", ex);
                    throw;
                }
            }
        }

		/// <summary>
		/// Copies identity claims into session state in two modes. When the InsightUserId query
		/// value equals the configured CloudCustomerId, the RequestUserId claim must exist and
		/// match its query value, or an AuthenticationException is thrown; then fixed claims go
		/// under fixed keys and UseSAMLIdentity is set to "1". Otherwise, when SSOClaim is "true",
		/// each claim of the first identity is stored under its type, and later claims of the same
		/// type overwrite earlier ones.
		/// </summary>
		private void LoadSSO()
		{
			var connStr = new NameValueCollection(ConfigurationManager.AppSettings);
			if (connStr["CloudCustomerId"] != null && Request.QueryString[Constants.InsightUserId] == connStr["CloudCustomerId"])
			{
				var claimsIdentity = Thread.CurrentPrincipal.Identity as IClaimsIdentity;
				var requestUserIdClaim = claimsIdentity.Claims.FirstOrDefault(clm => clm.ClaimType == "RequestUserId");
				if (requestUserIdClaim == null) throw new AuthenticationException("RequestUserId is not valid: claim is null");
				if (Request.QueryString["RequestUserId"] != requestUserIdClaim.Value) throw new AuthenticationException("RequestUserId is not valid: claim value is incorrect");
				// Removes the session entry keyed by the RequestUserId value.
				this.Session.Remove(Request.QueryString["RequestUserId"]);

				var claim = claimsIdentity.Claims.FirstOrDefault(clm => clm.ClaimType == Constants.InsightUserId);
				// Claims are copied only when present; an absent one leaves any existing session
				// value in place.
				if (claim != null) Context.Session["UserName"] = claim.Value;
				claim = claimsIdentity.Claims.FirstOrDefault(clm => clm.ClaimType == Constants.InsightUserPassword);
				if (claim != null) Context.Session["Password"] = claim.Value;
				claim = claimsIdentity.Claims.FirstOrDefault(clm => clm.ClaimType == Constants.RealUserId);
				if (claim != null) Context.Session["InsightUserId"] = claim.Value;
				claim = claimsIdentity.Claims.FirstOrDefault(clm => clm.ClaimType == "UserDisplayName");
				if (claim != null) Context.Session["DisplayName"] = claim.Value;
				Context.Session["UseSAMLIdentity"] = "1";
			}
			else if ("true" == connStr["SSOClaim"])
			{
				Context.Session["SSOClaim"] = true;
				var claimsIdentity = ((IClaimsPrincipal)Thread.CurrentPrincipal).Identities[0];
				foreach (var claim in claimsIdentity.Claims)
				{
					Context.Session[claim.ClaimType] = claim.Value;
				}
			}
		}
    }
}
