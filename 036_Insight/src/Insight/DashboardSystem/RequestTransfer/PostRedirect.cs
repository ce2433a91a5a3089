/*
 * Copies its collected data into a fresh CrossSitePostRedirect and lets that emit the
 * auto-submitting form, so both produce the same POST.
 */
using System.Web.UI;

namespace Insight.DashboardSystem.RequestTransfer
{
    public class PostRedirect : RequestTransferProvider
    {
        public override void MakeRequest(Page page, string destinationURL)
        {
            var csPost = new CrossSitePostRedirect();
            // A key with several values is added once, as its comma-joined string.
            foreach (var key in _transferData.AllKeys)
            {
                csPost.AddData(key, _transferData[key]);
            }
            csPost.MakeRequest(page, destinationURL);
        }
    }
}
