/*
 * Holds three settings as a data contract: an interval whose enabled flag is derived from it
 * rather than stored, and two stored flags, one defaulting to false and one to true.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.Alerts
{
    [DataContract]
    public class AlertSendCondition
    {
        private Common.TypeUtils.DateTimeDuration _fromSameInterval = Common.TypeUtils.DateTimeDuration.Empty;
        [XmlIgnore]
        public bool FromSameEnabled
        {
            // Enabled means any interval other than DateTimeDuration.Empty. The flag is not a data
            // member, so after deserialization it follows FromSameInterval.
            get { return _fromSameInterval != Common.TypeUtils.DateTimeDuration.Empty; }
        }
        [DataMember]
        public Common.TypeUtils.DateTimeDuration FromSameInterval
        {
            get
            {
                return _fromSameInterval;
            }
            set
            {
                _fromSameInterval = value;
            }
        }

        private bool _untilSameResolvedEnabled = false;
        [DataMember]
        public bool UntilSameResolvedEnabled
        {
            get
            {
                return _untilSameResolvedEnabled;
            }
            set
            {
                _untilSameResolvedEnabled = value;
            }
        }

        /// <summary>
        /// Unlike UntilSameResolvedEnabled, this flag defaults to true, so a new condition starts
        /// with it switched on.
        /// </summary>
        private bool _sameIssuedEnabled = true;
        [DataMember]
        public bool SameIssuedEnabled
        {
            get { return _sameIssuedEnabled; }
            set { _sameIssuedEnabled = value; }
        }

    }
}
