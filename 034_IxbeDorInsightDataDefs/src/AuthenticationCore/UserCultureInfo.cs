using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// The locale a user works in (e.g. "en-US") and its culture.
    /// </summary>
    [DataContract]
    [Serializable]
    public class UserCultureInfo
    {
        public UserCultureInfo()
        {
        }

        public UserCultureInfo(string locale)
        {
            Locale = locale;
        }

        [DataMember]
        public string Locale { get; set; }

        /// <summary>
        /// The culture of the locale; the invariant culture when the locale is empty or unknown.
        /// </summary>
        public CultureInfo GetCulture()
        {
            if (string.IsNullOrEmpty(Locale))
            {
                return CultureInfo.InvariantCulture;
            }
            try
            {
                return CultureInfo.GetCultureInfo(Locale);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }

        public override string ToString()
        {
            return Locale;
        }
    }
}
