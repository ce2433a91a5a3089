/*
 * Keeps a login's or service call's parameters as a case-insensitive map from name to value list
 * and wraps the well-known names in typed properties. Single-value properties go through GetValue
 * and SetValue, so a read takes the first value and a write replaces them all. The Guid properties
 * convert to and from text, with Guid.Empty meaning absent. The constructor and the Dictionary
 * setter copy incoming maps into one that uses the case-insensitive comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// What a client sends when it logs in or calls the services: the application, its name and
    /// the request parameters (name → values: login, password, session, project, locales, server
    /// variables). Role conditions are checked against these values.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ParametersDictionary
    {
        public const string LoginKey = "LOGIN";
        public const string PasswordKey = "PASSWORD";
        public const string SessionIdKey = "SESSION_ID";
        public const string ProjectIdKey = "PROJECT_ID";
        public const string UserIdKey = "USER_ID";
        public const string UserHostAddressKey = "REMOTE_ADDR";
        public const string StudioVersionKey = "STUDIO_VERSION";
        public const string ViewerLocaleKey = "Viewer_Locale";
        public const string InsightLocaleKey = "InsightLocale";

        /// <summary>
        /// OrdinalIgnoreCase makes "login" and "LOGIN" the same parameter, so lookups by the key
        /// constants match whatever casing the client sent.
        /// </summary>
        private Dictionary<string, List<string>> _dictionary = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public ParametersDictionary()
        {
        }

        public ParametersDictionary(EApplicationType applicationType)
        {
            ApplicationType = applicationType;
            // ApplicationName defaults to the enum member's name; the three-argument constructor
            // then overwrites it with the name it is given.
            ApplicationName = applicationType.ToString();
        }

        public ParametersDictionary(EApplicationType applicationType, string applicationName, IDictionary<string, List<string>> parameters)
            : this(applicationType)
        {
            ApplicationName = applicationName;
            if (parameters != null)
            {
                // Each list is copied, so later changes to the caller's lists don't reach this
                // object; a null list becomes empty, and a key differing only in case overwrites
                // an earlier one.
                foreach (var pair in parameters)
                    _dictionary[pair.Key] = pair.Value == null ? new List<string>() : new List<string>(pair.Value);
            }
        }

        /// <summary>
        /// Parameters of a login with name and password.
        /// </summary>
        public static ParametersDictionary CreateLoginParameters(EApplicationType applicationType, string login, string password)
        {
            // The initializer runs the property setters, so a null login or password adds no entry
            // at all.
            return new ParametersDictionary(applicationType) { Login = login, Password = password };
        }

        /// <summary>
        /// Parameters of a service (no user) of the application.
        /// </summary>
        public static ParametersDictionary CreateServiceParameters(EApplicationType applicationType)
        {
            return new ParametersDictionary(applicationType);
        }

        [DataMember]
        public EApplicationType ApplicationType { get; set; }

        [DataMember]
        public string ApplicationName { get; set; }

        [DataMember]
        public Dictionary<string, List<string>> Dictionary
        {
            get { return _dictionary; }
            // Copying re-applies the case-insensitive comparer, which an incoming or deserialized
            // map may lack; keys equal except for case make the Dictionary constructor throw
            // ArgumentException.
            set { _dictionary = value == null ? new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase) : new Dictionary<string, List<string>>(value, StringComparer.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Values of the parameter; empty when it is not given.
        /// </summary>
        public List<string> GetValues(string name)
        {
            List<string> values;
            // The null check guards TryGetValue, which throws on a null key. The stored list is
            // returned, so adding to it changes the parameter; the empty fallback is a fresh list
            // that is not stored.
            return name != null && _dictionary.TryGetValue(name, out values) && values != null ? values : new List<string>();
        }

        /// <summary>
        /// First value of the parameter; null when it is not given.
        /// </summary>
        public string GetValue(string name)
        {
            return GetValues(name).FirstOrDefault();
        }

        public void SetValue(string name, string value)
        {
            // A null value removes the parameter, so GetValue returns null again; any other value
            // replaces all earlier values with a one-item list. A null name makes the dictionary
            // throw.
            if (value == null)
                _dictionary.Remove(name);
            else
                _dictionary[name] = new List<string> { value };
        }

        public string Login
        {
            get { return GetValue(LoginKey); }
            set { SetValue(LoginKey, value); }
        }

        public string Password
        {
            get { return GetValue(PasswordKey); }
            set { SetValue(PasswordKey, value); }
        }

        public string UserId
        {
            get { return GetValue(UserIdKey); }
            set { SetValue(UserIdKey, value); }
        }

        public string UserHostAddress
        {
            get { return GetValue(UserHostAddressKey); }
            set { SetValue(UserHostAddressKey, value); }
        }

        public string StudioVersion
        {
            get { return GetValue(StudioVersionKey); }
            set { SetValue(StudioVersionKey, value); }
        }

        public Guid SessionId
        {
            get { return ParseGuid(GetValue(SessionIdKey)); }
            // Guid.Empty removes the entry instead of storing its text, so reading back gives
            // Guid.Empty either way.
            set { SetValue(SessionIdKey, value == Guid.Empty ? null : value.ToString()); }
        }

        public Guid ProjectId
        {
            get { return ParseGuid(GetValue(ProjectIdKey)); }
            set { SetValue(ProjectIdKey, value == Guid.Empty ? null : value.ToString()); }
        }

        /// <summary>
        /// Locales the client asks for: the viewer's first, then the browser's.
        /// </summary>
        public List<string> Locales
        {
            // Example: Viewer_Locale ["de-DE"] and InsightLocale ["", "en-US"] give ["de-DE",
            // "en-US"]; empty entries are dropped, duplicates kept.
            get { return GetValues(ViewerLocaleKey).Concat(GetValues(InsightLocaleKey)).Where(locale => !string.IsNullOrEmpty(locale)).ToList(); }
        }

        private static Guid ParseGuid(string value)
        {
            Guid result;
            // Null or non-Guid text yields Guid.Empty rather than an exception.
            return Guid.TryParse(value, out result) ? result : Guid.Empty;
        }
    }
}
