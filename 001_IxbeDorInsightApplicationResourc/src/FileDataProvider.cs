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
                    var content = new byte[fileSource.Length];
                    // A single Read may return fewer bytes than asked for, and the cast limits
                    // files to int.MaxValue bytes.
                    fileSource.Read(content, 0, (int)fileSource.Length);
                    fileSource.Close();
                    return content;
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

        /// <summary>
        /// Creates the directory and returns its path. With unique set, an existing directory is
        /// left alone and a new one named "path (n)" is made instead.
        /// </summary>
        public static string CreateDirectory(string path, bool unique)
        {
            var result = path;
            if (unique)
            {
                for (int i = 1; Directory.Exists(result) || File.Exists(result); i++)
                {
                    result = string.Format("{0} ({1})", path, i);
                }
            }
            Directory.CreateDirectory(result);
            return result;
        }

        /// <summary>
        /// Creates an empty file at the path, or at "name (n).ext" beside it when the path is
        /// taken, so two callers never get the same file; returns the file's path.
        /// </summary>
        public static string CreateUniqueFile(string path)
        {
            var directory = Path.GetDirectoryName(path) ?? string.Empty;
            var extension = Path.GetExtension(path);
            var name = CreateUniqueFileName(directory, Path.GetFileNameWithoutExtension(path), extension);
            var result = Path.Combine(directory, name + extension);
            using (new FileStream(result, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
            }
            return result;
        }

        /// <summary>
        /// A file name (without the extension) not yet taken in the directory: the name itself or
        /// "name (n)".
        /// </summary>
        public static string CreateUniqueFileName(string directory, string fileName, string extension)
        {
            var result = fileName;
            for (int i = 1; File.Exists(Path.Combine(directory, result + extension)); i++)
            {
                result = string.Format("{0} ({1})", fileName, i);
            }
            return result;
        }

        /// <summary>
        /// Characters not allowed in file names or paths become '_' (e.g. "A/B" gives "A_B").
        /// </summary>
        public static string ReplaceIllegalCharacters(string value)
        {
            var invalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            var result = new System.Text.StringBuilder(value.Length);
            foreach (var c in value)
            {
                result.Append(invalidChars.IndexOf(c) >= 0 ? '_' : c);
            }
            return result.ToString();
        }
    }
}
