using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Locale codes (lower case, e.g. "en-us") a project or the product supports; the first one
    /// is the default language.
    /// </summary>
    [DataContract]
    [Serializable]
    public class LocaleCollection : List<string>
    {
        public LocaleCollection()
        {
        }

        public LocaleCollection(IEnumerable<string> locales)
            : base(locales)
        {
        }

        /// <summary>
        /// The first of the user's locales (in his order of preference) that the collection
        /// holds, compared without case; a user locale naming only a language ("de") or another
        /// region ("de-at") matches the first held locale of that language. Null when none
        /// matches.
        /// </summary>
        public string GetUserLocale(IEnumerable<string> userLocales)
        {
            if (userLocales == null)
            {
                return null;
            }
            var candidates = userLocales.Where(locale => !string.IsNullOrEmpty(locale)).Select(locale => locale.Trim()).ToList();
            foreach (string locale in candidates)
            {
                string match = this.FirstOrDefault(held => string.Equals(held, locale, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                {
                    return match;
                }
            }
            foreach (string locale in candidates)
            {
                string language = GetLanguage(locale);
                string match = this.FirstOrDefault(held => string.Equals(GetLanguage(held), language, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }

        /// <summary>
        /// All specific cultures the framework knows, by English name.
        /// </summary>
        public static IEnumerable<CultureInfo> GetSupportedLocales()
        {
            return CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(culture => culture.EnglishName);
        }

        private static string GetLanguage(string locale)
        {
            int separator = locale.IndexOfAny(new[] { '-', '_' });
            return separator < 0 ? locale : locale.Substring(0, separator);
        }
    }
}
