/*
 * Records one file taken into a processing job: the template and file mask that matched it, its
 * name, source and status, and counts of rows, parsed records, records and errors. The owning job
 * is linked by object reference. That reference is kept only in the data contract, while XML
 * carries the job only as the JobId attribute.
 */
using System;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.FileProcessor;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    [DataContract]
    public class JobFileDS
    {
        [XmlAttribute]
        [DataMember]
        public string FileMask;

        [DataMember]
        [XmlAttribute]
        public ExecutionStatus Status;

        [DataMember]
        [XmlAttribute]
        public FileSource FileSource;

        [DataMember]
        [XmlAttribute]
        public int SourceFileId;

        [DataMember]
        [XmlAttribute]
        public long JobFileId;

        [DataMember]
        [XmlAttribute]
        public long FileSize;

        [XmlAttribute]
        [DataMember]
        public int RowCount;

        [DataMember]
        [XmlAttribute]
        public int ParsedRecordCount;

        [XmlAttribute]
        [DataMember]
        public int RecordCount;

        [XmlAttribute]
        [DataMember]
        public int ErrorCount;

        [DataMember]
        [XmlAttribute]
        public System.Guid TemplateId;

        [DataMember]
        [XmlAttribute]
        public string FileName;

        private JobDS _job;

        [DataMember]
        [XmlIgnore]
        public JobDS Job
        {
            get => _job;
            set => _job = value;
        }

        private int _sortOrder;

        [XmlAttribute]
        [DataMember]
        public int SortOrder
        {
            get => _sortOrder;
            set => _sortOrder = value;
        }

        [XmlAttribute]
        [DataMember]
        public long JobId
        {
            // Derived from the attached Job, so it reads 0 while none is attached and always
            // follows the current Job.
            get
            {
                return Job != null ? Job.JobId : 0;
            }
            set { }
        }

        /// <summary>
        /// Copies template id, mask and sort order from the batch entry, marks the file as coming
        /// from the filesystem and sets SourceFileId to -1.
        /// </summary>
        public JobFileDS(BatchFileDS f, string fileName)
        {
            TemplateId = f.TemplateId;
            FileMask = f.FileMask;
            SortOrder = f.SortOrder;
            FileSource = FileSource.Filesystem;
            SourceFileId = -1;
            FileName = fileName;
        }

        public JobFileDS() { }

        /// <summary>
        /// Identifies the entry by its JobFileId.
        /// </summary>
        public long PrimaryKey
        {
            get { return JobFileId; }
        }

    }// end class JobFileDS

}
