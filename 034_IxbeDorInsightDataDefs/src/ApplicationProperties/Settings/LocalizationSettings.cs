/*
 * Holds the supported locales and the configured project and client defaults, and resolves which
 * locale applies when a configured value is missing or unsupported. GetDefaultProjectLocale is the
 * base of every decision: custom locales and UseLocalization exclude it, while the client and user
 * lookups fall back to it. A default that is not in SupportedLocales is ignored in favour of the
 * fallback chain.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using IxbeDor.Insight.DataDefs.AuthenticationCore;

using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.ApplicationProperties.Settings
{
    [DataContract, JsonObject]
    public class LocalizationSettings
    {
        private LocaleCollection _supportedLocales = new LocaleCollection();
        private string _defaultLocale = "en-us";
        private string _defaultClientLocale;

        [DataMember]
        public LocaleCollection SupportedLocales
        {
            get => _supportedLocales;
            set => _supportedLocales = value;
        }

        [DataMember]
        public string DefaultLocale
        {
            get => _defaultLocale;
            set => _defaultLocale = value;
        }

        [DataMember]
        public string DefaultClientLocale
        {
            get => _defaultClientLocale;
            set => _defaultClientLocale = value;
        }

        public IEnumerable<string> GetCustomLocales()
        {
            string defaultLocale = GetDefaultProjectLocale();
            return _supportedLocales.Where(s => s != defaultLocale);
        }

        /// <summary>
        /// Fallback order is DefaultLocale if supported, then "en-us" if supported, then the first
        /// supported locale, then "en-us" even though it is unsupported. Example: with supported
        /// {"de-de","fr-fr"} and DefaultLocale "it-it", the result is "de-de"; an empty list gives
        /// "en-us".
        /// </summary>
        public string GetDefaultProjectLocale()
        {
            if (!string.IsNullOrEmpty(DefaultLocale) && SupportedLocales.Contains(DefaultLocale))
            {
                return DefaultLocale;
            }

            if (SupportedLocales.Contains(("en-us")))
            {
                return "en-us";
            }

            string firstLocale = SupportedLocales.FirstOrDefault();
            return string.IsNullOrEmpty(firstLocale) ? "en-us" : firstLocale;
        }

        public string GetDefaultClientLocale()
        {
            return !string.IsNullOrEmpty(DefaultClientLocale) && SupportedLocales.Contains(DefaultClientLocale)
                ? DefaultClientLocale
                : GetDefaultProjectLocale();
        }

        public bool UseLocalization(string locale)
        {
            // True only for a supported locale other than the project default; in the example
            // above, "fr-fr" is true and "de-de" is false.
            return !string.IsNullOrEmpty(locale) && SupportedLocales.Contains(locale) && GetDefaultProjectLocale() != locale;
        }

        public string GetUserLocale(IEnumerable<string> userLocales)
        {
            // A null or empty match from the collection falls back to the client default, which in
            // turn falls back to the project default.
            string resultLocale = SupportedLocales.GetUserLocale(userLocales);
            return string.IsNullOrEmpty(resultLocale) ? GetDefaultClientLocale() : resultLocale;
        }
    }
}
