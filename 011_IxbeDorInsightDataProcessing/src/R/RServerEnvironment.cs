/*
 * Holds the settings for running R through a standalone server: the server path, a working
 * directory, and how many rows to send at a time per database type. Create reads these from
 * settings and clamps each row count into 1 to 1024. It returns null when the path or directory is
 * missing, which the factory turns into a not-configured error. Construction clears stale model
 * and script files from the working directory before creating the model file dispatcher, which
 * this object owns and disposes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;

using static IxbeDor.Insight.Common.DictionaryExtensions;

namespace IxbeDor.Insight.DataProcessing.R
{
    internal sealed class RServerEnvironment: IDisposable
    {
        /// <summary>
        /// Row counts are clamped into the minimum-to-maximum range by NormalizeRowsAtTimeValue;
        /// the default of 1 lies inside it.
        /// </summary>
        private const Int32 RowsAtTimeDefaultValue = 1;
        private const Int32 RowsAtTimeMinimumValue = 1;
        private const Int32 RowsAtTimeMaximumValue = 1024;

        private RServerEnvironment(string serverPath, string workingDirectory, int defaultRowsAtTime,
                                   IEnumerable<KeyValuePair<EDatabaseType, int>> databaseRowsAtTime = null)
        {
            // IsNullOrEmpty is used, so an empty string also raises ArgumentNullException.
            if (String.IsNullOrEmpty(serverPath))
            {
                throw new ArgumentNullException(nameof(serverPath));
            }
            if (String.IsNullOrEmpty(workingDirectory))
            {
                throw new ArgumentNullException(nameof(workingDirectory));
            }
            ServerPath         = serverPath;
            WorkingDirectory   = workingDirectory;
            DefaultRowsAtTime  = defaultRowsAtTime;
            DatabaseRowsAtTime = databaseRowsAtTime.ToReadOnlyDictionary();
            // Runs before the dispatcher is created, so the dispatcher starts only after stale
            // files have been removed where possible.
            PrepareWorkingDirectory(WorkingDirectory);
            var deserializer = new RModelDataDbSerializer();
            ModelFileDispatcher = new RModelFileDispatcher(WorkingDirectory, deserializer);
        }

        public String ServerPath
        {
            get;
        }

        public String WorkingDirectory
        {
            get;
        }

        private Int32 DefaultRowsAtTime
        {
            get;
        }

        private ReadOnlyDictionary<EDatabaseType, Int32> DatabaseRowsAtTime
        {
            get;
        }

        public RModelFileDispatcher ModelFileDispatcher
        {
            get;
        }

        public static RServerEnvironment Create(ISettingsManager settingsManager)
        {
            if (settingsManager == null)
            {
                throw new ArgumentNullException(nameof(settingsManager));
            }
            var settings                 = RProcessingSettings.RProcessing(settingsManager);
            var serverPath               = RProcessingSettings.GetRServerPath(settings);
            var workingDirectory         = RProcessingSettings.GetRWorkingDirectory(settings);
            // The per-database reads below receive this already-clamped default as their fallback
            // argument.
            var defaultRowsAtTime        = NormalizeRowsAtTimeValue(RProcessingSettings.RServerRowsAtTime(settings));
            var databaseRowsAtTime = new Dictionary<EDatabaseType, Int32>(3)
            {
                [EDatabaseType.MS_SQL_Server]  = NormalizeRowsAtTimeValue(RProcessingSettings.RServerRowsAtTimeMsSql(settings,  defaultRowsAtTime)),
                [EDatabaseType.Oracle] = NormalizeRowsAtTimeValue(RProcessingSettings.RServerRowsAtTimeOracle(settings, defaultRowsAtTime)),
                [EDatabaseType.MySql5]  = NormalizeRowsAtTimeValue(RProcessingSettings.RServerRowsAtTimeMySql(settings,  defaultRowsAtTime))
            };
            // Checked after all settings are read; a missing path or directory means no server,
            // and callers get null rather than an exception.
            if (String.IsNullOrEmpty(serverPath) || String.IsNullOrEmpty(workingDirectory))
            {
                return null;
            }
            return new RServerEnvironment(serverPath, workingDirectory, defaultRowsAtTime, databaseRowsAtTime);
        }

        /// <summary>
        /// Skips settings and passes no per-database table, with the default row count fixed at 1.
        /// </summary>
        public static RServerEnvironment Create(String serverPath, String workingDirectory)
        {
            return new RServerEnvironment(serverPath, workingDirectory, RowsAtTimeDefaultValue);
        }

        /// <summary>
        /// Clamps into [1, 1024]: 0 or a negative value becomes 1, 5000 becomes 1024, and 64 stays
        /// 64.
        /// </summary>
        private static Int32 NormalizeRowsAtTimeValue(Int32 value)
        {
            if (value < RowsAtTimeMinimumValue)
            {
                return RowsAtTimeMinimumValue;
            }
            if (value > RowsAtTimeMaximumValue)
            {
                return RowsAtTimeMaximumValue;
            }
            return value;
        }

        private static void PrepareWorkingDirectory(String directory)
        {
            if (String.IsNullOrEmpty(directory))
            {
                throw new ArgumentNullException(nameof(directory));
            }
            Directory.CreateDirectory(directory);
            // Suffix match that ignores case: names ending in rmodel, such as a.RMODEL, or in r,
            // such as b.r, are deleted, and other files stay.
            foreach (var file in Directory.GetFiles(directory).Where(file => file.EndsWith("rmodel", StringComparison.OrdinalIgnoreCase) ||
                                                                             file.EndsWith("r",      StringComparison.OrdinalIgnoreCase)))
            {
                // A failed delete only skips that file; the loop and the construction continue.
                try
                {
                    File.Delete(file);
                }
                catch (IOException)
                {
                    // Ignore files pending for deletion...
                }
                catch (UnauthorizedAccessException)
                {
                    // Ignore files pending for deletion...
                }
            }
        }

        public Int32 GetRowsAtTime(EDatabaseType databaseType)
        {
            // Returns the per-database value when one is configured, otherwise the default; for
            // example, with Oracle set to 2000, Oracle gets 1024 after clamping.
            return DatabaseRowsAtTime.GetValueOrDefault(databaseType, DefaultRowsAtTime);
        }

        public void Dispose()
        {
            // The dispatcher was created by this environment, so disposing the environment
            // releases it.
            ModelFileDispatcher.Dispose();
        }
    }
}
