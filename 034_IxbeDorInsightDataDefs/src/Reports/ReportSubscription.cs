/*
 * Carries a scheduled report as a subscribing user sees it: its id, name and type, whether it is
 * enabled, its start time, interval and weekend handling, and two e-mail lists. Its fields mirror
 * those of ReportSchedule, with IsEnabled in place of Enabled.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.Reports
{
    /// <summary>
    /// A scheduled report as a user sees it when subscribing: its schedule, its recipients and the
    /// users' e-mail subscriptions.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ReportSubscription
    {
        private List<string> _recipientEmails = new List<string>();
        private List<string> _userEmailsSubscription = new List<string>();

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ReportType ReportType { get; set; }

        [DataMember]
        public bool IsEnabled { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTimeDuration Interval { get; set; }

        [DataMember]
        public EWeekendScheduleType WeekendScheduleType { get; set; }

        [DataMember]
        public List<string> RecipientEmails
        {
            get { return _recipientEmails; }
            // Both list setters turn null into a new empty list, so readers may enumerate or add
            // without a null check.
            set { _recipientEmails = value ?? new List<string>(); }
        }

        [DataMember]
        public List<string> UserEmailsSubscription
        {
            get { return _userEmailsSubscription; }
            set { _userEmailsSubscription = value ?? new List<string>(); }
        }
    }
}
