/*
 * Wraps a single BaseAlertMessage in an InsightObject as a data-contract member, so the message
 * serializes with its wrapper. The property starts null and stores and returns the reference as
 * given, with no check.
 */
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using System.Xml.Serialization;
using IxbeDor.Insight.ApplicationResources;

namespace IxbeDor.Insight.DataDefs.AlertMessages
{
    /// <summary>
    /// Alert Message
    /// </summary>
    [DataContract]
    public class CriticalAlertMessage : InsightObject
    {
        private BaseAlertMessage _alertMessage;
        [DataMember]
        public BaseAlertMessage AlertMessage
        {
            get
            {
                return _alertMessage;
            }
            set
            {
                _alertMessage = value;
            }
        }
    }
}
