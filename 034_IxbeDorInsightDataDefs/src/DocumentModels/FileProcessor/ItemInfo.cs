using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.FileStorage;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    /// <summary>
    /// A file or directory of a file storage listing.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ItemInfo
    {
        public ItemInfo()
        {
        }

        /// <summary>
        /// An item of the local file system; with a base path the path is given relative to it,
        /// with an empty one it is the full path.
        /// </summary>
        public ItemInfo(FileSystemInfo info, string basePath)
        {
            Name = info.Name;
            ItemType = (int)(info is DirectoryInfo ? ENIOSMasterDetailDataNodeTypes.Directory : ENIOSMasterDetailDataNodeTypes.File);
            Root = basePath ?? string.Empty;
            var fullName = info.FullName;
            Path = string.IsNullOrEmpty(basePath) || !fullName.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)
                ? fullName
                : fullName.Substring(basePath.Length).TrimStart(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            Ext = info is FileInfo ? info.Extension.TrimStart('.') : string.Empty;
        }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// An ENIOSMasterDetailDataNodeTypes value (directory or file).
        /// </summary>
        [DataMember]
        public int ItemType { get; set; }

        /// <summary>
        /// Root the path is relative to (the storage container).
        /// </summary>
        [DataMember]
        public string Root { get; set; }

        [DataMember]
        public string Path { get; set; }

        /// <summary>
        /// Extension of a file, without the dot.
        /// </summary>
        [DataMember]
        public string Ext { get; set; }
    }
}
