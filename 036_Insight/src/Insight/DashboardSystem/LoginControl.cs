/*
 * Renders and processes the login form, which also serves as the change-password and
 * expired-password form depending on query-string flags. OnInit reads those flags and the
 * localized strings, InitControls configures the inputs, and CreatePanel lays them out. On
 * postback, OnLoad copies the form values into session through FillParameters, logs out any prior
 * session, applies a requested password change, and then calls Login. A non-empty session id signs
 * the user in through RedirectFromLoginPage. Users with a native server are instead handed to that
 * server's studio or view URL by Transfer.
 */
#region

using System;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml.XPath;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Insight.DashboardSystem.RequestTransfer;
using Insight.DashboardSystem.Resources;
using Microsoft.Ajax.Utilities;
using Newtonsoft.Json.Linq;
using CultureInfo = System.Globalization.CultureInfo;
using log4net;

#endregion

namespace Insight.DashboardSystem
{
    /// <summary>
    /// Login control.
    /// </summary>
    [ToolboxData("<{0}:LoginControl runat=server></{0}:LoginControl>")]
    public class LoginControl : AuthFormControl, IRequireLocale
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(LoginControl));

        private readonly HtmlInputText _userName = new HtmlInputText();
        private readonly HtmlInputText _password = new HtmlInputText();

        private readonly HtmlInputText _newPassword = new HtmlInputText();
        private readonly HtmlInputText _confirmPassword = new HtmlInputText();

        private readonly HtmlInputHidden _enforcePasswordPolicy = new HtmlInputHidden();

        /// <summary>
        /// This flag and _passwordExpired together decide whether the new and confirm password
        /// fields are shown and validated, and which button label appears.
        /// </summary>
        private bool _changePassword;
        private bool _passwordExpired;

        private Insight.DashboardSystem.Resources.LoginControl _strings;

        public string Locale { get; set; }

        protected override void OnInit(EventArgs e)
        {
            // Any non-empty value turns the mode on, so ?changepassword=0 enables it just as
            // ?changepassword=1 does.
            _changePassword = !string.IsNullOrEmpty(Page.Request.QueryString["changepassword"]);
            _passwordExpired = !string.IsNullOrEmpty(Page.Request.QueryString["passwordexpired"]);
            // The strings must be loaded before InitControls, because the placeholders, labels and
            // validation messages all come from them.
            _strings = DashboardProvider.Instance.GetResources<Insight.DashboardSystem.Resources.LoginControl>(ApplicationType, Locale);
            _logoAlt = _strings.Logo;
            InitControls();
            Controls.Add(_enforcePasswordPolicy);
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // When the provider's authentication-type check returns true, the control stops here
            // and does no postback handling.
            if (DashboardProvider.Instance.CheckAuthenticationType(Context, ApplicationType))
                return;

            // Login if Page is PostBack
            if (Page.IsPostBack)
            {
                // A postback that arrives as a GET is rejected with status 405, so credentials are
                // only processed from a POST.
                if (Context.Request.RequestType == "GET")
                {
                    throw new HttpException(405, "GET request in not allowed.");
                }
                try
                {
                    // FillParameters reports validation failures as a SystemException carrying
                    // localized text. That text is shown in the message row, and no login is
                    // attempted.
                    FillParameters();
                }
                catch (SystemException ex)
                {
                    _message.Text = ex.Message;
                    return;
                }

                // The existing dashboard session and forms cookie are dropped before the new
                // attempt, so a failed attempt leaves the user signed out.
                DashboardProvider.Instance.Logout(Context, ApplicationType);
                FormsAuthentication.SignOut();

                // NewPassword is set only by FillParameters in change or expired mode. After a
                // successful change, the session Password is replaced so that Login uses the new
                // password.
                if (Context.Session["NewPassword"] != null)
                {
                    try
                    {
                        DashboardProvider.Instance.ChangePassword(Context, ApplicationType);
                        Context.Session["Password"] = Context.Session["NewPassword"];
                    }
                    catch (Exception ex)
                    {
                        _message.Text = ex.Message;
                        return;
                    }
                }

                // Login returns Guid.Empty on an error, after a hand-off to a native server, and
                // after the expired-license admin sign-in. Each of those paths has already set a
                // message or issued a redirect.
                var sessionId = Login();
                if (sessionId != Guid.Empty)
                {
                    RedirectFromLoginPage(sessionId.ToString(), Context);
                }
            }
        }

        /// <summary>
        /// ReturnUrl is followed only when it starts with /insight/ in any letter case and contains
        /// no "./". For example, /Insight/Admin/Default.aspx passes, while /insight/../x and
        /// absolute http URLs do not. In every other case a non-persistent auth cookie is set and
        /// the user goes to DefaultUrl.
        /// </summary>
        public static void RedirectFromLoginPage(string name, HttpContext context)
        {
            if (context.Request.Params["ReturnUrl"] != null && context.Request.Params["ReturnUrl"].ToLower().StartsWith("/insight/")
                && !context.Request.Params["ReturnUrl"].Contains("./"))
            {
                FormsAuthentication.RedirectFromLoginPage(name, false);
            }
            else
            {
                FormsAuthentication.SetAuthCookie(name, false);
                context.Response.Redirect(FormsAuthentication.DefaultUrl);
            }
        }

        private Guid Login()
        {
            var sessionId = Guid.Empty;
            User user;
            try
            {
                sessionId = DashboardProvider.Instance.Login(Context, ApplicationType, out user);
                // A non-empty URL means the user belongs to a native server, so the credentials
                // are forwarded there instead of signing in locally.
                var url = GetUrl(user);
                if (!string.IsNullOrEmpty(url))
                {
                    DashboardProvider.Instance.Logout(Context, ApplicationType); //Just drop session into DB
                    Transfer(url);
                    // Setting the id back to empty keeps OnLoad from also issuing a local redirect
                    // after the transfer.
                    sessionId = Guid.Empty;
                }
            }
            catch (FaultException<UserRightsException>)
            {
                var errorStrings = DashboardProvider.Instance.GetResources<Insight.DashboardSystem.Resources.ErrorControl>(ApplicationType, null);
                var enums = DashboardProvider.Instance.GetResources(ApplicationType, "applicationType", null, EResourceFileType.Enums);
                // The rights failure is reported with the localized "unable to log in" text,
                // formatted with the localized name of the application type.
                _message.Text = errorStrings.UnableToLogIn.FormatInvariant(enums.GetValue(ApplicationType.ToString(), StringComparison.CurrentCultureIgnoreCase));
            }
            catch (FaultException<LicenseException> ex)
            {
                // On the Admin application an expired license still signs the user in, using a new
                // random Guid as the forms name. Any other application rethrows the fault.
                if (ex.Detail.IsExpired && ApplicationType == EApplicationType.Admin)
                {
                    sessionId = Guid.NewGuid();
                    FormsAuthentication.RedirectFromLoginPage(sessionId.ToString(), false);
                    sessionId = Guid.Empty;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Password expiry is recognized when the exception type's full name appears in the
                // message. The EPP variant also sets EnforcePasswordPolicy in session, and
                // InitControls copies that into the hidden field on the next load.
                if (ex.Message.Contains(typeof(PasswordExpiredException).ToString()))
                {
                    Context.Session["EnforcePasswordPolicy"] = ex.Message.Contains(typeof(PasswordExpiredExceptionEPP).ToString());
                    // Appends passwordexpired=1 with "&" when RawUrl already has a query and "?"
                    // otherwise. For example, /Insight/Login.aspx?ReturnUrl=x becomes
                    // /Insight/Login.aspx?ReturnUrl=x&passwordexpired=1.
                    Context.Response.Redirect(string.Format("{0}{1}passwordexpired=1", Context.Request.RawUrl, Context.Request.RawUrl.Contains("?") ? "&" : "?"));
                }
                else
                {
                    _message.Text = ex.Message;
                }
            }
            return sessionId;
        }

        private void FillParameters()
        {
            // Makes sure the input controls exist before their posted values are read.
            EnsureChildControls();

            Context.Session["UserName"] = _userName.Value;
            Context.Session["Password"] = _password.Value;
            _password.Value = ""; //Don't want to keep password on html form.
            // Marks the session as a fresh login. DefaultAdminPage.GetSessionId reads this flag to
            // skip UpdateSession once.
            Context.Session["IsLogin"] = "true";
            // Cleared on every postback so that a new password from an earlier attempt is not
            // applied again.
            Context.Session["NewPassword"] = null;
            if (_changePassword || _passwordExpired)
            {
                // Trim is used only for the emptiness test, so a whitespace-only entry is
                // rejected. The stored value keeps its spaces.
                if (string.IsNullOrEmpty(_newPassword.Value.Trim()))
                {
                    throw new SystemException(_strings.NewPasswordIsEmpty);
                }
                if (_newPassword.Value != _confirmPassword.Value)
                {
                    throw new SystemException(_strings.PasswordDoNotMatch);
                }
                Context.Session["NewPassword"] = _newPassword.Value;
            }
        }

        private void InitControls()
        {
            // On the expired-password form the username field is disabled and styled that way, and
            // it is pre-filled from session. Only the username is a text input; the others use the
            // default password type.
            SetInputControlAttributes(_userName, "_userName", _strings.Username, _passwordExpired, "text");
            _userName.Value = Context.Session["UserName"]?.ToString();
            SetInputControlAttributes(_password, "_password", _strings.Password);
            SetInputControlAttributes(_newPassword, "_newPassword", _strings.NewPassword);
            SetInputControlAttributes(_confirmPassword, "_confirmPassword", _strings.ConfirmNewPassword);
            _enforcePasswordPolicy.ID = "_enforcePasswordPolicy";
            // The hidden field receives "True" or "False" from bool.ToString, or an empty string
            // when the session has no value.
            _enforcePasswordPolicy.Value = Context.Session["EnforcePasswordPolicy"] != null ? Context.Session["EnforcePasswordPolicy"].ToString() : "";
        }

        protected override HtmlControl CreatePanel()
        {
            HtmlControl panel = new HtmlForm();
            panel.Attributes.Add("class", "auth-form-panel");
            panel.Controls.Add(CreateLogoRow());
            panel.Controls.Add(CreateLabelRow(_userName.ID, _strings.UsernameTitle));
            panel.Controls.Add(_userName);
            panel.Controls.Add(CreateLabelRow(_password.ID, _strings.PasswordTitle));
            panel.Controls.Add(_password);
            // Both change mode and expired mode add the new and confirm fields; only expired mode
            // also pre-fills the message row.
            if (_changePassword || _passwordExpired)
            {
                panel.Controls.Add(CreateLabelRow(_newPassword.ID, _strings.NewPasswordTitle));
                panel.Controls.Add(_newPassword);
                panel.Controls.Add(CreateLabelRow(_confirmPassword.ID, _strings.ConfirmPasswordTitle));
                panel.Controls.Add(_confirmPassword);

                if (_passwordExpired)
                {
                    _message.Text = _strings.PasswordExpired;
                }
            }
            panel.Controls.Add(CreateMessageRow());
            panel.Controls.Add(CreateSubmitButton(_changePassword || _passwordExpired ? _strings.ApplyBtn : _strings.LoginBtn));
            return panel;
        }

        private HtmlControl CreateLabelRow(string inputId, string text)
        {
            var result = new HtmlGenericControl("label") { InnerHtml = text };
            result.Attributes.Add("class", "label-control");
            result.Attributes.Add("for", inputId);
            return result;
        }

        private HtmlButton CreateSubmitButton(string label)
        {
            var submit = new HtmlButton { InnerHtml = label };
            submit.Attributes.Add("type", "submit");
            submit.Attributes.Add("class", "button accept");
            return submit;
        }

        /// <summary>
        /// Every input gets the required attribute. Type defaults to password and the field is
        /// enabled unless disabled is passed as true.
        /// </summary>
        private void SetInputControlAttributes(HtmlInputText control, string id, string placeholder, bool disabled = false, string type = "password")
        {
            control.ID = id;
            control.Attributes.Add("placeholder", placeholder);
            control.Attributes.Add("type", type);
            control.Attributes.Add("class", "text-input" + (disabled ? " disabled" : string.Empty));
            control.Attributes.Add("required", string.Empty);
            control.Disabled = disabled;
        }

        /// <summary>
        /// The transfer method comes from the RedirectMethod app setting: Session, POST or XSPOST.
        /// Any other value, including a missing setting, falls back to PostRedirect and logs an
        /// error.
        /// </summary>
        private void Transfer(string url)
        {
            RequestTransferProvider transfer;
            switch (ConfigurationManager.AppSettings["RedirectMethod"])
            {
                case "Session":
                    transfer = new SessionRedirect();
                    break;
                case "POST":
                    transfer = new PostRedirect();
                    break;
                case "XSPOST":
                    transfer = new CrossSitePostRedirect();
                    break;
                default:
                    transfer = new PostRedirect();
                    _logger.Error("Redirection incorrect");
                    break;
            }

            // The cookie name here is the username, unlike RedirectFromLoginPage, which uses the
            // session id.
            FormsAuthentication.SetAuthCookie(_userName.Value, false);

            transfer.AddData("UserName", _userName.Value);
            // The password is read from session, not from the input, because FillParameters has
            // already cleared the input.
            transfer.AddData("Password", Context.Session["Password"] as string);
            _logger.Debug(string.Format("Sending login data for {0}", _userName.Value));
            transfer.MakeRequest(Page, url);
        }

        private string GetUrl(User user)
        {
            if (!string.IsNullOrEmpty(user.NativeServer))
            {
                try
                {
                    var uri = new UriBuilder(user.NativeServer);
                    var newUri = new UriBuilder(uri.Scheme, uri.Host, uri.Port,
                                                ApplicationType == EApplicationType.Studio ? "studio" : "view");
                    return newUri.Uri.AbsoluteUri;
                }
                catch (Exception ex)
                {
                    _logger.Info("Could not get url.", ex);
                }
            }
            return null;
        }
    }
}
