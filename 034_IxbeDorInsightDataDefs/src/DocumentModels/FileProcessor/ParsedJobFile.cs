/*
 * Identifies one file within a processed job by its job and file ids, plus an optional name. It is
 * a value type, so copies are independent.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    [DataContract]
    public struct ParsedJobFile
    {
        /// <summary>
        /// FK to da_trprocessed_job
        /// </summary>
        [XmlAttribute, DataMember]
        public Int32 JobId;
        /// <summary>
        /// PK
        /// </summary>
        [XmlAttribute, DataMember]
        public Int32 JobFileId;
        /// <summary>
        /// Optional
        /// </summary>
        [DataMember, XmlAttribute]
        public string Name;
        /// <summary>
        /// Returns Name alone, so a file without a name gives null here.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
