using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.FileProcessor;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    /// <summary>
    /// A set of files loaded together (one job per run): which files, when it runs, and what is
    /// done when files are missing or fail to parse.
    /// </summary>
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "FileProviderBatch")]
    [DataContract]
    [Serializable]
    public class BatchDS : DocumentBase
    {
        private List<BatchFileDS> _batchFileList = new List<BatchFileDS>();

        [DataMember]
        public List<BatchFileDS> BatchFileList
        {
            get { return _batchFileList; }
            set { _batchFileList = value ?? new List<BatchFileDS>(); }
        }

        /// <summary>
        /// Which files must be present for the batch to run.
        /// </summary>
        [DataMember]
        public FilesExist FilesExistStatus { get; set; }

        /// <summary>
        /// Parsing stops at the first file with errors.
        /// </summary>
        [DataMember]
        public bool StopParsingOnError { get; set; }

        /// <summary>
        /// Parsed files are moved to PostprocessingDirectory.
        /// </summary>
        [DataMember]
        public bool HasPostprocessing { get; set; }

        [DataMember]
        public string PostprocessingDirectory { get; set; }

        [DataMember]
        public DateTime LastEditDate { get; set; }

        [DataMember]
        public SchedulePeriod SchedulePeriod { get; set; }

        [DataMember]
        public int SchedulePeriodSize { get; set; }

        [DataMember]
        public DateTime ScheduleStartDateTime { get; set; }
    }
}
