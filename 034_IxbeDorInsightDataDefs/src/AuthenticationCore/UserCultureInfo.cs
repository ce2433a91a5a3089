using System;
using System.Collections.Generic;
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
        /// The locale's name as a user picks it (e.g. "English (United States)").
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// The locale with its name in English or in its own language; null when no such culture exists.
        /// </summary>
        public static UserCultureInfo CreateSafity(string locale, bool nativeName)
        {
            try
            {
                var culture = CultureInfo.GetCultureInfo(locale);
                return new UserCultureInfo(locale) { UserName = nativeName ? culture.NativeName : culture.EnglishName };
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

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

        private List<string> _inputFormats = new List<string>();

        /// <summary>
        /// Date/time patterns accepted when the user types a date (see Merge).
        /// </summary>
        [DataMember]
        public List<string> InputFormats
        {
            get { return _inputFormats; }
            set { _inputFormats = value ?? new List<string>(); }
        }

        /// <summary>
        /// Adds the given input patterns (e.g. of the user's default date-time format) to the
        /// accepted ones; patterns already there and empty ones are skipped.
        /// </summary>
        public void Merge(IEnumerable<string> inputFormats)
        {
            if (inputFormats == null)
            {
                return;
            }
            foreach (var format in inputFormats)
            {
                if (!string.IsNullOrEmpty(format) && !InputFormats.Contains(format))
                {
                    InputFormats.Add(format);
                }
            }
        }

        public override string ToString()
        {
            return Locale;
        }
    }
}
