/*
 * Extends connection information with a timeout, offering a clone that keeps the timeout and a
 * factory that pairs an existing connection information with a given timeout; both set TimeOut,
 * then pass the new object to CopyProperties.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DBCore
{ 
    [Serializable]
    [DataContract]
    [XmlRoot("ConnectionInformation")]
    public class ExtendedConnectionInformation: ConnectionInformation
    {
        private int _timeOut;

        /// <summary>
        /// Excluded from XML serialization, so an XML round trip leaves TimeOut at 0.
        /// </summary>
        [XmlIgnore]
        public int TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }

        public override ConnectionInformation Clone()
        {
            ExtendedConnectionInformation info = new ExtendedConnectionInformation() { TimeOut = this.TimeOut };
            CopyProperties(this, info);
            return info;
        }

        public static ExtendedConnectionInformation Create(ConnectionInformation information, int timeOut)
        {
            ExtendedConnectionInformation eInformation = new ExtendedConnectionInformation() { TimeOut = timeOut };
            CopyProperties(information, eInformation);
            return eInformation;
        }
    }
}
