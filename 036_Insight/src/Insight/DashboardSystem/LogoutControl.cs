/*
 * Logs the user out and shows a confirmation in the same login-style dialog as the error page.
 * OnInit loads the localized strings for ApplicationType, sets the default message and back link,
 * and builds the layout. OnLoad logs out through the provider and may redirect a signed-in user
 * who came from the login page. It then picks the message (session expired, last server error, or
 * the default) and finally signs out, ends the session and blanks the session cookie.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using IxbeDor.Insight.Common.Logs;
using log4net;
using Newtonsoft.Json.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace Insight.DashboardSystem
{
    /// <summary>
    /// Represents the content to display when logging out.
    /// </summary>
    [ToolboxData("<{0}:LogoutControl runat=server></{0}:LogoutControl>")]
    public class LogoutControl : Control, IRequireApplicationType
    {
        /// <summary>
        /// Public field; when it is non-empty at Load, it replaces the link text set in OnInit.
        /// </summary>
        public string BackLinkText;
        private LiteralControl _message = new LiteralControl();
        private HyperLink _backLink = new HyperLink();

        /// <summary>
        /// OnInit replaces this with the set loaded for ApplicationType, which must already be
        /// assigned by then.
        /// </summary>
        private Resources.LogoutControl _strings = new Resources.LogoutControl();

        #region Overrides of Control

        protected override void OnInit(System.EventArgs e)
        {
            _strings = DashboardProvider.Instance.GetResources<Resources.LogoutControl>(ApplicationType);

            // Default message, which OnLoad keeps unless a session-expired flag or a server error
            // supplies another.
            _message.Text = _strings.YouAreLogout;
            _backLink.ID = "_backLink";
            // BackToDashboard is used as a format string, with the application's enum description
            // as its argument.
            _backLink.Text = string.Format(_strings.BackToDashboard, ApplicationType.GetEnumDescription());
            _backLink.NavigateUrl = FormsAuthentication.DefaultUrl;
            CreateControls();
            
        }

        protected override void OnLoad(System.EventArgs e)
        {
            if (!string.IsNullOrEmpty(BackLinkText))
            {
                _backLink.Text = BackLinkText;
            }
            // Provider logout runs before the redirect check, so it happens even for requests that
            // are redirected.
            DashboardProvider.Instance.Logout(Context, ApplicationType);
            
            // A user who is still authenticated and arrived from the login page is sent to the
            // default URL. Response.Redirect with one argument ends the response, so the sign-out
            // steps below are skipped for that request.
            if (Page.User.Identity.IsAuthenticated && Page.Request.UrlReferrer != null &&
                FormsAuthentication.LoginUrl == Page.Request.UrlReferrer.LocalPath) //redirect if come from the login page
            {
                Page.Response.Redirect(FormsAuthentication.DefaultUrl);
            }

            string message = null;

            // Any non-empty sessionExpired value selects the expired text, which takes precedence
            // over a server error.
            if (!string.IsNullOrEmpty(Page.Request.QueryString["sessionExpired"]))
            {
                message = _strings.SessionExpired;
            }
            if (message == null)
            {
                message = string.Empty;
                Exception lastError = Page.Server.GetLastError();
                if (lastError != null)
                {
                    // HTML-encoded because it is written into a literal; the inner exception's
                    // message is preferred.
                    message = HttpUtility.HtmlEncode(lastError.InnerException != null ? lastError.InnerException.Message : lastError.Message);
                }
            }

            // An empty message means no override, so the text set in OnInit stays.
            if (!string.IsNullOrEmpty(message))
            {
                _message.Text = message;
            }

            FormsAuthentication.SignOut();
            Page.Session.RemoveAll();
            Page.Session.Abandon();
            // Overwrites the session cookie with an empty value so the browser stops sending the
            // abandoned id. It is always HttpOnly, and marked Secure only over HTTPS.
            var cookie = new HttpCookie("ASP.NET_SessionId", "");
            cookie.HttpOnly = true;
            if (Page.Request.IsSecureConnection)
            {
                cookie.Secure = true;
            }
            Page.Response.Cookies.Add(cookie);


            _backLink.NavigateUrl = FormsAuthentication.DefaultUrl;
        }
        #endregion

        /// <summary>
        /// Virtual so a subclass can replace the whole layout built here.
        /// </summary>
        protected virtual void CreateControls()
        {
            Controls.Add(CreateMainPanel());
        }

        private HtmlTable CreateMainPanel()
        {
            var mainTable = new HtmlTable();
            mainTable.Attributes["class"] = "login-table";

            var mainRow = new HtmlTableRow();
            var mainCell = new HtmlTableCell();
            mainCell.Attributes["class"] = "login-td";
            mainCell.Controls.Add(CreateMainForm());
            mainRow.Cells.Add(mainCell);

            mainTable.Rows.Add(mainRow);
            
            return mainTable;
        }

        /// <summary>
        /// Form with ID LoginForm, which PageBase.OnLoad looks for. Its rows are always logo,
        /// message and back link, in that order.
        /// </summary>
        private Control CreateMainForm()
        {
            var form = new HtmlForm();
            form.ID = "LoginForm";
            var loginTable = new HtmlTable();
            loginTable.Attributes["class"] = "dialog-text";
            form.Controls.Add(loginTable);
            loginTable.Rows.Add(CreateLogoRow());
            loginTable.Rows.Add(CreateMessageRow());
            loginTable.Rows.Add(CreateLinkRow());
            return form;
        }

        private HtmlTableRow CreateUsingMessageRow()
        {
            var row = new HtmlTableRow();
            var cell = new HtmlTableCell();
            cell.Attributes["class"] = "logout-label";
            row.Cells.Add(cell);
            return row;
        }

        private HtmlTableRow CreateMessageRow()
        {
            var row = new HtmlTableRow();
            var cell = new HtmlTableCell();
            HtmlControl message = new HtmlGenericControl("div");
            message.Attributes["class"] = "error-message";
            message.Controls.Add(_message);
            cell.Controls.Add(message);
            row.Cells.Add(cell);
            return row;
        }

        private HtmlTableRow CreateLinkRow()
        {
            var row = new HtmlTableRow();
            var cell = new HtmlTableCell();
            cell.Attributes["class"] = "logout-label";
            cell.Controls.Add(_backLink);
            row.Cells.Add(cell);
            return row;
        }

        private HtmlTableRow CreateLogoRow()
        {
            var logoRow = new HtmlTableRow();
            var logoCell = new HtmlTableCell();
            logoCell.ColSpan = 3;
            var logoImage = new HtmlImage();
            logoImage.Alt = _strings.Logo;
            logoImage.Src = "Images/LoginImage.png";
            logoImage.Attributes.Add("class","insight-logo");
            logoCell.Controls.Add(logoImage);
            logoRow.Cells.Add(logoCell);
            return logoRow;
        }
        public EApplicationType ApplicationType { get; set; }
    }
}
