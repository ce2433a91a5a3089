using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using IxbeDor.Insight.Common;
using Microsoft.VisualBasic.Devices;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Defines Data Processing settins tag.
  /// </summary>
  public static class DataProcessingSettings
  {
    /// <summary>
    /// Defines tag marker.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class Tag
    {
      /// <summary>
      /// Tag is only used as a type argument that separates this module's settings, so it is never
      /// instantiated.
      /// </summary>
      private Tag()
      {
      }
    }

    /// <summary>
    /// Gets the typed settings instance for <see cref="Tag"/> marker.
    /// </summary>
    public static TypedSettings<Tag> Instance { get {
        // Every read builds a new wrapper over the current SettingsManager.Instance, so nothing is
        // cached here.
        return SettingsManager.Instance.DataProcessing();
      }
    }

    /// <summary>
    /// Get the typed settings for <see cref="Tag"/> based on specified <paramref name="settings"/>.
    /// </summary>
    /// <param name="settings">
    /// The settings manager to surface.
    /// </param>
    /// <returns>
    /// The <see cref="TypedSettings{Tag}"/> wrapper on <paramref name="settings"/>.
    /// </returns>
    public static TypedSettings<Tag> DataProcessing(this ISettingsManager settings)
    {
      // A null manager is accepted; every reader then returns its default value.
      return new TypedSettings<Tag>(settings);
    }

    /// <summary>
    /// Retrieves the Settings service from the container.
    /// </summary>
    /// <param name="services">
    /// The container to read settings from.
    /// </param>
    /// <returns>
    /// The <see cref="TypedSettings{Tag}"/> wrapper on ethe settings from a container.
    /// </returns>
    public static TypedSettings<Tag> GetDataProcessingSettings(this IServiceProvider services)
    {
      return services.GetService<ISettingsManager>().DataProcessing();
    }

    /// <summary>
    /// All keys share this prefix, e.g. "Insight.DataProcessing.Readers.IsLoggingEnabled".
    /// </summary>
    private const string Prefix = "Insight.DataProcessing.";

    #region Readers Logging

    /// <summary>
    /// Defines if data readers should perform additional logging of specific operations.
    /// Could be <see langword="true"/> or <see langword="false"/> (the default).
    /// </summary>
    /// <example>
    /// <code>IsReadersLoggingEnabled = true</code>
    /// </example>
    public const string IsReadersLoggingEnabledKey = Prefix + "Readers.IsLoggingEnabled";

    private const bool IsReadersLoggingEnabledDefaultValue = false;

    /// <summary>
    /// Defines if the data readers logging is enabled.
    /// </summary>
    /// <param name="settings">
    /// Typed settings container to read settings from.
    /// </param>
    /// <returns>
    /// The <see cref="T:Boolean"/> value:
    /// <see langword="true"/> if the additional logging of specific operations is enabled,
    /// otherwise <see langword="false"/> (the default value).
    /// </returns>
    public static bool IsReadersLoggingEnabled(this TypedSettings<Tag> settings)
    {
      return settings.GetBoolean(IsReadersLoggingEnabledKey, IsReadersLoggingEnabledDefaultValue);
    }

    #endregion

    #region DataProcessing Cache
    /// <summary>
    /// Defines if cache for data readers is enabled. Could be <see langword="true"/> or <see langword="false"/> (the default).
    /// </summary>
    /// <example>
    /// <code>IsReadersCacheEnabled = true</code>
    /// </example>
    public const string IsReadersCacheEnabledKey = Prefix + "ReadersCache.IsEnabled";

    private const bool IsReadersCacheEnabledDefaultValue = false;

    /// <summary>
    /// Defines how frequently to recalculated cached data sets.
    /// </summary>
    /// <example>
    /// <code>CacheTimerPeriod = 00:01:00</code>
    /// </example>
    public const string CacheTimerPeriodKey = Prefix + "ReadersCache.TimerPeriod";
    /// <summary>
    /// The TimeSpan defaults apply when a key is missing, empty or rejected by TimeSpan.TryParse
    /// with the invariant culture.
    /// </summary>
    private static readonly TimeSpan CacheTimerPeriodDefaultValue = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Defines how long since last access cached data set should be considered active.
    /// </summary>
    /// <example>
    /// <code>"CacheExpirationPeriod" value = "00:30:00"</code>
    /// </example>
    public const string CacheExpirationPeriodKey = Prefix + "ReadersCache.ExpirationPeriod";
    private static readonly TimeSpan CacheExpirationPeriodDefaultValue = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Defines max memory that could be allocated for data readers cache, how expressed as memory size formatted like
    /// <c>#.#PPb</c>, where <c>#.#</c> is the cache size in <c>PP</c>, where the <c>PP</c> is Power<sub>1000</sub> (a.k.a.
    /// k, M, G, T, etc.) and <c>b</c> is <b>bytes</b>. Or <c>#%</c> format. Negative value <c>"-PPb"</c> or <c>"-#%"</c> means
    /// total available memory minus specified. By default the value is <c>0</c>.
    /// </summary>
    /// <example>
    /// <code>ReadersCacheMaxUsedMemory = 512Mb</code> <br />
    /// <code>ReadersCacheMaxUsedMemory = 32%</code>
    /// </example>
    public const string ReadersCacheMaxUsedMemoryKey = Prefix + "ReadersCache.MaxUsedMemory";

    /// <summary>
    /// This value is returned both for a missing setting and for any value that MaxUsedMemory
    /// rejects.
    /// </summary>
    private const ulong ReadersCacheMaxUsedMemoryDefaultValue = 0UL;

    /// <summary>
    /// Defines if the data readers cache is enabled.
    /// </summary>
    /// <param name="settings">
    /// Typed settings container to read settings from.
    /// </param>
    /// <returns>
    /// The <see cref="T:Boolean"/> value.
    /// </returns>
    public static bool IsReadersCacheEnabled(this TypedSettings<Tag> settings)
    {
      return settings.GetBoolean(IsReadersCacheEnabledKey, IsReadersCacheEnabledDefaultValue);
    }

    /// <summary>
    /// Defines how frequently to recalculated cached datasets.
    /// </summary>
    /// <param name="settings">
    /// Typed settings container to read settings from.
    /// </param>
    /// <returns>
    /// The <see cref="TimeSpan"/> value.
    /// </returns>
    public static TimeSpan ReadersCacheTimerPeriod(this TypedSettings<Tag> settings)
    {
      return settings.GetTimeSpan(CacheTimerPeriodKey, CacheTimerPeriodDefaultValue);
    }

    /// <summary>
    /// Defines how long since last access cached dataset should be considered active.
    /// </summary>
    /// <param name="settings">
    /// The typed settings container to read settings from.
    /// </param>
    /// <returns>
    /// The <see cref="TimeSpan"/> value.
    /// </returns>
    public static TimeSpan ReadersCacheExpirationPeriod(this TypedSettings<Tag> settings)
    {
      return settings.GetTimeSpan(CacheExpirationPeriodKey, CacheExpirationPeriodDefaultValue);
    }

    /// <summary>
    /// Defines max memory that could be allocated for data readers cache, how expressed as memory size formatted like
    /// <c>#.#PPb</c>, where <c>#.#</c> is the cache size in <c>PP</c>, where the <c>PP</c> is Power<sub>1000</sub> (a.k.a.
    /// k, M, G, T, etc.) and <c>b</c> is <b>bytes</b>. Or <c>#%</c> format. Negative value <c>"-PPb"</c> or <c>"-#%"</c> means
    /// total available memory minus specified. By default the value is <c>0</c>.
    /// </summary>
    /// <param name="settings">
    /// The typed settings manager to read settings from.
    /// </param>
    /// <returns>
    /// The 64-bit unsigned integer value representing memory size specifid in settings.
    /// </returns>
    public static ulong ReadersCacheMaxUsedMemory(this TypedSettings<Tag> settings)
    {
      return settings.MaxUsedMemory(ReadersCacheMaxUsedMemoryKey, ReadersCacheMaxUsedMemoryDefaultValue);
    }
    #endregion

    #region Metadata Update

    /// <summary>
    /// Defines Omptimizatoin Analyzer query timeout in <c>hh:mm:ss</c> format <br />
    /// If not specified - 1 hour timeout will be used.
    /// </summary>
    /// <example>
    /// <code>QueryTimeout = 01:00:00</code>
    /// </example>
    public const string OptimizationAnalyzerQueryTimeoutKey = Prefix + "OptimizationAnalyzer.QueryTimeout";
    private static readonly TimeSpan OptimizationAnalyzerQueryTimeoutDefaultValue = TimeSpan.FromHours(1);

    /// <summary>
    /// The default command timeout for optimization analyzer queries.
    /// </summary>
    /// <param name="settings">The typed settings manager to read settings from.</param>
    public static TimeSpan OptimizationAnalyzerQueryTimeout(this TypedSettings<Tag> settings)
    {
      return settings.GetTimeSpan(OptimizationAnalyzerQueryTimeoutKey, OptimizationAnalyzerQueryTimeoutDefaultValue);
    }

    #endregion

    #region Extensions to Parse Memory Size

    /// <summary>
    /// Converts max memory setting specified by <paramref name="key"/> to 64-bit unsigned integer.
    /// If key is not present in the settings <paramref name="defaultValue"/> will be returned.
    /// </summary>
    /// <param name="settings">
    /// Settings container to read settings from.
    /// </param>
    /// <param name="key">
    /// The settings key.
    /// </param>
    /// <param name="defaultValue">
    /// Specifies what value to return if memory size is not specified. Default is 0.
    /// </param>
    /// <returns>
    /// The converted value.
    /// </returns>
    private static ulong MaxUsedMemory(this ISettingsManager settings, string key, ulong defaultValue = 0UL)
    {
      // A missing manager is treated the same as a missing key.
      if(settings == null) {
        return defaultValue;
      }

      var value = settings.GetSetting(key);
      if(string.IsNullOrEmpty(value)) {
        return defaultValue;
      }

      // Trimming lets "32% " still end with '%'. A whitespace-only value falls back to the default
      // on the next check.
      var trimmed = value.Trim();
      if(string.IsNullOrEmpty(trimmed)) {
        return defaultValue;
      }

      // Checks for % format.
      if(trimmed[trimmed.Length - 1] == '%') {
        // Zero, anything at or below -100 and anything at or above 100 give the default. So "100%"
        // and "-100%" never mean all or no memory.
        if(!decimal.TryParse(trimmed.Substring(0, trimmed.Length - 1),
              NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
              CultureInfo.InvariantCulture, out var decimalFractionPercent)
            || decimalFractionPercent == decimal.Zero
            || decimalFractionPercent <= -100M
            || decimalFractionPercent >= 100M) {
          return defaultValue;
        }

        // TotalPhysicalMemory is the machine's physical memory in bytes, queried again on every
        // call.
        var totalMemory = new ComputerInfo().TotalPhysicalMemory;
        // A negative percentage keeps the remainder. With 16,000,000,000 bytes total, "32%" gives
        // 5,120,000,000 and "-25%" gives 75%, i.e. 12,000,000,000.
        var availableMemoryRatio = decimalFractionPercent < decimal.Zero ? 100M + decimalFractionPercent : decimalFractionPercent;
        var memory = (decimal)totalMemory * (availableMemoryRatio / 100M);
        // The cast drops any fractional byte.
        return (ulong)memory;
      }

      // The range check excludes long.MinValue itself, so negating a negative value at the cast
      // below always fits. Zero is rejected and falls back to the default.
      if(!FileSizeFormatProvider.Base1000.TryParse(trimmed,
            NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
            CultureInfo.InvariantCulture, out var decimalValue)
          || decimalValue == decimal.Zero
          || decimalValue <= long.MinValue
          || decimalValue > long.MaxValue) {
        return defaultValue;
      }

      // A negative size is subtracted from physical memory. For example, a parsed -2,000,000,000
      // with 16,000,000,000 total gives 14,000,000,000.
      if(decimalValue < decimal.Zero) {
        var totalMemory = new ComputerInfo().TotalPhysicalMemory;
        var nowRecalledMemory = (ulong)(-decimalValue);
        // If the amount to subtract reaches or exceeds total memory, the default is returned,
        // because the unsigned subtraction would wrap around.
        if(totalMemory <= nowRecalledMemory) {
          return defaultValue;
        }

        return totalMemory - nowRecalledMemory;
      }

      // Positive sizes are used as given, without checking them against physical memory; the cast
      // drops any fraction.
      return (ulong)decimalValue;
    }

    /// <summary>
    /// Converts max memory setting specified by <paramref name="key"/> to 64-bit unsigned integer.
    /// If key is not present in the settings <paramref name="defaultValue"/> will be returned.
    /// </summary>
    /// <typeparam name="T">
    /// Type of settings tag. Differentiates settings for different modules.
    /// </typeparam>
    /// <param name="settings">
    /// Settings container to read settings from.
    /// </param>
    /// <param name="key">
    /// The settings key.
    /// </param>
    /// <param name="defaultValue">
    /// Specifies what value to return if memory size is not specified. Default is 0.
    /// </param>
    /// <returns>
    /// The converted value.
    /// </returns>
    private static ulong MaxUsedMemory<T>(this TypedSettings<T> settings, string key, ulong defaultValue = 0UL)
    {
      // A default TypedSettings has a null Manager, which the overload above treats as having no
      // settings.
      return settings.Manager.MaxUsedMemory(key, defaultValue);
    }
    #endregion
  }
}
