/*
 * Reads the R processing settings through a typed settings wrapper and resolves the two paths an R
 * server run needs: the server binary folder and the script working directory. A configured server
 * path wins, and when it is empty the path is derived from the R install location in the Windows
 * registry. IsConfigured reports ready only when both paths resolve to non-empty strings, so a
 * registry lookup can satisfy the server half. Row batch sizes for loading data frames are read
 * per database type, each with a fallback the caller can pass.
 */
using System;
using System.Security;
using Microsoft.Win32;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.R
{
    public static class RProcessingSettings
    {
        public const string WorkingDirectoryKey = "Insight.DataService.FileRootDirectory";
        private const string WorkingDirectoryDefaultValue = null;

        public const string RServerPathKey = "Insight.RServerPath";
        private const string RServerPathDefaultValue = null;

        // Limit the maximum number of rows cached by RServer while loading large DataFrames
        public const string RServerRowsAtTimeKey = "Insight.RServer.RowsAtTime";
        public const int RServerRowsAtTimeDefaultValue = 1;
        public const string RServerRowsAtTimeMsSqlKey = "Insight.RServer.RowsAtTime.MsSql";
        public const string RServerRowsAtTimeOracleKey = "Insight.RServer.RowsAtTime.Oracle";
        public const string RServerRowsAtTimeMySqlKey = "Insight.RServer.RowsAtTime.MySql";

        public const string ScriptSubDirectory = "RScripts";

        private const string RCoreRegistryKey = @"SOFTWARE\R-core";

        /// <summary>
        /// Settings bound to the process-wide settings manager, wrapped anew on each access.
        /// </summary>
        public static TypedSettings<Tag> Instance
        {
            get { return SettingsManager.Instance.RProcessing(); }
        }

        public static TypedSettings<Tag> RProcessing(this ISettingsManager settings)
        {
            return new TypedSettings<Tag>(settings);
        }

        /// <summary>
        /// Marker type only: the private constructor means no instance is ever created, and it
        /// serves just to bind these extension methods to TypedSettings&lt;Tag&gt;.
        /// </summary>
        public sealed class Tag { private Tag() { } }


        public static bool IsConfigured(this TypedSettings<Tag> settings)
        {
            return !String.IsNullOrEmpty(GetRServerPath(settings)) &&
                   !String.IsNullOrEmpty(GetRWorkingDirectory(settings));
        }


        /// <summary>
        /// Returns the configured root with the RScripts subfolder appended, e.g. root C:\Data
        /// gives C:\Data\RScripts; an unset root yields String.Empty rather than a bare subfolder
        /// name.
        /// </summary>
        public static string GetRWorkingDirectory(this TypedSettings<Tag> settings)
        {
            string path = settings.GetString(WorkingDirectoryKey, WorkingDirectoryDefaultValue);
            if (String.IsNullOrEmpty(path))
            {
                return String.Empty;
            }

            return System.IO.Path.Combine(path, ScriptSubDirectory);
        }

        public static string GetRServerPath(this TypedSettings<Tag> settings)
        {
            string path = settings.GetString(RServerPathKey, RServerPathDefaultValue);
            return String.IsNullOrEmpty(path) ? GetRServerPathFromRegistry() : path;
        }

        public static int RServerRowsAtTime(this TypedSettings<Tag> settings)
        {
            return settings.GetInt32(RServerRowsAtTimeKey, RServerRowsAtTimeDefaultValue);
        }

        /// <summary>
        /// The per-database batch sizes fall back to the same default as the general key unless the
        /// caller passes another value.
        /// </summary>
        public static int RServerRowsAtTimeMsSql(this TypedSettings<Tag> settings, int defaultValue = RServerRowsAtTimeDefaultValue)
        {
            return settings.GetInt32(RServerRowsAtTimeMsSqlKey, defaultValue);
        }

        public static int RServerRowsAtTimeOracle(this TypedSettings<Tag> settings, int defaultValue = RServerRowsAtTimeDefaultValue)
        {
            return settings.GetInt32(RServerRowsAtTimeOracleKey, defaultValue);
        }

        public static int RServerRowsAtTimeMySql(this TypedSettings<Tag> settings, int defaultValue = RServerRowsAtTimeDefaultValue)
        {
            return settings.GetInt32(RServerRowsAtTimeMySqlKey, defaultValue);
        }

        private static string GetRServerPathFromRegistry()
        {
            try
            {
                // The machine-wide install is preferred; the current user's hive is only consulted
                // when HKLM has no R key.
                RegistryKey rCoreKey = Registry.LocalMachine.OpenSubKey(RCoreRegistryKey) ??
                                       Registry.CurrentUser.OpenSubKey(RCoreRegistryKey);
                // The subkey follows the bitness of this process, so a 32-bit process reads the
                // 32-bit install and later picks the i386 folder.
                RegistryKey key = rCoreKey?.OpenSubKey(Environment.Is64BitProcess ? "R64" : "R");
                string rInstallValue = (string) key?.GetValue("InstallPath");
                // A missing key or value leaves this null or empty, and it is passed back as is,
                // so GetRServerPath also reports no path.
                if (String.IsNullOrEmpty(rInstallValue))
                {
                    return rInstallValue;
                }

                // Example: InstallPath C:\R gives C:\R\bin\x64 in a 64-bit process and
                // C:\R\bin\i386 in a 32-bit one.
                string binPath = System.IO.Path.Combine(rInstallValue, "bin");
                return System.IO.Path.Combine(binPath, Environment.Is64BitProcess ? "x64" : "i386");
            }
            catch (SecurityException)
            {
                // Lacking permission to read the registry is treated the same as finding no
                // install.
                return String.Empty;
            }
        }
    }
}
