using System;
using System.Linq;
using System.Net;
using System.Web;

namespace Insight.DashboardSystem
{
    public static class ForwardHeader
    {
        private const string ForwardHeaderForKey = "X-Forwarded-For";

        public static string GetForwardIp(this HttpRequest request)
        {
            // Only a proxy on this machine is trusted to set the header; from any other peer it is the client's own claim.
            IPAddress peer;
            if (!IPAddress.TryParse(request.UserHostAddress, out peer) || !IPAddress.IsLoopback(peer))
                return null;

            var header = request.Headers[ForwardHeaderForKey];
            if (String.IsNullOrWhiteSpace(header))
                return null;

            // header content may contain several ips, separated by ,
            
            // take the first ip
            var ip = header.Split(
                new[] { ',' },
                StringSplitOptions.RemoveEmptyEntries)
                .Select(address => GetHost(address))
                .FirstOrDefault();

            IPAddress parsedIp;
            if (ip == null || !IPAddress.TryParse(ip, out parsedIp))
                return null;

            return parsedIp.ToString();
        }

        private static string GetHost(string address)
        {
            var trimmed = address.Trim();
            IPAddress parsed;
            if (IPAddress.TryParse(trimmed, out parsed))
                return trimmed;
            try
            {
                return new UriBuilder(trimmed).Host;
            }
            catch (UriFormatException)
            {
                return null;
            }
        }

        public static string GetClientIp(this HttpRequest request)
        {
            return request.GetForwardIp() ?? request.UserHostAddress;
        }
    }
}
