namespace IxbeDor.Insight.DataService
{
    using System;
    using System.Globalization;
    using DataDefs;
    using IxbeDor.Insight.Common;

    /// <summary>
    /// Представляет методы расширения для менеджера настроек.
    /// </summary>
    public static class TypedSettingsManager
    {
        /// <summary>
        /// Получает настройку типа указанного значения.
        /// </summary>
        /// <typeparam name="T">Тип настройки.</typeparam>
        /// <param name="settings">
        /// Менеджер настроек.
        /// </param>
        /// <param name="key">
        /// <see cref="string"/> ключ.
        /// </param>
        /// <param name="parse">
        /// Делегат, преобразующий строку в тип настройки.
        /// </param>
        /// <param name="defaultValue">
        /// Значение по умолчанию, если настройка для ключа не задана.
        /// Может быть случай, когда значение для ключа записано со сбоем. 
        /// </param>
        /// <returns>
        /// Значение настройки для указанного ключа.
        /// </returns>
        public static T GetTyped<T>(this ISettingsManager settings, string key, Func<string, T> parse, T defaultValue = default)
        {
            // The delegate is checked before the manager so that a missing parser is reported even
            // when no manager is given, instead of being hidden behind the default value.
            if (parse == null)
            {
                throw new ArgumentNullException("parse");
            }

            // A null manager is treated as "nothing configured", so callers can pass one that has
            // not been set up yet and still get the default.
            if (settings == null)
            {
                return defaultValue;
            }

            var value = settings.GetSetting(key);
            // Both a missing key and an empty string fall back to the default. Whitespace is not
            // empty here, so it still reaches the parser.
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            
            // The default covers only an absent value. A value that is present but malformed goes
            // to the delegate, and whatever the delegate throws reaches the caller.
            return parse(value);
        }

        /// <summary>
        /// Получает булевую настройку, содержащую признак задания параметра.
        /// </summary>
        /// <param name="settings">
        /// Менеджер настроек.
        /// </param>
        /// <param name="key">
        /// <see cref="string"/> ключ.
        /// </param>
        /// <param name="defaultValue">
        /// Значение по умолчанию, если настройка для ключа не задана.
        /// Может быть случай, когда значение для ключа записано со сбоем. 
        /// </param>
        /// <returns>
        /// Значение настройки для указанного ключа.
        /// </returns>
        public static bool GetBoolean(this ISettingsManager settings, string key, bool defaultValue = false)
        {
            // A null manager yields the default, as in the generic overload.
            if (settings == null)
            {
                return defaultValue;
            }

            var value = settings.GetSetting(key);
            // An empty or missing value yields the default. Anything else must parse.
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            // bool.Parse accepts only "True" or "False", ignoring case and surrounding whitespace.
            // Values such as "1" or "yes" throw FormatException instead of falling back to the
            // default.
            return bool.Parse(value);
        }

        /// <summary>
        /// Получает числовую настройку типа <see cref="int"/>.
        /// </summary>
        /// <param name="settings">
        /// Менеджер настроек.
        /// </param>
        /// <param name="key">
        /// <see cref="string"/> ключ.
        /// </param>
        /// <param name="defaultValue">
        /// Значение по умолчанию, если настройка для ключа не задана.
        /// Может быть случай, когда значение для ключа записано со сбоем. 
        /// </param>
        /// <returns>
        /// Значение настройки для указанного ключа.
        /// </returns>
        public static int GetInt32(this ISettingsManager settings, string key, int defaultValue = 0)
        {
            // A null manager yields the default.
            if (settings == null)
            {
                return defaultValue;
            }

            var value = settings.GetSetting(key);
            // An empty or missing value yields the default.
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            // Parsing uses the invariant culture, so the result does not depend on the server
            // locale. Out-of-range text throws OverflowException, and non-numeric text throws
            // FormatException.
            return int.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Получает настройку типа <see cref="TimeSpan"/>.
        /// </summary>
        /// <param name="settings">
        /// Менеджер настроек.
        /// </param>
        /// <param name="key">
        /// <see cref="string"/> ключ.
        /// </param>
        /// <param name="defaultValue">
        /// Значение по умолчанию, если настройка для ключа не задана.
        /// Может быть случай, когда значение для ключа записано со сбоем. 
        /// </param>
        /// <returns>
        /// Значение настройки для указанного ключа.
        /// </returns>
        public static TimeSpan GetTimeSpan(this ISettingsManager settings, string key, TimeSpan defaultValue = default)
        {
            // A null manager yields the default.
            if (settings == null)
            {
                return defaultValue;
            }

            var value = settings.GetSetting(key);
            // An empty or missing value yields the default.
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            // The text is read in the invariant culture, for example "00:30:00" for thirty minutes
            // or "1.00:00:00" for one day. A bare number such as "30" is read as thirty days, not
            // minutes.
            return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Получает настройку типа указанного значения.
        /// </summary>
        /// <typeparam name="T">Тип ключа.</typeparam>
        /// <typeparam name="TValue">Тип значения.</typeparam>
        /// <param name="settings">
        /// Типизированный менеджер настроек.
        /// </param>
        /// <param name="key">
        /// <see cref="string"/> ключ.
        /// </param>
        /// <param name="parse">
        /// Делегат, преобразующий строку в тип настройки.
        /// </param>
        /// <param name="defaultValue">
        /// Значение по умолчанию, если настройка для ключа не задана.
        /// Может быть случай, когда значение для ключа записано со сбоем. 
        /// </param>
        /// <returns>
        /// Значение настройки для указанного ключа.
        /// </returns>
        public static TValue GetTyped<T, TValue>(this TypedSettings<T> settings, string key, Func<string, TValue> parse, TValue defaultValue = default)
        {
            // These wrappers read Manager directly. A default-constructed TypedSettings has a null
            // Manager, which the core overloads turn into the default value.
            return GetTyped(settings.Manager, key, parse, defaultValue);
        }

        /// <summary>
        /// Получает булевую настройку, содержащую признак задания параметра.
        /// </summary>
        /// <typeparam name="T">Тип ключа.</typeparam>
        /// <param name="settings">
        /// Типизированный менеджер настроек.
        /// </param>
        /// <param name="key">
        /// <see cref="string"/> ключ.
        /// </param>
        /// <param name="defaultValue">
        /// Значение по умолчанию, если настройка для ключа не задана.
        /// Может быть случай, когда значение для ключа записано со сбоем. 
        /// </param>
        /// <returns>
        /// Значение настройки для указанного ключа.
        /// </returns>
        public static bool GetBoolean<T>(this TypedSettings<T> settings, string key, bool defaultValue = false)
        {
            // Forwards to the ISettingsManager overload, so the same empty and null rules apply.
            return GetBoolean(settings.Manager, key, defaultValue);
        }

        /// <summary>
        /// Получает числовую настройку типа <see cref="int"/>.
        /// </summary>
        /// <typeparam name="T">Тип ключа.</typeparam>
        /// <param name="settings">
        /// Типизированный менеджер настроек.
        /// </param>
        /// <param name="key">
        /// <see cref="string"/> ключ.
        /// </param>
        /// <param name="defaultValue">
        /// Значение по умолчанию, если настройка для ключа не задана.
        /// Может быть случай, когда значение для ключа записано со сбоем. 
        /// </param>
        /// <returns>
        /// Значение настройки для указанного ключа.
        /// </returns>
        public static int GetInt32<T>(this TypedSettings<T> settings, string key, int defaultValue = 0)
        {
            // Forwards to the ISettingsManager overload with the same parsing rules.
            return GetInt32(settings.Manager, key, defaultValue);
        }

        /// <summary>
        /// Получает настройку типа <see cref="TimeSpan"/>.
        /// </summary>
        /// <typeparam name="T">Тип ключа.</typeparam>
        /// <param name="settings">
        /// Типизированный менеджер настроек.
        /// </param>
        /// <param name="key">
        /// <see cref="string"/> ключ.
        /// </param>
        /// <param name="defaultValue">
        /// Значение по умолчанию, если настройка для ключа не задана.
        /// Может быть случай, когда значение для ключа записано со сбоем. 
        /// </param>
        /// <returns>
        /// Значение настройки для указанного ключа.
        /// </returns>
        public static TimeSpan GetTimeSpan<T>(this TypedSettings<T> settings, string key, TimeSpan defaultValue = default)
        {
            // Forwards to the ISettingsManager overload with the same parsing rules.
            return GetTimeSpan(settings.Manager, key, defaultValue);
        }
    }
}
