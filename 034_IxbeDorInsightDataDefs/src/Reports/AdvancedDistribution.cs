using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Reports
{
    /// <summary>
    /// Records of an advanced report: the request record gives one report per shared-field value,
    /// the recipients record the addresses for each value.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AdvancedDistribution
    {
        [DataMember]
        public Guid RequestRecordId { get; set; }

        [DataMember]
        public Guid RecipientsRecordId { get; set; }
    }
}
