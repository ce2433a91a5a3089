/*
 * FileStorageManager pairs one path-settings object and one storage container with a file storage
 * provider taken from the global service provider, and passes save, read, delete, existence and
 * listing calls straight through to it. For file-based database connections, ProcessFileConnection
 * turns the "Host" parameter into a usable file path and rebuilds the connection string. When the
 * provider cannot expose a usable path, the file is first copied into a local temp container.
 * EmptyFilePathSettings supplies empty folders when no settings are available.
 */
namespace IxbeDor.Insight.DataDefs.FileStorage
{
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
    using IxbeDor.Insight.DBCore;

    using log4net;

    using System;
    using System.Collections.Generic;
    using System.IO;

    public class FileStorageManager
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(FileStorageManager));

        private readonly EStorageContainerType _container;
        /// <summary>
        /// The provider is resolved once, when the instance is created, and every call on this
        /// instance uses it together with the same settings and container.
        /// </summary>
        private readonly IFileStorageProvider _provider = GlobalServiceProvider.GetService<IFileStorageProvider>();
        private readonly IFilePathSettings _filePathSettings;

        public FileStorageManager(IFilePathSettings filePathSettings, EStorageContainerType container)
        {
            _filePathSettings = filePathSettings;
            _container = container;
        }

        public bool CanUsePathAsConnString => _provider.CanUsePathAsConnString;

        public string Save(string filename, byte[] data, string subFolder = null, bool appendData = false, bool allowFullPath = true)
        {
            return _provider.Save(_filePathSettings, _container, filename, data, appendData, subFolder, allowFullPath);
        }

        public bool IsFileExists(string filename)
        {
            return _provider.IsFileExist(_filePathSettings, _container, filename);
        }

        public IEnumerable<ItemInfo> GetDirectoryItem(string subdir = null, bool allowFullPath = true)
        {
            return _provider.GetDirectoryItems(_filePathSettings, _container, subdir, allowFullPath);
        }

        public byte[] Read(string filename, string subFolder = null)
        {
            return _provider.Read(_filePathSettings, _container, filename, subFolder);
        }

        public void Delete(string filename, string subFolder = null)
        {
            _provider.Delete(_filePathSettings, _container, filename, subFolder);
        }

        public string GetPathForConnectionString(string filename)
        {
            if (_provider.CanUsePathAsConnString)
            {
                return _provider.GetFullPath(_filePathSettings, _container, filename);
            }
            // The provider has no local path, so the data is copied through a local file storage provider
            // and the path of the local copy is returned
            var lfsp = new LocalFileStorageProvider { DefaultLocalTempPath = _provider.DefaultLocalTempPath };
            // The file is read from the provider with an empty subfolder and then saved under the
            // local Temp container with a null filename; the name returned by Save is what locates
            // the copy.
            var data = _provider.Read(_filePathSettings, _container, filename, "");
            var fpm = new FilePathSettings(string.Empty, string.Empty);
            var returnedFilename = lfsp.Save(fpm, EStorageContainerType.Temp, null, data, false);
            // Without settings, EmptyFilePathSettings stands in, so the lookup gets empty folders
            // rather than a null object.
            return lfsp.GetFullPath(_filePathSettings ?? new EmptyFilePathSettings(), EStorageContainerType.Temp, returnedFilename);
        }

        /// <summary>
        /// Only Access or Excel connections count, and only when the provider name is not "dsn" in
        /// any letter case. For example, Excel with provider "DSN" gives false, and Access with any
        /// other provider gives true.
        /// </summary>
        public static bool IsFileBasedConnection(ConnectionInformation information)
        {
            return (information.DatabaseType == EDatabaseType.Access || information.DatabaseType == EDatabaseType.Excel)
                      && !information.ProviderName.Equals("dsn", StringComparison.OrdinalIgnoreCase);
        }

        public void ProcessFileConnection(ConnectionInformation information, List<string> filenames, bool copyFile = true, bool allowFullPath = true, string dataSourceFolder = null)
        {
            // The connection is left untouched when it is not file-based or has no Host parameter.
            if (!IsFileBasedConnection(information) || !information.ConnectionParameters.ContainsKey("Host"))
            {
                return;
            }

            try
            {
                // This stays null unless a new host path is chosen, and the connection string is
                // rebuilt only when it is set.
                string redundantPath = null;
                string path = DBManager.GetParameterWithoutQuotes(information, "Host");
                if (CanUsePathAsConnString)
                {
                    if(_filePathSettings != null)
                    {
                        // The folder is found by asking the provider for the full path of the
                        // placeholder name "DataSource.ext" and keeping its directory. A
                        // dataSourceFolder argument replaces both this folder and the end-user
                        // folder.
                        var folderNotTenanted = dataSourceFolder  ?? Path.GetDirectoryName(_provider.GetFullPath(_filePathSettings, EStorageContainerType.DataSourceFile, "DataSource.ext"));                           
                        var folder = dataSourceFolder ?? Path.GetDirectoryName(_provider.GetFullPath(_filePathSettings, EStorageContainerType.EndUserRecordFile, "DataSource.ext"));
                        if (!Path.IsPathRooted(path))
                        {
                            var fullPath = Path.Combine(folderNotTenanted, path);
                            var fullPathViewer = Path.Combine(folder, path);
                            // For a relative host, the end-user folder is checked before the data
                            // source folder, so a file in both places resolves to the end-user
                            // copy. If it is in neither, an exception is thrown.
                            if (File.Exists(fullPathViewer))
                            {
                                redundantPath = fullPathViewer;
                            }
                            else if (File.Exists(fullPath))
                            {
                                redundantPath = fullPath;
                            }
                            else
                            {
                                throw new Exception($"File {path} isn't found.");
                            }
                        }
                        else if (!_filePathSettings.AllowFullPath)
                        {
                            // The trailing backslash makes Uri treat each folder as a directory,
                            // so IsBaseOf accepts files inside it or any subfolder. With folder
                            // C:\Data\DS, C:\Data\DS\sub\a.mdb passes and C:\Other\a.mdb throws. A
                            // rooted path is kept as it is when AllowFullPath is true.
                            var nonTenentedDirUrl = new Uri(folderNotTenanted + @"\");
                            var tenentedDirUrl = new Uri(folder + @"\");
                            var pathUrl = new Uri(path);
                            if (!nonTenentedDirUrl.IsBaseOf(pathUrl) && !tenentedDirUrl.IsBaseOf(pathUrl))
                            {
                                throw new Exception(
                                    $"Data source file should be located in “<ProjectDataFolder>/DataSources” directory (or any subfolder).");
                            }
                        }
                    }
                }
                else if (copyFile && !Path.IsPathRooted(path))
                {                   
                    // Only relative hosts are copied here; a rooted host is left unchanged. The
                    // local copy's path is added to filenames when a list is passed.
                    _logger.Info("Start copy file to local disk");
                    _logger.Info($"Source file path: {path}");
                    redundantPath = GetPathForConnectionString(path);
                    _logger.Info($"File copied to: {redundantPath}");
                    filenames?.Add(redundantPath);
                }

                if (!string.IsNullOrEmpty(redundantPath))
                {
                    // Host is overwritten first, because the new connection string is built from
                    // the full parameter set.
                    information.ConnectionParameters["Host"] = redundantPath;
                    information.ConnectionString = DBManager.ConstructConnectionString(information, information.ConnectionParameters);
                    _logger.Info("New connection string constructed.");
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with its exception and rethrown unchanged, so callers
                // still see the original error.
                _logger.Info("ProcessFileConnection failed", ex);
                throw;
            }
        }
    }

    /// <summary>
    /// All folders are empty strings, CanCheckPath defaults to false, and AllowFullPath defaults to
    /// true.
    /// </summary>
    class EmptyFilePathSettings : IFilePathSettings
    {
        public string ReportFolder { get => string.Empty; }
        public string FileParserRootDirectory { get => string.Empty; }
        public string ProjectRootDirectory { get => string.Empty; }
        public bool CanCheckPath { get; set; } = false;
        public bool AllowFullPath { get; set; } = true;
    }
}
