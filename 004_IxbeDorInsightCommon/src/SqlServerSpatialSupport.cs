/*
 * Loads the native spatial-type DLLs from the application's SqlServerTypes\x64 folder through the
 * Win32 LoadLibrary call, in the order written, unless a boolean setting says to skip this. Any
 * failed load throws InvalidOperationException carrying the Win32 error code.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace IxbeDor.Insight.Common
{
    public static class SqlServerSpatialSupport
    {
        /// <summary>https://social.msdn.microsoft.com/Forums/sqlserver/en-US/19572e16-b995-4f9e-9184-6c48dfe14e8c/sql-server-2012-sp3-entity-frameworksqlspatial?forum=sqlspatial </summary>
        private static readonly string SqlServer2012SP3FixSettingsKey = "Insight.FixSpatialTypesOnSqlServer2012SP3";

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string libname);


        public static void LoadNativeAssemblies(string rootApplicationPath, ISettingsManager settings = null)
        {
            if (settings != null)
            {
                // With a settings manager supplied and this key reading true, nothing is loaded.
                // Without settings, or when the key reads false (the default passed), loading
                // proceeds.
                var fix = SettingsManager.GetBoolSettings(settings, SqlServer2012SP3FixSettingsKey, false);
                if (fix)
                {
                    return; // https://social.msdn.microsoft.com/Forums/sqlserver/en-US/19572e16-b995-4f9e-9184-6c48dfe14e8c/sql-server-2012-sp3-entity-frameworksqlspatial?forum=sqlspatial
                }
            }


            // Only the x64 subfolder under rootApplicationPath is searched; msvcr100.dll is loaded
            // before SqlServerSpatial110.dll.
            var nativeBinaryPath = Path.Combine(rootApplicationPath, @"SqlServerTypes\x64\");
            LoadNativeAssembly(nativeBinaryPath, "msvcr100.dll");
            LoadNativeAssembly(nativeBinaryPath, "SqlServerSpatial110.dll");
        }

        private static void LoadNativeAssembly(string nativeBinaryPath, string assemblyName)
        {
            var path = Path.Combine(nativeBinaryPath, assemblyName);
            var ptr = LoadLibrary(path);

            if (ptr == IntPtr.Zero)
            {
                // SetLastError = true on the import is what lets GetLastWin32Error return the
                // failing code here.
                var errorCode = Marshal.GetLastWin32Error();
                var error = $"Error loading {assemblyName} (ErrorCode: {errorCode})";
                throw new InvalidOperationException(error);
            }
        }
    }
}
