using System.ComponentModel;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.Components
{
   
    /// <summary>
    /// represnets a period time
    /// </summary>
    [DataContract]
    public class PeriodItem
    {
        #region init

        private ETimePeriod _period;
        /// <summary>
        /// Initializers here run only on construction; DataContractSerializer skips them, so
        /// members missing from stored data come back null or false, not these defaults.
        /// </summary>
        private string _name= string.Empty;
        private TimeSettings _timeSettings= new TimeSettings();
        private bool _inUse;
        private bool _isDefault;
        private bool _useTimeWindow;
        /// <summary>
        /// Keep equal to the DefaultValue attribute on DateTimeFormatName; that attribute only
        /// describes the default and never assigns it.
        /// </summary>
        private string _dateTimeFormatName = "Full";

        /// <summary>
        /// initializes a new instance of <see cref="PeriodItem"/>
        /// </summary>
        /// <param name="period">time interval</param>
        /// <param name="name">name of the item</param>
        /// <param name="timeSettings">time settings</param>
        /// <param name="inUse">indicates whether the item is in use</param>
        public PeriodItem(ETimePeriod period, string name, TimeSettings timeSettings, bool inUse = true)
        {
            _period = period;
            _name = name;
            // Items built here are never the default, and they keep UseTimeWindow false and the
            // "Full" format.
            _isDefault = false;
            _inUse = inUse;
            // Stored as passed, so a null argument replaces the initializer's instance.
            _timeSettings = timeSettings;
        }

        /// <summary>
        /// initializes a new instance of <see cref="PeriodItem"/>
        /// </summary>
        public PeriodItem()
        {
            
        }

        #endregion

        #region props

        /// <summary>
        /// Gets or sets the time interval for a period
        /// </summary>
        [DataMember]
        [DisplayName("Period")]
        public ETimePeriod Period
        {
            get => _period;
            set => _period=value;
        }

        /// <summary>
        /// Gets or sets the name of the period item as a localized text
        /// </summary>
        [JsonConverter(typeof(JsonTextLocalizationConverter))]
        [DataMember]
        [DisplayName("Name")]
        public string Name
        {
            // The localization converter affects only Json.NET output; DataContractSerializer
            // writes this string unchanged.
            get => _name;
            set => _name=value;
        }

        /// <summary>
        /// Gets or sets the time settings
        /// </summary>
        [DataMember]
        [DisplayName("Time settings")]
        public TimeSettings TimeSettings
        {
            get => _timeSettings;
            set => _timeSettings=value;
        }

        /// <summary>
        /// Gets or sets the value indicating whether the period item is in use
        /// </summary>
        [DataMember]
        [DisplayName("In use")]
        public bool InUse
        {
            get => _inUse;
            set => _inUse=value;
        }

        /// <summary>
        /// Gets or sets the value indicating whether the period item is the default one
        /// </summary>
        [DataMember]
        [DisplayName("Is default")]
        public bool IsDefault
        {
            get => _isDefault;
            set => _isDefault=value;
        }

        /// <summary>
        /// Gets or sets the value indicating whether we use a time window with this period time
        /// </summary>
        [DataMember]
        [DisplayName("Use time window")]
        public bool UseTimeWindow
        {
            get => _useTimeWindow;
            set => _useTimeWindow=value;
        }

        /// <summary>
        /// Gets or sets the date time format name. 
        /// </summary>
        [DataMember]
        [DefaultValue("Full")]
        [Category("Time window appearance")]
        [DisplayName("Date time format name")]
        public string DateTimeFormatName
        {
            get => _dateTimeFormatName;
            set => _dateTimeFormatName=value;
        }

        #endregion
    }
}
