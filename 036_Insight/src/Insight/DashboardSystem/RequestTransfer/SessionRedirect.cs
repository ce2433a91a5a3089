/*
 * Delivers the collected data by storing each pair in the session under its key, then redirecting
 * the browser to the destination.
 */
using System.Web.UI;
using log4net;

namespace Insight.DashboardSystem.RequestTransfer
{
    public class SessionRedirect : RequestTransferProvider
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(SessionRedirect));
        public override void MakeRequest(Page page, string destinationURL)
        {
            _log.Info("Saving data to session");

            foreach (string key in _transferData.AllKeys)
            {
                page.Session[key] = _transferData[key];
            }

            _log.Info(string.Format("Redirecting to {0}", destinationURL));
            // The single-argument Redirect ends the response, so page code after this call does
            // not run.
            page.Response.Redirect(destinationURL);
        }
    }
}
