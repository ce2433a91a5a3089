using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.DataService
{
    /// <summary>
    /// One field's cell of a selected record row.
    /// </summary>
    [DataContract]
    [Serializable]
    public class RecordDataCell
    {
        /// <summary>
        /// Id (path) of the record field.
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public CellData Value { get; set; }
    }
}
