/*
 * Connects the ASP.NET request pipeline to a remote data service through a single shared proxy,
 * handling login, logout, session lookup, locale selection and resource loading. Before logging
 * in, it asks the service which authentication type the application uses. If web.config's
 * authentication mode does not match, it rewrites web.config and redirects. Session ids returned
 * by the service are kept in the application cache under a key built from the ASP.NET session id.
 * Every service call gets a parameter dictionary built from request values, session values,
 * identity and browser languages. Resources are read through a ResourcesManager created once per
 * request and stored in HttpContext.Items.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common.Login;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using log4net;
using Microsoft.Ajax.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Insight.DashboardSystem
{
    public class DashboardProvider
    {
        /// <summary>
        /// Lazy's default mode runs the constructor once even when several requests touch Instance
        /// at the same moment, so every caller shares one proxy.
        /// </summary>
        private static readonly Lazy<DashboardProvider> InstanceLazy = new Lazy<DashboardProvider>(() => new DashboardProvider());
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DashboardProvider));

        private const string LoginPage = "Login.aspx";
        private const string DefaultPage = "Default.aspx";

        private readonly DataServiceProxy _dataServiceProxy;

        private DashboardProvider()
        {
            // Built once for the process's lifetime because the provider is a singleton; all
            // per-request data comes from the HttpContext passed in or from HttpContext.Current.
            _dataServiceProxy = new DataServiceProxy("MyBinding", ServiceUrl.GetDataServiceUrl(), 300);
        }

        public static DashboardProvider Instance
        {
            get
            {
                return InstanceLazy.Value;
            }
        }

        /// <summary>
        /// Cached per request: HttpContext.Items lives for one request, so the first access creates
        /// a manager from the resources path and later accesses in that request reuse it. Needs
        /// HttpContext.Current to be non-null.
        /// </summary>
        private ResourcesManager ResourcesManager
        {
            get
            {
                var key = typeof(DashboardProvider).FullName + "ResourcesManager";
                var resourcesManager = HttpContext.Current.Items[key] ?? new ResourcesManager(GetInsightResourcesPath());
                return (ResourcesManager)(HttpContext.Current.Items[key] = resourcesManager);
            }
        }

        /// <summary>
        /// Returns true when the mode in web.config differs from what the service's type needs,
        /// e.g. type Windows with mode Forms gives true. Any type not listed, or a missing
        /// system.web group, gives false, so no rewrite happens.
        /// </summary>
        private bool NeedChangeWebConfig(EAuthenticationType authenticationType)
        {
            var config = WebConfigurationManager.OpenWebConfiguration("~");

            var systemWeb = (SystemWebSectionGroup)config.GetSectionGroup("system.web");
            if (systemWeb != null)
            {
                switch (authenticationType)
                {
                    case EAuthenticationType.Insight:
                    case EAuthenticationType.LoginPanel:
                    case EAuthenticationType.LoginPanelFixed:
                            return systemWeb.Authentication.Mode != AuthenticationMode.Forms;
                    case EAuthenticationType.Windows:
                    case EAuthenticationType.WindowsFixed:
                        return systemWeb.Authentication.Mode != AuthenticationMode.Windows;
                    case EAuthenticationType.None:
                    case EAuthenticationType.External:
                    case EAuthenticationType.ExternalFixed:
                        return systemWeb.Authentication.Mode != AuthenticationMode.None;
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces every authorization rule, then adds either a deny for anonymous users ("?") or
        /// an allow for everyone ("*"). Types that reach default return before Save, so web.config
        /// stays untouched. Any exception is logged and swallowed, so the caller cannot tell
        /// whether the save happened. Saving web.config makes ASP.NET restart the application.
        /// </summary>
        private void ChangeWebConfig(EAuthenticationType authenticationType)
        {
            try
            {
                var config = WebConfigurationManager.OpenWebConfiguration("~");

                var systemWeb = (SystemWebSectionGroup)config.GetSectionGroup("system.web");
                if (systemWeb != null)
                {
                    systemWeb.Authorization.Rules.Clear();

                    var deniedUsersRule = new AuthorizationRule(AuthorizationRuleAction.Deny);
                    deniedUsersRule.Users.Add("?");

                    switch (authenticationType)
                    {
                       case EAuthenticationType.Insight:
                        case EAuthenticationType.LoginPanel:
                       case EAuthenticationType.LoginPanelFixed:
                            systemWeb.Authorization.Rules.Add(deniedUsersRule);
                            systemWeb.Authentication.Mode = AuthenticationMode.Forms;
                            systemWeb.Authentication.Forms.LoginUrl = LoginPage;
                            systemWeb.Authentication.Forms.DefaultUrl = DefaultPage;
                            systemWeb.Authentication.Forms.Cookieless = HttpCookieMode.AutoDetect;
                            // A fresh GUID makes a new cookie name on every rewrite, so forms
                            // tickets issued under the previous name are no longer found.
                            systemWeb.Authentication.Forms.Name = string.Format("IxbedorLogin{0}", Guid.NewGuid());
                            // 1740 minutes is 29 hours.
                            systemWeb.Authentication.Forms.Timeout = TimeSpan.FromMinutes(1740);
                            systemWeb.Authentication.Forms.Protection = FormsProtectionEnum.Validation;
                            systemWeb.Authentication.Forms.EnableCrossAppRedirects = true;
                            // Taken from the request that triggered the rewrite: if that request
                            // came over HTTPS, the forms cookie will afterwards only travel over
                            // HTTPS.
                            systemWeb.Authentication.Forms.RequireSSL = HttpContext.Current.Request.IsSecureConnection;
                            systemWeb.Identity.Impersonate = false;
                            systemWeb.SessionState.Cookieless = HttpCookieMode.AutoDetect;
                            break;
                        case EAuthenticationType.Windows:
                        case EAuthenticationType.WindowsFixed:
                            systemWeb.Authorization.Rules.Add(deniedUsersRule);
                            systemWeb.Authentication.Mode = AuthenticationMode.Windows;
                            systemWeb.Identity.Impersonate = false;
                            systemWeb.Authentication.Forms.DefaultUrl = DefaultPage;
                            systemWeb.SessionState.Cookieless = HttpCookieMode.AutoDetect;
                            break;
                        case EAuthenticationType.None:
                        case EAuthenticationType.External:
                        case EAuthenticationType.ExternalFixed:
                            systemWeb.Authentication.Mode = AuthenticationMode.None;

                            var allowedUsersRule = new AuthorizationRule(AuthorizationRuleAction.Allow);
                            allowedUsersRule.Users.Add("*");

                            systemWeb.Authentication.Forms.DefaultUrl = DefaultPage;
                            systemWeb.Authorization.Rules.Add(allowedUsersRule);
                            systemWeb.Identity.Impersonate = false;
                            systemWeb.SessionState.Cookieless = HttpCookieMode.AutoDetect;
                            break;
                            default:
                            return;
                    }
                }


                config.Save();
            }
            catch (Exception exception)
            {
                Logger.Error("Couldn't change web config", exception);
            }
        }

        /// <summary>
        /// The caller must have put "NewPassword" in session first, or ToString on the missing
        /// value throws. The user returned by the service is thrown away.
        /// </summary>
        public void ChangePassword(HttpContext context, EApplicationType applicationType)
        {
            var parametersDictionary = GetParametersDictionary(context, applicationType);

            User user;
            _dataServiceProxy.ChangePassword(parametersDictionary, context.Session["NewPassword"].ToString(), out user);
        }

        /// <summary>
        /// Steps run in this order, and each one may end the call. First comes the
        /// authentication-type check, which may rewrite config and redirect. Next the cached
        /// session id is tried, then a print-only session id from the request. If a session id was
        /// found, the current user is fetched. Then the forms-session check may sign the user out
        /// and redirect. Last comes a fresh service login, whose id is cached. Guid.Empty means a
        /// redirect was issued.
        /// </summary>
        public Guid Login(HttpContext context, EApplicationType applicationType, out User user)
        {
            user = null;
            EAuthenticationType authenticationType = EAuthenticationType.None;
            try
            {
                // Response.Redirect ends the response with a ThreadAbortException. The catch below
                // logs it, and the runtime raises it again when the catch ends. If the service
                // call fails first, authenticationType stays None.
                if (CheckAuthenticationType(context, applicationType, out authenticationType))
                    return Guid.Empty;
            }
            catch (Exception exception)
            {
                Logger.Error("Cannot login", exception);
            }

            var sessionId = GetSessionId(context);

            if (sessionId == Guid.Empty)
            {
                // A session id from the request is accepted only when Print is "true". An
                // unparsable value leaves Guid.Empty, so the code goes on to a normal login. This
                // id is not written to the cache.
                if (context.Request["SessionId"] != null && context.Request["Print"] == "true")
                {
                    Guid.TryParse(context.Request["SessionId"], out sessionId);
                }
            }

            if (sessionId != Guid.Empty)
            {
                try
                {
                    user =
                        _dataServiceProxy.GetCurrentUser(new ComponentToken(sessionId,
                            Guid.Empty));

                    return sessionId;
                }
                catch (Exception exception)
                {
                    // A failed user lookup is not fatal: control falls through and the code logs
                    // in again with a new service session.
                    Logger.Error("Couldn't get user", exception);
                }
            }

            if (CheckAuthenticationSession(context, authenticationType))
            {
                return Guid.Empty;
            }

            var parametersDictionary = GetParametersDictionary(context, applicationType);


            sessionId = _dataServiceProxy.Login(parametersDictionary, out user);
            // Only this path stores an id, and GetSessionId and Logout read it back through the
            // same key.
            context.Cache[GetKey(context)] = sessionId;

            return sessionId;
        }

        /// <summary>
        /// Starts from request and session values. Viewer_Locale is replaced only when GetLocales
        /// found candidates. InsightLocale is always set to the browser languages, so it may be an
        /// empty list.
        /// </summary>
        private ParametersDictionary GetParametersDictionary(HttpContext context, EApplicationType applicationType)
        {
            var parametersDictionary = GetRequestParameter(context);

            var locales = GetLocales(context, applicationType);
            if (locales.Count > 0)
                parametersDictionary["Viewer_Locale"] = locales;

            parametersDictionary["InsightLocale"] = GetDefaultLocales(context).ToList();

            return new ParametersDictionary(applicationType, GetApplicationName(), parametersDictionary);
        }

        /// <summary>
        /// Only the Viewer type reads locale overrides. Every other type gets an empty list, so a
        /// Viewer_Locale value from the request stays as it was.
        /// </summary>
        private List<string> GetLocales(HttpContext context, EApplicationType applicationType)
        {
            switch (applicationType)
            {
                case EApplicationType.Viewer:
                    return GetLocalesInner(context, "Viewer_Locale");

                default:
                    return new List<string>();
            }
        }

        /// <summary>
        /// The candidate order is query string value, then cookie value, then browser languages,
        /// and later entries are only fallbacks. Duplicates are not removed.
        /// </summary>
        private List<string> GetLocalesInner(HttpContext context, string propertyName)
        {
            var locales = new List<string>();

            if (context.Request.QueryString[propertyName] != null)
            {
                locales.Add(context.Request.QueryString[propertyName]);
            }

            var cookie = context.Request.Cookies[propertyName];
            if (cookie != null)
            {
                Logger.Debug("Cookie locale value loaded: " + cookie.Value);
                locales.Add(cookie.Value);
            }
            else
            {
                Logger.Debug("There is no locale in cookie");
            }

            locales.AddRange(GetDefaultLocales(context));

            return locales;
        }

        private static IEnumerable<string> GetDefaultLocales(HttpContext context)
        {
            // Each Accept-Language entry is split on ';' and lowercased. For example, ["en-US",
            // "fr;q=0.8"] becomes ["en-us", "fr", "q=0.8"]. A missing header gives an empty
            // sequence.
            return context.Request.UserLanguages == null ? Enumerable.Empty<string>() : context.Request.UserLanguages.SelectMany(lang => lang.Split(';')).Select(s => s.ToLower());
        }

        /// <summary>
        /// Sends the existing session id with a fresh parameter set so the service can refresh that
        /// session. The returned id is not cached here.
        /// </summary>
        public Guid UpdateSession(HttpContext context, EApplicationType applicationType, Guid sessionId, out User user)
        {
            var parametersDictionary = GetParametersDictionary(context, applicationType);
            parametersDictionary.SessionId = sessionId;

            return _dataServiceProxy.Login(parametersDictionary, out user);
        }

        /// <summary>
        /// The cached value is a Guid stored by Login, so it is turned back into a Guid through its
        /// string form. A missing or empty entry means no session.
        /// </summary>
        public Guid GetSessionId(HttpContext context)
        {
            var key = GetKey(context);
            if (context.Cache[key] != null && !string.IsNullOrEmpty(context.Cache[key].ToString()))
            {
                return new Guid(context.Cache[key].ToString());
            }

            return Guid.Empty;
        }

        public string GetKey(HttpContext context)
        {
            // The session id and the hash are joined with no separator. For example, session "abc"
            // with hash 42 gives "SessionId_abc42". Needs a non-null Session.
            return string.Format("{0}_{1}{2}", "SessionId", context.Session.SessionID, context.Application.GetHashCode());
        }

        /// <summary>
        /// Does nothing without a cached id. The cache entry is removed only after the service call
        /// returns, so if the call throws, the entry stays.
        /// </summary>
        public void Logout(HttpContext context, EApplicationType applicationType)
        {
            var sessionId = GetSessionId(context);
            if (sessionId != Guid.Empty)
            {
                var parametersDictionary = GetParametersDictionary(context, applicationType);
                _dataServiceProxy.Logout(parametersDictionary, new ComponentToken(sessionId, Guid.Empty));
                context.Cache.Remove(GetKey(context));
            }
        }

        /// <summary>
        /// Returns true only when web.config was rewritten and a redirect was issued.
        /// </summary>
        public bool CheckAuthenticationType(HttpContext context, EApplicationType applicationType)
        {
            EAuthenticationType authenticationType;
            return CheckAuthenticationType(context, applicationType, out authenticationType);
        }

        private bool CheckAuthenticationType(HttpContext context, EApplicationType applicationType, out EAuthenticationType authenticationType)
        {
            authenticationType = _dataServiceProxy.GetAuthenticationType(applicationType, GetApplicationName());
            // Setting PreventConfigChange to "true" in app settings, or setting SSOClaim to "true"
            // in session, stops any rewrite. The type is still fetched and handed back.
            if (ConfigurationManager.AppSettings["PreventConfigChange"] == null || ConfigurationManager.AppSettings["PreventConfigChange"] != "true")
            {
                if (context.Session["SSOClaim"] == null || context.Session["SSOClaim"].ToString() != "true")
                {
                    if (NeedChangeWebConfig(authenticationType))
                    {
                        ChangeWebConfig(authenticationType);

                        // After saving, the thread waits 5000 ms. Then LoginPanel goes to the
                        // forms login URL and every other type goes to the default URL.
                        Thread.Sleep(5000);
                        context.Response.Redirect(authenticationType == EAuthenticationType.LoginPanel
                            ? FormsAuthentication.LoginUrl
                            : FormsAuthentication.DefaultUrl);
                        return true;
                    }
                }
            }
            return false;
        }

        private string GetApplicationName()
        {
            return ConfigurationManager.AppSettings["ApplicationName"];
        }

        /// <summary>
        /// Applies only to the forms-based types. An authenticated user with no UserName in session
        /// or request is signed out and sent to the login page, and true tells Login to stop.
        /// </summary>
        private bool CheckAuthenticationSession(HttpContext context, EAuthenticationType authenticationType)
        {
            if (authenticationType == EAuthenticationType.LoginPanel || authenticationType == EAuthenticationType.Insight  || authenticationType == EAuthenticationType.LoginPanelFixed)
            {
                if (context.User.Identity.IsAuthenticated)
                {
                    var userName = context.Session["UserName"] == null ? context.Request["UserName"] : context.Session["UserName"].ToString();
                    if (string.IsNullOrEmpty(userName))
                    {
                        FormsAuthentication.SignOut();
                        FormsAuthentication.RedirectToLoginPage();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a name-to-values map. Request.Params contains the query string, form, cookies and
        /// server variables. Session entries are appended after it, so a name found in both places
        /// gets two values, request value first.
        /// </summary>
        private Dictionary<string, List<string>> GetRequestParameter(HttpContext context)
        {
            var result = new Dictionary<string, List<string>>();
            foreach (string param in context.Request.Params.AllKeys)
            {
                // Any casing of projectid is stored under "projectid", e.g. "ProjectId=5" gives
                // result["projectid"] = ["5"]. The read below still works because Params looks
                // names up case-insensitively.
                var key = string.Equals("projectid", param, StringComparison.InvariantCultureIgnoreCase) ? "projectid" : param;

                // Skips null names, the exact name "Password", and names starting with "_", "ctl"
                // or "http". The prefix tests are case-sensitive.
                if (key == null || key == "Password" || key.StartsWith("_") || key.StartsWith("ctl") ||
                    key.StartsWith("http"))
                    continue;

                if (!result.ContainsKey(key))
                {
                    result.Add(key, new List<string>());
                }

                // A null value becomes an empty string, so every list entry is non-null.
                result[key].Add(context.Request.Params[key] ?? string.Empty);
            }
            foreach (var key in context.Session.Keys)
            {
                if (!result.ContainsKey((string)key))
                {
                    result.Add((string)key, new List<string>());
                }

                var value = context.Session[(string)key] ?? string.Empty;

                result[(string)key].Add(value.ToString());
            }

            //override login by UserName from session
            var userName = context.Session["UserName"] == null ? context.Request["UserName"] : context.Session["UserName"].ToString();

            if (!result.ContainsKey("Login"))
            {
                result.Add("Login", new List<string>());
            }
            // Login may receive a null entry when neither session nor request has a UserName.
            result["Login"].Add(userName);

            // Only Windows authentication adds the account name and the extra account properties
            // from the helper.
            if (context.User.Identity is WindowsIdentity)
            {
                var identity = (WindowsIdentity)context.User.Identity;
                if (!result.ContainsKey("Identity"))
                {
                    result.Add("Identity", new List<string>());
                }
                result["Identity"].Add(identity.Name);
                WindowsAuthenticationHelper.FillAccountProperties(identity, result);
            }
            if (context.Session != null && context.Session.SessionID != null)
            {
                if (!result.ContainsKey("SystemSessionId"))
                {
                    result.Add("SystemSessionId", new List<string>());
                }
                result["SystemSessionId"].Add(context.Session.SessionID);
            }
            if (!result.ContainsKey("UserHostAddress"))
            {
                result.Add("UserHostAddress", new List<string>());
            }
            result["UserHostAddress"].Add(context.Request.UserHostAddress);
            return result;
        }

        /// <summary>
        /// Returns a JavaScript-style object literal mapping each file's name before its first dot
        /// to the full file name. For example, "ok.png" gives 'ok': 'ok.png'. The folder sits one
        /// level above the application root.
        /// </summary>
        public string GetGridCellIcons()
        {
            string[] cellIcons = new string[0];
            if (HttpContext.Current != null)
            {
                try
                {
                    var path = Path.Combine(HttpContext.Current.Server.MapPath(@"~"), @"../Images/GridCellIcons");
                    var dir = new DirectoryInfo(path);
                    // A file name without a dot gives IndexOf -1, and Substring then throws. The
                    // catch logs it and the result becomes the empty literal "{  }".
                    cellIcons = dir.GetFiles().Select(file => string.Format("'{1}': '{0}'", file.Name, file.Name.Substring(0, file.Name.IndexOf(@".", StringComparison.InvariantCulture)))).ToArray();
                }
                catch (Exception e)
                {
                    Logger.Error("Couldn't load grid cell icons", e);
                }
            }

            return "{ " + string.Join(", ", cellIcons) + " }";
        }

        public static string GetInsightResourcesPath(string rootInsightPath = null)
        {
            // A null or whitespace argument falls back to the current request's Insight root. The
            // fallback is computed before the call either way, and it is "" outside a request,
            // which leaves a relative path.
            rootInsightPath = rootInsightPath.IfNullOrWhiteSpace(GetInsightRootPath(HttpContext.Current));

            return Path.Combine(rootInsightPath, "Common\\Resources");
        }

        /// <summary>
        /// An iterator, so the work runs again on every enumeration. "en-us" always comes first
        /// with false. Each supported locale follows with true, and a locale whose culture cannot
        /// be created is logged and skipped.
        /// </summary>
        public IEnumerable<UserCultureInfo> GetSupportedLocaleInformations()
        {
            yield return UserCultureInfo.CreateSafity("en-us", false);
            foreach (var locale in Instance.ResourcesManager.SupportedLocales)
            {
                var info = UserCultureInfo.CreateSafity(locale, true);
                if (info != null)
                    yield return info;
                else
                    Logger.InfoFormat("Culture for locale '{0}' not found", locale);
            }
        }

        public static string GetInsightRootPath(HttpContext context)
        {
            // Maps "/Insight" from the site root, not from the application root. Returns "" when
            // there is no request.
            return context == null ? "" : context.Server.MapPath("/Insight");
        }

        public string GetSupportedLocales()
        {
            var locales = GetSupportedLocaleInformations();
            // Produces entries such as 'en-us': '<user name>' inside braces. The values are not
            // escaped.
            var server_locales = locales.Select(locale => string.Format("'{0}': '{1}'", locale.Locale, locale.UserName));
            return "{ " + string.Join(", ", server_locales) + " }";
        }

        public EProjectStatus GetStatus()
        {
            // Overload for calls made without a session: it sends Guid.Empty and a null tenant.
            return _dataServiceProxy.GetStatus(Guid.Empty, null);
        }

        public EProjectStatus GetStatus(Guid sessionId, string tenantId)
        {
            return _dataServiceProxy.GetStatus(sessionId, tenantId);
        }

        public long LoadModelChangeTime(Guid sessionId)
        {
            return _dataServiceProxy.LoadModelChangeTime(sessionId);
        }

        public IEnumerable<FontFamily> GetFontFamily(Guid sessionId)
        {
            // OfType drops any returned object that is not a FontFamily, nulls included.
            return _dataServiceProxy.GetObjects(sessionId, typeof(FontFamily), null).OfType<FontFamily>();
        }

        /// <summary>
        /// Shared by GetSessionInfo and AddSessionIdCookie, so renaming it affects both the reader
        /// and the writer.
        /// </summary>
        private const string SessionCookieName = "Insight_SessionInfo";

        /// <summary>
        /// The session the client holds: its session cookie (SessionInfo as JSON); Guid.Empty when
        /// it has none or an unreadable one.
        /// </summary>
        public SessionInfo GetSessionInfo(HttpContext context)
        {
            var cookie = context.Request.Cookies[SessionCookieName];
            return (cookie == null ? null : SessionInfo.ParseJson(cookie.Value)) ?? new SessionInfo(Guid.Empty);
        }

        public void AddSessionIdCookie(Guid sessionId)
        {
            var context = HttpContext.Current;
            // HttpOnly keeps the cookie away from page scripts. Secure follows the current
            // request's scheme. Without an expiry, the browser keeps it only for its session.
            context.Response.Cookies.Add(new HttpCookie(SessionCookieName, new SessionInfo(sessionId).ToJson()) { HttpOnly = true, Secure = context.Request.IsSecureConnection });
        }

        public bool IsHighAvailabilityEnabled(Guid sessionId)
        {
            return _dataServiceProxy.IsHighAvailabilityEnabled(sessionId);
        }

        public T GetResources<T>(EApplicationType applicationType, string locale = null)
        {
            // GetUserLocale runs and logs even when a locale is passed, because the argument is
            // evaluated before the call.
            locale = locale.IfNullOrWhiteSpace(GetUserLocale(applicationType));
            return ResourcesManager.GetResources<T>(locale, EResourceFileType.Strings);
        }

        public JObject GetResources(EApplicationType applicationType, string resourceName, string locale = null, EResourceFileType fileType = EResourceFileType.Strings)
        {
            locale = locale.IfNullOrWhiteSpace(GetUserLocale(applicationType));
            return ResourcesManager.GetResources(resourceName, locale, fileType);
        }

        public string GetUserLocale(EApplicationType applicationType)
        {
            // Viewer reads "Viewer_Locale" through GetLocales, and every other type reads the
            // "locale" query value and cookie. Both lists end with the browser languages.
            var userLocales = applicationType == EApplicationType.Viewer ? GetLocales(HttpContext.Current, applicationType) : GetLocalesInner(HttpContext.Current, "locale");
            var locale = ResourcesManager.SelectLocale(userLocales);
            Logger.InfoFormat("ApplicationType: {0}, userLocales: [{1}], selectLocale: '{2}'", applicationType, string.Join(";", userLocales), locale);

            return locale;
        }

        public string GetUserLocale(string reqestLocale)
        {
            // Offers the manager a single candidate, so what comes back for an unknown locale is
            // decided by ResourcesManager.SelectLocale.
            var locale = ResourcesManager.SelectLocale(new []{ reqestLocale });
            Logger.InfoFormat("reqestLocale: [{0}], selectLocale: '{1}'",reqestLocale, locale);
            return locale;
        }

        public ResourceFile GetResourceFile(string locale)
        {
            return ResourcesManager.GetResource(locale);
        }

        public string GetCultureInfo()
        {
            var locales = GetSupportedLocaleInformations();
            // Keyed by Locale. ToDictionary throws ArgumentException if the same Locale appears
            // twice in the sequence, including the fixed en-us first entry.
            return JsonConvert.SerializeObject(locales.ToDictionary(l => l.Locale), SerializerSettings.JsonSerializerSettings(null));
        }
    }

    /// <summary>
    /// Pairs a locale name with a display name. Both values are set only in the constructor and are
    /// read-only outside the class.
    /// </summary>
    public class LocaleInformation
    {
        public LocaleInformation(string name, string userName)
        {
            Name = name;
            UserName = userName;
        }

        public string Name
        {
            get; private set;
        }
        public string UserName
        {
            get; private set;
        }
    }
}
