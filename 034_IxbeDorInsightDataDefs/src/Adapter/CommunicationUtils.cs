using System;
using System.Globalization;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Wire form of a command: a 10-digit header with the byte length of the whole message, then the
    /// command as JSON carrying its type name.
    /// </summary>
    public static class CommunicationUtils
    {
        private const int HeaderLength = 10;

        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new CommandTypeBinder()
        };

        public static string GetResponce(TransportCommand command)
        {
            string body = JsonConvert.SerializeObject(command, typeof(TransportCommand), _settings);
            int length = HeaderLength + Encoding.UTF8.GetByteCount(body);
            return length.ToString("D" + HeaderLength, CultureInfo.InvariantCulture) + body;
        }

        public static byte[] CreateString(TransportCommand command)
        {
            return Encoding.UTF8.GetBytes(GetResponce(command));
        }

        public static TransportCommand CreateCommand(string message)
        {
            if (string.IsNullOrEmpty(message))
                throw new ArgumentException("Empty command");

            string body = message.Length >= HeaderLength && IsHeader(message) ? message.Substring(HeaderLength) : message;
            return (TransportCommand)JsonConvert.DeserializeObject(body, typeof(TransportCommand), _settings);
        }

        /// <summary>
        /// Reads the length header from the first bytes received; 0 when they are no header.
        /// </summary>
        public static long GetCommandLength(byte[] buffer)
        {
            if (buffer == null || buffer.Length < HeaderLength)
                return 0;

            string header = Encoding.ASCII.GetString(buffer, 0, HeaderLength);
            return IsHeader(header) ? long.Parse(header, CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>
        /// Escapes the text for use inside XML; null stays null.
        /// </summary>
        public static string ConvertToXML(string text)
        {
            return text == null ? null : SecurityElement.Escape(text);
        }

        private static bool IsHeader(string text)
        {
            for (int i = 0; i < HeaderLength; i++)
            {
                if (text[i] < '0' || text[i] > '9')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Lets only the product's own types and the base framework types be named in a message,
        /// generic arguments included.
        /// </summary>
        private class CommandTypeBinder : DefaultSerializationBinder
        {
            private static readonly Regex _genericArgument = new Regex(@"\[([^\[\],]+),\s*([^\[\],]+)");

            public override Type BindToType(string assemblyName, string typeName)
            {
                if (!IsAllowed(assemblyName))
                    throw new JsonSerializationException("Type not allowed in a command: " + typeName);
                foreach (Match match in _genericArgument.Matches(typeName))
                {
                    if (!IsAllowed(match.Groups[2].Value.Trim()))
                        throw new JsonSerializationException("Type not allowed in a command: " + typeName);
                }
                return base.BindToType(assemblyName, typeName);
            }

            private static bool IsAllowed(string assemblyName)
            {
                return assemblyName == null
                       || assemblyName.StartsWith("IxbeDor", StringComparison.OrdinalIgnoreCase)
                       || assemblyName == "mscorlib" || assemblyName == "System" || assemblyName == "System.Core"
                       || assemblyName == "System.Data" || assemblyName == "System.Xml";
            }
        }
    }
}
