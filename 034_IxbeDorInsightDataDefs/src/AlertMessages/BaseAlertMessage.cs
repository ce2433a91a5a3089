/*
 * Defines the common serializable state of an alert message raised for a project: when it
 * happened, its severity, state and resolution, its escalation targets, delivery roles and e-mail
 * settings. Subclasses supply AlertType and may override Details, GetFormatDetails and GetFilter.
 * CheckAlert combines GetFilter with the user's admin flag, project rights, roles and properties
 * to decide visibility. Escalation roles and e-mails can be filled from delimited text through
 * ParseRoles and ParseEmails. AddComments appends timestamped entries to the history text.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using DateTimeFormat = IxbeDor.Insight.DataDefs.AuthenticationCore.DateTimeFormat;

#endregion

namespace IxbeDor.Insight.DataDefs.AlertMessages
{
	[DataContract]
	[KnownType(typeof(MetricAlertMessage))]
	[KnownType(typeof(AlertMessageWithFields))]
	[JsonIncludeType]
	public abstract class BaseAlertMessage : InsightObject
	{
		public abstract EAlertType AlertType { get; }

		private string _description = string.Empty;
		private string _historyAndComments = string.Empty;

		/// <summary>
		/// These lists start empty so that ParseRoles and ParseEmails can add to them at once. If
		/// null is assigned through the setters, those calls throw.
		/// </summary>
		private List<Guid> _escalationRoles = new List<Guid>();
		private List<string> _escalationEmails = new List<string>();
		private string _escalationService = string.Empty;

		private Guid _alertId;
		private Guid _projectId;
		private DateTime _moment;
		private DateTime? _resolvedTime;
		private string _resolvedUser;
		
		private EAlertSeverityType _severity;
		private EAlertStatus _state;
		private DateTime? _escalationTime;

		/// <summary>
		/// Unlike the escalation lists, this one starts as null. CheckAlert treats null and empty
		/// alike, as no restriction by role.
		/// </summary>
		private List<Guid> _deliverToRoles;
		private EMailSettings _eMailSettings;
		private bool _sendRecordData = true;

		protected BaseAlertMessage()
		{

		}

		[DataMember]
		public Guid AlertId
		{
			get { return _alertId; }
			set { _alertId = value; }
		}

		[DataMember]
		public Guid ProjectId
		{
			get { return _projectId; }
			set { _projectId = value; }
		}

		[DataMember]
		public DateTime Moment
		{
			get { return _moment; }
			set { _moment = value; }
		}

		[DataMember]
		public DateTime? ResolvedTime
		{
			get { return _resolvedTime; }
			set { _resolvedTime = value; }
		}

		[DataMember]
		public string ResolvedUser
		{
			get { return _resolvedUser; }
			set { _resolvedUser = value; }
		}

		[DataMember]
		public EAlertSeverityType Severity
		{
			get { return _severity; }
			set { _severity = value; }
		}

		[DataMember]
		public EAlertStatus State
		{
			get { return _state; }
			set { _state = value; }
		}

		[DataMember]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		[DataMember]
		public string HistoryAndComments
		{
			get { return _historyAndComments; }
			set { _historyAndComments = value; }
		}

		[DataMember]
		public DateTime? EscalationTime
		{
			get { return _escalationTime; }
			set { _escalationTime = value; }
		}

		[DataMember]
		public List<Guid> EscalationRoles
		{
			get { return _escalationRoles; }
			set { _escalationRoles = value; }
		}
		[DataMember]
		public List<string> EscalationEmails
		{
			get { return _escalationEmails; }
			set { _escalationEmails = value; }
		}
		[DataMember]
		public string EscalationService
		{
			get { return _escalationService; }
			set { _escalationService = value; }
		}

		private delegate void AddParsedString(string aString);

		/// <summary>
		/// Splits on both ';' and ',', trims each piece and drops empty ones, so "a; b,,c" hands
		/// "a", "b" and "c" to aMethod in that order. A null string throws from Split.
		/// </summary>
		private static void Parse(string aString, AddParsedString aMethod)
		{
			var parsedItems = aString.Split(';', ',');
			foreach (var item in parsedItems)
			{
				var parsedItem = item.Trim();
				if (parsedItem != string.Empty)
				{
					aMethod(parsedItem);
				}
			}
		}

		public void ParseRoles(string aRoleIds)
		{
			// Each piece must be a Guid string, because new Guid throws FormatException on
			// anything else. Roles added before the bad piece stay in the list.
			Parse(aRoleIds, (string aString) => _escalationRoles.Add(new Guid(aString)));
		}

		public void ParseEmails(string aEmails)
		{
			// Addresses are added as given, without checking their format, and duplicates are
			// kept.
			Parse(aEmails, (string aString) => _escalationEmails.Add(aString));
		}

		[DataMember]
		public List<Guid> DeliverToRoles
		{
			get { return _deliverToRoles; }
			set { _deliverToRoles = value; }
		}

		[DataMember]
		public EMailSettings EMailSettings
		{
			get { return _eMailSettings; }
			set { _eMailSettings = value; }
		}

		/// <summary>
		/// Text of the e-mail sent for the alert; "[Name]" placeholders of EWSAlertFields are
		/// replaced by their values.
		/// </summary>
		[DataMember]
		public string Template { get; set; }

		/// <summary>
		/// Answer of the web service called when the alert was raised.
		/// </summary>
		[DataMember]
		public string WSCallResultMessage { get; set; }

		/// <summary>
		/// E-mail settings kept aside while the message is saved without them.
		/// </summary>
		[IgnoreDataMember]
		[System.Xml.Serialization.XmlIgnore]
		public EMailSettings TempEMailSettings { get; set; }

		[DataMember]
		public bool SendRecordData
		{
			get { return _sendRecordData; }
			set { _sendRecordData = value; }
		}

		public void AddComments(string comment, string userName)
		{
			// Each entry is a header line followed by the comment on its own line. The header is
			// the current local time in invariant format, followed by " - userName" when a user
			// name is given.
			var sbHistory = new StringBuilder();
			if (!string.IsNullOrEmpty(userName))
			{
				sbHistory.AppendFormat("{0} - {1}", DateTime.Now.ToString(CultureInfo.InvariantCulture), userName);
			}
			else
			{
				sbHistory.AppendFormat("{0}", DateTime.Now.ToString(CultureInfo.InvariantCulture));
			}

			sbHistory.AppendLine();
			sbHistory.Append(comment);
			sbHistory.AppendLine();

			// Entries are only appended here, so the history grows in call order and earlier text
			// is not rewritten.
			_historyAndComments += sbHistory.ToString();
		}

		/// <summary>
		/// Defaults to the inherited Name. GetFormatDetails in turn defaults to Details and ignores
		/// its formats.
		/// </summary>
		public virtual string Details
		{
			get { return Name; }
		}

		public virtual string GetFormatDetails(IEnumerable<Format> formats,
			DateTimeFormat dateTimeFormat)
		{
			return Details;
		}

		/// <summary>
		/// Returns an empty dictionary by default, so CheckAlert applies no filter check unless a
		/// subclass maps filter ids to the message's values.
		/// </summary>
		public virtual Dictionary<Guid, string> GetFilter()
		{
			return new Dictionary<Guid, string>();
		}

		/// <summary>
		/// Whether the user may see the message: an admin always; else he needs the right to its
		/// project, one of the roles it is delivered to (no list: all), and for each filter of the
		/// message (GetFilter) on which he holds values, the message's value among them.
		/// </summary>
		public static bool CheckAlert(BaseAlertMessage message, User user)
		{
			if (user.IsAdmin)
			{
				return true;
			}
			if (!user.CheckProjectRight(message.ProjectId))
			{
				return false;
			}
			// The role check passes when the list is null or empty, or when it shares at least one
			// id with user.MemberOf.
			if (message.DeliverToRoles != null && message.DeliverToRoles.Count > 0 && !message.DeliverToRoles.Intersect(user.MemberOf).Any())
			{
				return false;
			}
			foreach (var filter in message.GetFilter())
			{
				// A user without properties, or with no values for a filter, is not restricted by
				// that filter. Otherwise the message's value must be among the user's values:
				// values {"A","B"} with message value "C" hide the message.
				var values = user.UserProperties == null ? new List<string>() : user.UserProperties.GetValues(filter.Key);
				if (values.Count > 0 && !values.Contains(filter.Value))
				{
					return false;
				}
			}
			return true;
		}
	}
}
