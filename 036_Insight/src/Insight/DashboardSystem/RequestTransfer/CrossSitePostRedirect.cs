/*
 * Passes collected data to another URL by emitting a hidden HTML form with one input per key, plus
 * a script that submits it. The browser then posts the data to the destination.
 */
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Insight.DashboardSystem.RequestTransfer
{
    public class CrossSitePostRedirect : RequestTransferProvider
    {
        /// <summary>
        /// The markup is added as a literal control, so it is rendered with the page output and the
        /// POST is sent by the browser, not the server.
        /// </summary>
        public override void MakeRequest(Page page, string destinationURL)
        {
            var postForm = PreparePOSTForm(destinationURL, _transferData);
            page.Controls.Add(new LiteralControl(postForm));
        }

        private static string PreparePOSTForm(string url, NameValueCollection data)
        {
            const string formID = "PostForm";
            var strForm = new StringBuilder();
            strForm.Append("<form id=\"" + formID + "\" name=\"" + formID + "\" action=\"" + HttpUtility.HtmlAttributeEncode(url) +
                           "\" method=\"POST\">");

            // Enumerating a NameValueCollection yields each key once, and data[key] returns
            // several values joined by commas.
            foreach (string key in data)
            {
                // The URL, keys and values are attribute-encoded so quotes or angle brackets in
                // them cannot break the markup.
                strForm.Append("<input type=\"hidden\" name=\"" + HttpUtility.HtmlAttributeEncode(key) + "\" value=\"" + HttpUtility.HtmlAttributeEncode(data[key]) + "\">");
            }
            strForm.Append("</form>");

            var strScript = new StringBuilder();
            strScript.Append("<script language='javascript'>");
            // The script finds the form as document.PostForm through its name attribute, then
            // submits it.
            strScript.Append("var v" + formID + " = document." + formID + ";");
            strScript.Append("v" + formID + ".submit();");
            strScript.Append("</script>");

            return strForm + strScript.ToString();
        }
    }
}
