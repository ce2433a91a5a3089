/*
 * Serializable data contract summarizing one job: its ids, company and batch names, execution
 * time, duration, status and a status image. The two-argument constructor sets only the ids,
 * leaving the nullable time and duration null and the rest at their defaults.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.FileProcessor;

namespace IxbeDor.Insight.DataFileProcessor.ParsingEntities
{
    [DataContract]
    public class JobDetails
    {
        [DataMember]
        public int JobId { get; set; }
        [DataMember]
        public Guid BatchId { get; set; }
        [DataMember]
        public Guid CompanyId { get; set; }
        [DataMember]
        public string Company { get; set; }
        [DataMember]
        public string Batch { get; set; }
        [DataMember]
        public DateTime? ExecutionTime { get; set; }
        [DataMember]
        public int? Duration { get; set; }
        [DataMember]
        public ExecutionStatus Status { get; set; }
        [DataMember]
        public System.Drawing.Image StatusImage { get; set; }

        /// <summary>
        /// Lets every property be filled by an object initializer.
        /// </summary>
        public JobDetails() { }

        public JobDetails(int jobId, Guid batchId)
        {
            JobId = jobId;
            BatchId = batchId;
        }
    }
}
