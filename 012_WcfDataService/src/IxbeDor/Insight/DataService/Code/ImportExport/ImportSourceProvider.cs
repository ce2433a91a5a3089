/*
 * Turns an import request into an IImportSource that exposes import files from a folder. Raw bytes
 * are wrapped as they are, while a path is either used directly when it names an existing
 * directory or read as zip data and extracted into a working directory. All path-based overloads
 * go through one private method that uses the ASP.NET HttpRuntime cache keyed by source path, so
 * callers that ask for caching share one extracted folder. Cached entries expire after an hour
 * without access, and their removal disposes them unless they were locked from expiration.
 */
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.FileStorage;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web;
using System.Web.Caching;
using WcfDataService.Code.ImportExport;

namespace IxbeDor.Insight.DataService.Code.ImportExport
{
    internal sealed class ImportSourceProvider
    {
        public ImportSourceProvider(ILog logger = null)
        {
            this.Logger = logger;
        }

        /// <summary>
        /// Used as a sliding expiration, so each cache access restarts the 60-minute window.
        /// </summary>
        private TimeSpan ExpirationTime { get; } = TimeSpan.FromMinutes(60);

        private ILog Logger { get; }

        public IImportSource GetImportSource(byte[] data)
        {
            return new RawDataImportSource(data);
        }
        /// <summary>
        /// Resolves subPath inside an already open source. A zip found there is read from local
        /// disk and extracted into a "ProjectData" folder under the parent's LocalPath, so deleting
        /// a temp parent folder also removes this extraction.
        /// </summary>
        public IImportSource GetImportSource(string subPath, IImportSource importSource, bool saveToCache = false)
        {
            if (string.IsNullOrEmpty(subPath)) throw new ArgumentNullException("subPath");
            if (importSource == null) throw new ArgumentNullException("importSource");

            var path = Path.Combine(importSource.LocalPath, subPath);
            return GetImportSource(path, File.ReadAllBytes, () => Directory.CreateDirectory(Path.Combine(importSource.LocalPath, "ProjectData")).FullName,
                saveToCache);
        }

        public IImportSource GetImportSource(ProjectDefinition project, string path, FileStorageManager fileStorage, bool saveToCache = false)
        {
            if (fileStorage == null) throw new ArgumentNullException("fileStorage");

            return GetImportSource(path,
                filePath => fileStorage.Read(filePath, null),
                () => ImportExportProvider.GetImportExportDirectory(project).FullName,
                saveToCache);
        }

        public IImportSource GetImportSource(string name, string path, FileStorageManager fileStorage, bool saveToCache = false)
        {
            if (fileStorage == null) throw new ArgumentNullException("fileStorage");

            return GetImportSource(path,
                filePath => fileStorage.Read(filePath, null),
                () => ImportExportProvider.GetImportExportDirectory(name, "Project_{0}_{1}").FullName,
                saveToCache);
        }

        /// <summary>
        /// getZipData and getExtractDirectory run only when path is not an existing directory, so a
        /// directory path never touches storage or creates an extraction folder.
        /// </summary>
        private IImportSource GetImportSource(string path, Func<string, byte[]> getZipData, Func<string> getExtractDirectory,
            bool saveToCache = false)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
            if (getZipData == null) throw new ArgumentNullException("getZipData");
            if (getExtractDirectory == null) throw new ArgumentNullException("getExtractDirectory");


            // The key is the source path, which also becomes SourcePath of any source built here,
            // so Insert, Remove and ReleaseCachedImportSource all address the same entry.
            var result = HttpRuntime.Cache.Get(path) as ImportSource;
            // Captured before result is replaced: true only when a usable cached source was found,
            // which decides below whether the caller gets a view of it.
            var isShared = result != null && !result.IsBroken;
            if (result == null || result.IsBroken)
            {
                if (Directory.Exists(path))
                {
                    // The existing directory is used in place and marked non-temp, so disposing
                    // the source never deletes that folder.
                    result = new ImportSource(path, path, false, Logger);
                }
                else
                {
                    var importDirectory = getExtractDirectory();

                    var zipData = getZipData(path);
                    Logger?.Debug($"Unpack import file \"{path}\" to: {importDirectory}");
                    UnzipImportFile(importDirectory, zipData);

                    result = new ImportSource(path, importDirectory, true, Logger);
                }
                if (saveToCache)
                {
                    // NotRemovable stops the cache from evicting the entry to free memory, so only
                    // the sliding expiration or an explicit Remove ends it, and
                    // ImportCacheRemovedCallback runs either way. Inserting over a broken entry
                    // replaces it, and the callback then disposes the old instance.
                    HttpRuntime.Cache.Insert(result.SourcePath, result, null, Cache.NoAbsoluteExpiration, ExpirationTime,
                        CacheItemPriority.NotRemovable, ImportCacheRemovedCallback);
                }

            }

            // Without caching, a live cached entry stays owned by the cache and the caller gets a
            // non-temp view of its folder. Otherwise any cached entry for this path is dropped, and
            // the lock keeps the removal callback from disposing the source the caller is about to
            // use. The caller then owns disposal.
            if (!saveToCache)
            {
                if (isShared)
                {
                    // A new non-temp wrapper over the shared folder, so the caller can dispose it
                    // without deleting files the cached entry still serves.
                    return new ImportSource(result.SourcePath, result.LocalPath, false, Logger);
                }
                result.LockFromExpiration();
                HttpRuntime.Cache.Remove(result.SourcePath);
            }
            
            // With saveToCache this is the instance held in the cache and possibly shared, so its
            // disposal is left to the cache callback or ReleaseCachedImportSource.
            return result;
        }

        /// <summary>
        /// Any failure, whether corrupt data or an IO error while writing files, is logged with
        /// details and rethrown as a format error without the original as inner exception.
        /// </summary>
        private void UnzipImportFile(string importDirectory, byte[] data)
        {
            try
            {
                using (var ms = new MemoryStream(data))
                {
                    var archive = new ZipArchive(ms, ZipArchiveMode.Read);
                    archive.ExtractToDirectory(importDirectory);
                }
            }
            catch (Exception exception)
            {
                Logger?.Error("Could not unzip import file.", exception);
                throw new InsightException("Import file has incorrect format.", InsightExceptionType.ErrorInFileFormat);
            }
        }

        /// <summary>
        /// Runs when a cached entry expires, is removed or is replaced. A locked source has been
        /// handed to a caller who now owns it, so only unlocked sources are disposed here.
        /// </summary>
        private static void ImportCacheRemovedCallback(string key, object value, CacheItemRemovedReason reason)
        {
            var importSource = value as ImportSource;
            if (importSource != null && !importSource.IsLockedFromExpiration)
            {
                importSource.Dispose();
            }
        }

        /// <summary>
        /// The removal callback disposes the entry unless it was locked. A null path is ignored,
        /// and a path with no entry changes nothing.
        /// </summary>
        public void ReleaseCachedImportSource(string path)
        {
            if (path != null)
            {
                HttpRuntime.Cache.Remove(path);
            }
        }

        private sealed class ImportSource : IImportSource
        {
            private DirectoryInfo _localPathDirectory;

            public ImportSource(string sourcePath, string localPath, bool isTemp, ILog logger = null)
            {
                if (string.IsNullOrEmpty(sourcePath)) throw new ArgumentNullException("sourcePath");
                if (string.IsNullOrEmpty(localPath)) throw new ArgumentNullException("localPath");

                SourcePath = sourcePath;
                LocalPath = localPath;
                IsTemp = isTemp;
                Logger = logger;
            }

            public string SourcePath { get; }
            public string LocalPath { get; }
            public bool IsLockedFromExpiration { get; private set; }
            /// <summary>
            /// Checked on each cache hit, so a folder deleted outside this class forces a rebuild
            /// instead of returning an empty source.
            /// </summary>
            public bool IsBroken => IsDisposed || !Directory.Exists(LocalPath);

            private bool IsTemp { get; }
            private ILog Logger { get; }
            private bool IsDisposed { get; set; }

            private DirectoryInfo LocalPathDirectory
            {
                get
                {
                    if (_localPathDirectory == null)
                    {
                        _localPathDirectory = new DirectoryInfo(LocalPath);
                    }
                    else
                    {
                        _localPathDirectory.Refresh();
                    }
                    return _localPathDirectory;
                }
            }

            public bool IsFolderExists(string folder)
            {
                return Directory.Exists(Path.Combine(LocalPath, folder));
            }

            /// <summary>
            /// Takes the first file the directory listing returns, and an empty folder yields null.
            /// If that file marks an import split across separate files, the whole folder is
            /// assembled into one payload instead of reading that file.
            /// </summary>
            public byte[] GetData()
            {
                var importFile = LocalPathDirectory.GetFiles().FirstOrDefault();
                if (importFile == null)
                {
                    return null;
                }
                if (ImportFromSeparateFilesProvider.IsImportFromSeparateFiles(importFile))
                {
                    var importProvider = new ImportFromSeparateFilesProvider(LocalPath);
                    return importProvider.GetImportData();
                }
                return File.ReadAllBytes(importFile.FullName);
            }

            public FileInfo[] GetFiles(string searchPattern)
            {
                return LocalPathDirectory.GetFiles(searchPattern);
            }

            public void LockFromExpiration()
            {
                IsLockedFromExpiration = true;
            }

            /// <summary>
            /// Safe to call twice. IsDisposed is set before deleting, so the source counts as
            /// broken even if deletion fails; delete errors are only logged.
            /// </summary>
            public void Dispose()
            {
                if (IsDisposed) return;

                IsDisposed = true;
                if (!IsTemp) return;
                try
                {
                    Directory.Delete(LocalPath, true);
                }
                catch (Exception exception)
                {
                    Logger?.Error($"Could not delete temp directory {LocalPath}.", exception);
                }
            }
        }

        /// <summary>
        /// Memory-only source: a new GUID gives each instance a distinct SourcePath, it has no
        /// folder, files or subfolders, and Dispose has nothing to release.
        /// </summary>
        private sealed class RawDataImportSource : IImportSource
        {
            public RawDataImportSource(byte[] data)
            {
                SourcePath = Guid.NewGuid().ToString();
                Data = data;
            }

            private byte[] Data { get; }
            public string SourcePath { get; }
            public string LocalPath => string.Empty;

            public void Dispose()
            {
            }

            public byte[] GetData()
            {
                return Data;
            }

            public FileInfo[] GetFiles(string searchPattern)
            {
                return new FileInfo[0];
            }

            public bool IsFolderExists(string folder)
            {
                return false;
            }
        }
    }
}
