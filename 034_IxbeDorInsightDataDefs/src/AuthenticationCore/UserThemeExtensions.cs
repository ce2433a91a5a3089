using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.StylesAndThemes;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A user's theme and date/time format among the administration's ones.
    /// </summary>
    public static class UserThemeExtensions
    {
        /// <summary>
        /// The theme asked for (themeId, else the user's DashboardThemeId) when it is among themes,
        /// else the default theme, else the first one; null when there is none.
        /// </summary>
        public static DashboardTheme GetTheme(this User user, IDictionary<Guid, DashboardTheme> themes, Guid? themeId = null)
        {
            if (themes == null) throw new ArgumentNullException("themes");
            var id = themeId.HasValue && themeId.Value != Guid.Empty ? themeId.Value : user.DashboardThemeId;
            DashboardTheme theme;
            if (themes.TryGetValue(id, out theme) && theme != null)
                return theme;
            return themes.Values.FirstOrDefault(item => item != null && item.IsDefault) ?? themes.Values.FirstOrDefault();
        }

        /// <summary>
        /// The format of the user's locale, else the default format, else the built-in one's id,
        /// else the first one; null when there is none.
        /// </summary>
        public static DateTimeFormat GetDefaultDateTimeFormat(this User user, IList<DateTimeFormat> formats)
        {
            if (formats == null) throw new ArgumentNullException("formats");
            var locale = user.UserCultureInfo != null ? user.UserCultureInfo.Locale : null;
            return formats.FirstOrDefault(item => !string.IsNullOrEmpty(locale) && string.Equals(item.Locale, locale, StringComparison.OrdinalIgnoreCase))
                ?? formats.FirstOrDefault(item => item.IsDefault)
                ?? formats.FirstOrDefault(item => item.Id == DateTimeFormat.DEFAULT_DATE_TIME_ID)
                ?? formats.FirstOrDefault();
        }
    }
}
