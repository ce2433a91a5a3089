/*
 * Describes one named field value with its table name, row number, confidence and folder details
 * for data contract serialization; ValidatedField is registered as a known type so a derived
 * instance can travel where a Field is declared.
 */
using System;
using System.Runtime.Serialization;

namespace PADService
{
    [Serializable]
    [DataContractAttribute]
    [KnownType(typeof(ValidatedField))]
    public class Field : IHierarchical
    {
        /// <summary>
        /// Id, ParentId, the session times and DocumentGuid are not data members, so they are not
        /// written or read.
        /// </summary>
        public String Id { get; set; }
        public String ParentId { get; set; }

        public DateTime? SessionReceivedTime { get; set; }
        public DateTime? SessionEndTime { get; set; }
        public String DocumentGuid { get; set; }

        [DataMember]
        public String FieldName { get; set; }
        [DataMember]
        public String TableName { get; set; }
        [DataMember]
        public Int32 RowNumber { get; set; }
        [DataMember]
        public String Value { get; set; }
        [DataMember]
        public String Confidence { get; set; }
        [DataMember]
        public String FolderClass { get; set; }
        [DataMember]
        public Int32 FolderLevel { get; set; }
        [DataMember]
        public Boolean IsBatchField { get; set; }
    }
}
