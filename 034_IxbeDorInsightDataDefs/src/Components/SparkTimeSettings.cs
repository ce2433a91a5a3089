using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// Time span of a spark line: the chart's own, or a duration ending at the chart's end.
    /// </summary>
    [DataContract]
    [Serializable]
    public class SparkTimeSettings
    {
        private bool _sameDurationAsChart = true;

        [DataMember]
        public bool SameDurationAsChart
        {
            get { return _sameDurationAsChart; }
            set { _sameDurationAsChart = value; }
        }

        private DateTimeDuration _intervalToTheEndPoint = new DateTimeDuration();

        /// <summary>
        /// Length of the spark line before the chart's end when not the chart's own; never null.
        /// </summary>
        [DataMember]
        public DateTimeDuration IntervalToTheEndPoint
        {
            get { return _intervalToTheEndPoint ?? (_intervalToTheEndPoint = new DateTimeDuration()); }
            set { _intervalToTheEndPoint = value; }
        }
    }
}
