using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataDefs.Reports
{
    /// <summary>
    /// A scheduled report (document category "Report"): what kind of report it is, when and how
    /// often it runs, where the result goes (files, e-mail recipients, subscribers) and which
    /// users see it.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "Report")]
    public class ReportSchedule : DocumentBase
    {
        private List<string> _recipientEMails = new List<string>();
        private List<string> _usersEmailSubscription = new List<string>();

        [DataMember]
        public ReportType ReportType { get; set; }

        /// <summary>
        /// The schedule runs (Save, Share and Emailing reports run on demand whatever it says).
        /// </summary>
        [DataMember]
        public bool Enabled { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Time between two runs.
        /// </summary>
        [DataMember]
        public DateTimeDuration Interval { get; set; }

        [DataMember]
        public EWeekendScheduleType WeekendScheduleType { get; set; }

        [DataMember]
        public DistributionTarget DistributionTarget { get; set; }

        /// <summary>
        /// Name of the report file: a text with placeholders (the FileNameTemplate names in angle
        /// brackets, e.g. "Sales <Year>").
        /// </summary>
        [DataMember]
        public string FileNameTemplate { get; set; }

        [DataMember]
        public List<string> RecipientEMails
        {
            get { return _recipientEMails; }
            set { _recipientEMails = value; }
        }

        /// <summary>
        /// Users who subscribed to get the report by e-mail.
        /// </summary>
        [DataMember]
        public List<string> UsersEmailSubscription
        {
            get { return _usersEmailSubscription; }
            set { _usersEmailSubscription = value; }
        }

        [DataMember]
        public string EmailBody { get; set; }

        /// <summary>
        /// User properties a user must match to see the report.
        /// </summary>
        [DataMember]
        public LoginDataMap UserProperties { get; set; }

        [DataMember]
        public Report Report { get; set; } = new Report();

        [DataMember]
        public GridPrintSettings GridPrintSettings { get; set; } = new GridPrintSettings();

        /// <summary>
        /// Records an advanced report is split and addressed by.
        /// </summary>
        [DataMember]
        public AdvancedDistribution AdvancedDistribution { get; set; } = new AdvancedDistribution();
    }
}
