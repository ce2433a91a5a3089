using System;
using System.Globalization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Simplifies types oriented settings management.
  /// </summary>
  public static class TypedSettingsManager
  {
    /// <summary>
    /// Gets a typed value with basic control for <see langword="null"/> and empty strings.
    /// </summary>
    /// <param name="settings">
    /// Settings container to read settings from.
    /// </param>
    /// <param name="key">
    /// The settings key.
    /// </param>
    /// <param name="parse">
    /// The function that parses string value to typed one.
    /// </param>
    /// <param name="defaultValue">
    /// If key is not present in the settings <paramref name="defaultValue"/> will be returned.
    /// </param>
    /// <returns>
    /// The parsed value from settings or <paramref name="defaultValue"/> if no key or empty value.
    /// </returns>
    public static T GetTyped<T>(this ISettingsManager settings, string key, Func<string, T> parse, T defaultValue = default)
    {
      // The delegate is checked before the settings, so a null parse throws even when settings is
      // null.
      if (parse == null) {
        throw new ArgumentNullException(nameof(parse));
      }

      if (settings == null) {
        return defaultValue;
      }

      // The raw value is passed to parse untrimmed, so a whitespace-only value still reaches the
      // delegate.
      var value = settings.GetSetting(key);
      if (string.IsNullOrEmpty(value)) {
        return defaultValue;
      }

      // Exceptions thrown by parse propagate to the caller; only the TryParse overload falls back
      // to the default on bad input.
      return parse(value);
    }

    /// <summary>
    /// Defines <see langword="delegate"/> that should implement conversion from <see cref="String"/> to <typeparamref name="T"/> data type.
    /// </summary>
    /// <typeparam name="T">
    /// Converted data type.
    /// </typeparam>
    /// <param name="value">
    /// The string value to convert.
    /// </param>
    /// <param name="result">
    /// The converted value.
    /// </param>
    /// <returns>
    /// The <see cref="Boolean"/> value defining if conversion was successful.
    /// </returns>
    public delegate bool TryParse<T>(string value, out T result);

    /// <summary>
    /// Gets a typed value with basic control for <see langword="null"/> and empty strings.
    /// </summary>
    /// <param name="settings">
    /// Settings container to read settings from.
    /// </param>
    /// <param name="key">
    /// The settings key.
    /// </param>
    /// <param name="parse">
    /// The function that parses string value to typed one.
    /// </param>
    /// <param name="defaultValue">
    /// If key is not present in the settings <paramref name="defaultValue"/> will be returned.
    /// </param>
    /// <returns>
    /// The parsed value from settings or <paramref name="defaultValue"/> if no key, empty value or parsing failed.
    /// </returns>
    public static T GetTyped<T>(this ISettingsManager settings, string key, TryParse<T> parse, T defaultValue = default)
    {
      // As above, a null delegate throws even when there are no settings.
      if (parse == null) {
        throw new ArgumentNullException(nameof(parse));
      }

      if (settings == null) {
        return defaultValue;
      }

      var value = settings.GetSetting(key);
      // When parse returns false, whatever it wrote to typed is discarded and the default is used.
      if (string.IsNullOrEmpty(value)
        || !parse(value, out var typed)) {
        return defaultValue;
      }

      return typed;
    }

    /// <summary>
    /// Parses <see cref="Boolean"/> value using <see cref="Boolean.Parse(String)"/> method. 
    /// </summary>
    /// <param name="settings">
    /// The settings to get setting value from.
    /// </param>
    /// <param name="key">
    /// The key of the setting.
    /// </param>
    /// <param name="defaultValue">
    /// The default value to return if <paramref name="settings"/> has no specified key. Default is <see langword="false"/>.
    /// </param>
    /// <returns>
    /// The parsed <see cref="Boolean"/> value.
    /// </returns>
    public static bool GetBoolean(this ISettingsManager settings, string key, bool defaultValue = false)
    {
      if(settings == null) {
        return defaultValue;
      }

      var value = settings.GetSetting(key);
      // bool.TryParse accepts "true" or "false" in any case with surrounding whitespace. Values
      // such as "1" or "yes" give the default.
      if (string.IsNullOrEmpty(value)
        || !bool.TryParse(value, out var parsedValue)) {
        return defaultValue;
      }

      return parsedValue;
    }

    /// <summary>
    /// Parses <see cref="Int32"/> value using <see cref="Int32.Parse(String, IFormatProvider)"/> method with <see cref="NumberStyles.Integer"/> and <see cref="CultureInfo.InvariantCulture"/>. 
    /// </summary>
    /// <param name="settings">
    /// The settings to get setting value from.
    /// </param>
    /// <param name="key">
    /// The key of the setting.
    /// </param>
    /// <param name="defaultValue">
    /// The default value to return if <paramref name="settings"/> has no specified key or value is empty. Default is <c>0</c>.
    /// </param>
    /// <returns>
    /// The parsed <see cref="Int32"/> value.
    /// </returns>
    public static int GetInt32(this ISettingsManager settings, string key, int defaultValue = 0)
    {
      if(settings == null) {
        return defaultValue;
      }

      var value = settings.GetSetting(key);
      // NumberStyles.Integer allows surrounding whitespace and a leading sign but no thousands
      // separators. Overflow beyond Int32 gives the default.
      if (string.IsNullOrEmpty(value)
        || !int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result)) {
        return defaultValue;
      }

      return result;
    }

    /// <summary>
    /// Parses <see cref="TimeSpan"/> value using <see cref="TimeSpan.Parse(String, IFormatProvider)"/> method with <see cref="CultureInfo.InvariantCulture"/>. 
    /// </summary>
    /// <param name="settings">
    /// The settings to get setting value from.
    /// </param>
    /// <param name="key">
    /// The key of the setting.
    /// </param>
    /// <param name="defaultValue">
    /// The default value to return if <paramref name="settings"/> has no specified key. Default is <see cref="TimeSpan.Zero"/>.
    /// </param>
    /// <returns>
    /// The parsed <see cref="TimeSpan"/> value.
    /// </returns>
    public static TimeSpan GetTimeSpan(this ISettingsManager settings, string key, TimeSpan defaultValue = default)
    {
      if(settings == null) {
        return defaultValue;
      }

      var value = settings.GetSetting(key);
      // With the invariant culture "00:01:00" is one minute, while a bare "30" parses as 30 days.
      // Negative spans are accepted as they are.
      if (string.IsNullOrEmpty(value) || !TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out var timeSpan)) {
        return defaultValue;
      }

      return timeSpan;
    }

    /// <summary>
    /// Gets a string value with basic control for <see langword="null"/>.
    /// </summary>
    /// <param name="settings">
    /// Settings container to read settings from.
    /// </param>
    /// <param name="key">
    /// The settings key.
    /// </param>
    /// <param name="defaultValue">
    /// If key is not present in the settings <paramref name="defaultValue"/> or empty string will be returned.
    /// </param>
    /// <returns>
    /// The string value from settings or <paramref name="defaultValue"/> or empty string if key is not present.
    /// </returns>
    public static string GetString(this ISettingsManager settings, string key, string defaultValue = null)
    {
      // Only a null setting falls back; an empty string setting is returned as is. The result is
      // never null.
      return settings?.GetSetting(key) ?? defaultValue ?? string.Empty;
    }

    /// <summary>
    /// Gets a typed value with basic control for <see langword="null"/> and empty strings.
    /// </summary>
    /// <param name="settings">
    /// Settings container to read settings from.
    /// </param>
    /// <param name="key">
    /// The settings key.
    /// </param>
    /// <param name="parse">
    /// The function that parses string value to typed one.
    /// </param>
    /// <param name="defaultValue">
    /// If key is not present in the settings <paramref name="defaultValue"/> will be returned.
    /// </param>
    /// <returns>
    /// The parsed value from settings or <paramref name="defaultValue"/> if no key or empty value.
    /// </returns>
    public static TValue GetTyped<T, TValue>(this TypedSettings<T> settings, string key, Func<string, TValue> parse, TValue defaultValue = default)
    {
      // The TypedSettings overloads only forward to the manager, so their null and empty rules are
      // those of the ISettingsManager versions.
      return settings.Manager.GetTyped(key, parse, defaultValue);
    }

    /// <summary>
    /// Gets a typed value with basic control for <see langword="null"/> and empty strings.
    /// </summary>
    /// <param name="settings">
    /// Settings container to read settings from.
    /// </param>
    /// <param name="key">
    /// The settings key.
    /// </param>
    /// <param name="parse">
    /// The function that parses string value to typed one.
    /// </param>
    /// <param name="defaultValue">
    /// If key is not present in the settings <paramref name="defaultValue"/> will be returned.
    /// </param>
    /// <returns>
    /// The parsed value from settings or <paramref name="defaultValue"/> if no key, empty value or parsing failed.
    /// </returns>
    public static TValue GetTyped<T, TValue>(this TypedSettings<T> settings, string key, TryParse<TValue> parse, TValue defaultValue = default)
    {
      return settings.Manager.GetTyped(key, parse, defaultValue);
    }

    /// <summary>
    /// Parses <see cref="Boolean"/> value using <see cref="Boolean.Parse(String)"/> method. 
    /// </summary>
    /// <param name="settings">
    /// The typed settings to get setting value from.
    /// </param>
    /// <param name="key">
    /// The key of the setting.
    /// </param>
    /// <param name="defaultValue">
    /// The default value to return if <paramref name="settings"/> has no specified key. Default is <see langword="false"/>.
    /// </param>
    /// <returns>
    /// The parsed <see cref="Boolean"/> value.
    /// </returns>
    public static bool GetBoolean<T>(this TypedSettings<T> settings, string key, bool defaultValue = false)
    {
      return settings.Manager.GetBoolean(key, defaultValue);
    }

    /// <summary>
    /// Parses <see cref="Int32"/> value using <see cref="Int32.Parse(String, IFormatProvider)"/> method with <see cref="NumberStyles.Integer"/> and <see cref="CultureInfo.InvariantCulture"/>. 
    /// </summary>
    /// <param name="settings">
    /// The typed settings to get setting value from.
    /// </param>
    /// <param name="key">
    /// The key of the setting.
    /// </param>
    /// <param name="defaultValue">
    /// The default value to return if <paramref name="settings"/> has no specified key or value is empty. Default is <c>0</c>.
    /// </param>
    /// <returns>
    /// The parsed <see cref="Int32"/> value.
    /// </returns>
    public static int GetInt32<T>(this TypedSettings<T> settings, string key, int defaultValue = 0)
    {
      return settings.Manager.GetInt32(key, defaultValue);
    }

    /// <summary>
    /// Parses <see cref="TimeSpan"/> value using <see cref="TimeSpan.Parse(String, IFormatProvider)"/> method with <see cref="CultureInfo.InvariantCulture"/>. 
    /// </summary>
    /// <param name="settings">
    /// The typed settings to get setting value from.
    /// </param>
    /// <param name="key">
    /// The key of the setting.
    /// </param>
    /// <param name="defaultValue">
    /// The default value to return if <paramref name="settings"/> has no specified key. Default is <see cref="TimeSpan.Zero"/>.
    /// </param>
    /// <returns>
    /// The parsed <see cref="TimeSpan"/> value.
    /// </returns>
    public static TimeSpan GetTimeSpan<T>(this TypedSettings<T> settings, string key, TimeSpan defaultValue = default)
    {
      return settings.Manager.GetTimeSpan(key, defaultValue);
    }

    /// <summary>
    /// Gets a string value with basic control for <see langword="null"/>.
    /// </summary>
    /// <param name="settings">
    /// Settings container to read settings from.
    /// </param>
    /// <param name="key">
    /// The settings key.
    /// </param>
    /// <param name="defaultValue">
    /// If key is not present in the settings <paramref name="defaultValue"/> or empty string will be returned.
    /// </param>
    /// <returns>
    /// The string value from settings or <paramref name="defaultValue"/> or empty string if key is not present.
    /// </returns>
    public static string GetString<T>(this TypedSettings<T> settings, string key, string defaultValue = null)
    {
      return settings.Manager.GetString(key, defaultValue);
    }
  }
}
