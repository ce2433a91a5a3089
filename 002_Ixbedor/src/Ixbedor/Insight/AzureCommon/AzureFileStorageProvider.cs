using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileStorage;
using log4net;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.ServiceRuntime;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Ixbedor.Insight.AzureCommon
{
    /// <summary>
    /// Azure storage provider for all the files in Ixbedor.Insight
    /// </summary>
    public class AzureFileStorageProvider : FileStorageBase, IFileStorageProvider
    {
        #region Public Constants
        public const string LicenseContainerName = "ixbedor-insight-licenses";
        public const string RootContainerName = "ixbedor-insight-root";
        public const string SampleContainerName = "ixbedor-insight-sample";
        public const string TempContainerName = "ixbedor-insight-temp";
        public const string ImportContainerName = "ixbedor-insight-importexport";
        #endregion

        #region Private Fields
        /// <summary>
        /// Upload block size in bytes; for example 9,000,000 bytes go up as blocks of 4,000,000,
        /// 4,000,000 and 1,000,000.
        /// </summary>
        private const int MaxBlockSize = 4000000;
        private readonly ILog _logger = LogManager.GetLogger(typeof(AzureFileStorageProvider));
        #endregion
        #region Public Methods

        /// <summary>
        /// Gets a value indicating whether the path can be used as a connection string.
        /// </summary>
        public bool CanUsePathAsConnString
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the full path.
        /// </summary>
        /// <param name="filePathSettings">Current file path settings</param>
        /// <param name="containerType">Type of the container.</param>
        /// <param name="filename">The filename.</param>
        /// <returns>System.String.</returns>
        public string GetFullPath(IFilePathSettings filePathSettings, EStorageContainerType containerType, string filename)
        {
            CloudBlockBlob blob = GetBlockBlob(filePathSettings, containerType, filename);
            if (!blob.Exists())
            {
                // A missing blob yields null rather than an address.
                return null;
            }

            return blob.Uri.AbsoluteUri;
        }

        /// <summary>
        /// Get base path for container to be used
        /// </summary>
        /// <param name="filePathSettings"></param>
        /// <param name="containerType">Type of the container.</param>
        /// <returns></returns>
        public string GetBasePath(IFilePathSettings filePathSettings, EStorageContainerType containerType)
        {
            return CloudBlobContainer(filePathSettings, containerType).Uri.AbsolutePath;
        }

        public string DefaultLocalTempPath
        {
            get
            {
                // Backed by the role's local resource named "Temp"; the setter ignores the
                // assigned value.
                return RoleEnvironment.GetLocalResource("Temp").RootPath;
            }

            set
            {
            }
        }

        #region FileStorageBase

        /// <summary>
        /// Saves a file, either adding binary data to a blob (if filename is provided) or creating a new one with data provided.
        /// If file with such name already exists then it'll be overwritten without an exception!
        /// </summary>
        /// <param name="filePathSettings">Current file path settings</param>
        /// <param name="containerType">Type of the container.</param>
        /// <param name="filename">Name of the file to load data into or create, pass null or empty for creation of new node.</param>
        /// <param name="uploadData">The upload data.</param>
        /// <param name="appendData">if set to <c>true</c> [append data].</param>
        /// <param name="allowFullPath">if set to <c>true</c> [allow full path].</param>
        /// <param name="subFolder">Path to subfolder</param>
        /// <returns>Full filename with a path.</returns>
        public string Save(
            IFilePathSettings filePathSettings,
            EStorageContainerType containerType,
            string filename,
            byte[] uploadData,
            bool appendData,
            string subFolder = "",
            bool allowFullPath = true)
        {
            var cloudBlobContainer = CloudBlobContainer(filePathSettings, containerType);
            // With no subfolder given, files go under the project root directory when settings are
            // present.
            if (string.IsNullOrEmpty(subFolder) && filePathSettings != null)
            {
                subFolder = filePathSettings.ProjectRootDirectory;
            }

            var i = 0;
            var accessCondition = new AccessCondition { IfNoneMatchETag = "*" };
            if (string.IsNullOrWhiteSpace(filename))
            {
                var result = string.Empty;
                // The loop makes up to ten attempts and stops at the first successful upload;
                // result keeps the name of that upload.
                while (i < 10)
                {
                    i++;
                    try
                    {
                        var fileNames = GetDirectoryItems(filePathSettings, containerType, null).Where(f => f.ItemType == (int)ENIOSMasterDetailDataNodeTypes.File).Select(f => f.Name).ToList();
                        var candidate = GetResultPath(subFolder, GenerateUniqueFilename(containerType, fileNames));
                        cloudBlobContainer.GetBlockBlobReference(candidate).UploadFromByteArray(new byte[0], 0, 0, accessCondition);
                        result = candidate;
                        break;
                    }
                    catch (StorageException ex)
                    {
                        // A 409 (the name is taken) or 412 (precondition failed) response is swallowed
                        // and the next attempt runs; any other storage error propagates.
                        if (ex.RequestInformation.HttpStatusCode != 409 && ex.RequestInformation.HttpStatusCode != 412)
                        {
                            throw;
                        }
                    }
                }

                // Empty only when no attempt succeeded.
                if (string.IsNullOrEmpty(result))
                {
                    throw new Exception("Cannot create new file with uniuque name ");
                }

                filename = result;
            }
            else
            {
                filename = GetResultPath(subFolder, filename);
            }


            var blockBlob = cloudBlobContainer.GetBlockBlobReference(filename);

            var firstBlock = 0;
            var commitedBlockList = new HashSet<string>();
            if (blockBlob.Exists())
            {
                accessCondition = new AccessCondition { IfMatchETag = blockBlob.Properties.ETag };
            }

            // When appending, new block ids continue from the committed block count so they do not
            // collide; with 3 committed blocks the new ids start at 3. Without appending, the list
            // starts empty and the commit replaces the blob content.
            if (appendData && blockBlob.Exists())
            {
                commitedBlockList.AddRange(blockBlob.DownloadBlockList().Select(b => b.Name));
                firstBlock = commitedBlockList.Count();
            }

            var md5Hash = MD5.Create();
            // Empty upload data yields no blocks, so only the previously committed blocks (if any)
            // are committed.
            var blockList = GetFileBlocks(uploadData, firstBlock);
            foreach (var fileBlock in blockList)
            {
                // The per-block MD5 lets the service verify each block's content on receipt.
                blockBlob.PutBlock(fileBlock.Id, new MemoryStream(fileBlock.Content, true), ComputeMD5(md5Hash, fileBlock.Content));
                commitedBlockList.Add(fileBlock.Id);
            }

            // Uploaded blocks stay uncommitted until this call makes them the blob's content.
            blockBlob.PutBlockList(commitedBlockList);
            return GetRelativePath(blockBlob, cloudBlobContainer);
        }

        /// <summary>
        /// Check if file exists
        /// </summary>
        /// <param name="filePathSettings">Current file path settings</param>
        /// <param name="containerType">Type of the container.</param>
        /// <param name="filename">Filename.</param>
        /// <returns>True if exists or False.</returns>
        public bool IsFileExist(IFilePathSettings filePathSettings, EStorageContainerType containerType, string filename)
        {
            return GetBlockBlob(filePathSettings, containerType, filename).Exists();
        }

        /// <summary>
        /// Returns enumerables of files is specified directory.
        /// </summary>
        /// <param name="filePathSettings">Current file path settings</param>
        /// <param name="container">The container.</param>
        /// <param name="subdirectory">The subdirectory.</param>
        /// <param name="allowFullPath">if set to <c>true</c> [allow full path].</param>
        /// <returns>IEnumerable[ItemInfo].</returns>
        public IEnumerable<ItemInfo> GetDirectoryItems(IFilePathSettings filePathSettings, EStorageContainerType container, string subdirectory, bool allowFullPath = true)
        {
            if (string.IsNullOrWhiteSpace(subdirectory) && filePathSettings != null)
            {
                // Blob names use '/' as separator, so Windows-style separators are converted
                // before listing.
                subdirectory = filePathSettings.ProjectRootDirectory.Replace('\\', '/');
            }

            var cloudBlobContainer = CloudBlobContainer(filePathSettings, container);
            var itemInfos = new List<ItemInfo>();
            // Hierarchical listing returns subfolders as directory items; only one further level
            // is expanded below.
            var directoryPrefix = string.IsNullOrEmpty(subdirectory) || subdirectory.EndsWith("/") ? subdirectory : subdirectory + "/";
            var items = cloudBlobContainer.ListBlobs(subdirectory).Where(item => string.IsNullOrEmpty(directoryPrefix)
                || ((item as CloudBlobDirectory)?.Prefix ?? (item as CloudBlockBlob)?.Name ?? string.Empty).StartsWith(directoryPrefix, StringComparison.Ordinal));
            foreach (var item in items)
            {
                if (item is CloudBlobDirectory blob)
                {
                    var dir = GetItemInfo(item, cloudBlobContainer, subdirectory);
                    // Directory entries whose name reduces to empty are left out.
                    if (!string.IsNullOrWhiteSpace(dir.Name))
                    {
                        itemInfos.Add(dir);
                    }

                    foreach (var subitem in blob.ListBlobs())
                    {
                        itemInfos.Add(GetItemInfo(subitem, cloudBlobContainer, subdirectory));
                    }
                }

                if (item is CloudBlockBlob)
                {
                    itemInfos.Add(GetItemInfo(item, cloudBlobContainer, subdirectory));
                }
            }

            return itemInfos;
        }

        /// <summary>
        /// Reads the file.
        /// </summary>
        /// <param name="filePathSettings">Current file path settings</param>
        /// <param name="containerType">Type of the container.</param>
        /// <param name="filename">Name of the file to read.</param>
        /// <param name="subFolder">Path to subfolder</param>
        /// <returns>File content</returns>
        public byte[] Read(IFilePathSettings filePathSettings, EStorageContainerType containerType, string filename, string subFolder)
        {
            filename = GetResultPath(subFolder, filename);
            var blockBlob = GetBlockBlob(filePathSettings, containerType, filename);
            // Properties.Length is only populated after FetchAttributes, and the buffer size
            // depends on it.
            blockBlob.FetchAttributes();

            var result = new byte[blockBlob.Properties.Length];
            blockBlob.DownloadToByteArray(result, 0);
            return result;
        }

        private string GetResultPath(string subFolder, string filename)
        {
            // Path.Combine joins with the platform separator, so names built here may contain '\'.
            return string.IsNullOrEmpty(subFolder) ? filename : System.IO.Path.Combine(subFolder, filename);
        }

        /// <summary>
        /// deletes the file.
        /// </summary>
        /// <param name="filePathSettings">Current file path settings</param>
        /// <param name="containerType">Type of the container.</param>
        /// <param name="filename">Name of the file to delete.</param>
        /// <param name="subFolder">Path to subfolder</param>
        public void Delete(IFilePathSettings filePathSettings, EStorageContainerType containerType, string filename, string subFolder)
        {
            filename = GetResultPath(subFolder, filename);
            var blockBlob = GetBlockBlob(filePathSettings, containerType, filename);
            // Deleting a missing file does nothing.
            if (blockBlob.Exists())
            {
                blockBlob.Delete();
            }
        }

        /// <summary>
        /// Gets the block BLOB.
        /// </summary>
        /// <param name="filePathSettings">Current file path settings</param>
        /// <param name="containerType">Type of the container.</param>
        /// <param name="filename">The filename.</param>
        /// <returns>Microsoft.WindowsAzure.Storage.Blob.CloudBlockBlob.</returns>
        private CloudBlockBlob GetBlockBlob(IFilePathSettings filePathSettings, EStorageContainerType containerType, string filename)
        {
            var cloudBlobContainer = CloudBlobContainer(filePathSettings, containerType);
            return cloudBlobContainer.GetBlockBlobReference(filename);
        }

        private string ComputeMD5(MD5 dm5hash, byte[] source)
        {
            return Convert.ToBase64String(dm5hash.ComputeHash(source));
        }

        protected CloudBlobContainer CloudBlobContainer(IFilePathSettings filePathSettings, EStorageContainerType containerType)
        {
            string containerName;
            switch (containerType)
            {
                case EStorageContainerType.Temp:
                    containerName = TempContainerName;
                    break;
                case EStorageContainerType.License:
                    containerName = LicenseContainerName;
                    break;
                case EStorageContainerType.ImportExport:
                    containerName = ImportContainerName;
                    break;
                case EStorageContainerType.ParserSample:
                    containerName = SampleContainerName;
                    break;
                // Any other container type, including the project type, maps to the root
                // container.
                default:
                    containerName = RootContainerName;
                    break;
            }

            var cloudBlobClient = CloudBlobClient();
            var blobContainer = cloudBlobClient.GetContainerReference(containerName);
            // Every call makes a storage round trip to ensure the container exists.
            blobContainer.CreateIfNotExists();
            return blobContainer;
        }

        #endregion

        /// <summary>
        /// Creates the blob client from the role's storage connection setting.
        /// </summary>
        /// <returns>CloudBlobClient</returns>
        internal static CloudBlobClient CloudBlobClient()
        {
            // The connection string comes from the role setting "Insight.Storage"; Parse throws if
            // it is malformed.
            var storageAccount = CloudStorageAccount.Parse(RoleEnvironment.GetConfigurationSettingValue("Insight.Storage"));
            return storageAccount.CreateCloudBlobClient();
        }
        #endregion
        #region Private Methods
        private IEnumerable<FileBlock> GetFileBlocks(byte[] fileContent, int firstBlockId = 0)
        {
            var result = new HashSet<FileBlock>();
            if (fileContent.Length == 0)
            {
                return new HashSet<FileBlock>();
            }

            var blockId = firstBlockId;
            var currentPosition = 0;
            var currentBlockSize = MaxBlockSize;
            // The loop stops after the first block shorter than the maximum. When the length is an
            // exact multiple, a final zero-length block is added; 8,000,000 bytes give 4,000,000,
            // 4,000,000 and 0.
            while (currentBlockSize == MaxBlockSize)
            {
                if (currentPosition + currentBlockSize > fileContent.Length)
                {
                    currentBlockSize = fileContent.Length - currentPosition;
                }

                var buffer = new byte[currentBlockSize];
                Array.Copy(fileContent, currentPosition, buffer, 0, currentBlockSize);
                result.Add(new FileBlock
                {
                    Content = buffer,
                    Id = Convert.ToBase64String(BitConverter.GetBytes(blockId))
                });
                currentPosition += currentBlockSize;
                blockId++;
            }

            return result;
        }



        private ItemInfo GetItemInfo(IListBlobItem blob, CloudBlobContainer container, string subdirectory)
        {
            if (!string.IsNullOrWhiteSpace(subdirectory) && !subdirectory.EndsWith("/"))
            {
                subdirectory += "/";
            }

            var name = string.Empty;
            var type = 0;
            var ext = string.Empty;
            if (blob is CloudBlobDirectory cloudBlobDirectory)
            {
                if (!string.IsNullOrWhiteSpace(subdirectory))
                {
                    // Replace removes every occurrence of the prefix, not only the leading one.
                    name = cloudBlobDirectory.Prefix.Replace(subdirectory, "");
                }
                else
                {
                    name = cloudBlobDirectory.Prefix;
                }

                name = name.EndsWith("/") ? name.Substring(0, name.Length - 1) : name;
                type = (int)ENIOSMasterDetailDataNodeTypes.Directory;
            }

            var cloudBlockBlob = blob as CloudBlockBlob;
            if (cloudBlockBlob != null)
            {
                if (!string.IsNullOrWhiteSpace(subdirectory))
                {
                    name = cloudBlockBlob.Name.Replace(subdirectory, "");
                }
                else
                {
                    name = cloudBlockBlob.Name;
                }

                type = (int)ENIOSMasterDetailDataNodeTypes.File;
                ext = System.IO.Path.GetExtension(cloudBlockBlob.Name).TrimStart('.');
            }

            return new ItemInfo
            {
                Name = name,
                ItemType = type,
                Root = container.ToString(),
                Path = GetRelativePath(blob, container),
                Ext = ext
            };
        }

        private static string GetRelativePath(IListBlobItem blob, CloudBlobContainer container)
        {
            // The trailing slash keeps the container name out of the relative path.
            var relativePath = new Uri($"{container.Uri}/").MakeRelativeUri(blob.Uri).ToString();
            // '+' is escaped first so UrlDecode does not turn it into a space.
            if (relativePath.Contains("+"))
            {
                relativePath = relativePath.Replace("+", "%2B");
            }

            return System.Net.WebUtility.UrlDecode(relativePath);
        }
        #endregion

        #region Nested Types
        internal class FileBlock
        {
            public string Id { get; set; }
            public byte[] Content { get; set; }
        }
        #endregion
    }
}
