/*
 * Builds the viewer's main page. It collects request flags and Insight.Web settings, copies single
 * sign-on claims into session state, and then takes one of three paths: a logout-and-reload
 * request, a relogin request, or authentication. The authentication path emits a startup script
 * that configures the com.ixbedor client object. LoadSSO runs first, so the UserName, Password and
 * other session entries it writes are in place before either branch. Redirect branches end the
 * request. The login branch returns without a script when login gives an empty id, and it logs and
 * rethrows any exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Security.Authentication;
using System.Threading;
using System.Web.Security;
using System.Web.UI;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Insight.DashboardSystem;
using log4net;
using Microsoft.IdentityModel.Claims;
using Newtonsoft.Json;
using Microsoft.Ajax.Utilities;
using Configuration = IxbeDor.Insight.Common.BAMConfiguration;

namespace InsightViewer
{
    public class Default : PageBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (Default));
        
        public bool IsDebug { get; set; }
		public string Locale { get; set; }
        public bool ViewTest { get; set; }
        public string TestFileName { get; set; }
        /// <summary>
        /// Read from the request on each access; when it is set, the provider login is skipped and
        /// a random session id is used instead.
        /// </summary>
        public string AutoTestId
        {
            get { return Request.Params["AutoTestId"]; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Logger.Debug("Insight Viewer default page loaded");
            // Debug is on when either the request parameter or the Debug app setting is "true",
            // compared after lowercasing.
            IsDebug = (Request.Params["Debug"] != null && Request.Params["Debug"].ToLower() == "true") ||
                      (ConfigurationManager.AppSettings["Debug"] != null && ConfigurationManager.AppSettings["Debug"].ToLower() == "true");

        	ViewTest = Request.Params["ViewTest"] != null && Request.Params["ViewTest"].ToLower() == "true";
			TestFileName = Request.Params["TestFileName"];
            var isProfile = Request.Params["Profile"] != null && Request.Params["Profile"].ToLower() == "true";
            // The last argument to GetBoolSettings is the default for that setting, so
            // session-expiry reload, cached requests and session checking are on unless configured
            // otherwise.
            var autoReloadOnSessonExpired = SettingsManager.GetBoolSettings(SettingsManager.Instance, "Insight.Web.ReloadOnSessionExpired", true);
            var cachedModel = SettingsManager.GetBoolSettings(SettingsManager.Instance, "Insight.Web.CachedModel", true);
            var isCheckSession = SettingsManager.GetBoolSettings(SettingsManager.Instance, "Insight.Web.AutoCheckSession", true);
            int checkSessionInterval;
            // A missing or non-integer interval becomes 5; the number is copied into the client
            // script unchanged, so its unit is whatever the client code expects.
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
            int autoUpdateInterval;
            // The auto-update interval defaults to 60 under the same parse rule.
            if (!int.TryParse(SettingsManager.Instance.GetSetting("Insight.Web.AutoUpdate"), out autoUpdateInterval)) autoUpdateInterval = 60;

			LoadSSO();

			// A reloadOnSessionExpired request signs out of both the dashboard and Forms
			// authentication, then reloads the same URL without that marker.
			if (Request.QueryString["reloadOnSessionExpired"] != null)
			{
				DashboardProvider.Instance.Logout(Context, ApplicationType);
				FormsAuthentication.SignOut();
				var url = Request.Url.AbsoluteUri;
				// With other parameters, the marker is removed together with its & separator, so
				// ?a=1&reloadOnSessionExpired=1 becomes ?a=1; as the only parameter,
				// ?reloadOnSessionExpired=1 is removed whole. Only the literal value 1 is matched.
				url = (Request.QueryString.Count > 1) ?
					url.Replace("&reloadOnSessionExpired=1", "").Replace("reloadOnSessionExpired=1&", "") :
					url.Replace("?reloadOnSessionExpired=1", "");
				// Passing true ends the response, so nothing below runs for this request.
				Response.Redirect(url, true);
			}
			else if (Request.QueryString["relogin"] != null)
			{
				// A relogin request logs out of the dashboard only, leaving Forms authentication
				// in place, and reloads without the marker.
				DashboardProvider.Instance.Logout(Context, ApplicationType);
				var url = Request.Url.AbsoluteUri;
			    url = (Request.QueryString.Count > 1) ? 
			         url.Replace("&relogin=1", "").Replace("relogin=1&", "") : 
			         url.Replace("?relogin=1", "");
				Response.Redirect(url, true);
			}
			else
			{
            var autoReloginOnRefresh = SettingsManager.GetBoolSettings(SettingsManager.Instance, "Insight.Web.ReloginOnRefresh", false);
            try
            {
				var sessionId = Guid.Empty;
				// An explicit SessionId request value takes precedence over the provider's stored
				// id; a value that is not a GUID makes the Guid constructor throw into the catch
				// below.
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
                    // UpdateSession runs only if relogin-on-refresh is on and the session was not
                    // just marked by a login page; otherwise the marker is cleared.
                    if (autoReloginOnRefresh && Context.Session["IsLogin"] as string != "true")
                    {
                        sessionId = DashboardProvider.Instance.UpdateSession(Context, IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType.Viewer, sessionId, out user);
                    }
                    else 
					{
                        Context.Session["IsLogin"] = null;
                    }
                    Context.Cache[DashboardProvider.Instance.GetKey(Context)] = sessionId;
                }
                // In auto-test mode no login happens, and user keeps whatever UpdateSession set,
                // or null.
                sessionId = string.IsNullOrEmpty(AutoTestId) ? DashboardProvider.Instance.Login(Context, IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType.Viewer, out user) : Guid.NewGuid();

				// An empty id from Login ends the load with no client script.
				if (sessionId == Guid.Empty)
				{
					return;
				}

                Logger.Debug("User is logged in. Session ID = " + sessionId);

                var cs = Page.ClientScript;

                if (!cs.IsStartupScriptRegistered(GetType(), "StartUpScript"))
                {
                    // The Locale property is set only for a user locale other than "en-us"; the
                    // script's locale value separately falls back to "en-us" when there is no
                    // user.
                    if (user != null && user.UserCultureInfo.Locale != "en-us")
                    {
                        Locale = user.UserCultureInfo.Locale;
                    }
                    cs.RegisterStartupScript(GetType(), "StartUpScript",
                        "<script type=\"text/javascript\">\r\n" +
                        "if (window.com === undefined) com = {};\r\n" +
                        "if (com.ixbedor === undefined) com.ixbedor = {};" +
                        "com.ixbedor.isDebug = " + IsDebug.ToString().ToLower() +
                            ";com.ixbedor.autoUpdateInterval = " + autoUpdateInterval +
                            ";com.ixbedor.isProfile = " + isProfile.ToString().ToLower() +
                            ";com.ixbedor.sessionId = '" + sessionId + "'" +
                            ";com.ixbedor.reloadOnSessionExpired = " + autoReloadOnSessonExpired.ToString().ToLower() +
                            ";com.ixbedor.userId = " + (user != null ? JsonConvert.ToString(user.ID) : "''") +
                            ";com.ixbedor.useCachedRequests = " + cachedModel.ToString().ToLower() +
							";com.ixbedor.version = '" + Configuration.GetCurrentVersion() + "'" +
								";com.ixbedor.autoCheckSession = " + isCheckSession.ToString().ToLower() +
								";com.ixbedor.autoCheckSessionInterval = " + checkSessionInterval +
								";com.ixbedor.autoLogout = " + isLogout.ToString().ToLower() +
								";com.ixbedor.autoLogoutInterval = " + logoutInterval +
								";com.ixbedor.locale = '" + (user!=null? user.UserCultureInfo.Locale : "en-us")+ "'" +
                            ";com.ixbedor.sessionStartTime = " + TimeIntervalUtils.ToJavaScriptMilliseconds(DateTime.Now) +
                                ";com.ixbedor.systemSessionId = '" + Session.SessionID + "'" +
                            ";com.ixbedor.gridCellIcons = " + DashboardProvider.Instance.GetGridCellIcons() +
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
		/// Copies identity claims into session state in one of two modes. When the InsightUserId
		/// query value equals the configured CloudCustomerId, the principal's RequestUserId claim
		/// must exist and match the RequestUserId query value, or an AuthenticationException is
		/// thrown. After that check, the user id, password, real user id and display name claims go
		/// under fixed keys, and UseSAMLIdentity is set to "1". Otherwise, when SSOClaim is "true",
		/// every claim of the first identity is stored under its claim type.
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
				// Removes any session entry whose key is the RequestUserId value itself.
				this.Session.Remove(Request.QueryString["RequestUserId"]);

				var claim = claimsIdentity.Claims.FirstOrDefault(clm => clm.ClaimType == Constants.InsightUserId);
				// Each claim is copied only when present, so an absent claim leaves any earlier
				// session value in place.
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
				var claimsIdentity = ((IClaimsPrincipal) Thread.CurrentPrincipal).Identities[0];
				foreach (var claim in claimsIdentity.Claims)
				{
					// Claims sharing a type overwrite each other, so the last one enumerated wins.
					Context.Session[claim.ClaimType] = claim.Value;
				}
			}
		}

    }
}
