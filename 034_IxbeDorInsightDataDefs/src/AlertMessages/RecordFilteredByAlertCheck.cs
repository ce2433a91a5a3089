/*
 * Pairs a DateTime moment with a list of record fields for data-contract transfer; Moment defaults
 * to DateTime.MinValue and the list starts empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.AlertMessages
{
    [DataContract]
    public class RecordFilteredByAlertCheck
    {
        [DataMember]
        public DateTime Moment;

        [DataMember]
        public List<AlertMessageField> RecordFields = new List<AlertMessageField>();

        public RecordFilteredByAlertCheck()
        {
        }
    }
}
