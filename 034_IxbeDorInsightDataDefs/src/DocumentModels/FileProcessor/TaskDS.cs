using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    /// <summary>
    /// A download task: which files (mask) to fetch from which server into which local folder.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "FileProviderDownloaderTask", DocumentBuilder = typeof(TaskBuilder))]
    public class TaskDS : DocumentBase
    {
        [DataMember]
        public Guid ServerId { get; set; }

        /// <summary>
        /// The server, loaded for a run; not stored with the task.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public ServerDS Server { get; set; }

        [DataMember]
        public string FileMask { get; set; }

        [DataMember]
        public string LocalFolder { get; set; }

        /// <summary>
        /// Files downloaded before are fetched again.
        /// </summary>
        [DataMember]
        public bool DownloadAgain { get; set; }

        [DataMember]
        public bool UsePassPhrase { get; set; }

        /// <summary>
        /// Pass phrase of the task (wins over the server's), encrypted with CryptoManager.
        /// </summary>
        [DataMember]
        public string CryptedPassPhrase { get; set; }
    }
}
