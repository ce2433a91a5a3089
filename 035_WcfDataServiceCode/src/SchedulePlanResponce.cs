/*
 * Carries two timestamps as a WCF data contract: the nearest start time and the last modification
 * date. Each is a read-write DataMember property backed by a private field. The parameterless
 * constructor leaves both at DateTime.MinValue, and the other constructor sets both at once.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;


using IxbeDor.Insight.Common;

namespace WcfDataService.Code
{
    [DataContract]
    public class SchedulePlanResponce
    {
        private DateTime _nearestStartTime;

        private DateTime _lastModificationDate;

        public SchedulePlanResponce()
        {
        }

        public SchedulePlanResponce(DateTime nearestStartTime, DateTime lastModificationDate)
        {
            _nearestStartTime = nearestStartTime;
            
            _lastModificationDate = lastModificationDate;
        }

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
