using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using IxbeDor.Insight.Common.Exceptions;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{    
    /// <summary>
    /// Batch Job
    /// </summary>
    [DataContract]
    public class JobDS : DocumentBase
    {

        [DataMember]
        [XmlAttribute]
        public Guid BatchId;

        [DataMember]
        [XmlAttribute]
        public Int64 JobId;


        /// <summary>
        /// Read-only alias for JobId; it has no DataMember or setter, so it is not part of the data
        /// contract.
        /// </summary>
        public Int64 PrimaryKey
        {
            get { return JobId; }
        }


        /// <summary>
        /// Initialised inline so AddFile can append without a null check.
        /// </summary>
        [DataMember]
        [XmlArray]
        public List<JobFileDS> JobFileList = new List<JobFileDS>();


        /// <summary>
        /// Adds the file to the job and links it to the Job
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public JobFileDS AddFile(JobFileDS file)
        {
            // The back-reference is set before the file is added, so every file in JobFileList
            // points at this job.
            file.Job = this;
            JobFileList.Add(file);
            return file;
        }


        /// <summary>
        /// Copies only the name and id from the batch; JobId stays 0 until assigned elsewhere.
        /// </summary>
        public JobDS(BatchDS b)
        {
            Name = b.Name;
            BatchId = b.Id;
        }

        /// <summary>
        /// Avoid using this method
        /// </summary>
        public JobDS()
        {
        }
    }
}
