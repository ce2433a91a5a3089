using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    /// <summary>
    /// One kind of file a batch loads: the files matching FileMask are parsed with the template
    /// TemplateId, in SortOrder among the batch's files.
    /// </summary>
    [DataContract]
    [Serializable]
    public class BatchFileDS : DocumentBase
    {
        [DataMember]
        [XmlAttribute]
        public string FileMask { get; set; }

        /// <summary>
        /// Id of the ParsingTemplateDS the files are parsed with.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public Guid TemplateId { get; set; }

        [DataMember]
        [XmlAttribute]
        public int SortOrder { get; set; }

        /// <summary>
        /// The batch the file belongs to (not written with the batch, which holds its files).
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public BatchDS Batch { get; set; }
    }
}
