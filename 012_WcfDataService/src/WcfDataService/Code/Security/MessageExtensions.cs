using System.ServiceModel.Channels;

namespace WcfDataService.Code.Security
{
    /// <summary>
    /// Reads the HTTP request details WCF attaches to an incoming message.
    /// </summary>
    internal static class MessageExtensions
    {
        /// <summary>
        /// The message's HttpRequestMessageProperty, or null when it came over a non-HTTP binding.
        /// </summary>
        public static HttpRequestMessageProperty HttpRequestProperty(this Message message)
        {
            object property;
            if (message == null || !message.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property))
            {
                return null;
            }

            return property as HttpRequestMessageProperty;
        }

        /// <summary>
        /// The HTTP method of the request (GET, POST, OPTIONS ...), or null when it came over a non-HTTP binding.
        /// </summary>
        public static string Method(this Message message)
        {
            var property = message.HttpRequestProperty();
            return property == null ? null : property.Method;
        }
    }
}
