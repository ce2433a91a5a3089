/*
 * Logs the client session id on each load and resets the session id cookie to an empty Guid.
 */
using System;
using log4net;

namespace Insight.DashboardSystem
{
	public partial class LogoutPage : PageBase
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof (LogoutPage));

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Logger.DebugFormat("Logout with Session ID = {0}", ClientSessionId);
			DashboardProvider.Instance.AddSessionIdCookie(Guid.Empty);
		}
	}
}
