/*
 * Shows an error page inside a login-style dialog and signs the user out. OnInit loads the
 * localized strings for ApplicationType and builds the layout. OnLoad then fills in the shared
 * literals and the link. A messageType of htmlNotSupported produces a browser notice built from
 * the user agent. Otherwise the request's last server error becomes the message, with dedicated
 * texts for license, user-rights and unknown-session faults; the user is then logged out and the
 * back link is rebuilt from the configured URL plus the current query string.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.Common.Logs;
using log4net;
using Microsoft.Ajax.Utilities;
using Newtonsoft.Json.Linq;
using HtmlControl = System.Web.UI.HtmlControls.HtmlControl;
using HtmlGenericControl = System.Web.UI.HtmlControls.HtmlGenericControl;

namespace Insight.DashboardSystem
{
    /// <summary>
    /// Represents the information to display when an error occurs when processing a page.
    /// </summary>
    [ToolboxData("<{0}:ErrorControl runat=server></{0}:ErrorControl>")]
    public class ErrorControl : Control, IRequireApplicationType
    {
        /// <summary>
        /// Base URL of the back link. OnInit reads it from the BackToURL app setting, or from the
        /// forms-authentication default URL when that setting is absent. OnLoad appends the
        /// request's query parameters to it.
        /// </summary>
        private string _backToURL;
        /// <summary>
        /// OnInit replaces this with the set loaded for ApplicationType, so the initial instance
        /// only serves anything read before Init.
        /// </summary>
        private Resources.ErrorControl _strings = new Resources.ErrorControl();
        /// <summary>
        /// These literals and the link are created with the control and placed in the tree by
        /// CreateControls during OnInit. OnLoad only sets their text and URL, which still renders
        /// because the same instances stay in the tree.
        /// </summary>
        private LiteralControl _message = new LiteralControl();
        private LiteralControl _errorMessage = new LiteralControl();
        private HyperLink _backLink = new HyperLink();

        #region Properties
        private string BackLinkText
        {
            get
            {
                // Formats BackTo with the application's enum description, falling back to
                // BackToDashboard when that description is null or whitespace.
                string applicationName = ApplicationType.GetEnumDescription();
                return applicationName.IsNullOrWhiteSpace() ? _strings.BackToDashboard : string.Format(_strings.BackTo, applicationName);
            }
        }
        #endregion

        #region Overrides of Control

        private string LicenseExpiredText
        {
            get
            {
                string path = "/Insight/Admin/default.aspx";
                // Appends an HTML link to the admin page after the LicenseExpired text. The result
                // is assigned to a literal as raw markup, so it is not HTML-encoded.
                return _strings.LicenseExpired + "<a href='" + path + "' style='color:#4F729C;font-family:" + "'Open Sans'; font-size: 16px;'>" + _strings.ManageTool + "</a>";
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Needs ApplicationType before Init runs; PageBase.AddedControl assigns it when the
            // control is added to the page.
            _strings = DashboardProvider.Instance.GetResources<Resources.ErrorControl>(ApplicationType);

            // Placeholder text that OnLoad replaces whenever BackLinkText is non-empty.
            _backLink.Text = _strings.BackToDashboard;
            _backToURL = ConfigurationManager.AppSettings["BackToURL"] ?? FormsAuthentication.DefaultUrl;
            // Builds the layout now, so the controls exist before Load. Which rows are built
            // depends on the messageType query parameter.
            CreateControls();
        }

        public EApplicationType ApplicationType { get; set; }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            if (!string.IsNullOrEmpty(BackLinkText))
            {
                _backLink.Text = BackLinkText;
            }

            string messageType = string.Empty;
            // Only htmlNotSupported produces a notice here. Any other value, or none, falls
            // through to the error handling below.
            switch (MessageType)
            {
                case "htmlNotSupported":
                    // Fills the resource format with the raw user agent and the version found by
                    // GetBrowserFullVersion.
                    messageType = string.Format(_strings.HtmlNotSupported,Page.Request.UserAgent,GetBrowserFullVersion());
                    break;
                default:
                    messageType = string.Empty;
                    break;
            }

            if (!string.IsNullOrEmpty(messageType))
            {
                _message.Text = messageType;
            }
            else
            {
                // The service faults are read from the last error's InnerException. A fault that
                // is not wrapped in another exception therefore ends up in the generic branch with
                // its own message.
                Exception lastError = Page.Server.GetLastError();
                if (lastError != null)
                {
                    var licenseException = lastError.InnerException as FaultException<LicenseException>;
                    var serviceException = lastError.InnerException as FaultException<ExceptionDetail>;
                    var rightsException = lastError.InnerException as FaultException<UserRightsException>;

                    if (licenseException != null)
                    {
                        // An expired license gets the text with the admin link; any other license
                        // fault gets the not-allowed text.
                        messageType = licenseException.Detail.IsExpired ? LicenseExpiredText : _strings.LicenseNotAllowedApplication;
                    }
                    else if (rightsException != null)
                    {
                        var commonStrings = DashboardProvider.Instance.GetResources<Resources.ErrorControl>(ApplicationType);
                        var enumsObj = DashboardProvider.Instance.GetResources(ApplicationType, "applicationType", null, EResourceFileType.Enums);
                        // Looks up the localized name of the application in the enums resource,
                        // matching the enum name case-insensitively, and inserts it into the
                        // UnableToLogIn format.
                        messageType = commonStrings.UnableToLogIn.FormatInvariant(enumsObj.GetValue(ApplicationType.ToString(), StringComparison.CurrentCultureIgnoreCase));
                    }
                    else if (serviceException != null && serviceException.Detail.Type == typeof(UnknownSessionException).FullName)
                    {
                        // A service fault whose detail type names UnknownSessionException is shown
                        // as an expired session, reusing the logout control's text.
                        var logoutStrings = DashboardProvider.Instance.GetResources<Resources.LogoutControl>(ApplicationType);
                        messageType = logoutStrings.SessionExpired;
                    }
                    else
                    {
                        // Any other error shows its own message, the inner exception's first. It
                        // is HTML-encoded because it is written into a literal.
                        messageType = HttpUtility.HtmlEncode(lastError.InnerException != null ? lastError.InnerException.Message : lastError.Message);
                    }

                    if (!string.IsNullOrEmpty(messageType))
                    {
                        _errorMessage.Text = messageType;
                    }
                }

                // Every request that reaches this point is signed out: provider logout, then forms
                // sign-out, then the session is cleared and abandoned.
                DashboardProvider.Instance.Logout(Context, ApplicationType);
                FormsAuthentication.SignOut();
                Page.Session.RemoveAll();
                Page.Session.Abandon();

                string link = _backToURL;
                if (Page.Request.QueryString.Count > 0)
                {
                    NameValueCollection queryStrings = Page.Request.QueryString;
                    bool isFirst = true;
                    for (int i = 0; i < queryStrings.Count; i++)
                    {
                        var key = queryStrings.GetKey(i);
                        // ReturnUrl is dropped in any letter case. Other parameters are copied
                        // URL-encoded, and a parameter without a key adds only its value. Example:
                        // base /home with ?a=1&ReturnUrl=x&b=2 gives /home?a=1&b=2.
                        if (key != null && key.ToLower() == "returnurl")
                            continue;

                        link = link + (isFirst ? "?" : "&") + (key != null ? HttpUtility.UrlEncode(key) + "=" : "") + HttpUtility.UrlEncode(queryStrings.Get(i));
                        isFirst = false;
                    }
                }


                _backLink.NavigateUrl = link;
            }
        }

        /// <summary>
        /// Read from the query string on each access. It is null when absent, which both OnLoad and
        /// CreateErrorForm treat as no notice.
        /// </summary>
        private string MessageType => Page.Request.QueryString["messageType"];
        

        private string GetBrowserFullVersion()
        {
            // Lowercased so the lowercase patterns match; a missing user agent becomes an empty
            // string.
            string userAgent = Page.Request.UserAgent == null ? "" : Page.Request.UserAgent.ToLower();
            var regex = new[]{@"(chrome)[ \/]([\w.]+)", @"(webkit)[ \/]([\w.]+)", @"(opera)(?:.*version|)[ \/]([\w.]+)", @"(msie) ([\w.]+)"};
            MatchCollection match = null;
            // Patterns are tried in order and the first match wins. A Chrome agent, which also
            // contains webkit, therefore reports its chrome/ version.
            foreach (string r in regex)
            {
                var exp = new Regex(r);
                match = exp.Matches(userAgent);
                if (match.Count > 0)
                    break;
            }
            // The Mozilla pattern is tried only when nothing matched and the agent lacks
            // compatible. Its rv: part is optional, so without it group 2 fails. Example:
            // mozilla/5.0 (windows nt 10.0; rv:109.0) gecko/20100101 firefox/115.0 yields 109.0.
            if ((match == null || match.Count == 0) && userAgent.IndexOf("compatible") < 0)
            {
                //not IE, so FireFox
                var exp = new Regex(@"(mozilla)(?:.*? rv:([\w.]+)|)");
                match = exp.Matches(userAgent);
            }
            // Group 2 holds the version in every pattern; when there is no usable match the result
            // is 0.
            return match != null && match.Count > 0 && match[0].Groups[2].Success ? match[0].Groups[2].Value : "0";
        }

        private void CreateControls()
        {
            Controls.Add(CreateErrorPanel());
        }

        private HtmlTable CreateErrorPanel()
        {
            var mainTable = new HtmlTable();
            mainTable.Attributes["class"] = "login-table";

            var mainRow = new HtmlTableRow();
            var mainCell = new HtmlTableCell();
            mainCell.Attributes["class"] = "login-td";
            mainCell.Controls.Add(CreateErrorForm());
            mainRow.Cells.Add(mainCell);

            mainTable.Rows.Add(mainRow);
            return mainTable;
        }

        /// <summary>
        /// The form ID LoginForm is what PageBase.OnLoad searches for when placing the version
        /// label. Only whether messageType is non-empty decides the rows: either a notice row, or
        /// the error row followed by the back link.
        /// </summary>
        private Control CreateErrorForm()
        {
            var form = new HtmlForm();
            form.ID = "LoginForm";

            var errorDialog = new HtmlTable();
            errorDialog.Attributes["class"] = "dialog-text";

            errorDialog.Rows.Add(CreateLogoRow());
            if (!string.IsNullOrEmpty(MessageType))
            {
                errorDialog.Rows.Add(CreateMessageRow());
            }
            else
            {
                errorDialog.Rows.Add(CreateErrorMessageRow());
                errorDialog.Rows.Add(CreateLinkRow());
            }

            form.Controls.Add(errorDialog);
            return form;
        }

        private HtmlTableRow CreateMessageRow()
        {
            var row = new HtmlTableRow();
            var cell = new HtmlTableCell();
            cell.Attributes["class"] = "error-message";
            cell.Controls.Add(_message);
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

        private HtmlTableRow CreateErrorMessageRow()
        {
            var row = new HtmlTableRow();
            var cell = new HtmlTableCell();

            var errorDiv = new HtmlGenericControl("div");
            errorDiv.Attributes["class"] = "error-message";
            errorDiv.Controls.Add(_errorMessage);
            cell.Controls.Add(errorDiv);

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
            logoImage.Attributes.Add("class", "insight-logo");
            logoCell.Controls.Add(logoImage);
            logoCell.Controls.Add(new LiteralControl("<br />"));
            logoRow.Cells.Add(logoCell);
            return logoRow;
        }
    }
}
