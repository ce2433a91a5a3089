/*
 * Fetches a single sign-on ticket by sending an HTTP request to the URL in the "SAPSSO2_URL"
 * setting while impersonating the given Windows identity. It then cuts the MYSAPSSO2 cookie value
 * out of the response's Set-Cookie header, URL-decodes it and stores it in the parameters
 * dictionary under "SAPSSO2Ticket". SecureString masks a token for display so that only a short
 * tail stays visible.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Principal;
using System.Web;

namespace IxbeDor.Insight.Common.Login
{
    public static class SAPSSOHelper
    {
        public static void GetSSOToken(WindowsIdentity identity, Dictionary<string, List<string>> parameters)
        {
            ISettingsManager settingsManager = GlobalServiceProvider.GetService<ISettingsManager>();

            const string cookieName = "MYSAPSSO2=";
            string sapSSOUrl = settingsManager.GetSetting("SAPSSO2_URL")??String.Empty;
            string userName = settingsManager.GetSetting("SAPSSO2_UserName");
            string password = settingsManager.GetSetting("SAPSSO2_Password");

            string ticket;
            // The request is created and sent inside the impersonation scope, so default network
            // credentials belong to the given identity and not to the process account.
            using (identity.Impersonate())
            {
                var request = (HttpWebRequest)WebRequest.Create(sapSSOUrl);
                // With no configured user name the impersonated identity's own credentials are
                // sent; otherwise the configured user name and password are used.
                if (String.IsNullOrEmpty(userName))
                {
                    request.Credentials = CredentialCache.DefaultNetworkCredentials;
                }
                else
                {
                    request.Credentials = new NetworkCredential(userName, password);
                }

                var response = (HttpWebResponse)request.GetResponse();
                ticket = response.Headers["Set-Cookie"];
                response.Close();
            }

            if (ticket != null)
            {
                int pos = ticket.IndexOf(cookieName);
                if (pos >= 0)
                {
                    pos += cookieName.Length;
                    // The value runs from just after "MYSAPSSO2=" to the next semicolon, or to the
                    // end of the header if there is none; e.g. "MYSAPSSO2=ab%2Bc; path=/" yields
                    // "ab+c".
                    int semicpos = ticket.IndexOf(';', pos);
                    if (semicpos < 0)
                    {
                        semicpos = ticket.Length;
                    }
                    string value = HttpUtility.UrlDecode(ticket.Substring(pos, semicpos - pos));
                    // Dictionary.Add throws if "SAPSSO2Ticket" is already present, so each
                    // parameters dictionary can receive a ticket only once.
                    parameters.Add("SAPSSO2Ticket",new List<string>{value});
                }
            }
        }

        public static string SecureString(string token)
        {
            if (String.IsNullOrEmpty(token)) return "<Empty>";
            if (token.Length == 1) return "***";
            // At most four characters stay visible, and never more than half the token: length 10
            // gives cutLen max(5,6)=6 and shows the last 4; length 6 gives 3 and shows the last 3;
            // length 2 gives 1 and shows the last 1.
            int cutLen = Math.Max(token.Length/2, token.Length - 4);

            return string.Format("***{0}", token.Substring(cutLen));
        }
    }
}
