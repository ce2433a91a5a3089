/*
 * Holds the settings of one data-load job run and carries them in two forms. One form is a data
 * contract object. The other is a Job XML element that ToXML writes and that FromXML, the
 * XML-string constructor and Parse read back. The two connection objects have no data member of
 * their own: MasterConnectionStringXML and ConnectionXML turn them into XML text through DBManager
 * and rebuild them on arrival. The XML form carries only the dates, flags, session, project, user,
 * encrypted password, event names and ids, both connections and filters. FromXML appends to the
 * lists already held.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.Adapter
{
    /// <summary>
    /// Only members marked DataMember take part in the data contract, so MasterConnectionString and
    /// Connection travel through their XML-string properties.
    /// </summary>
    [DataContract]
    public class JobSettings : TransportCommand
    {
        /// <summary>
        /// Starts as an empty list, so FromXML can add to it and ToXML can loop over it on a
        /// freshly built instance.
        /// </summary>
        private List<string> _eventNames = new List<string>();
        private DateTime _startDate;
        private DateTime _endDate;
        private bool _saveValues;
        private bool _automatic;
        private bool _useHistoryDate;
        private int _eventCount;
        private bool _processAllEvents;
        /// <summary>
        /// Also starts empty for the same reason. ToXML writes one Filter element per value held by
        /// each filter.
        /// </summary>
        private List<DataLoadFilter> _filters = new List<DataLoadFilter>();
        private Guid _sessionId;
        private DataSource _connection;
        private ConnectionInformation _masterConnectionString;
        private string _projectName;
        private string _userName;
        private string _password;
        private List<Guid> _eventIds = new List<Guid>();

        public JobSettings()
        {
        }

        /// <summary>
        /// UseHistoryDate and SaveValues follow the automatic flag. An automatic run starts with
        /// both on, and a manual run starts with both off.
        /// </summary>
        public JobSettings( bool automatic, Guid sessionId )
        {
            Automatic=automatic;
            UseHistoryDate = automatic;
            SaveValues = automatic;
            _sessionId = sessionId;
        }

        /// <summary>
        /// Reads settings from Job XML text such as ToXML returns. The document's first node must
        /// be the Job element. If an XML declaration or comment comes first, FirstChild is not an
        /// XmlElement and the cast below throws.
        /// </summary>
        public JobSettings( string xml )
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the document does not fetch external resources such as a
            // referenced DTD while loading.
            doc.XmlResolver = null;

            using ( StringReader reader = new StringReader( xml ) )
            {
                doc.Load( reader );
            }

            FromXML( (XmlElement) doc.FirstChild );
        }

        [DataMember]
        public bool ProcessAllEvents
        {
            get => _processAllEvents;
            set => _processAllEvents = value;
        }

        [DataMember]
        public List<DataLoadFilter> Filters
        {
            get => _filters;
            set => _filters = value;
        }

        [DataMember]
        public Guid SessionId
        {
            get => _sessionId;
            set => _sessionId = value;
        }

        [DataMember]
        public List<string> EventNames
        {
            get => _eventNames;
            set => _eventNames = value;
        }

        /// <summary>
        /// Has no DataMember, so it is not part of the data contract. Its XML text travels through
        /// MasterConnectionStringXML.
        /// </summary>
        [XmlIgnore]
        public ConnectionInformation MasterConnectionString
        {
            get => _masterConnectionString;
            set => _masterConnectionString = value;
        }

        [DataMember]
        public string MasterConnectionStringXML
        {
            // Null converts to null both ways. A null or empty string clears the master
            // connection.
            get => _masterConnectionString == null ? null : DBManager.GetXmlFromConnectionInformation( _masterConnectionString );
            set => _masterConnectionString = string.IsNullOrEmpty(value) ? null : DBManager.CreateConnInfoFromXML(value, "Studio");
        }

        /// <summary>
        /// Has no DataMember, so it is not part of the data contract. It travels as XML text
        /// through ConnectionXML.
        /// </summary>
        [XmlIgnore]
        public DataSource Connection
        {
            get => _connection;
            set => _connection = value;
        }

        [DataMember]
        public string ConnectionXML
        {
            get => _connection == null ? null : DBManager.GetXmlFromConnectionInformation( _connection.Connection );
            set
            {
                // Unlike MasterConnectionStringXML, a null or empty value leaves the current
                // connection in place instead of clearing it.
                if ( !string.IsNullOrEmpty( value ) )
                {
                    // Each set builds a new DataSource with an empty name and a fresh Id, so the
                    // sender's DataSource Id does not survive transport.
                    _connection = new DataSource("", DBManager.CreateConnInfoFromXML(value, "Studio")) { Id = Guid.NewGuid() };
                }
            }
        }

        [DataMember]
        public bool Automatic
        {
            get => _automatic;
            set => _automatic = value;
        }

        /// <summary>
        /// Copies the Job element's known attributes into fields and ignores unknown names. It then
        /// collects child elements by tag name. GetElementsByTagName searches all descendants, so
        /// Filter elements inside the Filters wrapper that ToXML writes are found.
        /// </summary>
        public void FromXML( XmlElement xml )
        {
            XmlAttributeCollection attributes = xml.Attributes;

            foreach ( XmlAttribute attribute in attributes )
            {
                switch ( attribute.Name )
                {
                    case "StartDate":

                        // Date text in the invariant culture is tried first. NoCurrentDateDefault
                        // gives a time-only text the date of DateTime.MinValue rather than today.
                        if ( !DateTime.TryParse( attribute.Value,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite |
                            DateTimeStyles.AllowInnerWhite | DateTimeStyles.NoCurrentDateDefault,
                            out _startDate))
                        {
                            // When the text is not a date, it is read as the tick count ToXML
                            // writes. A value that is neither makes long.Parse throw. The result
                            // has DateTimeKind.Unspecified, since ticks carry no kind.
                            _startDate = new DateTime( long.Parse( attribute.Value ) );
                        }

                        break;
                    // Uses the same two-step read as StartDate: date text first, then a tick
                    // count.
                    case "EndDate":

                        if ( !DateTime.TryParse( attribute.Value,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite |
                            DateTimeStyles.AllowInnerWhite | DateTimeStyles.NoCurrentDateDefault,
                            out _endDate))
                        {
                            _endDate = new DateTime( long.Parse( attribute.Value ) );
                        }

                        break;
                    case "SaveValues":
                        // bool.Parse accepts the True and False that ToXML writes, in any letter
                        // case, and throws on any other text.
                        _saveValues = bool.Parse( attribute.Value );
                        break;
                    case "UseHistory":
                        UseHistoryDate = bool.Parse( attribute.Value );
                        break;
                    case "ProcessAllEvents":
                        _processAllEvents = bool.Parse( attribute.Value );
                        break;
                    case "ProjectName":
                        _projectName = attribute.Value;
                        break;
                    case "UserName":
                        _userName = attribute.Value;
                        break;
                    case "Password":
                        // ToXML stores the password through CryptoManager.Crypt, so the attribute
                        // is decrypted here.
                        _password = CryptoManager.Decrypt( attribute.Value );
                        break;
                    case "SessionId":
                        // An empty attribute yields a new random session id. Any other text must
                        // be a valid Guid, or the Guid constructor throws.
                        _sessionId = string.IsNullOrEmpty( attribute.Value ) ? Guid.NewGuid() : new Guid( attribute.Value );
                        break;
                    case "Automatic":
                        Automatic = bool.Parse( attribute.Value );
                        break;
                }
            }

            XmlNodeList eventNames = xml.GetElementsByTagName( "EventName" );
            foreach ( XmlElement node in eventNames )
            {
                // GetAttribute returns an empty string when the name attribute is absent, so such
                // an element adds an empty event name.
                _eventNames.Add( node.GetAttribute( "name" ) );
            }

            XmlNodeList eventIds = xml.GetElementsByTagName( "EventId" );
            foreach ( XmlElement node in eventIds )
            {
                // The Guid sits in a name attribute. Guid.Parse throws when it is missing or
                // malformed.
                _eventIds.Add( Guid.Parse( node.GetAttribute( "name" ) ) );
            }

            XmlNodeList connectionMasterNodes = xml.GetElementsByTagName( "MasterConnection" );
            // When several MasterConnection elements exist, the last one read replaces the earlier
            // ones.
            foreach ( XmlElement node in connectionMasterNodes )
            {
                ConnectionInformation ci = DBManager.CreateConnInfoFromXML(node, "Studio");
                _masterConnectionString = ci;
            }

            XmlNodeList connectionNodes = xml.GetElementsByTagName( "ConnectionInfo" );
            foreach ( XmlElement node in connectionNodes )
            {
                ConnectionInformation ci = DBManager.CreateConnInfoFromXML(node, "Studio");
                // As in the ConnectionXML setter, this builds a fresh DataSource with an empty
                // name and a new Id. The last ConnectionInfo element wins.
                _connection = new DataSource("", ci) { Id = Guid.NewGuid() };
            }

            XmlNodeList filters = xml.GetElementsByTagName( "Filter" );
            foreach ( XmlElement node in filters )
            {
                string name = node.GetAttribute( "name" );
                string value = node.GetAttribute( "value" );
                // Adds one DataLoadFilter per Filter element. A filter whose two values were
                // written as two elements comes back as two entries with the same name.
                _filters.Add( new DataLoadFilter( name, value ) );
            }
        }

        [DataMember]
        public DateTime StartDate
        {
            get => _startDate;
            set => _startDate = value;
        }

        [DataMember]
        public DateTime EndDate
        {
            get => _endDate;
            set => _endDate = value;
        }

        [DataMember]
        public bool SaveValues
        {
            get => _saveValues;
            set => _saveValues = value;
        }

        [DataMember]
        public bool UseHistoryDate
        {
            get => _useHistoryDate;
            set => _useHistoryDate = value;
        }

        [DataMember]
        public int EventCount
        {
            get => _eventCount;
            set => _eventCount = value;
        }

        /// <summary>
        /// Tenant the job runs for (empty for the default tenant).
        /// </summary>
        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public string ProjectName
        {
            get => _projectName;
            set => _projectName = value;
        }

        [DataMember]
        public string UserName
        {
            get => _userName;
            set => _userName = value;
        }

        [DataMember]
        public string Password
        {
            get => _password;
            set => _password = value;
        }

        /// <summary>
        /// The plan step a rerun resumes at; empty: the plan runs from its first step.
        /// </summary>
        [DataMember]
        public string StepName { get; set; }

        /// <summary>
        /// Names of the documents of StepName that already ran; a rerun skips them.
        /// </summary>
        [DataMember]
        public List<string> ExecutedDocuments { get; set; } = new List<string>();

        /// <summary>
        /// Metadata rows of the run being resumed, by document name ("__Step__" + name for a
        /// step); the rerun of StepName updates these rows instead of adding new ones.
        /// </summary>
        [DataMember]
        public Dictionary<string, Guid> LogIds { get; set; } = new Dictionary<string, Guid>();

        /// <summary>
        /// StartDate and EndDate were given for this run; otherwise the plan's scheduling and
        /// history dates decide them.
        /// </summary>
        [DataMember]
        public bool DateIntervalIsDefined { get; set; }

        [DataMember]
        public List<Guid> EventIds
        {
            get => _eventIds;
            set => _eventIds = value;
        }

        /// <summary>
        /// Writes the Job element that FromXML reads. Dates go out as tick counts; for example,
        /// DateTime.MinValue writes StartDate="0". Reading back therefore depends on the tick-count
        /// branch of FromXML.
        /// </summary>
        public string ToXML()
        {
            StringBuilder res = new StringBuilder( "<Job" );
            res.AppendFormat( " StartDate=\"{0}\"", _startDate.Ticks );
            res.AppendFormat( " EndDate=\"{0}\"", EndDate.Ticks );
            // bool and Guid use their default ToString, True/False and the hyphenated Guid form,
            // both of which FromXML parses back.
            res.AppendFormat( " Automatic=\"{0}\"", Automatic );
            res.AppendFormat( " UseHistory=\"{0}\"", _useHistoryDate );
            res.AppendFormat( " SaveValues=\"{0}\"", _saveValues );
            res.AppendFormat( " ProcessAllEvents=\"{0}\"", _processAllEvents );
            res.AppendFormat( " SessionId=\"{0}\"", _sessionId );
            res.AppendFormat( " ProjectName=\"{0}\"", CommunicationUtils.ConvertToXML( _projectName ) );
            res.AppendFormat( " UserName=\"{0}\"", CommunicationUtils.ConvertToXML( _userName ) );
            // The password is stored encrypted here, and FromXML decrypts it with
            // CryptoManager.Decrypt.
            res.AppendFormat( " Password=\"{0}\"", CryptoManager.Crypt( _password ) );
            res.Append( ">" );
            foreach ( string eventName in _eventNames )
            {
                if ( !string.IsNullOrEmpty( eventName ) )
                {
                    // Event names have &, < and > escaped. Empty names are not written at all.
                    res.AppendFormat( "<EventName name=\"{0}\"/>", eventName.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
                }
            }
            foreach ( Guid id in _eventIds )
            {
                // Guid.Empty ids are not written, so they never come back through FromXML.
                if ( id != Guid.Empty )
                {
                    res.AppendFormat( "<EventId name=\"{0}\"/>", id );
                }
            }

            // Written under the element name MasterConnection, which is the tag FromXML searches
            // for.
            res.Append( DBManager.GetXmlFromConnectionInformation( _masterConnectionString, "MasterConnection" ) );

            if ( _connection?.Connection != null )
            {
                // Written only when a DataSource with a connection is set. FromXML rebuilds it
                // from a ConnectionInfo element.
                res.Append( DBManager.GetXmlFromConnectionInformation( _connection.Connection ) );
            }

            res.Append( "<Filters>" );
            foreach ( DataLoadFilter filter in _filters )
            foreach ( string value in filter.FilterValues )
            {
                // Each value becomes its own element. For example, a filter named Region with
                // values A and B writes two Filter elements named Region.
                res.AppendFormat( "<Filter name=\"{0}\" value=\"{1}\" />", filter.FilterName, value );
            }

            res.Append( "</Filters>" );
            res.Append( "</Job>" );
            return res.ToString();
        }

        /// <summary>
        /// XmlReader counterpart of the XML-string constructor. A null reader throws
        /// ArgumentNullException, and the first node loaded must be the Job element or the cast
        /// throws.
        /// </summary>
        public static JobSettings Parse( XmlReader reader )
        {
            if ( reader == null )
            {
                throw new ArgumentNullException( "reader" );
            }

            JobSettings result = new JobSettings();
            XmlDocument doc = new XmlDocument();
            doc.Load( reader );
            result.FromXML( (XmlElement) doc.FirstChild );

            return result;
        }

        /// <summary>
        /// Lists only the event names. For example, A and B give "A, B", and an empty list gives an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder res = new StringBuilder();
            res.Append( string.Join( ", ", _eventNames.ToArray() ) );
            return res.ToString();
        }

        /// <summary>
        /// Copies only the members set below. ProjectName, UserName, Password, EventIds,
        /// EventCount, TenantId, StepName, ExecutedDocuments and LogIds keep their defaults in the
        /// copy. The Filters and EventNames lists and both connection objects are the same
        /// instances as in the original, so changing one through either object shows in both.
        /// </summary>
        public JobSettings Clone()
        {
            return new JobSettings
            {
                Automatic=_automatic,
                EndDate = _endDate,
                _startDate = _startDate,
                SaveValues = _saveValues,
                ProcessAllEvents = _processAllEvents,
                UseHistoryDate = UseHistoryDate,
                DateIntervalIsDefined = DateIntervalIsDefined,
                Connection = Connection,
                _filters = Filters,
                EventNames = EventNames,
                MasterConnectionString = MasterConnectionString,
                SessionId = SessionId

            };
        }

        /// <summary>
        /// Builds one line per setting. It leaves out the project, user name and password. Dates
        /// and bools are turned to text with the current culture.
        /// </summary>
        public string GetTaskInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine( "Automatic " + _automatic );
            sb.AppendLine( "StartDate " + _startDate );
            sb.AppendLine( "EndDate " + _endDate );
            sb.AppendLine( "SaveValues " + _saveValues );
            sb.AppendLine( "ProcessAllEvents " + _processAllEvents );
            sb.AppendLine( "UseHistoryDate " + UseHistoryDate );
            if ( Connection != null )
            {
                sb.AppendLine( "Connection " + Connection.Connection );
            }

            sb.AppendLine( "Filters " + string.Join( ", ", Filters ) );
            sb.AppendLine( "EventNames " + string.Join(", ", EventNames) );
            sb.AppendLine( "SessionId " + SessionId );

            return sb.ToString();
        }
    }
}
