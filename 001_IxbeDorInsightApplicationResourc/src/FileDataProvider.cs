using System;
using System.IO;
using System.Reflection;
using log4net;

namespace IxbeDor.Insight.ApplicationResources
{
    public class FileDataProvider
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(FileDataProvider));
        private static String _currentAssemblyPath = String.Empty;
        private static String _defaultCurrentAssemblyPath = String.Empty;

        public static byte[] OpenFile(string fileName)
        {
            try
            {
                using (var fileSource = new FileStream(fileName, FileMode.Open, FileAccess.Read,
                FileShare.Read))
                {
                    var array = new byte[fileSource.Length];
                    // A single Read may return fewer bytes than asked for, and the cast limits
                    // files to int.MaxValue bytes.
                    fileSource.Read(array, 0, (int)fileSource.Length);
                    fileSource.Close();
                    return array;
                }
            }
            catch (IOException exception)
            {
                // Only IOException is logged before rethrowing; other exceptions pass through
                // unlogged.
                _logger.Error("Couldn't load file: " + fileName, exception);
                throw;
            }
        }

        public static void SaveFile(string fileName, byte[] data)
        {
            try
            {
                // FileMode.Create truncates an existing file before writing.
                using (var fileSource = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    fileSource.Write(data, 0, data.Length);
                    fileSource.Close();
                }
            }
            catch (IOException exception)
            {
                _logger.Error("Couldn't save file: " + fileName, exception);
                throw;
            }
        }

        public static void SetCurrentAssemblyPath(String currentAssemblyPath, Boolean useBinFolder)
        {
            _currentAssemblyPath = currentAssemblyPath;
            _defaultCurrentAssemblyPath = currentAssemblyPath;

            if (useBinFolder)
            {
                // Only the current path gets the bin suffix; the default path stays at the folder
                // as passed in.
                _currentAssemblyPath = Path.Combine(currentAssemblyPath, @"bin");
            }
        }

        public static String GetDefaultAssemblyPath()
        {
            // Empty counts as unset, so setting an empty path falls back to the derived folder on
            // the next call.
            if (String.IsNullOrEmpty(_defaultCurrentAssemblyPath))
            {
                _defaultCurrentAssemblyPath = GetCurrentAssemblyPath();
            }

            return _defaultCurrentAssemblyPath;
        }

        public static String GetCurrentAssemblyPath()
        {
            if (String.IsNullOrEmpty(_currentAssemblyPath))
            {
                // Resolves from the assembly holding this class, not the process entry assembly,
                // so a host that loads it from another folder gets that folder.
                var entryAssembly = Assembly.GetExecutingAssembly();
                var codeBase = entryAssembly.Location;
                _currentAssemblyPath = Path.GetDirectoryName(codeBase);
            }

            return _currentAssemblyPath;
        }
    }
}
