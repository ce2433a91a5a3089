/*
 * Holds a list of alert messages as one InsightObject, with no delivery addresses; the list starts
 * empty and the setter stores the reference as given.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.AlertMessages
{
    [DataContract]
    public class GroupProcessAlertMessage : InsightObject
    {

        private List<BaseAlertMessage> _alertMessages = new List<BaseAlertMessage>();
        [DataMember]
        public List<BaseAlertMessage> AlertMessages
        {
            get { return _alertMessages; }
            set { _alertMessages = value; }
        }

    }
}
