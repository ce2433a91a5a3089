using System;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Version of the product as it runs: the version of this assembly (every part ships with the
    /// same version).
    /// </summary>
    public static class BAMConfiguration
    {
        public static Version GetVersion()
        {
            return typeof(BAMConfiguration).Assembly.GetName().Version;
        }

        public static string GetCurrentVersion()
        {
            return GetVersion().ToString();
        }
    }
}
