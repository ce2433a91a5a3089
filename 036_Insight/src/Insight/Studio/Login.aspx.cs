/*
 * On the first load of the Studio login page, a non-empty SessionId in the request sets
 * Session["IsLogin"] to "true" before the login control redirects. The landing pages check that
 * marker and skip their relogin-on-refresh update once.
 */
using IxbeDor.Insight.Common;
using Insight.DashboardSystem;
using System;

namespace Insight.Studio
{
    public partial class Login : PageBase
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
