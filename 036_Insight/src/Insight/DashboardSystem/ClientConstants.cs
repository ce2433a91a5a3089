using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;

namespace Insight.DashboardSystem
{
    /// <summary>
    /// Part of Application. Create client constants for clients.
    /// </summary>
    public class ClientConstants
    {
        /// <summary>
        /// Each constant becomes one line such as com.ixbedor.autoLogoutInterval = 5; the value
        /// part is inserted as given, so every overload must pass valid script text.
        /// </summary>
        private const string format = "\n\tcom.ixbedor.{0} = {1};";
        private StringBuilder constants = new StringBuilder();

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientConstants"/> class.
        /// Create default constants object.
        /// </summary>
        public ClientConstants()
        {
            // The namespace objects are created only if missing, so several constant blocks on one
            // page keep earlier values.
            constants.Append("\n");
            constants.Append("<script type=\"text/javascript\">\n\t");
            constants.Append("window.com = window.com || {};\n\t");
            constants.Append("com.ixbedor = com.ixbedor || {};");
        }

        /// <summary>
        /// Convert constants object to script built with javascript.
        /// </summary>
        /// <returns>string with script of constant objects.</returns>
        public override string ToString()
        {
            // The closing tags are appended on every call, so the text is meant to be taken once,
            // after the last Add.
            constants.Append("\n");
            constants.Append("</script>");
            constants.Append("\n");
            return constants.ToString();
        }

        /// <summary>
        /// Adds the specified constant.
        /// </summary>
        /// <typeparam name="T">Constant type.</typeparam>
        /// <param name="name">constant name.</param>
        /// <param name="value">constant value.</param>
        public void Add<T>(string name, T value)
        {
            // A null value writes no line at all, leaving the constant undefined on the client
            // rather than null.
            if (value == null)
                return;
            // Everything reaching this overload, strings and enums included, is emitted as a
            // single-quoted, script-escaped string, so quotes or line breaks in the text cannot
            // end the literal.
            constants.Append(string.Format(format, name, string.Format("'{0}'", HttpUtility.JavaScriptStringEncode(value.ToString()))));
        }

        /// <summary>
        /// Adds the specified constant.
        /// </summary>
        /// <param name="name">constant name.</param>
        /// <param name="value">constant value.</param>
        public void Add(string name, bool value)
        {
            // bool.ToString gives True/False, which are not script literals; lowering gives
            // true/false.
            constants.Append(string.Format(format, name, value.ToString().ToLower()));
        }

        /// <summary>
        /// Adds the specified constant.
        /// </summary>
        /// <param name="name">constant name.</param>
        /// <param name="value">constant value.</param>
        public void Add(string name, int value)
        {
            constants.Append(string.Format(format, name, value));
        }

        /// <summary>
        /// Adds the specified constant.
        /// </summary>
        /// <param name="name">constant name.</param>
        /// <param name="value">constant value.</param>
        public void Add(string name, float value)
        {
            // Invariant culture keeps the decimal point, e.g. 1.5 stays 1.5 instead of 1,5 under a
            // comma-decimal culture.
            constants.Append(string.Format(format, name, value.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Adds the specified constant.
        /// </summary>
        /// <typeparam name="T">The constant type.</typeparam>
        /// <param name="name">constant name.</param>
        /// <param name="value">constant value.</param>
        public void Add<T>(string name, T[] value)
        {
            // Arrays are written as an unquoted JSON literal, so the client receives an array
            // rather than a string.
            constants.Append(string.Format(format, name, JsonConvert.SerializeObject(value, SerializerSettings.JsonSerializerSettings(null))));
        }

        /// <summary>
        /// Adds the specified constant.
        /// </summary>
        /// <typeparam name="T">The constant type.</typeparam>
        /// <param name="name">constant name.</param>
        /// <param name="value">constant value.</param>            
        public void Add<T>(string name, IEnumerable<T> value)
        {
            // Only an argument whose static type is IEnumerable<T> binds here; a List<T> or other
            // concrete collection binds to Add<T>(string, T) and is written as its quoted ToString
            // text.
            constants.Append(string.Format(format, name, JsonConvert.SerializeObject(value, SerializerSettings.JsonSerializerSettings(null))));
        }

        /// <summary>
        /// Adds the specified constant.
        /// </summary>
        /// <typeparam name="T">The constant type for dictionary key</typeparam>
        /// <typeparam name="V">The constant type for dictionary value</typeparam>
        /// <param name="name">constant name.</param>
        /// <param name="value">constant value.</param>            
        public void Add<T, V>(string name, Dictionary<T, V> value)
        {
            // Dictionaries become a JSON object literal keyed by the serialized keys.
            constants.Append(string.Format(format, name, JsonConvert.SerializeObject(value, SerializerSettings.JsonSerializerSettings(null))));
        }
    }
}
