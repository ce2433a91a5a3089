/*
 * Carries the criteria for querying data loads: a status, an optional From/To date range and a
 * batch id; because of DataContract, only the members marked DataMember are serialized.
 */
using Newtonsoft.Json;
using System;

using System.Runtime.Serialization;


namespace IxbeDor.Insight.DataDefs.Adapter
{
    [DataContract]
    public class DataLoadInfoFilter
    {
        private string _status;
        private DateTime? _from;
        private DateTime? _to;
        private Guid _batchId;

        [DataMember]
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        /// <summary>
        /// Nullable, so a bound that was never set stays null rather than taking a date value.
        /// </summary>
        [DataMember]
        public DateTime? From
        {
            get
            {
                return _from;
            }
            set
            {
                _from = value;
            }
        }

        [DataMember]
        public DateTime? To
        {
            get
            {
                return _to;
            }
            set
            {
                _to = value;
            }
        }

        /// <summary>
        /// Not nullable; when it is never set it stays Guid.Empty.
        /// </summary>
        [DataMember]
        public Guid BatchId
        {
            get
            {
                return _batchId;
            }
            set
            {
                _batchId = value;
            }
        }
    }
}
