using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.ApplicationProperties.Settings
{
    /// <summary>
    /// How parsed records are written to the staging database: names of the generated key
    /// columns, length of string columns and rows per insert batch.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ParsingEngineSettings
    {
        [DataMember]
        public string ExportPrimaryKeyName { get; set; } = "ID";

        /// <summary>
        /// The name 009 DataAccessManager.DeleteJob clears staged rows by.
        /// </summary>
        [DataMember]
        public string ExportJobIdColumnName { get; set; } = "__JobId";

        [DataMember]
        public string ExportRecordIdColumnName { get; set; } = "RECORDID";

        [DataMember]
        public string ExportParentIdColumnName { get; set; } = "PARENTID";

        [DataMember]
        public int ExportStringLength { get; set; } = 255;

        [DataMember]
        public int ExportBatchSize { get; set; } = 1000;
    }
}
