/*
 * Resolves file names for the file parser, parsing templates and FTP downloads into full paths
 * under a project directory. That directory is built from the storage provider's data root and the
 * project's configured root directory. Each public method resolves the name with GetPath and then,
 * when CanCheckPath is set, runs CheckPath to throw if the result lies outside its allowed base
 * directory.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.FileStorage;
using System;
using System.IO;

namespace IxbeDor.Insight.DataFileProcessor
{
    public sealed class FileAccessManager
    {
        private const string FilesRootErrorMessage = "The folder for storing files at server is not defined. Please define the property Root directory of the File parser options for the project at the section Projects in Insight Admin";

        /// <summary>
        /// A null settings object throws at once, so every later member can read FilePathSettings
        /// without a null check.
        /// </summary>
        public FileAccessManager(IFilePathSettings filePathSettings)
        {
            if (filePathSettings == null)
                throw new ArgumentNullException(nameof(filePathSettings));

            FilePathSettings = filePathSettings;
            Provider = new LocalFileStorageProvider();
        }

        public IFilePathSettings FilePathSettings { get; }

        private LocalFileStorageProvider Provider { get; }

        /// <summary>
        /// A relative FileParserRootDirectory becomes a subfolder of the project directory, and the
        /// check is made against the project directory. A rooted FileParserRootDirectory is used on
        /// its own, and the check is made against it.
        /// </summary>
        public string GetFileParserRealFileName(string fileName)
        {
            string projectDirectory = GetProjectDirectory();

            string path = GetPath(fileName, projectDirectory, FilePathSettings.FileParserRootDirectory);

            if (FilePathSettings.CanCheckPath)
            {
                string basePath = projectDirectory;
                // With a rooted root directory, GetPath ignores the project directory, so checking
                // against the project would reject every valid path.
                if (Path.IsPathRooted(FilePathSettings.FileParserRootDirectory))
                    basePath = FilePathSettings.FileParserRootDirectory;

                CheckPath(path, basePath, FileParserDirectoryType.Root);
            }

            return path;

        }

        /// <summary>
        /// Relative names are placed in the project's ParsingTemplates folder and must stay within
        /// the project directory.
        /// </summary>
        public string GetTemplateFileName(string fileName)
        {
            string projectDirectory = GetProjectDirectory();

            string path = GetPath(fileName, projectDirectory, "ParsingTemplates");

            if (FilePathSettings.CanCheckPath)
                CheckPath(path, projectDirectory, FileParserDirectoryType.Sample);

            return path;
        }

        /// <summary>
        /// Relative names are placed in the project's FTPFiles folder under the same
        /// project-directory rule.
        /// </summary>
        public string GetDownloadFolder(string fileName)
        {
            string projectDirectory = GetProjectDirectory();

            string path = GetPath(fileName, projectDirectory, "FTPFiles");

            if (FilePathSettings.CanCheckPath)
                CheckPath(path, projectDirectory, FileParserDirectoryType.Sample);

            return path;
        }

        /// <summary>
        /// Relative names keep only their last component, so "in\x.csv" with subfolder "FTPFiles"
        /// becomes projectDir\FTPFiles\x.csv. A rooted name is returned unchanged and can only be
        /// limited by CheckPath.
        /// </summary>
        private string GetPath(string fileName, string projectDirectory, string subFolder)
        {
            if (Path.IsPathRooted(fileName))
                return fileName;
            return Path.Combine(Provider.Combine(projectDirectory, subFolder), Path.GetFileName(fileName));
        }

        private string GetProjectDirectory()
        {
           return  Provider.Combine(Provider.RootFolderForData, FilePathSettings.ProjectRootDirectory);
        }
        /// <summary>
        /// Throws when path resolves outside basePath. Both are made absolute and compared
        /// case-insensitively on directory-separator boundaries, so "C:\Data\P1" accepts "C:\Data\P1\x.csv"
        /// but rejects "C:\Data\P10\x.csv".
        /// </summary>
        private void CheckPath(string path, string basePath, FileParserDirectoryType? directoryType = null)
        {
            basePath = Path.GetFullPath(basePath);

            var invalidFileNameChars = Path.GetInvalidFileNameChars();

            // A last segment with characters not allowed in file names, such as the pattern
            // "*.csv", is judged by its containing folder.
            if (Path.GetFileName(path).IndexOfAny(invalidFileNameChars) >= 0)
                path = Path.GetDirectoryName(path);

            // Trimming trailing separators lets "C:\Data\P1\" equal the base "C:\Data\P1".
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            string fullBasePath = basePath.TrimEnd(Path.DirectorySeparatorChar);

            bool isInsideBase = fullPath.Equals(fullBasePath, StringComparison.InvariantCultureIgnoreCase)
                || fullPath.StartsWith(fullBasePath + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase);

            if (!isInsideBase)
            {
                // Without a directory type, the label in the message is empty.
                string dirType = !directoryType.HasValue ? string.Empty : directoryType.ToString();
                throw new Exception(string.Format("Target path is not subdirectory of the {0} directory. \r\nPath is : {1}. \r\n{0} directory is : {2}", dirType, path, basePath));
            }
        }


        private enum FileParserDirectoryType
        {
            Root = 0,
            Sample = 1

        }
    }
}
