/*
 * Handles posts from a custom login form. It copies the entered user name and password into
 * session state, marks the session as a fresh login and calls DashboardProvider.Login for the
 * viewer application. On success it redirects through DashboardLoginControl with the id Login
 * returns; on any exception it shows the error image and a fixed failure text. A request that is
 * not a postback only renders the form.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using IxbeDor.Insight.Common;
using Insight.DashboardSystem;

namespace InsightViewer
{
    public class CustomLogin : Page
    {
        protected HtmlForm LoginForm;
        protected HtmlInputText _userName, _password;
        protected HtmlInputSubmit _LoginBtn;
        protected HtmlTableRow _newPswLine;
        protected HtmlInputText _newPassword;
        protected HtmlTableRow _confNewPswLine;
        protected HtmlInputText _confNewPassword;
        protected Image _errorImage;
        protected HtmlGenericControl _errorMessage;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack)
            {
                Context.Session["UserName"] = _userName.Value;
                Context.Session["Password"] = _password.Value;
                // An IsLogin value of "true" makes the default pages skip UpdateSession on their
                // next load and clear the marker.
                Context.Session["IsLogin"] = "true";
                // Clears any new password stored by an earlier attempt.
                Context.Session["NewPassword"] = null;
                try
                {
                    IxbeDor.Insight.DataDefs.AuthenticationCore.User user;
                    var userId = DashboardProvider.Instance.Login(Context, IxbeDor.Insight.DataDefs.AuthenticationCore.EApplicationType.Viewer, out user);
                    DashboardLoginControl.RedirectFromLoginPage(userId.ToString(), Context);
                }
                catch (Exception ex)
                {
                    // A password-expired failure is detected by the message containing that
                    // exception type's full name; both outcomes end in SetErrorMessage.
                    if (ex.Message.Contains(typeof(PasswordExpiredException).ToString()))
                    {
                        SetErrorMessage();
                    }
                    else 
                    {
                        SetErrorMessage();
                    }
                    
                }
            }
        }

        /// <summary>
        /// Makes the error image visible and sets the fixed failure text.
        /// </summary>
        private void SetErrorMessage()
        {
            _errorImage.Visible = true;
            _errorMessage.InnerText = "Login failed";
        }
    }

}
