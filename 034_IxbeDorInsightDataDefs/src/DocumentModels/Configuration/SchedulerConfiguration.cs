/*
 * Holds the Scheduler's settings: the loader's host and port, a time shift, whether events are
 * extracted automatically, and which time to save as the start of the next batch. Each property is
 * a plain get/set over a private field that starts with a default. XML and data contract
 * serializers use the attributes, and a property grid uses them to group and label the properties.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.DocumentModels.Configuration
{
    /// <summary>
    /// Represents a configuration related to the Scheduler
    /// </summary>
    public class SchedulerConfiguration
    {
        #region Class members

        /// <summary>
        /// A new instance starts with the loader at localhost on port 13501.
        /// </summary>
        private string _host = "localhost";
        private int _port = 13501;
        /// <summary>
        /// Starts at the int default of zero.
        /// </summary>
        private int _timeShift;
        /// <summary>
        /// Automatic event extraction is on by default.
        /// </summary>
        private bool _allowAutomaticExctactEvent = true;
        /// <summary>
        /// The batch start defaults to the previous batch time.
        /// </summary>
        private DataDefs.FileProcessor.LastEventTime _saveLastEventTimeAsFrom = DataDefs.FileProcessor.LastEventTime.PreviousBatchTime;
        #endregion Class members

        #region Properties

        /// <summary>
        /// Gets/Sets the loader host
        /// </summary>
        [System.ComponentModel.DisplayName("Loader host")]
        [XmlAttribute]
        [System.ComponentModel.Category("Scheduler configuration")]
        [DataMember]
        public string Host
        {
            get
            {
                return _host;
            }

            set
            {
                _host = value;
            }
        }

        /// <summary>
        /// Gets/Sets the loader port
        /// </summary>
		[System.ComponentModel.Category("Scheduler configuration")]
        [XmlAttribute]
        [DataMember]
        [System.ComponentModel.DisplayName("Loader port")]
        public int Port
        {
            get
            {
                return _port;
            }
            // Stores any int as given, with nothing limiting it to the TCP port range.
            set
            {
                _port = value;
            }
        }

        /// <summary>
        /// Gets/Sets the time shift
        /// </summary>
		[System.ComponentModel.Category("Scheduler configuration")]
        [DataMember]
        [XmlAttribute]
        [System.ComponentModel.DisplayName("Time shift")]
        [System.ComponentModel.Description("Time shift")]
        public int TimeShift
        {
            get
            {
                return _timeShift;
            }
            set
            {
                _timeShift = value;
            }
        }

        /// <summary>
        /// Has no DisplayName, so a property grid shows the property's own name.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        [System.ComponentModel.Category("Scheduler configuration")]
        public bool AllowAutomaticExctactEvent
        {
            get { return _allowAutomaticExctactEvent; }
            set { _allowAutomaticExctactEvent = value; }
        }

        /// <summary>
        /// Has no XmlAttribute, so XmlSerializer writes this value as a child element rather than
        /// an attribute.
        /// </summary>
        [System.ComponentModel.Category("Scheduler configuration")]
        [System.ComponentModel.Description("Start batch time from")]
        [DataMember]
        [System.ComponentModel.DisplayName("Start batch time from")]
        public DataDefs.FileProcessor.LastEventTime SaveLastEventTimeAsFrom
        {
            get
            {
                return _saveLastEventTimeAsFrom;
            }
            set
            {
                _saveLastEventTimeAsFrom = value;
            }
        }
       
        #endregion Properties

    }
}
