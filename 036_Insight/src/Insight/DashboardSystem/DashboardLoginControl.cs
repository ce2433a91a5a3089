/*
 * Renders a localized login form and handles its post-back: query-string flags read in OnInit
 * decide whether the new-password and confirm fields are built, and OnLoad copies the submitted
 * values into session state, signs the user out, then either logs in or changes the password. A
 * successful login either issues a forms-authentication redirect or, when the user has a native
 * server address, logs out here and forwards the credentials through a transfer provider picked
 * from app settings. The error and info rows are shared fields that SetErrorMessage and
 * SetInfoMessage fill and show, and a shown error suppresses later info messages. ApplicationType
 * is read when the controls are built in OnInit, so it needs its value by then.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Insight.DashboardSystem.RequestTransfer;
using Insight.DashboardSystem.Resources;
using log4net;
using Microsoft.Ajax.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.ServiceModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Insight.DashboardSystem
{
	[ToolboxData("<{0}:DashboardLoginControl runat=server></{0}:DashboardLoginControl>")]
	public class DashboardLoginControl : Control, IRequireApplicationType
	{
		private readonly ILog _logger = LogManager.GetLogger(typeof(DashboardLoginControl));

		/// <summary>
		/// Created once per control instance; InitControls gives them fixed IDs, which ASP.NET uses
		/// to match posted values back to these fields on post-back.
		/// </summary>
		private HtmlInputText _userName = new HtmlInputText();
		private HtmlInputText _password = new HtmlInputText();
		private HtmlInputText _newPassword = new HtmlInputText();
		private HtmlInputText _confirmPassword = new HtmlInputText();
        private HtmlGenericControl _errorMessage = new HtmlGenericControl("div");
        private HtmlGenericControl _infoMessage = new HtmlGenericControl("div");
        /// <summary>
        /// Both message rows start hidden and are only shown when a message is set, except that
        /// OnInit makes the info row visible on every request.
        /// </summary>
        private HtmlTableRow _errorRow = new HtmlTableRow {Visible = false};
        private HtmlTableRow _infoRow = new HtmlTableRow {Visible = false};
		/// <summary>
		/// Replaced in InitControls by the resources for the current ApplicationType; this default
		/// instance only covers the time before that.
		/// </summary>
		private Login _strings = new Login();
		private bool _changePassword;
		private bool _passwordExpired;
        private bool _passwordChanged;
		/// <summary>
		/// Keeps the posted password after FillParameters blanks the field, so Transfer can still
		/// forward it.
		/// </summary>
		private string _submittedPassword;

		private void InitControls()
		{
			_strings = DashboardProvider.Instance.GetResources<Login>(ApplicationType, null);
			_userName.ID = "_userName";
			_userName.Attributes["type"] = "text";
			_userName.Attributes["class"] = "inputText";
			_userName.Attributes["placeholder"] = _strings.Username;
			// Empty values render as bare boolean HTML attributes, so the browser autofocuses and
			// requires the field.
			_userName.Attributes["autofocus"] = string.Empty;
			_userName.Attributes["required"] = string.Empty;

			_password.ID = "_password";
			_password.Attributes["type"] = "password";
			_password.Attributes["class"] = "inputText";
			_password.Attributes["placeholder"] = _strings.Password;
			_password.Attributes["required"] = string.Empty;
			_password.Attributes["autocomplete"] = "off";

			_newPassword.ID = "_newPassword";
			_newPassword.Attributes["type"] = "password";
			_newPassword.Attributes["class"] = "inputText";
			_newPassword.Attributes["placeholder"] = _strings.NewPassword;
			_newPassword.Attributes["required"] = string.Empty;
			_newPassword.Attributes["autocomplete"] = "off";

			_confirmPassword.ID = "_confirmPassword";
			_confirmPassword.Attributes["type"] = "password";
			_confirmPassword.Attributes["class"] = "inputText";
			_confirmPassword.Attributes["placeholder"] = _strings.ConfirmNewPassword;
			_confirmPassword.Attributes["required"] = string.Empty;

            _errorMessage.Attributes["class"] = "error-message";
            _infoMessage.Attributes["class"] = "info-message";
        }

		protected override void OnInit(EventArgs e)
		{
		    // Only emptiness is checked, so any value turns a flag on; for example,
		    // changepassword=0 still shows the change-password fields.
		    _changePassword = !string.IsNullOrEmpty(Page.Request.QueryString["changepassword"]);
		    _passwordExpired = !string.IsNullOrEmpty(Page.Request.QueryString["passwordexpired"]);
            _passwordChanged = !string.IsNullOrEmpty(Page.Request.QueryString["passwordchanged"]);
			// Built during Init so the inputs exist before post-back data is loaded and before
			// OnLoad reads their values.
			CreateControls();
            _infoRow.Visible = true;
			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			// entry point for authentication
			if (DashboardProvider.Instance.CheckAuthenticationType(Context, ApplicationType))
			{
				return;
			}

			if (Page.IsPostBack)
			{
                if (Context.Request.RequestType == "GET")
                    throw new HttpException(405, "GET request in not allowed.");

                try
                {
                    // FillParameters throws SystemException for an empty or mismatched new
                    // password; any SystemException's message is shown and the attempt stops
                    // before sign-out.
                    FillParameters();
                }
                catch (SystemException ex)
                {
                    SetErrorMessage(ex.Message);
                    return;
                }

				// The current provider session and forms cookie are cleared before every attempt,
				// so a failed attempt leaves the user signed out.
				DashboardProvider.Instance.Logout(Context, ApplicationType);
				FormsAuthentication.SignOut();

				// FillParameters sets this key only when the change or expired form passed
				// validation; null means a plain login.
				if (Context.Session["NewPassword"] == null)
				{
					// Guid.Empty means the login failed or Login already transferred or
					// redirected, so only a non-empty value becomes the forms identity.
					var guid = Login();
					if (guid != Guid.Empty)
						RedirectFromLoginPage(guid.ToString(), Context);
				}
				else
				{
					DashboardProvider.Instance.ChangePassword(Context, ApplicationType);
				    // Removes the expired flag and appends passwordchanged=1 with the right
				    // separator: "/a?passwordexpired=1" becomes "/a?" and then
				    // "/a?passwordchanged=1", while "/a" becomes "/a?passwordchanged=1".
				    var url = Context.Request.RawUrl.Replace("passwordexpired=1", "");
				    Context.Response.Redirect(url + (url.EndsWith("?") || url.EndsWith("&") ? "" : url.Contains("?") ? "&" : "?") + "passwordchanged=1");
				}
			}
		}

        // the reason why it is here and not in RequestTransferProvider is so that it can be replaced by anything later in the future without touching that class
        public static void RedirectFromLoginPage(string name, HttpContext context)
        {
            // check if this is a valid insight address
            if (context.Request.Params["ReturnUrl"] != null && context.Request.Params["ReturnUrl"].ToLower().StartsWith("/insight/") && !context.Request.Params["ReturnUrl"].Contains("./"))
                FormsAuthentication.RedirectFromLoginPage(name, false);
            else
            {
                // Reached when ReturnUrl is missing, does not start (case-insensitively) with
                // /insight/, or contains "./"; the cookie is then set and the user sent to the
                // configured default page instead.
                FormsAuthentication.SetAuthCookie(name, false);
                context.Response.Redirect(FormsAuthentication.DefaultUrl);
            }
        }

		private Guid Login()
		{
			Guid guid = Guid.Empty;
			try
			{
				User user;
				guid = DashboardProvider.Instance.Login(Context, ApplicationType, out user);

				// GetUrl returns a value only when the user has a parseable NativeServer; the
				// local session is then ended, credentials are forwarded, and Guid.Empty is
				// returned so OnLoad issues no redirect of its own.
				var url = GetUrl(user);

				if (!string.IsNullOrEmpty(url))
				{
					DashboardProvider.Instance.Logout(Context, ApplicationType);
					Transfer(url);
					guid = Guid.Empty;
				}
			}
			catch (FaultException<UserRightsException>)
			{
                // The message names the application type, looked up case-insensitively in the
                // Enums resource file under the "applicationType" key.
                var errorResouces = DashboardProvider.Instance.GetResources<Resources.ErrorControl>(ApplicationType, null);
                var applicationTypes = DashboardProvider.Instance.GetResources(ApplicationType, "applicationType", null, EResourceFileType.Enums);
                var message = errorResouces.UnableToLogIn.FormatInvariant(applicationTypes.GetValue(ApplicationType.ToString(), StringComparison.CurrentCultureIgnoreCase));
                SetErrorMessage(message);
			}
			catch (FaultException<LicenseException> licenseException)
			{
				// Only an expired license in the Admin application is handled, by redirecting
				// under a freshly generated GUID; every other license fault is rethrown and leaves
				// OnLoad uncaught.
				if (licenseException.Detail.IsExpired)
				{
					if (ApplicationType == EApplicationType.Admin)
					{
						// Redirect
                        FormsAuthentication.RedirectFromLoginPage(Guid.NewGuid().ToString(), false);
						return Guid.Empty;
					}
				}
				throw;
			}
			catch (Exception e)
			{
				// Password expiry is recognised by the exception type's full name appearing in the
				// message text, not by catching that type; the same URL is reloaded with
				// passwordexpired=1 so OnInit builds the new-password fields.
				if (e.Message.Contains(typeof(PasswordExpiredException).ToString()))
				{
					Context.Response.Redirect(string.Format("{0}{1}passwordexpired=1", Context.Request.RawUrl, Context.Request.RawUrl.Contains("?") ? "&" : "?"));
				}
				else
				{
					SetErrorMessage(e.Message);
				}
			}
			return guid;
		}

		private void FillParameters()
		{
			// Makes sure the input controls exist before their Value is read.
			EnsureChildControls();
			Context.Session["UserName"] = _userName.Value;
			Context.Session["Password"] = _password.Value;
			_submittedPassword = _password.Value;
			// Blanking the field keeps the password from being written back into the rendered
			// page.
			_password.Value = "";
			Context.Session["IsLogin"] = "true";
			// Reset on each post-back so a value stored by an earlier request cannot trigger
			// ChangePassword.
			Context.Session["NewPassword"] = null;
			if (_changePassword || _passwordExpired)
			{
				// A whitespace-only new password is rejected, but the stored value is not trimmed,
				// and the match check below is exact and case-sensitive.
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

		public EApplicationType ApplicationType { get; set; }

		private void CreateControls()
		{
			InitControls();
			Controls.Add(CreateLoginPanel());
		}

		private HtmlTable CreateLoginPanel()
		{
			var htmlTable = new HtmlTable();
            htmlTable.Attributes["class"] = "login-table";
			var htmlTableRow = new HtmlTableRow();
			var cell = new HtmlTableCell();
		    cell.Attributes["class"] = "login-td";

			cell.Controls.Add(CreateLoginForm());
			htmlTableRow.Cells.Add(cell);
			htmlTable.Rows.Add(htmlTableRow);
			return htmlTable;
		}

		private Control CreateLoginForm()
		{
			var form = new HtmlForm {ID = "LoginForm"};

			var logoTable = new HtmlTable();
            logoTable.Attributes["class"] = "dialog-text";

            logoTable.Rows.Add(CreateLogoRow());

			var row = new HtmlTableRow();
            // Resource strings go in through InnerHtml, so they render as HTML without encoding.
            var cell = new HtmlTableCell {InnerHtml = _strings.UsernameTitle};
            cell.Attributes["class"] = "label-control";
            row.Cells.Add(cell);
			logoTable.Rows.Add(row);

			row = new HtmlTableRow();
			row.Cells.Add(CreateInputCell(_userName));
			logoTable.Rows.Add(row);

			row = new HtmlTableRow();
			cell = new HtmlTableCell { InnerHtml = _strings.PasswordTitle };
            cell.Attributes["class"] = "label-control";
            row.Cells.Add(cell);
			logoTable.Rows.Add(row);

			row = new HtmlTableRow();
			row.Cells.Add(CreateInputCell(_password));
			logoTable.Rows.Add(row);

			// The extra fields appear only in change or expired mode; the password-changed info
			// message is used only outside that mode.
			if (_changePassword || _passwordExpired)
			{
				row = new HtmlTableRow();
				cell = new HtmlTableCell {InnerHtml = _strings.NewPasswordTitle};
                cell.Attributes["class"] = "label-control";
                row.Cells.Add(cell);
				logoTable.Rows.Add(row);

				row = new HtmlTableRow();
				row.Cells.Add(CreateInputCell(_newPassword));
				logoTable.Rows.Add(row);

				row = new HtmlTableRow();
                cell = new HtmlTableCell { InnerHtml = _strings.ConfirmPasswordTitle };
                cell.Attributes["class"] = "label-control";
                row.Cells.Add(cell);
				logoTable.Rows.Add(row);

				row = new HtmlTableRow();
				row.Cells.Add(CreateInputCell(_confirmPassword));
				logoTable.Rows.Add(row);

				if (_passwordExpired)
					SetErrorMessage(_strings.PasswordExpired);
			}
            else if (_passwordChanged)
            {
                SetInfoMessage(_strings.PasswordChanged);
            }

			// Both message rows are always added and their Visible flags decide what renders; the
			// info row sits above the error row.
			logoTable.Rows.Add(AddInfoRow());
			logoTable.Rows.Add(AddErrorRow());

			row = new HtmlTableRow();
			cell = new HtmlTableCell();
            var loginBtn = new HtmlInputSubmit { ID = "loginBtn" };
            loginBtn.Attributes["class"] = "button";
            loginBtn.Attributes["value"] = _strings.LoginBtn;
			cell.Controls.Add(loginBtn);
			row.Cells.Add(cell);

			logoTable.Rows.Add(row);

			form.Controls.Add(logoTable);
			return form;
		}

		/// <summary>
		/// Adds a new cell to the shared row on each call, so it is called once per form build.
		/// </summary>
		private HtmlTableRow AddErrorRow()
		{
			_errorRow.Cells.Add(CreateErrorMessageCell());
			return _errorRow;
		}

        private HtmlTableRow AddInfoRow()
        {
            _infoRow.Cells.Add(CreateInfoMessageCell());
            return _infoRow;
        }

		private HtmlTableRow CreateLogoRow()
		{
			var row = new HtmlTableRow();
			// Spans three columns.
			var cell = new HtmlTableCell {ColSpan = 3};
			var logoImage = new HtmlImage {Alt = _strings.Logo, Src = "Images/LoginImage.png"};

            logoImage.Attributes.Add("class", "insight-logo");

			cell.Controls.Add(logoImage);
			cell.Controls.Add(new LiteralControl("<br />"));
			row.Cells.Add(cell);
			return row;
		}

		private HtmlTableCell CreateInputCell(HtmlControl control)
		{
			var inputCell = new HtmlTableCell();
            inputCell.Attributes["class"] = "input";
			inputCell.Controls.Add(control);
			return inputCell;
		}

		private HtmlTableCell CreateLoginButtonCell(string buttonLabel)
		{
			var buttonCell = new HtmlTableCell();
			var button = new HtmlInputSubmit { ID = "loginBtn" };
            button.Attributes["value"] = buttonLabel;
			buttonCell.Controls.Add(button);
			return buttonCell;
		}

        private HtmlTableCell CreateInfoMessageCell()
        {
            var errorCell = new HtmlTableCell();
            errorCell.Controls.Add(_infoMessage);
            return errorCell;
        }

        private HtmlTableCell CreateErrorMessageCell()
		{
			var errorCell = new HtmlTableCell();
			errorCell.Controls.Add(_errorMessage);
			return errorCell;
		}

		/// <summary>
		/// Clears the info text so only the error shows; the info row's visibility is left
		/// unchanged.
		/// </summary>
		private void SetErrorMessage(string message)
		{
			_errorMessage.InnerText = message;
		    _errorRow.Visible = true;
            _infoMessage.InnerText = "";
		}

        private void SetInfoMessage(string message)
        {
            // An error already shown takes precedence and the info message is dropped.
            if (_errorRow.Visible)
                return;

            _infoMessage.InnerText = message;
            _infoRow.Visible = true;
        }

		private void Transfer(string url)
		{
			// starting the transfer process
            RequestTransferProvider requestTransferProvider;
            // A missing or unknown RedirectMethod setting logs an error and falls back to
            // PostRedirect.
            switch (System.Configuration.ConfigurationManager.AppSettings["RedirectMethod"])
            {
                case "Session":
                    requestTransferProvider = new SessionRedirect();
                    break;
                case "POST":
                    requestTransferProvider = new PostRedirect();
                    break;
                case "XSPOST":
                    requestTransferProvider = new CrossSitePostRedirect();
                    break;
                default:
                    requestTransferProvider = new PostRedirect();
                    _logger.Error("Redirection incorrect");
                    break;
            }

            FormsAuthentication.SetAuthCookie(_userName.Value, false); // needed to identity between the various calls

			requestTransferProvider.AddData("UserName", _userName.Value);
		    // The field was blanked by FillParameters, so the saved copy is sent.
		    requestTransferProvider.AddData("Password", _submittedPassword);

			_logger.Debug($"Sending transfer request for user {_userName.Value}");

			// The chosen provider carries the username and password to the native server URL built
			// by GetUrl.
			requestTransferProvider.MakeRequest(Page, url);
		}

		private string GetUrl(User user)
		{
			string result = null;
			if (!string.IsNullOrEmpty(user.NativeServer))
			{
				try
				{
					var uri = new UriBuilder(user.NativeServer);
					result = new UriBuilder(uri.Scheme, uri.Host, uri.Port, ApplicationType == EApplicationType.Studio ? @"studio" : @"view").Uri.AbsoluteUri;
				}
				catch (Exception e)
				{
					_logger.Info("Could not get url.", e);
				}
			}
			return result;
		}
	}
}
