using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    /// <summary>
    /// A record as the public API lists it: its fields and its time field.
    /// </summary>
    [DataContract]
    [Serializable]
    public class RecordDefinition : BaseDefinition
    {
        private List<RecordFieldDefinition> _fields = new List<RecordFieldDefinition>();

        [DataMember]
        public string TimeFieldId { get; set; }

        /// <summary>
        /// The record reads (some of) its data from an Excel file.
        /// </summary>
        [DataMember]
        public bool IsExcelBased { get; set; }

        [DataMember]
        public List<RecordFieldDefinition> Fields
        {
            get { return _fields; }
            set { _fields = value ?? new List<RecordFieldDefinition>(); }
        }
    }
}
