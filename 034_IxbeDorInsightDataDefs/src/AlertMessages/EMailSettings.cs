/*
 * Carries the mail details for an alert: recipient addresses, body text, a subject addition and a
 * reason, all as data-contract members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AlertMessages
{
    [DataContract]
    public class EMailSettings
    {
        /// <summary>
        /// Leaves SendToEmails null; only the three-argument constructor guarantees a list.
        /// </summary>
        public EMailSettings()
        {

        }

        public EMailSettings(List<string> sendToEmails, string mailMessage, string addonToSubject)
        {
            // A null list becomes an empty one, so recipients can be iterated without a null
            // check.
            _sendToEmails = sendToEmails ?? new List<string>();
            _mailMessage = mailMessage;
            _addonToSubject = addonToSubject;
        }

        private List<string> _sendToEmails;
        [DataMember]
        public List<string> SendToEmails
        {
            get { return _sendToEmails; }
            set { _sendToEmails = value; }
        }

        private string _mailMessage;
        [DataMember]
        public string MailMessage
        {
            get { return _mailMessage; }
            set { _mailMessage = value; }
        }

        private string _addonToSubject;
        [DataMember]
        public string AddonToSubject
        {
            get { return _addonToSubject; }
            set { _addonToSubject = value; }
        }

        /// <summary>
        /// Why the message is sent now (e.g. "Reassigned", "Escalated").
        /// </summary>
        [DataMember]
        public string Reason { get; set; }
    }
}
