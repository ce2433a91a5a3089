/*
 * Defines the configuration keys and defaults for data processing and exposes them as typed
 * getters. A caller gets a TypedSettings<Tag> from Instance, or by calling DataProcessing on any
 * ISettingsManager, and then calls a getter. Each getter passes its key and default to GetBoolean
 * or GetTimeSpan, which return the default when the manager is null or the stored text is null or
 * empty, and otherwise parse the text.
 */
namespace IxbeDor.Insight.DataService
{
    using System;
    using System.Diagnostics;
    using DataDefs;
    using IxbeDor.Insight.Common;

    public static class DataProcessingSettings
    {
        /// <summary>
        /// Every key is this prefix plus a suffix, so IsReadersLoggingEnabledKey becomes
        /// "Insight.DataProcessing.Readers.IsLoggingEnabled". Changing the prefix renames all seven
        /// keys.
        /// </summary>
        private const string Prefix = "Insight.DataProcessing.";

        public const string IsReadersLoggingEnabledKey = Prefix + "Readers.IsLoggingEnabled";
        private const bool IsReadersLoggingEnabledDefaultValue = false;

        public const string IsReadersCacheEnabledKey = Prefix + "ReadersCache.IsEnabled";
        private const bool IsReadersCacheEnabledDefaultValue = false;

        public const string CacheTimerPeriodKey = Prefix + "ReadersCache.TimerPeriod";
        /// <summary>
        /// A stored value such as "00:05:00" is parsed with the invariant culture and replaces this
        /// one-minute default.
        /// </summary>
        private static readonly TimeSpan CacheTimerPeriodDefaultValue = TimeSpan.FromMinutes(1);

        public const string CacheExpirationPeriodKey = Prefix + "ReadersCache.ExpirationPeriod";
        private static readonly TimeSpan CacheExpirationPeriodDefaultValue = TimeSpan.FromMinutes(30);

        public const string IsMetricsMartLoggingEnabledKey = Prefix + "MetricsMart.IsLoggingEnabled";
        private const bool IsMetricsMartLoggingEnabledDefaultValue = true;

        public const string OptimizationAnalyzerQueryTimeoutKey = Prefix + "OptimizationAnalyzer.QueryTimeout";
        private static readonly TimeSpan OptimizationAnalyzerQueryTimeoutDefaultValue = TimeSpan.FromHours(1);

        public const string UseOracle10FeaturesKey = Prefix + "UseOracle10Features";
        private const bool UseOracle10FeaturesDefaultValue = false;

        /// <summary>
        /// Tag serves only as the type argument of TypedSettings&lt;Tag&gt;, so the getters below
        /// attach to that type alone. Its private constructor stops code outside Tag from creating
        /// it.
        /// </summary>
        public sealed class Tag
        {
            private Tag()
            {
            }
        }

        /// <summary>
        /// Builds a new TypedSettings&lt;Tag&gt; over SettingsManager.Instance on every read. The
        /// debugger steps over this getter.
        /// </summary>
        public static TypedSettings<Tag> Instance
        {
            [DebuggerStepThrough]
            get { return SettingsManager.Instance.DataProcessing(); }
        }

        public static TypedSettings<Tag> DataProcessing(this ISettingsManager settings)
        {
            return new TypedSettings<Tag>(settings);
        }

        public static bool IsReadersLoggingEnabled(this TypedSettings<Tag> settings)
        {
            // bool.Parse accepts "true" or "false" in any letter case. Any other non-empty text
            // throws a FormatException instead of returning the default.
            return settings.GetBoolean(IsReadersLoggingEnabledKey, IsReadersLoggingEnabledDefaultValue);
        }

        public static bool IsReadersCacheEnabled(this TypedSettings<Tag> settings)
        {
            return settings.GetBoolean(IsReadersCacheEnabledKey, IsReadersCacheEnabledDefaultValue);
        }

        public static TimeSpan ReadersCacheTimerPeriod(this TypedSettings<Tag> settings)
        {
            return settings.GetTimeSpan(CacheTimerPeriodKey, CacheTimerPeriodDefaultValue);
        }

        public static TimeSpan ReadersCacheExpirationPeriod(this TypedSettings<Tag> settings)
        {
            return settings.GetTimeSpan(CacheExpirationPeriodKey, CacheExpirationPeriodDefaultValue);
        }

        public static bool IsMetricsMartLoggingEnabled(this TypedSettings<Tag> settings)
        {
            return settings.GetBoolean(IsMetricsMartLoggingEnabledKey, IsMetricsMartLoggingEnabledDefaultValue);
        }

        public static TimeSpan OptimizationAnalyzerQueryTimeout(this TypedSettings<Tag> settings)
        {
            return settings.GetTimeSpan(OptimizationAnalyzerQueryTimeoutKey, OptimizationAnalyzerQueryTimeoutDefaultValue);
        }

        public static bool UseOracle10Features(this TypedSettings<Tag> settings)
        {
            return settings.GetBoolean(UseOracle10FeaturesKey, UseOracle10FeaturesDefaultValue);
        }
    }
}
