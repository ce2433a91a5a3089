/*
 * Bundles several alert messages with the addresses they are delivered to, as one InsightObject.
 * Both lists start empty, and the setters store whatever reference they are given, including null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.AlertMessages
{
    [DataContract]
    public class GroupAlertMessage : InsightObject
    {
        private List<BaseAlertMessage> _alertMessages = new List<BaseAlertMessage>();
        [DataMember]
        public List<BaseAlertMessage> AlertMessages
        {
            get { return _alertMessages; }
            set { _alertMessages = value; }
        }
        private List<string> _deliveryAdresses = new List<string>();
        [DataMember]
        public List<string> DeliveryAdresses
        {
            get { return _deliveryAdresses; }
            set { _deliveryAdresses = value; }
        }
    }
}
