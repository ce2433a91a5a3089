/*
 * Stores, reads, lists and deletes files on the local disk. Each storage container type maps to a
 * folder under a root directory read from settings, or under the temp folder when no root is set.
 * GetBasePath is the hub: every other operation first resolves the container's folder through it,
 * then joins a subfolder and a file name. File names are cut to their last segment before joining,
 * and rooted reads and directory listings are checked to stay under the base path. A static lock
 * guards the generation of unique names for new files.
 */
namespace IxbeDor.Insight.DataDefs.FileStorage
{
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class LocalFileStorageProvider : FileStorageBase, IFileStorageProvider
    {
        /// <summary>
        /// Used to build the fallback license folder under common application data when the setting
        /// named by LicenseFolderSetting is missing or not rooted.
        /// </summary>
        private const string LicenseFolderName = "Ixbedor.Insight.Licenses";
        private const string LicenseFolderSetting = "Insight.LicenseFolder";

        private string _localTempRoot;
        private string _rootFolderForData;
        public string RootFolderForData => _rootFolderForData;

        /// <summary>
        /// Both separators are included, so Read trims a trailing slash or a trailing backslash
        /// from the base path.
        /// </summary>
        readonly char[] _separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        public LocalFileStorageProvider()
        {
            // May be null, in which case GetBasePath falls back to DefaultLocalTempPath.
            _rootFolderForData = SettingsManager.GetFileRootDirectory();
        }

        public string GetBasePath(IFilePathSettings filePathSettings, EStorageContainerType container)
        {
            var basePath = _rootFolderForData ?? DefaultLocalTempPath;
            // License storage ignores the project settings and the base path. A rooted configured
            // folder wins; otherwise a fixed folder under common application data is used, ending
            // in a backslash.
            if (container == EStorageContainerType.License)
            {
                var licenseFolder = SettingsManager.GetSetting(LicenseFolderSetting);
                if (!string.IsNullOrEmpty(licenseFolder) && Path.IsPathRooted(licenseFolder))
                {
                    return licenseFolder;
                }

                return $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\{LicenseFolderName}\\";
            }

            // Combine keeps a rooted project root as it is, so a project can live outside the base
            // path. filePathSettings is dereferenced here, so it must not be null for any
            // container other than License.
            var projectFolder = Combine(basePath, filePathSettings.ProjectRootDirectory);
            switch (container)
            {
                // MultiTenant and Project both use an Import folder: MultiTenant under the base
                // path, Project under the project folder.
                case EStorageContainerType.MultiTenant:
                    return Path.Combine(basePath, "Import");
                case EStorageContainerType.Solution:
                    return Path.Combine(projectFolder, "Solution");
                case EStorageContainerType.Project:
                    return Path.Combine(projectFolder, "Import");
                case EStorageContainerType.DataSourceFile:
                    return Combine(projectFolder, "DataSources");
                case EStorageContainerType.Process:
                    return Combine(projectFolder, "Process");
                case EStorageContainerType.GeoShape:
                    return Combine(projectFolder, "GeoShape");
                case EStorageContainerType.ParserSample:
                    return Combine(projectFolder, "ParsingTemplates");
                case EStorageContainerType.FTPSecretKey:
                    return Combine(projectFolder, "FTP");
                case EStorageContainerType.FileProcessorBatchFile:
                    return Combine(projectFolder, "ParserTest");
                case EStorageContainerType.EndUserRecordFile:
                    return Combine(projectFolder, "ViewerFiles");
                case EStorageContainerType.Temp:
                    // Temp ignores the data root, and containers not listed fall back to the base
                    // path itself.
                    return DefaultLocalTempPath;
                case EStorageContainerType.Root:
                    return projectFolder;
                default:
                    return basePath;
            }
        }

        /// <summary>
        /// Returns a rooted child as it is and otherwise joins it under rootFolder. For example,
        /// ("D:\data", "p1") gives "D:\data\p1", while ("D:\data", "E:\p1") gives "E:\p1".
        /// </summary>
        public string Combine(string rootFolder, string childDirectory)
        {
            return Path.IsPathRooted(childDirectory) ? childDirectory : Path.Combine(rootFolder, childDirectory);
        }

        private string GetFullPath(string basePath, string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new Exception("Filename cannot be empty.");
            }

            // Only the last segment of the name is kept, so "..\x\a.txt" resolves to
            // basePath\a.txt. Any subfolder must arrive through the basePath argument.
            var errfile = Path.GetFileName(filename);
            return Path.Combine(basePath, errfile);
        }

        public bool CanUsePathAsConnString => true;

        public string GetFullPath(IFilePathSettings filePathSettings, EStorageContainerType container, string filename)
        {
            string basePath = GetBasePath(filePathSettings, container);

            // Goes through the private overload, so any directories in filename are dropped and no
            // subfolder applies.
            return GetFullPath(basePath, filename);
        }

        public string DefaultLocalTempPath
        {
            get
            {
                // Lazily taken from the system temp path. Setting null or empty makes the next
                // read fall back to the temp path again.
                if (string.IsNullOrEmpty(_localTempRoot))
                {
                    _localTempRoot = Path.GetTempPath();
                }
                return _localTempRoot;
            }
            set
            {
                _localTempRoot = value;
            }
        }

        public string Save(IFilePathSettings filePathSettings, EStorageContainerType container, string filename, byte[] uploadData, bool appendData, string subFolder = "",
            bool allowFullPath = true)
        {
            // With no name given, a unique name is generated from the files listed directly in the
            // container folder, ignoring subFolder. An empty file is created with that name before
            // the lock is released.
            if (string.IsNullOrWhiteSpace(filename))
            {
                lock (Locker)
                {
                    var directoryItems = GetDirectoryItems(filePathSettings, container, null);
                    // Only entries whose ItemType is the File node type count as names already
                    // taken.
                    filename = GenerateUniqueFilename(container, directoryItems.Where(f => f.ItemType == (int)ENIOSMasterDetailDataNodeTypes.File).Select(f => f.Name));
                    File.Create(filename).Dispose();
                }
            }

            // The subfolder goes between the base path and the name. An empty subfolder adds
            // nothing, because Path.Combine with "" returns the base path.
            var fullPath = GetFullPath(Path.Combine(GetBasePath(filePathSettings, container), string.IsNullOrEmpty(subFolder) ? "" : subFolder), filename);
            var directory = Path.GetDirectoryName(fullPath);

            // Creates the target folder and any missing parents, so a first save into a new
            // project or subfolder works.
            if (directory != null && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Appending requires an existing file and adds the bytes at its end. Otherwise the
            // file is created or overwritten with uploadData.
            if (appendData)
            {
                if (File.Exists(fullPath))
                {
                    using (var stream = new FileStream(fullPath, FileMode.Append))
                        stream.Write(uploadData, 0, uploadData.Length);
                }
                else
                {
                    throw new Exception("Cannot append data. File doesnt exist");
                }
            }
            else
                File.WriteAllBytes(fullPath, uploadData);

            // Returns either the full path or the bare name, as given or generated, depending on
            // the allowFullPath argument.
            return allowFullPath ? fullPath : filename;
        }

        /// <summary>
        /// Checks only the container folder itself: filename is reduced to its last segment and no
        /// subfolder is applied.
        /// </summary>
        public bool IsFileExist(IFilePathSettings filePathSettings, EStorageContainerType container, string filename)
        {
            string path = GetBasePath(filePathSettings, container);
            var fullPath = GetFullPath(path, filename);

            return File.Exists(fullPath);
        }

        public byte[] Read(IFilePathSettings filePathSettings, EStorageContainerType container, string filename, string subFolder)
        {
            // A rooted name is accepted only if it resolves strictly below the base path, compared
            // case-insensitively, and subFolder is then ignored. Appending the separator keeps a
            // sibling such as "C:\dataX" from matching the base "C:\data".
            if (Path.IsPathRooted(filename))
            {
                var basePath = Path.GetFullPath(GetBasePath(filePathSettings, container)).TrimEnd(_separators);
                var targetPath = Path.GetFullPath(filename);
                if (!targetPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new Exception($"File path is not located in the base path. \r\nPath is : {filename}. " +
                                        $"\r\nBase path is : {basePath}");
                }
                filename = targetPath;
            }
            else
            {
                // A relative name keeps only its last segment and is placed under the base path
                // plus subFolder.
                filename = GetFullPath(Path.Combine(GetBasePath(filePathSettings, container), string.IsNullOrEmpty(subFolder) ? "" : subFolder), filename);
            }
            return File.ReadAllBytes(filename);
        }

        public void Delete(IFilePathSettings filePathSettings, EStorageContainerType container, string filename, string subFolder)
        {
            // A missing file is skipped without error, so deleting the same file twice does
            // nothing the second time.
            var fullPath = GetFullPath(Path.Combine(GetBasePath(filePathSettings, container), string.IsNullOrEmpty(subFolder) ? "" : subFolder), filename);
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }

        public IEnumerable<ItemInfo> GetDirectoryItems(IFilePathSettings filePathSettings, EStorageContainerType container, string subdirectory, bool allowFullPath = true)
        {
            string basePath = GetBasePath(filePathSettings, container);
            var target = Path.Combine(basePath,
                string.IsNullOrEmpty(subdirectory)
                    ? ""
                    : subdirectory);

            // A missing folder yields an empty sequence rather than an error.
            if (!Directory.Exists(target))
            {
                return Enumerable.Empty<ItemInfo>();
            }

            basePath = Path.GetFullPath(basePath);
            var targetPath = Path.GetFullPath(target);

            // Resolved paths are compared case-insensitively after trailing backslashes are
            // trimmed. A subdirectory such as "..\x" resolves outside the base path and throws.
            if (!targetPath.TrimEnd('\\').StartsWith(basePath.TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception($"Target path is not subdirectory of the base path. \r\nPath is : {target}. " +
                                    $"\r\nBase path is : {basePath}");
            }
            var dir = new DirectoryInfo(target);
            // Folders come before files, and entries marked System or Hidden are skipped. ToList
            // reads the directory once, here. Each ItemInfo gets an empty string when full paths
            // are allowed and the base path otherwise.
            return dir.GetDirectories().Where(di => !di.Attributes.HasFlag(FileAttributes.System) && !di.Attributes.HasFlag(FileAttributes.Hidden))
                    .Select(di => new ItemInfo(di, allowFullPath ? "" : basePath))
                    .Concat(dir.GetFiles().Where(fi => !fi.Attributes.HasFlag(FileAttributes.System) && !fi.Attributes.HasFlag(FileAttributes.Hidden))
                    .Select(fi => new ItemInfo(fi, allowFullPath ? "" : basePath))).ToList();
        }

        /// <summary>
        /// Static, so unique-name generation in Save is serialized across all provider instances in
        /// the process.
        /// </summary>
        readonly static object Locker = new object();
    }
}
