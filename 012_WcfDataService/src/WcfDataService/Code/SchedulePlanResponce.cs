/*
 * Carries a schedule plan's nearest start time and last modification date as a WCF data contract.
 * Both values are serialized through the DataMember properties, which read and write the backing
 * fields directly.
 */
using System;
using System.Runtime.Serialization;

namespace WcfDataService.Code
{
    [DataContract]
    public class SchedulePlanResponce
    {
        /// <summary>
        /// The parameterless constructor leaves both dates at DateTime.MinValue.
        /// </summary>
        public SchedulePlanResponce()
        {
        }

        public SchedulePlanResponce(DateTime nearestStartTime, DateTime lastModificationDate)
        {
            _nearestStartTime = nearestStartTime;
            _lastModificationDate = lastModificationDate;
        }

        private DateTime _nearestStartTime;
        private DateTime _lastModificationDate;

        [DataMember]
        public DateTime NearestStartTime
        {
            get { return _nearestStartTime; }
            set { _nearestStartTime = value; }
        }

        [DataMember]
        public DateTime LastModificationDate
        {
            get { return _lastModificationDate; }
            set { _lastModificationDate = value; }
        }
    }
}
