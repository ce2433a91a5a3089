/*
 * Lets a first request carrying a non-empty SessionId GUID skip the login form: it marks the
 * session as a fresh login and redirects through DashboardLoginControl using the ASP.NET session
 * id.
 */
using System;
using Insight.DashboardSystem;

namespace InsightViewer
{
    public class Login : PageBase
    {
        protected DashboardLoginControl loginControl;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
				if (Context.Request["SessionId"] != null)
				{
					var sessionId = new Guid(Context.Request["SessionId"]);
					if (sessionId != Guid.Empty)
					{
						Context.Session["IsLogin"] = "true";
						DashboardLoginControl.RedirectFromLoginPage(Session.SessionID, Context);
					}
				}
            }
        }

    }

}
