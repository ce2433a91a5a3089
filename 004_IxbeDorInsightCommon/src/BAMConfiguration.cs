using System;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// The product's version: the version of this assembly, which every part of one installation
    /// shares.
    /// </summary>
    public static class BAMConfiguration
    {
        public static Version GetVersion()
        {
            return typeof(BAMConfiguration).Assembly.GetName().Version;
        }

        /// <summary>The version as text, e.g. "5.4.0.0".</summary>
        public static string GetCurrentVersion()
        {
            return GetVersion().ToString();
        }
    }
}
