/*
 * On a first load that carries a client session id, adopts it as the page session, flags the
 * ASP.NET session as logged in and redirects from the login page.
 */
using System;
using System.Web.UI;
using log4net;

namespace Insight.DashboardSystem
{
	public partial class LoginPage : PageBase
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof (LoginPage));

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Postbacks and an empty id skip the redirect and render the page normally.
			if (IsPostBack || ClientSessionId == Guid.Empty)
				return;

			SessionId = ClientSessionId;
			Logger.DebugFormat("Login with Session ID = {0}", SessionId);
			Context.Session["IsLogin"] = "true";
			LoginControl.RedirectFromLoginPage(ClientSessionId.ToString(), Context);
		}
	}
}
