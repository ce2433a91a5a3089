using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// A selected record row: its record document and its cells by field.
    /// </summary>
    [DataContract]
    [Serializable]
    public class RecordData
    {
        [DataMember]
        public Guid RecordId { get; set; }

        [DataMember]
        public List<RecordDataCell> RecordRowCells { get; set; }
    }
}
