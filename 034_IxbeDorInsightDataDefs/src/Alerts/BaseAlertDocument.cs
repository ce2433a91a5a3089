/*
 * Defines the shared persisted settings of an alert definition, serialized both as a data contract
 * and as XML, with the three subclasses registered for each. The settings cover delivery and
 * escalation targets (roles, addresses, service), severity, check interval, start time, an
 * optional backward window and the send condition. GetFromDateTime combines StartFrom with the
 * backward window to give the time from which data is checked. Subclasses supply AlertType and
 * Category.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System.Xml.Serialization;


namespace IxbeDor.Insight.DataDefs.Alerts
{
    [DataContract]
    [KnownType(typeof(RecordAlertDocument))]
    [KnownType(typeof(ProcessAlertDocument))]
    [KnownType(typeof(MetricAlertDocument))]
    [XmlInclude(typeof(RecordAlertDocument))]
    [XmlInclude(typeof(ProcessAlertDocument))]
    [XmlInclude(typeof(MetricAlertDocument))]
    public abstract class BaseAlertDocument : DocumentBase
	{
		private List<Guid> _deliverToRoles = new List<Guid>();
		private List<string> _deliverToAddresses = new List<string>();
		private List<Guid> _escalationToRoles = new List<Guid>();
		private List<string> _escalationToAddresses = new List<string>();

		private DateTimeDuration _escalationDuration = DateTimeDuration.Empty;
		/// <summary>
		/// A new alert checks once a day until configured otherwise.
		/// </summary>
		private DateTimeDuration _checkInterval = new DateTimeDuration(1, ETimeInterval.Day1);
		/// <summary>
		/// Holds the local time at construction unless the serialized data sets it.
		/// </summary>
		private DateTime _startFrom = DateTime.Now;
		/// <summary>
		/// Empty means no backward window, because CheckBackwardEnabled compares this value against
		/// DateTimeDuration.Empty.
		/// </summary>
		private DateTimeDuration _checkBackwardInterval = DateTimeDuration.Empty;

		private EAlertSeverityType _severity;
		private string _description;
		protected BaseAlertDocument()
		{

		}

		[XmlAttribute("description")]
		[DataMember]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// The XML attribute is named alertStatus, not severity. Renaming it changes the XML
		/// format.
		/// </summary>
		[XmlAttribute("alertStatus")]
		[DataMember]
		public EAlertSeverityType Severity
		{
			get { return _severity; }
			set { _severity = value; }
		}

		[DataMember]
		[XmlArrayItem("DeliverTo")]
		[XmlArray("DeliverToRoles")]
		public List<Guid> DeliverToRoles
		{
			get { return _deliverToRoles; }
			set { _deliverToRoles = value; }
		}

		/// <summary>
		/// The array is written as "Addressess" in XML, so changing that name changes the stored
		/// format.
		/// </summary>
		[DataMember]
		[XmlArray("Addressess")]
		[XmlArrayItem("Address")]
		public List<string> DeliverToAddresses
		{
			get { return _deliverToAddresses; }
			set { _deliverToAddresses = value; }
		}

		private string _deliverService;
		[XmlAttribute("deliverService")]
		[DataMember]
		public string DeliverService
		{
			get { return _deliverService; }
			set { _deliverService = value; }
		}


		[XmlArray("EscalationToRoles")]
		[XmlArrayItem("EscalationTo")]
		[DataMember]
		public List<Guid> EscalationToRoles
		{
			get { return _escalationToRoles; }
			set { _escalationToRoles = value; }
		}

		[DataMember]
		[XmlArray("EscalationToAddresses")]
		[XmlArrayItem("EscalationToAddress")]
		public List<string> EscalationToAddresses
		{
			get { return _escalationToAddresses; }
			set { _escalationToAddresses = value; }
		}

		private string _escalationService;
		[DataMember]
		[XmlAttribute("escalationService")]
		public string EscalationService
		{
			get { return _escalationService; }
			set { _escalationService = value; }
		}


		[DataMember]
		[XmlElement("EscalationDuration")]
		public DateTimeDuration EscalationDuration
		{
			get { return _escalationDuration; }
			set { _escalationDuration = value; }
		}

		[DataMember]
		[XmlElement("CheckInterval")]
		public DateTimeDuration CheckInterval
		{
			get { return _checkInterval; }
			set { _checkInterval = value; }
		}

		[DataMember]
		[XmlElement("StartFrom")]
		public DateTime StartFrom
		{
			get { return _startFrom; }
			set { _startFrom = value; }
		}

		[DataMember]
		public DateTimeDuration CheckBackwardInterval
		{
			get { return _checkBackwardInterval; }
			set { _checkBackwardInterval = value; }
		}

		/// <summary>
		/// This value is derived, XmlIgnore and not a DataMember, so it is computed on read and
		/// never stored.
		/// </summary>
		[XmlIgnore]
		public bool CheckBackwardEnabled
		{
			get { return _checkBackwardInterval != DateTimeDuration.Empty; }
		}

		/// <summary>
		/// Returns the later of StartFrom and the start of the backward window, so the window never
		/// reaches before StartFrom. With no window, it returns StartFrom as is.
		/// </summary>
		public DateTime GetFromDateTime(DateTime nowTime)
		{
			DateTime result = StartFrom;

			if (CheckBackwardEnabled)
			{
				// The count is negated to step back from nowTime. A window of 3 intervals passes
				// -3 together with its interval type.
				DateTime checkForwardTime = TimeIntervalUtils.GetPeriodEndByPeriodStart(nowTime, 
                    CheckBackwardInterval.IntervalType, -CheckBackwardInterval.IntervalCount);
				if (checkForwardTime > result)
				{
					return checkForwardTime;
				}
			}

			return result;
		}

		/// <summary>
		/// Created with a default instance, so SendCondition is not null on a new alert.
		/// </summary>
		AlertSendCondition _sendCondition = new AlertSendCondition();

		[DataMember]
		[XmlElement("SendCondition")]
		public AlertSendCondition SendCondition
		{
			get { return _sendCondition; }
			set { _sendCondition = value; }
		}

		bool _sendRecordData = true;

		[DataMember]
		public bool SendRecordData
		{
			get { return _sendRecordData; }
			set { _sendRecordData = value; }
		}

		/// <summary>
		/// User properties (access filters) the alert's data is read with.
		/// </summary>
		[DataMember]
		public AuthenticationCore.LoginDataMap UserProperties { get; set; }

        public abstract EAlertType AlertType { get; }

        public abstract string Category { get; }
    }
}
